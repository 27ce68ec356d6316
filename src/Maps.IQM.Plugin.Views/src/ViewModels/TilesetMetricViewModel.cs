/*
 * Wraps a MetricThresholdItem for editing. The low threshold lives in a local copy and is written
 * back to the item only while it lies between 0 and 1. The current score is read and written
 * straight through to the item, whose CurrentScore notifications are relayed as this view model's
 * own. IsCurrentScoreValid is re-raised whenever either side of its comparison changes.
 */
using Maps.Common.Types;
using Maps.IQM.Plugin.Manager;
using Maps.Plugins.ViewModels;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace Maps.IQM.Plugin.ViewModels
{
    public class TilesetMetricViewModel : ViewModelBase
    {
        double lowThreshold;
        const double minimum = 0;
        const double maximum = 1;

        protected MetricThresholdItem metricThresholdItem;


        public string Name
        {
            get => metricThresholdItem.Name;
        }

        public double LowThreshold
        {
            get { return lowThreshold; }
            set
            {
                if (!lowThreshold.DoubleEqualsWithDelta(value, 0.01))
                {
                    lowThreshold = value;
                    // ValidationResult.Success is null, so this is a null check. For example, 1.5
                    // fails the range check and leaves the item at its old value, while the view
                    // still shows 1.5.
                    if (ThresholdValidate(lowThreshold, new ValidationContext(this)) == ValidationResult.Success)
                    {
                        metricThresholdItem.LowThreshold = LowThreshold;
                    }
                    OnPropertyChanged(nameof(LowThreshold));
                    OnPropertyChanged(nameof(IsCurrentScoreValid));
                }
            }
        }

        public double? CurrentScore {
            get
            {
                return metricThresholdItem.CurrentScore;
            }
            internal set
            {
                if (!metricThresholdItem.CurrentScore.HasValue ||
                    !value.HasValue ||
                    !metricThresholdItem.CurrentScore.Value.DoubleEqualsWithDelta(value.Value, 0.01))
                {
                    metricThresholdItem.CurrentScore = value;
                    OnPropertyChanged(nameof(CurrentScore));
                    OnPropertyChanged(nameof(IsCurrentScoreValid));
                }
            }
        }

        /// <summary>
        /// Lifted comparison: a null score yields false, and a score of 0.85 against a threshold of
        /// 0.8 yields true. It uses the local threshold, which may be an out-of-range value the
        /// item never received.
        /// </summary>
        internal bool IsCurrentScoreValid { get => CurrentScore >= LowThreshold; }

        public TilesetMetricViewModel(MetricThresholdItem metricItem)
        {
            this.metricThresholdItem = metricItem;
            this.metricThresholdItem.PropertyChanged += MetricThresholdItem_PropertyChanged;
            // Runs after subscribing and copies the item's threshold through the setter, so it is
            // validated and written back.
            this.LowThreshold = metricThresholdItem.LowThreshold;
        }

        protected override void OnDispose(bool disposing)
        {
            if(disposing)
            {
                this.metricThresholdItem.PropertyChanged -= MetricThresholdItem_PropertyChanged;
            }
            base.OnDispose(disposing);
        }

        private void MetricThresholdItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(MetricThresholdItem.CurrentScore))
            {
                OnPropertyChanged(nameof(this.CurrentScore));
            }
        }

        public static ValidationResult ThresholdValidate(double value, ValidationContext context)
        {
            var instance = context.ObjectInstance as TilesetMetricViewModel;
            // A context whose instance is not this view model, or that has no item, passes any
            // value; otherwise both bounds are inclusive, so 0 and 1 pass.
            if (instance?.metricThresholdItem != null)
            {
                if (value > maximum || value < minimum)
                {
                    return new ValidationResult($"{instance.metricThresholdItem.Name} threshold must be between {minimum} and {maximum}.", new[] { context.MemberName });
                }
            }
            return ValidationResult.Success;
        }
    }
}
