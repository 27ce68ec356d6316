/*
 * Reads four appSettings values once, in the static constructor, from the configuration file at
 * this assembly's own path; an empty value leaves its property at false or null.
 */
using System;
using System.Configuration;

namespace Maps.IQM.Plugin
{
    public class IQMConfiguration
    {
        public static bool Online { get; }

        public static string DefaultPluginFolderPath { get; }

        public static string DefaultPythonScriptPath { get; }

        public static string DefaultPythonScriptFilename { get; }

        static IQMConfiguration()
        {
            var config = (AppSettingsSection)ConfigurationManager.OpenExeConfiguration(typeof(IQMConfiguration).Assembly.Location).GetSection("appSettings");

            // Each key must exist, since an absent key gives a null setting whose Value is read
            // unguarded, and Online must parse as true or false.
            if (!string.IsNullOrEmpty(config.Settings["Online"].Value))
            {
                Online = bool.Parse(config.Settings["Online"].Value);
            }

            if (!string.IsNullOrEmpty(config.Settings["DefaultPluginFolderPath"].Value))
            {
                // Paths get environment variables expanded; the filename below does not.
                DefaultPluginFolderPath = Environment.ExpandEnvironmentVariables(config.Settings["DefaultPluginFolderPath"].Value);
            }

            if (!string.IsNullOrEmpty(config.Settings["DefaultPythonScriptPath"].Value))
            {
                DefaultPythonScriptPath = Environment.ExpandEnvironmentVariables(config.Settings["DefaultPythonScriptPath"].Value);
            }

            if (!string.IsNullOrEmpty(config.Settings["DefaultPythonScriptFilename"].Value))
            {
                DefaultPythonScriptFilename = config.Settings["DefaultPythonScriptFilename"].Value;
            }
        }
    }
}
