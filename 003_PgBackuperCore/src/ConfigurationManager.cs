using System;
using System.IO;
using System.Xml.Serialization;

namespace PgBackuperCore
{
    /// <summary>
    /// Loads and saves the settings shared by the service and the tray, as one XML file in the
    /// machine-wide application data folder.
    /// </summary>
    public static class ConfigurationManager
    {
        public static string ConfigurationFolder =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "PostgreSqlBackupZ");

        private static string ConfigurationFilePath => Path.Combine(ConfigurationFolder, "settings.xml");

        /// <summary>
        /// Returns the saved settings, or the defaults while none are saved.
        /// </summary>
        public static BackupConfiguration LoadConfiguration()
        {
            if (!File.Exists(ConfigurationFilePath))
            {
                return new BackupConfiguration();
            }

            using (var stream = File.OpenRead(ConfigurationFilePath))
            {
                return (BackupConfiguration)new XmlSerializer(typeof(BackupConfiguration)).Deserialize(stream);
            }
        }

        public static void SaveConfiguration(BackupConfiguration configuration)
        {
            Directory.CreateDirectory(ConfigurationFolder);
            using (var stream = File.Create(ConfigurationFilePath))
            {
                new XmlSerializer(typeof(BackupConfiguration)).Serialize(stream, configuration);
            }
        }
    }
}
