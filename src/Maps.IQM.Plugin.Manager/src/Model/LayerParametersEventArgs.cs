/*
 * Carries a tile layer and its IQM parameters in RequestRefreshLayer events; the constructor sets
 * both, and nothing else does.
 */
using Maps.Plugins.Interfaces;

namespace Maps.IQM.Plugin.Manager
{
    public class LayerParametersEventArgs
    {
        public ITileLayer Layer { get; private set; }

        public IqmLayerParameters Parameters { get; private set; }

        public LayerParametersEventArgs(ITileLayer layer, IqmLayerParameters parameters)
        {
            Layer = layer;
            Parameters = parameters;
        }
    }
}
