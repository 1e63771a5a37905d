/*
 * The installer's settings, kept in one XML file beside the program: the user's choices edited in
 * the settings popup, the path of a local or UNC copy of the catalogue and, for each Mode, the
 * addresses that the installer calls. Every read goes to the file, so all screens see the values
 * last saved, and they survive a restart. The file looks like this (every element may be left out):
 *   <Settings>
 *     <DownloadPath>..</DownloadPath> <InstallationPath>..</InstallationPath> <OnlyDownloadMode>false</OnlyDownloadMode>
 *     <AllowForceSqlInstallation>false</AllowForceSqlInstallation> <AllowDownloadAll>false</AllowDownloadAll>
 *     <LocalCatalogue>catalogue.xml</LocalCatalogue>
 *     <Addresses Mode="Normal"> <Catalogue>..</Catalogue> <OnlineCheck>..</OnlineCheck> <LogApi>..</LogApi> <Token>..</Token> <FileLogApi>..</FileLogApi> </Addresses>
 *     (and, for the TLS update of Windows 7, <TlsUpdateX64>..</TlsUpdateX64> <TlsUpdateX86>..</TlsUpdateX86> in each group)
 *   </Settings>
 */
using NLog;
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace InstalatorCore.Configuration
{
    public class ProgramConfiguration
    {
        internal const string FileName = "InstalatorSettings.xml";
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private static readonly object _padlock = new object();
        private readonly string _path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileName);

        public static ProgramConfiguration Instance { get; } = new ProgramConfiguration();

        private ProgramConfiguration()
        {
        }

        public CatalogConfiguration ReadConfiguration()
        {
            var root = Load().Root;
            var defaults = DefaultConfiguration();
            return new CatalogConfiguration
            {
                DownloadPath = (string)root.Element("DownloadPath") ?? defaults.DownloadPath,
                InstallationPath = (string)root.Element("InstallationPath") ?? defaults.InstallationPath,
                OnlyDownloadMode = (bool?)root.Element("OnlyDownloadMode") ?? defaults.OnlyDownloadMode,
                AllowForceSqlInstallation = (bool?)root.Element("AllowForceSqlInstallation") ?? defaults.AllowForceSqlInstallation,
                AllowDownloadAll = (bool?)root.Element("AllowDownloadAll") ?? defaults.AllowDownloadAll
            };
        }

        public void SaveConfiguration(string downloadPath, string installationPath, bool onlyDownloadMode, bool allowForceSqlInstallation, bool allowDownloadAll)
        {
            Update(root =>
            {
                root.SetElementValue("DownloadPath", downloadPath);
                root.SetElementValue("InstallationPath", installationPath);
                root.SetElementValue("OnlyDownloadMode", onlyDownloadMode);
                root.SetElementValue("AllowForceSqlInstallation", allowForceSqlInstallation);
                root.SetElementValue("AllowDownloadAll", allowDownloadAll);
            });
        }

        /// <summary>
        /// Installers and licences go to a folder under ProgramData; products go to Program Files
        /// (x86), where their own setups put them when no folder is given.
        /// </summary>
        public static CatalogConfiguration DefaultConfiguration()
        {
            return new CatalogConfiguration
            {
                DownloadPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "RALSAVEL", "Instalator"),
                InstallationPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86)
            };
        }

        /// <summary>
        /// Forcing the SQL Server installation holds for one run only.
        /// </summary>
        public void ClearForceSqlInstallation()
        {
            Update(root => root.SetElementValue("AllowForceSqlInstallation", false));
        }

        /// <summary>
        /// The local or UNC copy of the catalogue; a relative path is taken from the program's folder.
        /// </summary>
        internal string LocalCataloguePath =>
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, (string)Load().Root.Element("LocalCatalogue") ?? "catalogue.xml");

        internal string ReadAddress(Mode mode, string name)
        {
            return (string)Load().Root.Elements("Addresses")
                .FirstOrDefault(p => string.Equals((string)p.Attribute("Mode"), mode.ToString(), StringComparison.OrdinalIgnoreCase))?
                .Element(name);
        }

        private XDocument Load()
        {
            lock (_padlock)
            {
                try
                {
                    if (File.Exists(_path))
                    {
                        return XDocument.Load(_path);
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Nie udało się odczytać ustawień " + _path);
                }

                return new XDocument(new XElement("Settings"));
            }
        }

        private void Update(Action<XElement> change)
        {
            lock (_padlock)
            {
                try
                {
                    var document = Load();
                    change(document.Root);
                    document.Save(_path);
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Nie udało się zapisać ustawień " + _path);
                }
            }
        }
    }

    public class CatalogConfiguration
    {
        public string DownloadPath { get; set; }
        public string InstallationPath { get; set; }
        public bool OnlyDownloadMode { get; set; }
        public bool AllowForceSqlInstallation { get; set; }
        public bool AllowDownloadAll { get; set; }
    }
}
