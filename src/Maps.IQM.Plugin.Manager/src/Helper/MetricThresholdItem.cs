/*
 * Holds one named metric with its low threshold and latest nullable score. It is serialized
 * through its DataMember fields with object references preserved. Each setter raises
 * PropertyChanged only when it actually stores a new value, and TilesetMetricViewModel wraps an
 * instance and relays its CurrentScore notifications.
 */
using Maps.Common.Types;
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Maps.IQM.Plugin.Manager
{
    [Serializable, DataContract(IsReference = true)]
    public class MetricThresholdItem : INotifyPropertyChanged
    {
        [DataMember]
        private string name;

        [DataMember]
        private double lowThreshold;

        [DataMember]
        private double? currentScore;

        /// <summary>
        /// NonSerialized on the backing field keeps subscribers out of serialized data, so a
        /// deserialized item starts with no listeners; this is why the invoke below is
        /// null-conditional.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// In case we have more than one Metric this will be used in order to distinguish between them.
        /// </summary>
        public string Name
        {
            get { return name; }
            set
            {
                if (name != value)
                {
                    name = value;
                    OnPropertyChanged(nameof(Name));
                }
            }
        }

        /// <summary>
        /// Metric target threshold.
        /// </summary>
        public double LowThreshold
        {
            get { return lowThreshold; }
            set
            {
                if (!lowThreshold.DoubleEqualsWithDelta(value, 0.01))
                {
                    lowThreshold = value;
                    OnPropertyChanged(nameof(LowThreshold));
                }
            }
        }

        /// <summary>
        /// Metric value calculated.
        /// </summary>
        public double? CurrentScore
        {
            get { return currentScore; }
            set
            {
                // A null on either side always counts as a change, so setting null over null still
                // stores and notifies; two non-null scores are compared with DoubleEqualsWithDelta
                // at 0.01.
                if (!currentScore.HasValue ||
                    !value.HasValue ||
                    !currentScore.Value.DoubleEqualsWithDelta(value.Value, 0.01))
                {
                    currentScore = value;
                    OnPropertyChanged(nameof(CurrentScore));
                }
            }
        }
    }
}
