// Stand-in for the Maps host SDK: its service access, logging, view model and layer data cache classes, called members only.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Maps.Plugins.Interfaces;

namespace Maps.Common.Services
{
    public static class MapsServices
    {
        public static IServiceLocator Current { get; set; }

        public static T GetService<T>() where T : class => Current.GetService<T>();

        public static IEnumerable<T> GetServices<T>() where T : class => Current.GetServices<T>();
    }
}

namespace Maps.Common.Types
{
    public static class DoubleExtensions
    {
        public static bool DoubleEqualsWithDelta(this double value, double other, double delta) => Math.Abs(value - other) < delta;
    }
}

namespace Maps.LoggingService
{
    public static class Log
    {
        public static void Info(object sender, string message) => Write("INFO", sender, message, null);

        public static void Warning(object sender, string message) => Write("WARNING", sender, message, null);

        public static void Error(object sender, string message, Exception exception = null) => Write("ERROR", sender, message, exception);

        private static void Write(string level, object sender, string message, Exception exception)
        {
            Console.Error.WriteLine($"{DateTime.Now:O} {level} {sender?.GetType().Name}: {message} {exception}");
        }
    }
}

namespace Maps.Plugins.ViewModels
{
    public abstract class ViewModelBase : INotifyPropertyChanged, IDisposable
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void Dispose()
        {
            OnDispose(true);
        }

        protected virtual void OnDispose(bool disposing) { }
    }

    public interface IMapsCommand : ICommand
    {
        void RaiseCanExecuteChanged();
    }

    public class MapsCommand : IMapsCommand
    {
        private readonly Action<object> execute;
        private readonly Func<object, bool> canExecute;

        public event EventHandler CanExecuteChanged;

        public MapsCommand(Action<object> execute, Func<object, bool> canExecute, string name)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public bool CanExecute(object parameter) => canExecute == null || canExecute(parameter);

        public void Execute(object parameter) => execute(parameter);

        /// <summary>
        /// Raises CanExecuteChanged on the UI thread, where WPF's command sources listen.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            Dispatcher dispatcher = Application.Current?.Dispatcher;
            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                dispatcher.BeginInvoke(new Action(RaiseCanExecuteChanged));
                return;
            }
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace Maps.Plugins.Views.Services.DialogFactoryService.Dialogs.Buttons
{
    public class ButtonViewModel
    {
        public ICommand Command { get; }

        public string Text { get; set; }

        public ButtonViewModel(ICommand command)
        {
            Command = command;
        }
    }
}

namespace Maps.Plugins.Services.Layers.DataCache
{
    public interface ILayerDataCache<T> where T : class
    {
        T GetOrCreateParameters(ILayer layer);
        T GetParameters(ILayer layer);
    }

    /// <summary>
    /// Keeps one data object of a plug-in for each tile layer, made on first request.
    /// </summary>
    public class TileLayerDataCache<T> : ILayerDataCache<T> where T : class, new()
    {
        private readonly Dictionary<Guid, T> data = new Dictionary<Guid, T>();

        public TileLayerDataCache(Guid pluginGuid, IServiceLocator serviceLocator) { }

        public T GetOrCreateParameters(ILayer layer)
        {
            if (!data.TryGetValue(layer.Guid, out T value))
            {
                data[layer.Guid] = value = new T();
            }
            return value;
        }

        public T GetParameters(ILayer layer)
        {
            return layer != null && data.TryGetValue(layer.Guid, out T value) ? value : null;
        }
    }
}
