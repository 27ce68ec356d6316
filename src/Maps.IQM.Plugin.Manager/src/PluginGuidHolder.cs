/*
 * Holds the GUID identifying the IQM plugin for its cache and registration.
 */
using System;

namespace Maps.IQM.Plugin.Manager
{
    public class PluginGuidHolder
    {
        public static readonly Guid Guid = new Guid("{40C301C0-4DD0-4DA6-B672-0F6DF6C296DA}");
    }
}
