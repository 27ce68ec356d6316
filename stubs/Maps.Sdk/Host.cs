// Stand-in for the Maps host program: one object serving the host services that the IQM plug-in asks for, with plain
// tile layers, a stand-in microscope that writes PGM tiles, dialogs that answer as the host is set to, and the host's
// own acts: open a project, select a layer, acquire a tile layer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Input;
using Maps.Common.PerseusBase;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Controls;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Interfaces.Services.DialogFactoryService;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.MessageDialog;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.MessageDialog.Contents;
using Maps.Plugins.ViewModels;
using Maps.Plugins.Views.Controls.Layers;
using Maps.Plugins.Views.Services.DialogFactoryService.Dialogs.Buttons;

namespace Maps.Host
{
    public class TileLayer : ITileLayer
    {
        public Guid Guid { get; } = Guid.NewGuid();
        public Guid PluginGuid { get; set; }
        public string DisplayName { get; set; }
        public int AcquiredTiles { get; set; }

        /// <summary>
        /// The contrast of each tile still to acquire, from 0 (flat) to 1 (sharp black and white).
        /// </summary>
        public Queue<double> TilesToAcquire { get; } = new Queue<double>();

        public bool HasAcquiredTiles => AcquiredTiles > 0;
        public bool AllTilesAreAcquired => HasAcquiredTiles && TilesToAcquire.Count == 0;
        public int CountTilesToAcquire() => TilesToAcquire.Count;
    }

    public class TileLayerJob : ITileLayerJob
    {
        public Guid TileLayerGuid { get; set; }
    }

    public class MessageBoxDialog : IMessageBoxDialogViewModel<ISimpleMessageContentViewModel>
    {
        private readonly MapsHost host;

        public string Title { get; }
        public string Message { get; }
        public Result Answer { get; private set; }
        public bool IsNotAgainVisible { get; set; }
        public bool IsNotAgainChecked { get; private set; }
        public IList<ButtonViewModel> Buttons { get; } = new List<ButtonViewModel>();
        public ICommand YesCommand { get; }
        public ICommand NoCommand { get; }

        public MessageBoxDialog(MapsHost host, string title, string message)
        {
            this.host = host;
            Title = title;
            Message = message;
            Answer = host.DialogAnswer;
            YesCommand = new MapsCommand(_ => Answer = Result.Yes, null, nameof(YesCommand));
            NoCommand = new MapsCommand(_ => Answer = Result.No, null, nameof(NoCommand));
        }

        public Result ShowDialog()
        {
            Console.WriteLine($"{Title}: {Message} [{string.Join(", ", Buttons.Select(b => b.Text))}] -> {Answer}");
            IsNotAgainChecked = IsNotAgainVisible && host.DialogNotAgain;
            host.ShownDialogs.Add(this);
            return Answer;
        }
    }

    public class MapsHost : IServiceLocator, ILayersManagerService, ISelectionService, IApplicationService, IImageDataService,
        IAcquisitionJobDirector, IConfigurationProvider, IUIPopulationService, IDialogFactoryService, IMicroscopeManager
    {
        private const int TileSize = 64;
        private readonly Dictionary<Guid, string> pluginFolderNames = new Dictionary<Guid, string>();
        private List<ILayer> layers = new List<ILayer>();
        private TileLayer stoppedLayer;
        private bool stopRequested;

        public event EventHandler CurrentProjectChanged;
        public event EventHandler CurrentLayerChanged;
        // This host never resets or resizes a tile layer.
        public event EventHandler<TileLayerEventArgs> TileLayerReset { add { } remove { } }
        public event EventHandler<TileLayerEventArgs> TileLayerResized { add { } remove { } }
        public event EventHandler<TileLayerEventArgs> TileLayerAcquiredChanged;
        public event EventHandler<TileAcquisitionFinishedEventArgs> TileAcquisitionAcquired;
        public event EventHandler StateChanged;
        public event EventHandler CanStartChanged;
        public event EventHandler<JobEventArgs> JobStarted;
        public event EventHandler<JobEventArgs> JobCompleted;
        public event EventHandler<JobEventArgs> JobStopped;

        /// <summary>
        /// The open project: its folder.
        /// </summary>
        public object CurrentProject { get; private set; }
        public ILayer CurrentLayer { get; private set; }
        public List<ITileLayerMainEditControl> Controls { get; } = new List<ITileLayerMainEditControl>();

        /// <summary>
        /// The microscope: its plugin id and whether it is connected.
        /// </summary>
        public Guid PluginGuid { get; set; }
        public bool IsConnected { get; set; }

        /// <summary>
        /// What each dialog answers, and whether its "not again" box is checked.
        /// </summary>
        public Result DialogAnswer { get; set; } = Result.Yes;
        public bool DialogNotAgain { get; set; }
        public List<MessageBoxDialog> ShownDialogs { get; } = new List<MessageBoxDialog>();

        /// <summary>
        /// Whether the jobs of this host can be stopped.
        /// </summary>
        public bool JobsSupportStop { get; set; } = true;

        public JobDirectorState State { get; private set; }
        public bool CanStop => State == JobDirectorState.Running;
        public bool CurrentJobSupportsStop => JobsSupportStop && State == JobDirectorState.Running;

        public T GetService<T>() where T : class => this as T;

        public IEnumerable<T> GetServices<T>() where T : class => this is T service ? new[] { service } : new T[0];

        public void OpenProject(string folder, params ILayer[] projectLayers)
        {
            CurrentProject = folder;
            layers = projectLayers.ToList();
            CurrentProjectChanged?.Invoke(this, EventArgs.Empty);
        }

        public void Select(ILayer layer)
        {
            CurrentLayer = layer;
            CurrentLayerChanged?.Invoke(this, EventArgs.Empty);
        }

        public ILayer FindLayer(Guid guid) => layers.FirstOrDefault(layer => layer.Guid == guid);

        public IEnumerable<ILayer> GetAllLayers() => layers;

        public string GetTilesLocation(ITileLayer layer) => Directory.CreateDirectory(Path.Combine((string)CurrentProject, layer.Guid.ToString())).FullName;

        public void Register(Guid pluginGuid, string name) => pluginFolderNames[pluginGuid] = name;

        public string GetPluginProjectFolder(Guid pluginGuid) => Path.Combine((string)CurrentProject, pluginFolderNames[pluginGuid]);

        public void AddControl(ITileLayerMainEditControl control) => Controls.Add(control);

        public IMessageBoxDialogViewModel<ISimpleMessageContentViewModel> CreateSimpleMessageBoxDialog(string title, string message, ButtonPreset buttons, DialogIcon icon)
        {
            return new MessageBoxDialog(this, title, message);
        }

        /// <summary>
        /// Acquires a tile of the layer for each contrast given, and those still to acquire before them.
        /// </summary>
        public void Acquire(TileLayer layer, params double[] contrasts)
        {
            foreach (double contrast in contrasts)
            {
                layer.TilesToAcquire.Enqueue(contrast);
            }
            Run(layer);
        }

        /// <summary>
        /// Ends the running job after its current tile.
        /// </summary>
        public void Stop() => stopRequested = true;

        /// <summary>
        /// Goes on with the tiles left by the stopped job.
        /// </summary>
        public bool TryStart()
        {
            if (stoppedLayer == null) return false;
            Run(stoppedLayer);
            return true;
        }

        private void Run(TileLayer layer)
        {
            var jobEvent = new JobEventArgs { Job = new TileLayerJob { TileLayerGuid = layer.Guid } };
            stoppedLayer = null;
            stopRequested = false;
            SetState(JobDirectorState.Running);
            JobStarted?.Invoke(this, jobEvent);
            while (layer.TilesToAcquire.Count > 0 && !stopRequested)
            {
                string tilePath = WriteTile(layer, layer.TilesToAcquire.Dequeue());
                layer.AcquiredTiles++;
                TileLayerAcquiredChanged?.Invoke(this, new TileLayerEventArgs { TileLayer = layer });
                TileAcquisitionAcquired?.Invoke(this, new TileAcquisitionFinishedEventArgs { TileLayerGuid = layer.Guid, FullTileImagePath = tilePath });
            }
            SetState(JobDirectorState.Idle);
            if (stopRequested)
            {
                stoppedLayer = layer;
                JobStopped?.Invoke(this, jobEvent);
                CanStartChanged?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                JobCompleted?.Invoke(this, jobEvent);
            }
        }

        private void SetState(JobDirectorState state)
        {
            State = state;
            StateChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The stand-in microscope: an 8-bit PGM checkerboard around mid grey, with the contrast given.
        /// </summary>
        private string WriteTile(TileLayer layer, double contrast)
        {
            string tilePath = Path.Combine(GetTilesLocation(layer), $"tile_{layer.AcquiredTiles:D3}.pgm");
            var pixels = new byte[TileSize * TileSize];
            for (int i = 0; i < pixels.Length; i++)
            {
                pixels[i] = (byte)(127.5 + ((i % TileSize + i / TileSize) % 2 == 0 ? 127.5 : -127.5) * contrast);
            }
            File.WriteAllBytes(tilePath, Encoding.ASCII.GetBytes($"P5\n{TileSize} {TileSize}\n255\n").Concat(pixels).ToArray());
            return tilePath;
        }
    }
}
