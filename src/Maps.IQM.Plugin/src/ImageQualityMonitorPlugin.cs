/*
 * A MEF-discovered plugin factory whose only real work happens in Initialize. When the Online
 * setting is true and a plugin folder is configured, it registers with the configuration provider.
 * It then loads the first IQM feature offering both GUI and processing interfaces. That feature is
 * wired through a parameter cache, a QualityMetricService and TileSetIqmControlViewModel into a
 * TileSetIqmControl added to the UI. The remaining members expose no services, workflows or plugin
 * dependencies.
 */
using Maps.IQM.Plugin.Controls;
using Maps.IQM.Plugin.Manager;
using Maps.IQM.Plugin.ViewModels;
using Maps.IQM.Plugin.Views;
using Maps.LoggingService;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Controls;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Interfaces.Workflow;
using Maps.Plugins.Services.Layers.DataCache;
using Maps.Plugins.Views.Controls.Layers;
using PluginManager;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reflection;

namespace Maps.IQM.Plugin
{
    /// <summary>
    /// InheritedExport makes MEF export this class and any subclass as IPluginFactory.
    /// </summary>
    [InheritedExport(typeof(IPluginFactory))]
    public class ImageQualityMonitorPlugin : IPluginFactory
    {
        public string DisplayName { get { return "IQM"; } }

        public Version Version => Assembly.GetExecutingAssembly().GetName().Version;

        /// <summary>
        /// Reading Online runs IQMConfiguration's static constructor on first use, so configuration
        /// errors can surface here.
        /// </summary>
        public bool Active { get { return IQMConfiguration.Online; } }

        public IApplicationState DefaultState { get; }

        public Guid PluginGuid { get { return PluginGuidHolder.Guid; } }

        public IList<Guid> PluginDependencies { get { return new List<Guid>(); } }

        /// <summary>
        /// Initialization waits on the same microscope plugin ids that
        /// TileSetIqmControlPlugin.CanServe checks.
        /// </summary>
        public IList<Guid> InitializationDependencies { get { return MicroscopeDependencies.PluginIds; } }

        public void Close() { }

        public T GetService<T>() where T : class
        {
            return null;
        }

        public IEnumerable<T> GetServices<T>() where T : class
        {
            return new List<T>();
        }

        public IList<IWorkflow> GetWorkflows()
        {
            return new List<IWorkflow>();
        }

        public void InitializeWorkflows(IWorkflowCreator creator)
        { }

        public void Initialize(IServiceLocator serviceLocator)
        {
            if (!Active)
            {
                return;
            }

            if (!string.IsNullOrWhiteSpace(IQMConfiguration.DefaultPluginFolderPath))
            {
                serviceLocator
                    .GetService<IConfigurationProvider>()
                    .Register(PluginGuidHolder.Guid, "IQM");

                IQMContracts.IIQMFeature iqmPlugin = null;
                string errorMessage = null;
                try
                {
                    // FirstOrDefault keeps the first loaded feature implementing both interfaces,
                    // or null when none does; the view model then skips its layer and job-director
                    // subscriptions.
                    iqmPlugin = new List<IQMContracts.IIQMFeature>(
                       new PluginLoader().LoadAllOfType<IQMContracts.IIQMFeature>(IQMConfiguration.DefaultPluginFolderPath)
                       ).FirstOrDefault(x => x is IQMContracts.IIQMFeatureGUI && x is IQMContracts.IIQMFeatureProcessing<double, string>);
                }
                catch (Exception ex)
                {
                    // A load failure is logged and its message passed to the metric service, but
                    // setup continues with a null feature, so the control is still added.
                    errorMessage = "Please verify logs.";
                    Log.Error(this, "Error when loading processing plugins for IQM.", ex);
                }

                // Created with this plugin's GUID.
                TileLayerDataCache<IqmLayerParameters> dataCache = new TileLayerDataCache<IqmLayerParameters>(this.PluginGuid, serviceLocator);
                QualityMetricService metricService = new QualityMetricService(iqmPlugin, dataCache, errorMessage);

                IUIPopulationService uiPopulationService = serviceLocator.GetService<IUIPopulationService>();

                TileSetIqmControlViewModel tileSetIqmControlViewModel = new TileSetIqmControlViewModel(iqmPlugin, metricService);
                TileSetIqmControl tileSetIqmControl = new TileSetIqmControl() { DataContext = tileSetIqmControlViewModel };

                uiPopulationService.AddControl(new TileSetIqmControlPlugin(tileSetIqmControl, this.PluginGuid));
            }
            else
            {
                Log.Error(this, "IQM plugin could not be loaded. Folder path to processing plugins is not defined in configuration file.");
            }
        }
    }
}
