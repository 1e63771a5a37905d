/*
 * Keeps one configuration string in the WPF application's Properties dictionary under
 * "ConfigurationRepository", so it lasts only while the application runs. Restore returns null
 * when nothing is saved or the stored value is not a string.
 */
using InstalatorCore.Configuration;
using System.Windows;

namespace Instalator.Commons
{
    internal class ConfigurationRepositoryRestore : IConfigurationRepositoryRestore
    {
        public string Restore()
        {
            if (Application.Current.Properties.Contains("ConfigurationRepository"))
            {
                return Application.Current.Properties["ConfigurationRepository"] as string;
            }

            return null;
        }

        public void Save(string installerConfiguration)
        {
            Application.Current.Properties["ConfigurationRepository"] = installerConfiguration;
        }
    }
}
