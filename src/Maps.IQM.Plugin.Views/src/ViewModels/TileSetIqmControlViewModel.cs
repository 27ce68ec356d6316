using IQMContracts;
using Maps.Common.PerseusBase;
using Maps.Common.Services;
using Maps.Common.Types;
using Maps.IQM.Plugin.Interfaces;
using Maps.IQM.Plugin.Manager;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.ViewModels;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Windows.Controls;

namespace Maps.IQM.Plugin.ViewModels
{
    public class TileSetIqmControlViewModel : ViewModelBase
    {
        /// <summary>
        /// Processing counts as enabled only while the metric service reports no error message.
        /// </summary>
        public bool ProcessingEnabled { get { return ErrorMessage == null; } }

        private IIQMFeatureProcessing<double, string> currentProcessingPlugin = null;
        IQualityMetricService qualityMetricService;

        /// <summary>
        /// Resolved on each access. Subscribing here and unsubscribing in OnDispose rely on
        /// GetService returning the same instance both times.
        /// </summary>
        private IAcquisitionJobDirector jobDirector { get { return MapsServices.GetService<IAcquisitionJobDirector>(); } }

        private ILayersManagerService layerManagerService { get { return MapsServices.GetService<ILayersManagerService>(); } }

        IqmLayerParameters currentIqmParameter = null;
        ITileLayer currentTileLayer = null;

        /// <summary>
        /// The value is true when the IQM processing is running.
        /// </summary>
        public bool ProcessingRunning { get { return jobDirector.State != JobDirectorState.Idle; } }

        /// <summary>
        /// Check if the processing is enabled, and microscope connected, and the processing or analyse job is not running.
        /// </summary>
        public bool CanEditParameters { get { return ProcessingEnabled && qualityMetricService.MicroscopeConnected && !ProcessingRunning && !HasAllTilesAcquired; } }

        /// <summary>
        /// Error message set when an error occurred during the setup; null otherwise.
        /// </summary>
        public string ErrorMessage { get { return qualityMetricService.ErrorMessage; } }

        /// <summary>
        /// This is false until Refresh supplies a layer.
        /// </summary>
        public bool HasAllTilesAcquired { get { return currentTileLayer != null && currentTileLayer.AllTilesAreAcquired; } }

        /// <summary>
        /// Check if the user can change the Processing parameters and Metric data.
        /// </summary>
        public bool CanEditProcessing { get { return CanEditParameters && ProcessingActive; } }

        /// <summary>
        /// Reads and writes go straight to currentIqmParameter, so it must not be null.
        /// CanEditProcessing is raised as well because it depends on this value.
        /// </summary>
        public bool ProcessingActive {
            get { return currentIqmParameter.Enabled; }
            set
            {
                if (currentIqmParameter.Enabled != value)
                {
                    currentIqmParameter.Enabled = value;
                    OnPropertyChanged(nameof(ProcessingActive));
                    OnPropertyChanged(nameof(CanEditProcessing));
                }
            }
        }

        /// <summary>
        /// Contains The metric are the tileset properties.
        /// It includes a low threshold and a current scored metric.
        /// The current scored metric is updated by the live metric and can be saved.
        /// </summary>
        public TilesetMetricViewModel MetricThreshold { get; private set; }

        /// <summary>
        /// Contain the processing control who permit to configure the processing parameter and metric threshold.
        /// </summary>
        public Control MetricControl { get; } = null;

        /// <summary>
        /// If yes, it exists a processing used to display the current live metric data.
        /// It's use to activate or deactivate the button associated to this function.
        /// </summary>
        public bool IsLiveMetricVisible { get; }

        /// <summary>
        /// Give the function assigned to the LiveMetric button displaying the metric data registered in the metric csv file. Live plotting purpose.
        /// </summary>
        public IMapsCommand LiveMetricCommand { get; }

        /// <summary>
        /// processingPlugin may be null when loading failed. Then MetricControl and
        /// LiveMetricCommand stay null, IsLiveMetricVisible stays false, and only the refresh
        /// request is subscribed.
        /// </summary>
        public TileSetIqmControlViewModel(IIQMFeature processingPlugin, IQualityMetricService metricService)
        {
            this.qualityMetricService = metricService;
            qualityMetricService.RequestRefreshLayer += MetricService_RequestRefreshLayer;
            currentIqmParameter = new IqmLayerParameters();

            // This is null when the plugin lacks the processing interface. Refresh then neither
            // pushes ProcessingData nor builds the metric view model.
            currentProcessingPlugin = processingPlugin as IIQMFeatureProcessing<double, string>;

            if (processingPlugin is IIQMFeatureGUI guiPlugin)
            {
                MetricControl = guiPlugin.IQMControl;
            }

            if (processingPlugin is IIQMLiveMetric livePlugin)
            {
                IsLiveMetricVisible = true;
                LiveMetricCommand = new MapsCommand(
                    _ => ShowLiveMetric(livePlugin),
                    _ => CanShowLiveMetric(livePlugin), nameof(LiveMetricCommand));
            }
            
            // Register the plugin event to detect when the file used for processing changing.
            // It's useful to update the IQM control information file name visibility.
            if (processingPlugin is INotifyPropertyChanged notifier)
            {
                notifier.PropertyChanged += ProcessingPlugin_PropertyChanged;
            }

            // Layer and job events are subscribed only when a plugin exists. OnDispose removes
            // them.
            if (processingPlugin != null)
            {
                layerManagerService.TileLayerReset += LayerManagerService_RefreshTileLayer;
                layerManagerService.TileLayerResized += LayerManagerService_RefreshTileLayer;
                layerManagerService.TileLayerAcquiredChanged += LayerManagerService_RefreshTileLayer;
                jobDirector.StateChanged += JobDirector_StateChanged;
                // Notifies once so that bindings read the initial state.
                RaisePropertyChanged();
            }
        }

        protected override void OnDispose(bool disposing)
        {
            if (disposing)
            {
                if (currentProcessingPlugin != null)
                {
                    layerManagerService.TileLayerReset -= LayerManagerService_RefreshTileLayer;
                    layerManagerService.TileLayerResized -= LayerManagerService_RefreshTileLayer;
                    layerManagerService.TileLayerAcquiredChanged -= LayerManagerService_RefreshTileLayer;
                    jobDirector.StateChanged -= JobDirector_StateChanged;
                    RaisePropertyChanged();
                }
                if (currentProcessingPlugin is INotifyPropertyChanged notifier)
                {
                    notifier.PropertyChanged -= ProcessingPlugin_PropertyChanged;
                }

                qualityMetricService.RequestRefreshLayer -= MetricService_RequestRefreshLayer;
            }
            base.OnDispose(disposing);
        }

        /// <summary>
        /// File existence is not observed, so RaiseCanExecuteChanged must be called whenever the
        /// result file may have appeared.
        /// </summary>
        private bool CanShowLiveMetric(IIQMLiveMetric processingPlugin)
        {
            return
                processingPlugin.CanShow &&
                !string.IsNullOrWhiteSpace(currentIqmParameter.ResultFilePath) &&
                System.IO.File.Exists(currentIqmParameter.ResultFilePath);
        }

        private void ShowLiveMetric(IIQMLiveMetric processingPlugin)
        {
            processingPlugin.Show(currentIqmParameter.ResultFilePath);
        }

        private void JobDirector_StateChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged();
        }

        private void MetricService_RequestRefreshLayer(object sender, LayerParametersEventArgs e)
        {
            Refresh(e.Layer, e.Parameters);
        }

        private void LayerManagerService_RefreshTileLayer(object sender, TileLayerEventArgs e)
        {
            // Compared by reference, so events for layers other than the one shown are ignored.
            if (e.TileLayer == currentTileLayer)
            {
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Switches the view model to another layer. When the plugin and the parameters are both
        /// non-null, tileLayer must not be null.
        /// </summary>
        public void Refresh(ITileLayer tileLayer, IqmLayerParameters parameters)
        {
            currentTileLayer = tileLayer;

            currentIqmParameter = parameters;

            if (currentProcessingPlugin != null && currentIqmParameter != null)
            {
                //For create
                if (!tileLayer.HasAcquiredTiles && string.IsNullOrWhiteSpace(currentIqmParameter.ProcessingData))
                {
                    currentIqmParameter.ProcessingData = qualityMetricService.DefaultPythonScriptPath;
                }

                currentProcessingPlugin.ProcessingData = currentIqmParameter.ProcessingData;
                // The layer's own MetricThresholdItem is wrapped, so valid threshold edits write
                // straight into the persisted parameters.
                MetricThreshold = new TilesetMetricViewModel(currentIqmParameter.MetricThreshold);

                RaisePropertyChanged();
            }
        }

        private void ProcessingPlugin_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Plugin edits are copied back only while the parameters are editable. During a job or
            // after full acquisition the stored data is kept.
            if (e.PropertyName == nameof(IIQMFeatureProcessing<double, string>.ProcessingData) && CanEditParameters)
            {
                currentIqmParameter.ProcessingData = currentProcessingPlugin.ProcessingData;
            }
            else if (e.PropertyName == nameof(IIQMLiveMetric.CanShow) ||
                     e.PropertyName == nameof(IIQMLiveMetric.CurrentScore))
            {
                LiveMetricCommand?.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// These properties have no backing fields, so every state change must raise them again for
        /// bindings to re-evaluate.
        /// </summary>
        private void RaisePropertyChanged()
        {
            OnPropertyChanged(nameof(CanEditParameters));
            OnPropertyChanged(nameof(ProcessingActive));
            OnPropertyChanged(nameof(this.CanEditProcessing));
            OnPropertyChanged(nameof(this.MetricThreshold));
            LiveMetricCommand?.RaiseCanExecuteChanged();
        }
    }
}
