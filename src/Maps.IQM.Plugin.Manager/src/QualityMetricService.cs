/*
 * Computes an image quality metric for each tile acquired during a tile-layer job on supported
 * microscope layers, and warns or pauses acquisition when the score falls below the layer's low
 * threshold. The constructor wires project and selection events, and wires the job director's
 * start, completion and stop events only when no error message was produced.
 * JobDirector_JobStarted claims one job at a time by setting processingJob and subscribing to tile
 * acquisition. JobDirector_Finished, or a failure in the tile handler, releases the job. After a
 * low score, TryStopAcquisition stops the job, and ContinueOrStopAcquisition later asks the user
 * on a new thread and may restart it, with per-layer settings and results kept in the parameters
 * cache.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using IQMContracts;
using Maps.Common.PerseusBase;
using Maps.Common.Services;
using Maps.IQM.Plugin.Interfaces;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Interfaces.Services.DialogFactoryService;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.MessageDialog;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.MessageDialog.Contents;
using Maps.Plugins.Services.Layers.DataCache;
using Maps.Plugins.Views.Services.DialogFactoryService.Dialogs.Buttons;
using Maps.LoggingService;

namespace Maps.IQM.Plugin.Manager
{
    public class QualityMetricService : IQualityMetricService
    {
        #region Private fields

        private ITileLayer currentLayer;
        /// <summary>
        /// Null when the injected feature does not implement the processing interface; in that case
        /// the constructor attaches no event handlers at all.
        /// </summary>
        private readonly IIQMFeatureProcessing<double, string> featureProcessing;
        private readonly ILayerDataCache<IqmLayerParameters> parametersCache;
        /// <summary>
        /// The job currently being monitored; while it is non-null, later JobStarted events are
        /// ignored.
        /// </summary>
        internal ITileLayerJob processingJob;
        /// <summary>
        /// Cleared when the user ticks the dialog's not-again box, and set back to true whenever a
        /// job is claimed.
        /// </summary>
        internal bool requestStopAcquisitionEnabled;
        /// <summary>
        /// Set when the user chose Continue, so that the restarted job keeps its existing result
        /// instead of creating a new one.
        /// </summary>
        internal bool continueAcquisitionRequested;
        /// <summary>
        /// Non-null while a low-score dialog is pending or shown, which keeps the tile handler from
        /// opening a second one.
        /// </summary>
        internal IMessageBoxDialogViewModel<ISimpleMessageContentViewModel> currentDialog;

        #endregion

        #region Service Locator

        /// <summary>
        /// Each property resolves its service on every access rather than caching it.
        /// </summary>
        private ILayersManagerService layersManagerService => MapsServices.GetService<ILayersManagerService>();
        private ISelectionService selectionService => MapsServices.GetService<ISelectionService>();
        private IApplicationService applicationService => MapsServices.GetService<IApplicationService>();
        private IDialogFactoryService dialogFactoryService => MapsServices.GetService<IDialogFactoryService>();
        private IImageDataService imageDataService => MapsServices.GetService<IImageDataService>();
        private IAcquisitionJobDirector jobDirector => MapsServices.GetService<IAcquisitionJobDirector>();
        private IConfigurationProvider configurationProvider => MapsServices.Current.GetService<IConfigurationProvider>();

        #endregion

        #region Public properties

        public string DefaultPythonScriptPath
        {
            // Null when the feature does not also implement IIQMFeatureGUI.
            get => (featureProcessing as IIQMFeatureGUI)?.DefaultPythonScriptPath;

            private set
            {
                var guiPlugin = featureProcessing as IIQMFeatureGUI;
                if (guiPlugin != null && guiPlugin.DefaultPythonScriptPath != value)
                {
                    guiPlugin.DefaultPythonScriptPath = value;
                }
            }
        }

        public string ErrorMessage { get; private set; }

        /// <summary>
        /// True when at least one connected microscope manager belongs to a plugin id listed in
        /// MicroscopeDependencies.PluginIds.
        /// </summary>
        public bool MicroscopeConnected => MapsServices
                                           .GetServices<IMicroscopeManager>()
                                           .FirstOrDefault(m => m.IsConnected
                                                                && MicroscopeDependencies.PluginIds.Contains(m.PluginGuid))
                                           != null;

        public ITileLayer CurrentLayer
        {
            get => currentLayer;
            set
            {
                // Assigning the same layer again raises no refresh event.
                if (currentLayer == value) return;

                if (value != null)
                {
                    currentLayer = value;
                    // Only servable layers raise RequestRefreshLayer, and their parameters are
                    // created in the cache on first selection.
                    if (featureProcessing != null && CanServe(currentLayer))
                    {
                        RequestRefreshLayer?.Invoke(this, new LayerParametersEventArgs(currentLayer, parametersCache.GetOrCreateParameters(currentLayer)));
                    }
                }
                else
                {
                    currentLayer = null;
                }
            }
        }

        public event EventHandler<LayerParametersEventArgs> RequestRefreshLayer;

        #endregion

        #region Constructor

        public QualityMetricService(IIQMFeature iqmFeature, ILayerDataCache<IqmLayerParameters> iqmParametersCache, string initializationMessage)
        {
            featureProcessing = iqmFeature as IIQMFeatureProcessing<double, string>;
            parametersCache = iqmParametersCache;

            // ErrorMessage has to be set here because the check below reads it.
            InitErrorMessage(initializationMessage);

            if (featureProcessing != null)
            {
                applicationService.CurrentProjectChanged += ApplicationService_CurrentProjectChanged;
                selectionService.CurrentLayerChanged += SelectionService_CurrentLayerChanged;

                SetupLayers();

                // With an initialization error the job handlers stay detached, so no metric is
                // ever computed, although layer and project events are still tracked.
                if (string.IsNullOrWhiteSpace(ErrorMessage))
                {
                    jobDirector.JobStarted += JobDirector_JobStarted;
                    jobDirector.JobCompleted += JobDirector_Finished;
                    jobDirector.JobStopped += JobDirector_Finished;
                }
            }
        }

        #endregion

        #region Job director lifecycle methods

        private void JobDirector_JobStarted(object sender, JobEventArgs e)
        {
            if (processingJob != null) return;
            // Only tile-layer jobs can be matched against the acquired tiles' layer.
            if (!(e.Job is ITileLayerJob job)) return;

            var layer = layersManagerService.FindLayer(job.TileLayerGuid) as ITileLayer;
            IqmLayerParameters processingParameters = parametersCache.GetParameters(layer);
            // GetParameters can return null for a layer with no cached parameters, and a disabled
            // layer is skipped as well.
            if (CanServe(layer) && processingParameters != null && processingParameters.Enabled)
            {
                featureProcessing.ProcessingData = processingParameters.ProcessingData;
                if (featureProcessing.ReadyForProcessing)
                {
                    // A restart after Continue keeps the previous result, while any other start
                    // builds or updates it from the layer's tile location.
                    if (!continueAcquisitionRequested)
                    {
                        processingParameters.CreateOrUpdateResult(layersManagerService.GetTilesLocation(layer));
                    }
                    continueAcquisitionRequested = false;
                    processingJob = job;
                    requestStopAcquisitionEnabled = true;
                    // Paired with the unsubscribe in JobDirector_Finished and in the tile
                    // handler's catch block.
                    imageDataService.TileAcquisitionAcquired += ImageDataService_TileAcquisitionAcquired;
                }
                else
                {
                    Log.Warning(this, "Cannot run metric calculation. Verify required fields are defined.");
                }
            }
        }

        internal void ImageDataService_TileAcquisitionAcquired(object sender, TileAcquisitionFinishedEventArgs e)
        {
            try
            {
                var layer = layersManagerService.FindLayer(e.TileLayerGuid) as ITileLayer;
                // Tiles belonging to any other layer are ignored.
                if (layer != null && layer.Guid == processingJob.TileLayerGuid)
                {
                    IqmLayerParameters parameters = parametersCache.GetParameters(layer);
                    parameters.MetricThreshold.CurrentScore = featureProcessing.CalculateMetric(e.FullTileImagePath);
                    // Prompts only when no dialog is pending and the user has not opted out with
                    // the not-again box.
                    if (currentDialog == null && parameters.MetricThreshold.CurrentScore < parameters.MetricThreshold.LowThreshold
                        && requestStopAcquisitionEnabled)
                    {
                        // When no tiles are left to acquire, only a warning is shown, since there
                        // is nothing left to pause.
                        TryStopAcquisition(layer.DisplayName, layer.CountTilesToAcquire() == 0);
                    }
                }
            }
            catch (Exception)
            {
                // On any failure the handler is detached and the job released so that the next job
                // can be claimed, and the exception is rethrown.
                imageDataService.TileAcquisitionAcquired -= ImageDataService_TileAcquisitionAcquired;
                processingJob = null;
                throw;
            }
        }

        private void JobDirector_Finished(object sender, JobEventArgs e)
        {
            // Events for jobs this service did not claim are ignored.
            if (e.Job != processingJob) return;
            imageDataService.TileAcquisitionAcquired -= ImageDataService_TileAcquisitionAcquired;
            processingJob = null;
        }

        #endregion

        #region Event handlers

        private void SelectionService_CurrentLayerChanged(object sender, EventArgs e)
        {
            CurrentLayer = selectionService.CurrentLayer as ITileLayer;
        }

        private void ApplicationService_CurrentProjectChanged(object sender, EventArgs e)
        {
            string defaultPythonScriptPath = Path.Combine(
                    IQMConfiguration.DefaultPythonScriptPath,
                    IQMConfiguration.DefaultPythonScriptFilename);
            try
            {
                // Each project gets its own copy of the script, copied from the default only when
                // missing, so an existing copy is left untouched.
                string iqmPluginFolder = configurationProvider.GetPluginProjectFolder(PluginGuidHolder.Guid);
                if (!Directory.Exists(iqmPluginFolder))
                {
                    Directory.CreateDirectory(iqmPluginFolder);
                }

                string filePath = Path.Combine(iqmPluginFolder, IQMConfiguration.DefaultPythonScriptFilename);
                if (!File.Exists(filePath))
                {
                    File.Copy(defaultPythonScriptPath, filePath);
                }

                DefaultPythonScriptPath = filePath;
            }
            catch (Exception)
            {
                // If the folder or the copy fails, the default path is used and the exception is
                // rethrown, which skips SetupLayers.
                DefaultPythonScriptPath = defaultPythonScriptPath;
                throw;
            }

            SetupLayers();
        }

        #endregion

        #region Support methods

        private void InitErrorMessage(string initializationMessage)
        {
            ErrorMessage = null;
            if (!string.IsNullOrEmpty(initializationMessage))
            {
                // Appending to null yields just the appended text.
                ErrorMessage += "Could not load processing plugins during initialization." + Environment.NewLine + initializationMessage;
            }
            else if (featureProcessing == null)
            {
                ErrorMessage += "No processing plugins loaded during initialization." + Environment.NewLine +
                                "Image quality monitor cannot be activated.";
            }
        }

        private void SetupLayers()
        {
            if (applicationService.CurrentProject != null)
            {
                foreach (var layer in layersManagerService.GetAllLayers())
                {
                    if (CanServe(layer))
                    {
                        // Creates parameters up front for every servable layer of the current
                        // project.
                        parametersCache.GetOrCreateParameters(layer);
                    }
                }
            }
        }

        private void TryStopAcquisition(string layerName, bool onlyWarning)
        {
            string shortMessage = "Metric has fallen below the configured threshold during " + layerName + " acquisition.";
            if (onlyWarning)
            {
                // The warning dialog is shown at once and cleared, so a later low score can show
                // it again.
                currentDialog = dialogFactoryService.CreateSimpleMessageBoxDialog("Image Quality Monitor",
                                    shortMessage, ButtonPreset.Ok, DialogIcon.Warning);
                currentDialog.ShowDialog();
                currentDialog = null;
                return;
            }

            // This dialog is only built here; ContinueOrStopAcquisition shows it after the
            // director's CanStartChanged fires.
            currentDialog = dialogFactoryService.CreateSimpleMessageBoxDialog("Acquisition paused",
                shortMessage + " " + Environment.NewLine + "Do you still want to continue acquisition ?",
                ButtonPreset.YesNo, DialogIcon.Question);
            currentDialog.IsNotAgainVisible = true;
            currentDialog.Buttons.Add(new ButtonViewModel(currentDialog.YesCommand) { Text = "Continue" });
            currentDialog.Buttons.Add(new ButtonViewModel(currentDialog.NoCommand) { Text = "Stop" });
            // If the job cannot be stopped, the dialog is dropped so that a later low score can
            // try again.
            if (jobDirector.CanStop && jobDirector.CurrentJobSupportsStop)
            {
                jobDirector.CanStartChanged += ContinueOrStopAcquisition;
                jobDirector.Stop();
            }
            else
            {
                currentDialog = null;
            }
        }

        /// <summary>
        /// Runs once per stop, because it unsubscribes itself right after starting the dialog
        /// thread.
        /// </summary>
        internal void ContinueOrStopAcquisition(object sender, EventArgs e)
        {
            RunInDifferentThread(() =>
            {
                if (currentDialog.ShowDialog() == Result.Yes)
                {
                    continueAcquisitionRequested = true;
                    jobDirector.TryStart();
                }
                else
                {
                    Log.Info(this, "Acquisition stopped due to bad image quality");
                }

                // A ticked not-again box suppresses further low-score prompts from the tile
                // handler.
                requestStopAcquisitionEnabled = !currentDialog.IsNotAgainChecked;
                currentDialog = null;
            });

            jobDirector.CanStartChanged -= ContinueOrStopAcquisition;
        }

        private void RunInDifferentThread(Action methodRun)
        {
            // Each call starts a new MTA thread, and the caller does not wait for it.
            Thread thread = new Thread(methodRun.Invoke);
            thread.SetApartmentState(ApartmentState.MTA);
            thread.Start();
        }

        public bool CanServe(ILayer layer)
        {
            // False for null and for any layer that is not a tile layer.
            return layer is ITileLayer tileLayer && MicroscopeDependencies.PluginIds.Contains(tileLayer.PluginGuid);
        }
        #endregion
    }
}
