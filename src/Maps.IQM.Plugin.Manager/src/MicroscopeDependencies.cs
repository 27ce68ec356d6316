/*
 * Lists the plugin ids that IQM initialization depends on and whose tile layers the IQM edit
 * control serves.
 */
using System;
using System.Collections.Generic;

namespace Maps.IQM.Plugin.Manager
{
    public static class MicroscopeDependencies
    {
        /// <summary>
        /// List of dependencies of microscope.
        /// </summary>
        public static IList<Guid> PluginIds
        {
            get
            {
                // Built anew on each read, so changes made by one caller reach no other.
                return new List<Guid>()
                    {
                        new Guid("{9228DB87-59FE-48DB-819E-AF92F59751F5}"),
                        new Guid("{bb3b6396-7dbc-41da-810a-32b583f4d214}")
                    };
            }
        }
    }
}
