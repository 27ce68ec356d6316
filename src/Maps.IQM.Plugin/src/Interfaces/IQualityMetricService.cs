/*
 * Contract that exposes the quality metric service's status, its layer eligibility check and its
 * layer refresh requests to consumers.
 */
using System;
using Maps.IQM.Plugin.Manager;
using Maps.Plugins.Interfaces;


namespace Maps.IQM.Plugin.Interfaces
{
    public interface IQualityMetricService
    {
        #region Properties

        bool MicroscopeConnected { get;}
        string ErrorMessage { get;}
        string DefaultPythonScriptPath { get; }

        #endregion

        #region Methods

        bool CanServe(ILayer layer);

        #endregion

        #region Events

        event EventHandler<LayerParametersEventArgs> RequestRefreshLayer;

        #endregion
    }
}
