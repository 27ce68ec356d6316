/*
 * Checks that the panel's low threshold writes through to the layer's metric item and rejects
 * values outside 0 to 1.
 */
using Maps.IQM.Plugin.Manager;
using Maps.IQM.Plugin.ViewModels;
using Xunit;

namespace Maps.IQM.Plugin.Tests
{
    public class TilesetMetricViewModelTests
    {
        [Fact]
        public void AThresholdFrom0To1IsKeptInTheLayersMetricAndOneOutsideIsRefused()
        {
            MetricThresholdItem metric = new IqmLayerParameters().MetricThreshold;
            var panel = new TilesetMetricViewModel(metric);
            // A new parameters object starts its threshold at 0.8.
            Assert.Equal(0.8, panel.LowThreshold);

            panel.LowThreshold = 0.5;
            Assert.Equal(0.5, metric.LowThreshold);
            // Both 1.5 and -0.1 are refused, so the metric keeps 0.5.
            panel.LowThreshold = 1.5;
            Assert.Equal(0.5, metric.LowThreshold);
            panel.LowThreshold = -0.1;
            Assert.Equal(0.5, metric.LowThreshold);
            // The upper bound 1 is inclusive and is accepted.
            panel.LowThreshold = 1;
            Assert.Equal(1, metric.LowThreshold);
        }
    }
}
