/*
 * Loads the product catalogue, either from the local or UNC copy named in the settings or from the
 * catalogue address of the current mode. The download runs on WebClient, so its events come back
 * on the caller's synchronisation context (the UI thread in the installer). A downloaded catalogue
 * is handed to IConfigurationRepositoryRestore, so a reload in the same run does not download it
 * again. Relative file paths in the catalogue point into the local copy's folder, or into the
 * download folder for a downloaded one.
 */
using InstalatorCore.Catalogue.Abstract;
using InstalatorCore.Components;
using InstalatorCore.Components.DatabaseEntities.Types;
using InstalatorCore.Download;
using NLog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace InstalatorCore.Configuration
{
    public class ConfigurationRepository
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private readonly IConfigurationRepositoryRestore _restore;

        public ConfigurationRepository(IConfigurationRepositoryRestore restore)
        {
            _restore = restore;
        }

        /// <summary>
        /// True when the catalogue in use came from the local or UNC copy.
        /// </summary>
        public static bool IsLocal { get; private set; }

        /// <summary>
        /// Makes the next load ignore the local copy.
        /// </summary>
        public static bool ForceOnline { get; set; }

        public event EventHandler<ConfigurationRepositoryEventArgs> DownloadedConfiguration;

        public event EventHandler<ErrorEventArgs> Failed;

        public InstallerConfiguration InstallerConfiguration { get; private set; }

        public bool LocalAvailable()
        {
            return !ForceOnline && File.Exists(ProgramConfiguration.Instance.LocalCataloguePath);
        }

        public void LoadLocal()
        {
            var path = ProgramConfiguration.Instance.LocalCataloguePath;
            Complete(() => File.ReadAllText(path), Path.GetDirectoryName(path), true, false);
        }

        /// <summary>
        /// The callback gets the speed of the download about once a second and at its end.
        /// </summary>
        public void LoadRemote(Action<DownloadQualityEventArgs> qualityCallback)
        {
            var downloadPath = ProgramConfiguration.Instance.ReadConfiguration().DownloadPath;
            var saved = _restore.Restore();
            if (saved != null)
            {
                Complete(() => saved, downloadPath, false, false);
                return;
            }

            var client = new WebClient { Encoding = Encoding.UTF8 };
            var watch = Stopwatch.StartNew();
            var reported = TimeSpan.Zero;
            client.DownloadProgressChanged += (s, e) =>
            {
                if (watch.Elapsed - reported >= TimeSpan.FromSeconds(1))
                {
                    reported = watch.Elapsed;
                    qualityCallback?.Invoke(new DownloadQualityEventArgs(e.BytesReceived, watch.Elapsed));
                }
            };
            client.DownloadStringCompleted += (s, e) =>
            {
                client.Dispose();
                if (e.Error != null)
                {
                    OnFailed(e.Error);
                    return;
                }

                qualityCallback?.Invoke(new DownloadQualityEventArgs(Encoding.UTF8.GetByteCount(e.Result), watch.Elapsed));
                Complete(() => e.Result, downloadPath, false, true);
            };

            try
            {
                client.DownloadStringAsync(new Uri(ProgramMode.GetCatalogueUrl()));
            }
            catch (Exception ex)
            {
                client.Dispose();
                OnFailed(ex);
            }
        }

        public IEnumerable<Component> SelectAllComponents()
        {
            return InstallerConfiguration?.Component ?? Enumerable.Empty<Component>();
        }

        /// <summary>
        /// The vendor's own products that have a version to offer.
        /// </summary>
        public IEnumerable<Component> SelectOwnComponents()
        {
            return SelectAllComponents().Where(p => p.OwnProduct && p.ComponentVersion.Any());
        }

        public IEnumerable<WindowsType> SelectAllWindowsTypes()
        {
            return InstallerConfiguration?.WindowsType ?? Enumerable.Empty<WindowsType>();
        }

        private void Complete(Func<string> read, string folder, bool local, bool save)
        {
            string text;
            InstallerConfiguration configuration;
            try
            {
                text = read();
                configuration = CatalogueDocument.Read(text, folder);
            }
            catch (Exception ex)
            {
                OnFailed(ex);
                return;
            }

            if (save)
            {
                _restore.Save(text);
            }

            IsLocal = local;
            InstallerConfiguration = configuration;
            DownloadedConfiguration?.Invoke(this, new ConfigurationRepositoryEventArgs(configuration));
        }

        private void OnFailed(Exception ex)
        {
            _logger.Error(ex, "Nie udało się wczytać konfiguracji instalatora");
            Failed?.Invoke(this, new ErrorEventArgs(ex));
        }
    }

    public class ConfigurationRepositoryEventArgs : EventArgs
    {
        public ConfigurationRepositoryEventArgs(InstallerConfiguration installerConfiguration)
        {
            InstallerConfiguration = installerConfiguration;
        }

        public InstallerConfiguration InstallerConfiguration { get; }
    }

    public interface IConfigurationRepositoryRestore
    {
        string Restore();

        void Save(string installerConfiguration);
    }
}
