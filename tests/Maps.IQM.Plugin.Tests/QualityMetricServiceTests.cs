/*
 * Tests the quality metric service through a JoinedPlugin fixture. Opening a project copies the
 * default Python script into the project's IQM folder without later overwriting edits. Selecting a
 * layer raises a refresh request, and the error message tells which way plugin loading failed. The
 * microscope-connected flag depends on both the host's connection and its plugin identity.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IQMContracts;
using Maps.Host;
using Maps.IQM.Plugin.Manager;
using PluginManager;
using Xunit;

namespace Maps.IQM.Plugin.Tests
{
    public class QualityMetricServiceTests
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so every test starts with its own
        /// fixture and layer.
        /// </summary>
        private readonly JoinedPlugin plugin = new JoinedPlugin();
        /// <summary>
        /// A random PluginGuid ties this layer to no loaded plugin, so it serves as the layer that
        /// gets no parameters and no refresh.
        /// </summary>
        private readonly TileLayer otherLayer = new TileLayer { DisplayName = "Other", PluginGuid = Guid.NewGuid() };

        [Fact]
        public void OpeningAProjectCopiesTheDefaultScriptOnceAndMakesParametersForMicroscopeTileLayers()
        {
            Assert.NotNull(plugin.OpenProject(otherLayer));

            string script = Path.Combine(plugin.ProjectFolder, "IQM", IQMConfiguration.DefaultPythonScriptFilename);
            Assert.Equal(File.ReadAllText(Path.Combine(IQMConfiguration.DefaultPythonScriptPath, IQMConfiguration.DefaultPythonScriptFilename)), File.ReadAllText(script));
            Assert.Equal(script, ((IIQMFeatureGUI)plugin.Feature).DefaultPythonScriptPath);
            Assert.Equal(script, plugin.Service.DefaultPythonScriptPath);
            Assert.Null(plugin.Cache.GetParameters(otherLayer));

            File.WriteAllText(script, "edited");
            // Reopening must keep the user's edited copy, so the script is copied only when it is
            // absent.
            plugin.OpenProject();
            Assert.Equal("edited", File.ReadAllText(script));
        }

        [Fact]
        public void SelectingAMicroscopeTileLayerRequestsItsRefresh()
        {
            IqmLayerParameters parameters = plugin.OpenProject(otherLayer);
            var refreshed = new List<LayerParametersEventArgs>();
            plugin.Service.RequestRefreshLayer += (sender, e) => refreshed.Add(e);

            plugin.Host.Select(plugin.Layer);
            plugin.Host.Select(otherLayer);

            // Assert.Single proves that selecting otherLayer raised nothing and that plugin.Layer
            // raised exactly one request.
            LayerParametersEventArgs refresh = Assert.Single(refreshed);
            Assert.Same(plugin.Layer, refresh.Layer);
            // The event carries the same parameters object that OpenProject returned, not a copy.
            Assert.Same(parameters, refresh.Parameters);
        }

        [Fact]
        public void ErrorMessageTellsWhyNoProcessingPluginRuns()
        {
            // With no feature but an error text, the text is appended after the fixed prefix.
            var failed = new QualityMetricService(null, plugin.Cache, "Please verify logs.");
            Assert.StartsWith("Could not load processing plugins", failed.ErrorMessage);
            Assert.EndsWith("Please verify logs.", failed.ErrorMessage);

            // Without an error text, the message instead says that no processing plugin was
            // loaded.
            var none = new QualityMetricService(new PluginLoader().LoadAllOfType<IIQMFeature>(plugin.ProjectFolder).FirstOrDefault(), plugin.Cache, null);
            Assert.StartsWith("No processing plugins loaded", none.ErrorMessage);

            Assert.Null(plugin.Service.ErrorMessage);
        }

        [Fact]
        public void MicroscopeConnectedOnlyForAConnectedMicroscopeOfAMicroscopePlugin()
        {
            Assert.True(plugin.Service.MicroscopeConnected);
            plugin.Host.IsConnected = false;
            Assert.False(plugin.Service.MicroscopeConnected);
            plugin.Host.IsConnected = true;
            // Once the host's plugin identity no longer matches, the flag turns false even though
            // the host reports a connection.
            plugin.Host.PluginGuid = Guid.NewGuid();
            Assert.False(plugin.Service.MicroscopeConnected);
        }
    }
}
