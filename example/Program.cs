// Example: plays the Maps host's part for the IQM plug-in, with the stand-in host of stubs/, and no more.
using System;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Maps.Common.Services;
using Maps.Host;
using Maps.IQM.Plugin.Manager;
using Maps.Plugins.Interfaces;

namespace Maps.IQM.Example
{
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            if (Environment.GetEnvironmentVariable("IQM_PLUGIN_FOLDER") == null)
            {
                Environment.SetEnvironmentVariable("IQM_PLUGIN_FOLDER",
                    Path.GetFullPath(Path.Combine(folder, "../../../../stubs/IQMProcessing/bin/plugins")));
            }

            var host = new MapsHost { PluginGuid = MicroscopeDependencies.PluginIds[0], IsConnected = true };
            MapsServices.Current = host;
            foreach (IPluginFactory plugin in new CompositionContainer(new DirectoryCatalog(folder)).GetExportedValues<IPluginFactory>())
            {
                Console.WriteLine($"{plugin.DisplayName} {plugin.Version} active: {plugin.Active}");
                if (plugin.Active)
                {
                    plugin.Initialize(host);
                }
            }

            var layer = new TileLayer { DisplayName = "Tile set", PluginGuid = MicroscopeDependencies.PluginIds[0] };
            host.OpenProject(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "IQM example")).FullName, layer);
            host.Select(layer);

            // The panel that the plug-in added, and the host's acquire button: switch the monitor on, then acquire sharp
            // tiles and a flat one before the last, so that the plug-in pauses the acquisition and asks Continue or Stop.
            var acquire = new Button { Content = "Acquire" };
            acquire.Click += (sender, e) => host.Acquire(layer, 1, 1, 0, 1);
            new Application().Run(new Window
            {
                Title = "Tile layer editor",
                Width = 400,
                Height = 400,
                Content = new StackPanel { Children = { host.Controls.First(control => control.CanServe(layer)).Control, acquire } }
            });
        }
    }
}
