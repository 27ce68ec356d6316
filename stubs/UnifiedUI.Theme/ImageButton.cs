// Stand-in for the UnifiedUI.Theme assembly of the Maps host: the button that TileSetIqmControl.xaml names.
namespace UnifiedUI.Controls
{
    public class ImageButton : System.Windows.Controls.Button { }
}
