using Maps.Common.Types;
using Maps.Plugins.Interfaces;
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.Serialization;

namespace Maps.IQM.Plugin.Manager
{
    /// <summary>
    /// Only [DataMember] fields are persisted. The const pattern and the event are not part of the
    /// stored state.
    /// </summary>
    [Serializable, DataContract(IsReference = true)]
    public class IqmLayerParameters : INotifyPropertyChanged
    {
        [DataMember]
        private bool enabled;

        /// <summary>
        /// Metric threshold to observe.
        /// </summary>
        [DataMember]
        private MetricThresholdItem metricThreshold;

        /// <summary>
        /// Give the python script processing arguments.
        /// </summary>
        [DataMember]
        private string processingData;

        /// <summary>
        /// Contain the csv pattern file used for processing to generate IQM file.
        /// </summary>
        [NonSerialized]
        const string csvPattern = "graf{}.cvs";

        /// <summary>
        ///It's the path of the csv extracted matching the pattern graf{}.cvs. The path is use to analyse the python IQM scoring.
        /// </summary>
        [DataMember]
        private string resultFilePath;

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// If true, the processing is active in the Processing workflow.
        /// </summary>
        public bool Enabled
        {
            get => enabled;
            set
            {
                if (enabled != value)
                {
                    enabled = value;
                    OnPropertyChanged(nameof(Enabled));
                }
            }
        }

        /// <summary>
        /// Metric target threshold an metric value calculated.
        /// From the plugin to visual.
        /// </summary>
        public MetricThresholdItem MetricThreshold
        {
            get => metricThreshold;
            set
            {
                // MetricThresholdItem does not override equality, so this is a reference
                // comparison. Assigning a different item with the same values still raises.
                if (metricThreshold != value)
                {
                    metricThreshold = value;
                    OnPropertyChanged(nameof(MetricThreshold));
                }
            }
        }

        /// <summary>
        /// String that will be used to smart launch the IQM.
        /// Get a default value from configuration.
        /// The same configuration can be found in the server data.
        /// From the visual to the plugin.
        /// </summary>
        public string ProcessingData
        {
            get => processingData;
            set
            {
                if (processingData != value)
                {
                    processingData = value;
                    OnPropertyChanged(nameof(ProcessingData));
                }
            }
        }

        /// <summary>
        /// Path of the csv file containing the score processing.
        /// Must be private since it's generated in the CreateOrUpdateResult.
        /// From the plugin to the visual.
        /// </summary>
        public string ResultFilePath
        {
            get => resultFilePath;
            private set
            {
                if (resultFilePath != value)
                {
                    resultFilePath = value;
                    OnPropertyChanged(nameof(ResultFilePath));
                }
            }
        }

        /// <summary>
        /// Every new instance starts with a 0.8 threshold. Serializers that skip constructors, as
        /// DataContractSerializer does, keep the stored metricThreshold instead.
        /// </summary>
        public IqmLayerParameters()
        {
            MetricThreshold = new MetricThresholdItem()
            {
                Name = "Image Quality Metric",
                LowThreshold = 0.8
            };
        }

        /// <summary>
        /// Renames an existing CSV result file under a timestamped name
        /// and sets the result file path.
        /// </summary>
        /// <param name="tilesLocation">File path folder</param>
        public void CreateOrUpdateResult(string tilesLocation)
        {
            // Removing "{}" from the pattern gives "graf.cvs", so the path is
            // tilesLocation\graf.cvs. A null tilesLocation makes Path.Combine throw.
            string resultFilePath = Path.Combine(tilesLocation, csvPattern.Replace("{}", ""));
            if (File.Exists(resultFilePath))
            {
                // A previous result is renamed to graf_yyyyMMdd_hhmmssfff.cvs in the same folder,
                // using UTC, so the next run can write a fresh graf.cvs.
                string dest = csvPattern.Replace("{}", DateTime.UtcNow.ToString("_yyyyMMdd_hhmmssfff"));
                File.Move(resultFilePath, Path.Combine(Path.GetDirectoryName(resultFilePath), dest));
            }
            
            // The path is set whether or not an old file existed. It names where the next result
            // is expected, not the renamed file.
            this.ResultFilePath = resultFilePath;
        }
    }
}
