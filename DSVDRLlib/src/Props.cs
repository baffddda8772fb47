using System;
using System.Configuration;
using Seldara.LVDR.DB.LVDR_DataSetTableAdapters;

namespace Seldara.LVDR
{
    /// <summary>
    /// The appSettings of the running program's configuration file (the service's App.config):
    /// "ConnectionString" and "InstallDir" (a folder ending with a path separator). The file is read
    /// on each call, so a value set here is seen at once.
    /// </summary>
    public static class Props
    {
        public static string GetAppSettings(string key)
        {
            return Config().AppSettings.Settings[key]?.Value;
        }

        public static void SetAppSettings(string key, string value)
        {
            Configuration config = Config();
            config.AppSettings.Settings.Remove(key);
            config.AppSettings.Settings.Add(key, value);
            config.Save(ConfigurationSaveMode.Modified);
        }

        /// <summary>Makes the TableAdapters use the ConnectionString setting from now on.</summary>
        public static void SetConnectionString()
        {
            TableAdapter.ConnectionString = GetAppSettings("ConnectionString");
        }

        static Configuration Config()
        {
            return ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap
            {
                ExeConfigFilename = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile
            }, ConfigurationUserLevel.None);
        }
    }
}
