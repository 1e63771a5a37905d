/*
 * The installer updates itself when the catalogue names a newer client version than the running
 * program's assembly version. The new program is downloaded from the catalogue's client address
 * beside the running one; the running file cannot be overwritten but can be renamed, so it becomes
 * "<program>.old" and the new file takes its name. FileSubstituted then lets the program start the
 * new file and close itself.
 */
using InstalatorCore.Configuration;
using InstalatorCore.Download;
using NLog;
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;

namespace InstalatorCore.Update
{
    public class SelfUpdate
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private readonly IDownloader _downloader;
        private readonly ConfigurationRepository _repository;

        public SelfUpdate(IDownloader downloader, ConfigurationRepository repository)
        {
            _downloader = downloader;
            _repository = repository;
            _downloader.DownloadCompleted += Downloader_DownloadCompleted;
        }

        public event EventHandler FileSubstituted;

        /// <summary>
        /// The running program's file.
        /// </summary>
        internal string ProgramPath { get; set; } = Assembly.GetEntryAssembly()?.Location;

        private string NewPath => ProgramPath + ".new";

        public bool IsNewer()
        {
            try
            {
                return Version.TryParse(_repository.InstallerConfiguration?.ClientVersion, out var version)
                    && version > AssemblyName.GetAssemblyName(ProgramPath).Version;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Nie udało się sprawdzić wersji instalatora");
                return false;
            }
        }

        public void Update()
        {
            var url = _repository.InstallerConfiguration?.ClientUrlPath;
            try
            {
                _logger.Info($"Pobieranie nowej wersji instalatora {url}");
                _downloader.DownloadAsync(url, NewPath);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Nie udało się rozpocząć pobierania nowej wersji instalatora " + url);
            }
        }

        private void Downloader_DownloadCompleted(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                if (e.Cancelled || e.Error != null)
                {
                    File.Delete(NewPath);
                    return;
                }

                var old = ProgramPath + ".old";
                File.Delete(old);
                File.Move(ProgramPath, old);
                File.Move(NewPath, ProgramPath);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Nie udało się podmienić pliku instalatora");
                return;
            }

            _logger.Info("Podmieniono plik instalatora");
            FileSubstituted?.Invoke(this, EventArgs.Empty);
        }
    }
}
