namespace Maps.IQM.Plugin.Views
{
    /// <summary>
    /// Interaction logic for TileSetIqmControl.xaml
    /// </summary>
    public partial class TileSetIqmControl
    {
        /// <summary>
        /// The plugin factory sets the DataContext after construction.
        /// </summary>
        public TileSetIqmControl()
        {
            InitializeComponent();
        }
    }
}
