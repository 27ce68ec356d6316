// Stand-in for the Maps host SDK: the interfaces and event types that the IQM plug-in calls, called members only.
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Controls;
using Maps.Plugins.Interfaces.Services.DialogFactoryService;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.MessageDialog;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.MessageDialog.Contents;
using Maps.Plugins.Interfaces.Workflow;
using Maps.Plugins.Views.Services.DialogFactoryService.Dialogs.Buttons;

namespace Maps.Plugins.Interfaces
{
    public interface IServiceLocator
    {
        T GetService<T>() where T : class;
        IEnumerable<T> GetServices<T>() where T : class;
    }

    public interface IApplicationState { }

    public interface IPluginFactory : IServiceLocator
    {
        string DisplayName { get; }
        Version Version { get; }
        bool Active { get; }
        IApplicationState DefaultState { get; }
        Guid PluginGuid { get; }
        IList<Guid> PluginDependencies { get; }
        IList<Guid> InitializationDependencies { get; }
        void Close();
        IList<IWorkflow> GetWorkflows();
        void InitializeWorkflows(IWorkflowCreator creator);
        void Initialize(IServiceLocator serviceLocator);
    }

    public interface ILayer
    {
        Guid Guid { get; }
        Guid PluginGuid { get; }
        string DisplayName { get; }
    }

    public interface ITileLayer : ILayer
    {
        bool HasAcquiredTiles { get; }
        bool AllTilesAreAcquired { get; }
        int CountTilesToAcquire();
    }
}

namespace Maps.Plugins.Interfaces.Workflow
{
    public interface IWorkflow { }

    public interface IWorkflowCreator { }
}

namespace Maps.Plugins.Interfaces.Controls
{
    public interface ITileLayerMainEditControl
    {
        Control Control { get; }
        Guid PluginGuid { get; }
        string Header { get; }
        int RequestedPositionInUi { get; }
        string HeaderImageResourceString { get; }
        bool CanServe(ITileLayer layer);
    }
}

namespace Maps.Plugins.Views.Controls.Layers
{
    public interface IUIPopulationService
    {
        void AddControl(ITileLayerMainEditControl control);
    }
}

namespace Maps.Plugins.Interfaces.Services
{
    public class TileLayerEventArgs : EventArgs
    {
        public ITileLayer TileLayer { get; set; }
    }

    public class TileAcquisitionFinishedEventArgs : EventArgs
    {
        public Guid TileLayerGuid { get; set; }
        public string FullTileImagePath { get; set; }
    }

    public interface ILayersManagerService
    {
        ILayer FindLayer(Guid guid);
        IEnumerable<ILayer> GetAllLayers();
        string GetTilesLocation(ITileLayer layer);
        event EventHandler<TileLayerEventArgs> TileLayerReset;
        event EventHandler<TileLayerEventArgs> TileLayerResized;
        event EventHandler<TileLayerEventArgs> TileLayerAcquiredChanged;
    }

    public interface ISelectionService
    {
        ILayer CurrentLayer { get; }
        event EventHandler CurrentLayerChanged;
    }

    public interface IApplicationService
    {
        object CurrentProject { get; }
        event EventHandler CurrentProjectChanged;
    }

    public interface IImageDataService
    {
        event EventHandler<TileAcquisitionFinishedEventArgs> TileAcquisitionAcquired;
    }

    public interface IConfigurationProvider
    {
        void Register(Guid pluginGuid, string name);
        string GetPluginProjectFolder(Guid pluginGuid);
    }

    public interface IMicroscopeManager
    {
        bool IsConnected { get; }
        Guid PluginGuid { get; }
    }

    public interface ITileLayerJob
    {
        Guid TileLayerGuid { get; }
    }
}

namespace Maps.Plugins.Interfaces.Services.DialogFactoryService
{
    public enum ButtonPreset { Ok, YesNo }

    public enum DialogIcon { Warning, Question }

    public enum Result { None, Ok, Yes, No }

    public interface IDialogFactoryService
    {
        IMessageBoxDialogViewModel<ISimpleMessageContentViewModel> CreateSimpleMessageBoxDialog(string title, string message, ButtonPreset buttons, DialogIcon icon);
    }
}

namespace Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.MessageDialog.Contents
{
    public interface ISimpleMessageContentViewModel { }
}

namespace Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.MessageDialog
{
    public interface IMessageBoxDialogViewModel<TContent>
    {
        bool IsNotAgainVisible { get; set; }
        bool IsNotAgainChecked { get; }
        IList<ButtonViewModel> Buttons { get; }
        ICommand YesCommand { get; }
        ICommand NoCommand { get; }
        Result ShowDialog();
    }
}

namespace Maps.Common.PerseusBase
{
    public enum JobDirectorState { Idle, Running }

    public class JobEventArgs : EventArgs
    {
        public object Job { get; set; }
    }

    public interface IAcquisitionJobDirector
    {
        JobDirectorState State { get; }
        bool CanStop { get; }
        bool CurrentJobSupportsStop { get; }
        void Stop();
        bool TryStart();
        event EventHandler StateChanged;
        event EventHandler CanStartChanged;
        event EventHandler<JobEventArgs> JobStarted;
        event EventHandler<JobEventArgs> JobCompleted;
        event EventHandler<JobEventArgs> JobStopped;
    }
}
