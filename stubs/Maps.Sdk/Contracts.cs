// Stand-ins for the IQMContracts interfaces of IQM processing plugins and for the PluginManager loader, called members only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;

namespace IQMContracts
{
    public interface IIQMFeature { }

    /// <summary>
    /// The control of a processing plugin, shown in the tile layer panel.
    /// </summary>
    public class IQMFeatureControl : UserControl { }

    public interface IIQMFeatureGUI
    {
        string DefaultPythonScriptPath { get; set; }
        IQMFeatureControl IQMControl { get; }
    }

    public interface IIQMFeatureProcessing<TScore, TData>
    {
        TData ProcessingData { get; set; }
        bool ReadyForProcessing { get; }
        TScore CalculateMetric(string tilePath);
    }

    public interface IIQMLiveMetric
    {
        bool CanShow { get; }
        double? CurrentScore { get; }
        void Show(string csvPath);
    }
}

namespace PluginManager
{
    public class PluginLoader
    {
        /// <summary>
        /// Loads each assembly of the folder and creates each public concrete type that is a T.
        /// </summary>
        public IEnumerable<T> LoadAllOfType<T>(string folder)
        {
            return Directory.GetFiles(folder, "*.dll")
                .Select(Assembly.LoadFrom)
                .SelectMany(assembly => assembly.GetExportedTypes())
                .Where(type => typeof(T).IsAssignableFrom(type) && !type.IsAbstract && !type.IsInterface)
                .Select(type => (T)Activator.CreateInstance(type))
                .ToList();
        }
    }
}
