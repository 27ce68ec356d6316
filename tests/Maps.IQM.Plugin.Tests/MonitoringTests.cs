using System;
using System.Collections.Generic;
using System.IO;
using Maps.Common.PerseusBase;
using Maps.Host;
using Maps.IQM.Plugin.Manager;
using Xunit;

namespace Maps.IQM.Plugin.Tests
{
    public class MonitoringTests
    {
        private readonly JoinedPlugin plugin = new JoinedPlugin();
        private readonly TileLayer otherLayer = new TileLayer { DisplayName = "Other", PluginGuid = MicroscopeDependencies.PluginIds[1] };
        private readonly IqmLayerParameters parameters;
        private readonly List<double?> scores = new List<double?>();

        /// <summary>
        /// xUnit creates a new instance for each test, so every test has its own host, project
        /// folder and score list.
        /// </summary>
        public MonitoringTests()
        {
            parameters = plugin.OpenProject(otherLayer);
            // As the panel does: IQM switched on, with the project's default script.
            parameters.Enabled = true;
            parameters.ProcessingData = plugin.Service.DefaultPythonScriptPath;
            parameters.MetricThreshold.PropertyChanged += (sender, e) => scores.Add(parameters.MetricThreshold.CurrentScore);
        }

        private string ResultFile => Path.Combine(plugin.Host.GetTilesLocation(plugin.Layer), "graf.cvs");

        [Fact]
        public void EachTileIsScoredAndALowScoreOnTheLastTileOnlyWarns()
        {
            // An earlier result file that the acquisition is expected to move into a graf_*.cvs
            // archive before writing fresh rows.
            File.WriteAllText(ResultFile, "earlier\n");

            plugin.Host.Acquire(plugin.Layer, 1, 0.9, 0);

            Assert.Equal("earlier\n", File.ReadAllText(Assert.Single(Directory.GetFiles(plugin.Host.GetTilesLocation(plugin.Layer), "graf_*.cvs"))));
            Assert.Equal(ResultFile, parameters.ResultFilePath);
            Assert.Equal(3, File.ReadAllLines(ResultFile).Length);
            // Checkerboard contrasts 1, 0.9 and 0 are expected to score as those same values after
            // rounding to one decimal, one entry per tile. Only the flat last tile yields a single
            // warning dialog.
            Assert.Equal(new double?[] { 1, 0.9, 0 }, scores.ConvertAll(score => (double?)Math.Round(score.Value, 1)));
            Assert.Equal("Image Quality Monitor", Assert.Single(plugin.Host.ShownDialogs).Title);
            Assert.True(plugin.Layer.AllTilesAreAcquired);
            Assert.Equal(JobDirectorState.Idle, plugin.Host.State);
            Assert.Null(plugin.Service.processingJob);
        }

        [Fact]
        public void ALowScoreInAJobThatCannotStopLeavesTheLaterTilesChecked()
        {
            // CurrentJobSupportsStop is false even while running, so both flat tiles must still be
            // acquired. Only one dialog is expected.
            plugin.Host.JobsSupportStop = false;

            plugin.Host.Acquire(plugin.Layer, 0, 0);

            Assert.True(plugin.Layer.AllTilesAreAcquired);
            Assert.Equal("Image Quality Monitor", Assert.Single(plugin.Host.ShownDialogs).Title);
        }

        [Fact]
        public void ALayerWithIqmOffOrWithoutItsScriptIsNotScored()
        {
            parameters.Enabled = false;
            plugin.Host.Acquire(plugin.Layer, 0);

            parameters.Enabled = true;
            // A script path that is never written, so the layer is on but has no script to run.
            parameters.ProcessingData = Path.Combine(plugin.ProjectFolder, "missing.py");
            plugin.Host.Acquire(plugin.Layer, 0);

            Assert.Empty(scores);
            Assert.False(File.Exists(ResultFile));
            Assert.Empty(plugin.Host.ShownDialogs);
        }

        [Fact]
        public void AJobOfAnotherLayerCompletingDoesNotEndTheMonitoring()
        {
            // The nested Acquire runs a whole job of otherLayer inside the first job. Its
            // JobStarted and JobCompleted are raised between the two tiles of plugin.Layer.
            plugin.Host.TileAcquisitionAcquired += (sender, e) =>
            {
                if (e.TileLayerGuid == plugin.Layer.Guid && plugin.Layer.AcquiredTiles == 1)
                {
                    plugin.Host.Acquire(otherLayer, 1);
                }
            };

            plugin.Host.Acquire(plugin.Layer, 1, 0.9);

            Assert.True(otherLayer.AllTilesAreAcquired);
            // Compared to one decimal place, so the second tile of plugin.Layer must still be
            // scored after the other job completed.
            Assert.Equal(0.9, parameters.MetricThreshold.CurrentScore.Value, 1);
            // The other layer's parameters must exist, or this line throws, and its score must
            // stay unset.
            Assert.Null(plugin.Cache.GetParameters(otherLayer).MetricThreshold.CurrentScore);
        }
    }
}
