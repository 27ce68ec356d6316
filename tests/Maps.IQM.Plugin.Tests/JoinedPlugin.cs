using System;
using System.IO;
using System.Linq;
using IQMContracts;
using Maps.Common.Services;
using Maps.Host;
using Maps.IQM.Plugin.Manager;
using Maps.Plugins.Services.Layers.DataCache;
using PluginManager;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Maps.IQM.Plugin.Tests
{
    /// <summary>
    /// The plug-in's service joined as Initialize joins it, on the stand-in host, with the processing plugin loaded
    /// from the folder that the settings name, and a project of one microscope tile layer.
    /// </summary>
    public class JoinedPlugin
    {
        public readonly MapsHost Host = new MapsHost { PluginGuid = MicroscopeDependencies.PluginIds[0], IsConnected = true };
        public readonly IIQMFeature Feature;
        public readonly TileLayerDataCache<IqmLayerParameters> Cache;
        public readonly QualityMetricService Service;
        public readonly string ProjectFolder = Directory.CreateTempSubdirectory().FullName;
        public readonly TileLayer Layer = new TileLayer { DisplayName = "Tile set", PluginGuid = MicroscopeDependencies.PluginIds[0] };

        /// <summary>
        /// Runs once, before any instance, so the variable is already set when the first
        /// constructor loads plugins. Unlike the example program, it overwrites a value that is
        /// already set. The path climbs five folders from the test output folder to the built stub
        /// plugins.
        /// </summary>
        static JoinedPlugin()
        {
            Environment.SetEnvironmentVariable("IQM_PLUGIN_FOLDER",
                Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/IQMProcessing/bin/plugins")));
        }

        public JoinedPlugin()
        {
            // Each new fixture replaces the static locator, so the most recently built host
            // answers every MapsServices call.
            MapsServices.Current = Host;
            Host.Register(PluginGuidHolder.Guid, "IQM");
            // The first loaded feature that implements both the GUI and the double/string
            // processing interfaces. If none does, Feature is null and is passed on as null.
            Feature = new PluginLoader().LoadAllOfType<IIQMFeature>(IQMConfiguration.DefaultPluginFolderPath)
                .FirstOrDefault(x => x is IIQMFeatureGUI && x is IIQMFeatureProcessing<double, string>);
            Cache = new TileLayerDataCache<IqmLayerParameters>(PluginGuidHolder.Guid, Host);
            Service = new QualityMetricService(Feature, Cache, null);
        }

        public IqmLayerParameters OpenProject(params TileLayer[] otherLayers)
        {
            // Layer always comes first, followed by any extra layers. GetParameters never creates
            // an entry, so the result is non-null only if a CurrentProjectChanged handler created
            // parameters for Layer while the project opened.
            Host.OpenProject(ProjectFolder, otherLayers.Prepend(Layer).ToArray());
            return Cache.GetParameters(Layer);
        }
    }
}
