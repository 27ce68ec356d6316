using Maps.IQM.Plugin.Manager;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Controls;
using System;
using System.Windows.Controls;

namespace Maps.IQM.Plugin.Controls
{
    /// <summary>
    /// Tile-layer edit panel that hosts the IQM control under its own header.
    /// </summary>
    public class TileSetIqmControlPlugin : ITileLayerMainEditControl
    {
        public Control Control { get; private set; }

        public Guid PluginGuid { get; private set; }

        public string Header { get { return "Image Quality Monitor"; } }

        /// <summary>
        /// Defines the requested position of the header in the UI, lowest number gets the requested position followed by the others with higher numbers.
        /// Exceptions are numbers already in use, as duplicates are not handled.
        /// </summary>
        public int RequestedPositionInUi { get; } = 100;

        /// <summary>
        /// This is the image resource string that is read from the resource dictionary
        /// (i.e.: "minus.congure.colored.img")
        /// Will show over the control header
        /// </summary>
        public string HeaderImageResourceString { get; } = "status.warning.circular.colored.img";

        public TileSetIqmControlPlugin(Control control, Guid pluginGuid)
        {
            this.Control = control;
            this.PluginGuid = pluginGuid;
        }

        /// <summary>
        /// The panel is offered only for layers created by the listed microscope plugins.
        /// </summary>
        public bool CanServe(ITileLayer layer)
        {
            return MicroscopeDependencies.PluginIds.Contains(layer.PluginGuid);
        }
    }
}
