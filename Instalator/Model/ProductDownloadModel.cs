/*
 * Downloads the installation files and license files of the chosen components one at a time, and
 * reports progress, speed and remaining time through Mediator and the outcome through events.
 * Download builds a work list from ItemsToDownload plus an optional telemetry license, deletes
 * outdated program files and all existing license files, and then enters DownloadRemaining.
 * DownloadRemaining checks every remaining item on disk, moving good files to _downloaded and
 * existing mismatching files to _failed, and then starts the first item still remaining. Each
 * finished download is renamed from its temporary name and DownloadRemaining runs again from the
 * completed handler, so the items form a chain of single downloads that ends with
 * AllItemsDownloaded once nothing remains.
 */
using InstalatorCore.Download;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using Instalator.Commons;
using System.IO;
using Instalator.ViewModel.Helpers;
using System.Windows;
using InstalatorCore.Configuration;
using InstalatorCore.Windows;
using NLog;

namespace Instalator.Model
{
    class ProductDownloadModel
    {
        #region private

        /// <summary>
        /// Shared by all instances, and used for failures that are logged and skipped so the
        /// download does not stop.
        /// </summary>
        static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Element do pobrania
        /// </summary>
        private class ItemInformation
        {
            /// <summary>
            /// Adres
            /// </summary>
            public string UrlPath { get; set; }

            /// <summary>
            /// Lokalizacja
            /// </summary>
            public string LocalPath { get; set; }

            /// <summary>
            /// Wersja
            /// </summary>
            public string Version { get; set; }

            /// <summary>
            /// Długość
            /// </summary>
            public long Length { get; set; }
            /// <summary>
            /// Hash
            /// </summary>
            public string Hash { get; set; }

            /// <summary>
            /// Program
            /// </summary>
            public ComponentVersionExtended Component { get; set; }
        }

        /// <summary>
        /// Downloader
        /// </summary>
        private IDownloader _downloader;

        /// <summary>
        /// Poprzedni pobrany procent
        /// </summary>
        private int _lastProgressPercentage;

        /// <summary>
        /// Suma przyrostu progressu wszystkich elementów do pobrania
        /// </summary>
        private int _totalProgress;

        /// <summary>
        /// Szybkość pobierania
        /// </summary>
        private long _downloadSpeed;

        /// <summary>
        /// Lista elementów do pobrania
        /// </summary>
        private List<ItemInformation> _remainingItems;

        /// <summary>
        /// Lista pobranych elementów
        /// </summary>
        private List<ItemInformation> _downloaded;

        /// <summary>
        /// Lista elementów, dla których występiły błędy
        /// </summary>
        private List<ItemInformation> _failed;

        /// <summary>
        /// Aktualnie pobierany element
        /// </summary>
        private ItemInformation _currentComponent;

        /// <summary>
        /// Suma pobranych elementów w procentach
        /// </summary>
        public int TotalProgress
        {
            get => _totalProgress;
            // Goes through the setter so that every change is also sent to Mediator colleagues
            // under the key "TotalProgress".
            set
            {
                _totalProgress = value;
                Mediator.NotifyColleagues("TotalProgress", TotalProgress);
            }
        }

        /// <summary>
        /// Carries true when nothing remains and nothing failed, and false when nothing remains but
        /// some items failed.
        /// </summary>
        public event EventHandler<ProductDownloadedEventArgs> AllItemsDownloaded;
        /// <summary>
        /// Passes on the downloader's own timeout event, with the downloader as sender.
        /// </summary>
        public event EventHandler<DownloadTimeoutEventArgs> DownloadTimeout;
        /// <summary>
        /// Raised as a pair around each on-disk check in CheckDownloaded: Running true before the
        /// check and false after it.
        /// </summary>
        public event EventHandler<DownloadVerificationEventArgs> DownloadVerification;
        /// <summary>
        /// Raised when the folder of the current item cannot be found or created, and no further
        /// item is started after it.
        /// </summary>
        public event EventHandler<DownloadPathErrorEventArgs> DownloadPathError;
        #endregion

        #region public

        /// <summary>
        /// Lista elementów do pobrania
        /// </summary>
        public List<ComponentVersionExtended> ItemsToDownload { get; set; }

        #endregion

        /// <summary>
        /// One Downloader serves every item, so its handlers read _currentComponent to tell which
        /// item an event belongs to.
        /// </summary>
        public ProductDownloadModel()
        {
            ItemsToDownload = new List<ComponentVersionExtended>();

            _remainingItems = new List<ItemInformation>();
            _downloaded = new List<ItemInformation>();
            _failed = new List<ItemInformation>();

            _downloader = new Downloader();
            _downloader.DownloadProgress += Downloader_DownloadProgress;
            _downloader.DownloadCompleted += Downloader_DownloadCompleted;
            _downloader.DownloadTimeout += Downloader_DownloadTimeout;
            _downloader.DownloadSpeed += Downloader_DownloadSpeed;
            _downloader.DownloadQuality += Downloader_DownloadQuality;
        }

        /// <summary>
        /// Passes the downloader's quality report on to Mediator unchanged.
        /// </summary>
        private void Downloader_DownloadQuality(object sender, DownloadQualityEventArgs e)
        {
            Mediator.NotifyColleagues("DownloadQuality", e);
        }

        /// <summary>
        /// Stores the latest speed so the next CalculateTotalProgress can use it for the
        /// remaining-time estimate.
        /// </summary>
        private void Downloader_DownloadSpeed(object sender, DownloadSpeedEventArgs e)
        {
            _downloadSpeed = e.Bytes;
            Mediator.NotifyColleagues("DownloadSpeed", _downloadSpeed);
        }

        /// <summary>
        /// Call this after ItemsToDownload is set. A component without both an installation URL and
        /// a local path gets no program item.
        /// </summary>
        public void Download()
        {

            // Pobranie ciągłość
            var remainingPrograms = ItemsToDownload
                .Where(p => !String.IsNullOrEmpty(p.ComponentVersion.Installation.UrlPath) && !String.IsNullOrEmpty(p.ComponentVersion.Installation.LocalPath))
                .Select(p => new ItemInformation
                {
                    UrlPath = p.ComponentVersion.Installation.UrlPath,
                    LocalPath = p.ComponentVersion.Installation.LocalPath,
                    Length = p.ComponentVersion.Installation.LocalSize,
                    Version = p.ComponentVersion.Installation.FileVersion,
                    Hash = p.ComponentVersion.Installation.Hash,
                    Component = p
                })
                .ToList();

            // Licencja ciągłość
            var remainingLicenses = ItemsToDownload
                .Where(p =>
                {
                    // A component's licenses are taken only when it has a license list and every
                    // entry has both paths, so one incomplete entry drops all licenses of that
                    // component. License items carry no component, length, version or hash.
                    var licenses = p.ComponentVersion.License;
                    return licenses != null && licenses.All(s => !String.IsNullOrEmpty(s.UrlPath) && !String.IsNullOrEmpty(s.LocalPath));
                })
                .SelectMany(p => p.ComponentVersion.License)
                .Select(p => new ItemInformation
                {
                    UrlPath = p.UrlPath,
                    LocalPath = p.LocalPath,
                })
                .ToList();

            // The telemetry license joins the license list before the merge and before
            // RemoveOldLicenses, so an existing telemetry file is also deleted and fetched again.
            AddTelemetry(remainingLicenses);

            //Konkat integralności
            _remainingItems = remainingPrograms.Concat(remainingLicenses).ToList();
            // The lists are cleared so that a repeated call to Download starts from a fresh check.
            _downloaded.Clear();
            _failed.Clear();

            // Usuń licencje stare
            RemoveOldLicenses(remainingLicenses);

            // Usuń programy w starych wersjach
            RemoveOldVersions(remainingPrograms);

            //Oblicz jaki jest wstępny progress
            CalculateTotalProgress();
            // Old files are removed before DownloadRemaining checks the disk. An outdated program
            // file or any license is then absent there, so it stays in the work list and is not
            // judged good or bad.
            DownloadRemaining();
        }

        /// <summary>
        /// Dodaje plik z licencją telemetrii do listy plików do pobrania
        /// </summary>
        /// <param name="remainingLicenses"></param>
        private void AddTelemetry(List<ItemInformation> remainingLicenses)
        {
            // GetTelemetryLocalPath runs before the try block. The catch covers only the bag
            // lookup and item creation; a failure there is logged and the telemetry license is
            // skipped.
            string localPath = TelemetryHelper.GetTelemetryLocalPath(ItemsToDownload);
            try
            {
                // Nothing is added when the bag has no "TelemetryLicense" entry or the local path
                // is empty, and the stored value is cast straight to string.
                if (ParametersBag.Contains("TelemetryLicense") && !String.IsNullOrEmpty(localPath))
                {
                    ItemInformation itemInformation = new ItemInformation
                    {
                        UrlPath = (string)ParametersBag.Get("TelemetryLicense"),
                        LocalPath = localPath
                    };

                    remainingLicenses.Add(itemInformation);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Nie udało się utworzyć ścieżki lokalnej do licencji telemetrii");
            }
        }

        /// <summary>
        /// Usuwa pliki w starej wersji
        /// </summary>
        /// <param name="remainingPrograms"></param>
        private void RemoveOldVersions(IEnumerable<ItemInformation> remainingPrograms)
        {
            // A file is deleted only when it exists and the component's Installation.Modified is
            // later than the file's last write time. For example, a file last written at 10:00
            // with Modified at 12:00 is removed, while one written at 13:00 is kept. Each failure
            // is logged and the loop goes on.
            foreach (var program in remainingPrograms)
            {
                try
                {
                    FileInfo fileInfo = new FileInfo(program.LocalPath);
                    if (fileInfo != null &&
                    fileInfo.Exists &&
                    program.Component.ComponentVersion.Installation.Modified > fileInfo.LastWriteTime)
                    {
                        fileInfo.Delete();

                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Nie udało się usunąć starej wersji programu - " + program.LocalPath);
                }
            }
        }

        /// <summary>
        /// Usuwa pliki w starej wersji
        /// </summary>
        /// <param name="remainingLicenses"></param>
        private void RemoveOldLicenses(IEnumerable<ItemInformation> remainingLicenses)
        {
            // Every existing license file is deleted whatever its age, so licenses are fetched
            // anew. If a delete fails, it is logged and the old file stays for the check.
            foreach (var license in remainingLicenses)
            {
                var fileInfo = new FileInfo(license.LocalPath);
                if (fileInfo != null && fileInfo.Exists)
                {
                    try
                    {
                        fileInfo.Delete();
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex, "Nie udało się usunąć starej licencji " + license.LocalPath);
                    }
                }
            }
        }

        /// <summary>
        /// Anuluje pobranie
        /// </summary>
        public void Cancel()
        {
            // Only the transfer in the downloader stops. The work lists are kept, and the
            // completed handler for a cancelled download does not start the next item.
            _downloader.Cancel();

            // The current component's progress goes back to 0 so the recomputed total no longer
            // counts its partial download.
            if (_currentComponent != null && _currentComponent.Component != null) _currentComponent.Component.DownloadProgress = 0;

            CalculateTotalProgress();
        }

        /// <summary>
        /// Usuwa elementy, które się nie pobrały
        /// </summary>
        public void RemoveFailed()
        {
            // Only the final LocalPath of each failed item is deleted here, not the "tmp" file of
            // a download that ended with an error.
            foreach (var item in _failed)
            {
                if (File.Exists(item.LocalPath))
                {
                    File.Delete(item.LocalPath);
                }
            }
        }

        public CatalogConfiguration GetCatalogConfiguration()
        {
            // Reads the catalog configuration through the shared ProgramConfiguration instance.
            return ProgramConfiguration.Instance.ReadConfiguration();
        }

        #region private

        /// <summary>
        /// Inicjuj pobieranie
        /// </summary>
        private void DownloadRemaining()
        {
            // The check always comes before the next download, so a file just renamed into place
            // is tested against its expected length, version and hash before the following item
            // starts.
            CheckDownloaded();
            DownloadItem();
        }

        /// <summary>
        /// Afterwards each checked item is in either _downloaded or _failed, unless its file does
        /// not exist; such items stay in _remainingItems to be downloaded.
        /// </summary>
        private void CheckDownloaded()
        {
            // Nieaktualne pliki ustaw jak do pobrania
            foreach (var item in _remainingItems)
            {
                // Listeners get a Running pair around each single check, so they can show that
                // checking is under way.
                DownloadVerification?.Invoke(this, new DownloadVerificationEventArgs { Running = true });

                var result = FileHelper.CheckFileCondition(item.LocalPath, item.Length, item.Version, item.Hash);

                DownloadVerification?.Invoke(this, new DownloadVerificationEventArgs { Running = false });

                // Plik zgodny
                if (result)
                {
                    // License items have no Component, so only their list membership records the
                    // result.
                    if (item.Component != null)
                    {
                        item.Component.DownloadProgress = 100;
                        item.Component.IsDownloaded = true;
                        item.Component.IsDownloadFailed = false;
                    }

                    _downloaded.Add(item);
                }
                // Plik niezgodny
                else if (!result && File.Exists(item.LocalPath))
                {
                    // An existing file that fails the check is not downloaded again. It goes to
                    // _failed and makes the run end with false once nothing else remains, while a
                    // file that does not exist matches neither branch and stays to be downloaded.
                    if (item.Component != null) item.Component.IsDownloadFailed = true;
                    _failed.Add(item);
                }
            }

            // Removal happens after the loop because the list cannot change while foreach walks
            // it.
            _remainingItems.RemoveAll(p => _downloaded.Contains(p));
            _remainingItems.RemoveAll(p => _failed.Contains(p));

            // Progress is recomputed after the check so components found complete on disk show 100
            // percent at once. While items remain, neither branch below raises an event.
            CalculateTotalProgress();

            // Niepobranych elementów nie ma, są elementy błędne, zgłoś błąd
            if (_remainingItems.Count == 0 && _failed.Count > 0)
            {
                // Any failed item makes the result false, even when all the others are good.
                OnAllItemsDownloaded(false);
            }
            // Niepobranych i błędnych nie ma, zakończ proces pobierania elementów i przejdź do instalacji
            else if (_remainingItems.Count == 0 && _failed.Count == 0)
            {
                OnAllItemsDownloaded(true);
            }
        }

        /// <summary>
        /// Pobierz element
        /// </summary>
        private void DownloadItem()
        {

            // The first remaining item is always the next one, so programs download first, then
            // licenses, then the telemetry license. The method returns when the list is empty,
            // which happens only after CheckDownloaded has already raised AllItemsDownloaded.
            _currentComponent = _remainingItems.FirstOrDefault();
            if (_currentComponent == null)
                return;

            // The file is written to LocalPath with "tmp" appended and moved on success, so an
            // unfinished download is never at the final path that CheckDownloaded inspects.
            if (FileHelper.DirectoryExistsOrTryCreate(_currentComponent.LocalPath))
            {
                _downloader.DownloadAsync(_currentComponent.UrlPath, _currentComponent.LocalPath + "tmp");
                _logger.Info($"Rozpoczynam pobieranie {_currentComponent.UrlPath} do {_currentComponent.LocalPath}");
            }
            else
            {
                _logger.Error("Nie uzyskano dostępu do katalogu " + _currentComponent.LocalPath);
                // After a path error no download starts, and the chain stays stopped until
                // Download is called again.
                OnDownloadPathError(_currentComponent.LocalPath);
            }
        }

        /// <summary>
        /// Zmienia nazwę pliku na docelową
        /// </summary>
        private void RenameAndSetCreatedTime()
        {
            //Ustaw czas utworzenia w aktualnym czasie
            if (_currentComponent == null)
                return;

            // The creation time is set only when the move succeeds; otherwise the item stays in
            // the work list for the next check.
            if (FileHelper.MoveRenameFile(_currentComponent.LocalPath + "tmp", _currentComponent.LocalPath))
            {
                FileHelper.SetFileCreatedTime(_currentComponent.LocalPath, DateTime.Now);
                _logger.Info("Pobrano " + (_currentComponent.Component?.ComponentVersion?.Symbol ?? _currentComponent.UrlPath));
            }
        }

        /// <summary>
        /// Obliczanie progressu
        /// </summary>
        private void CalculateTotalProgress()
        {
            long downloaded = ItemsToDownload.Where(p => p.Component != null).Sum(p => p.ComponentVersion.Installation.LocalSize * p.DownloadProgress);
            long toDownload = ItemsToDownload.Where(p => p.Component != null).Sum(p => p.ComponentVersion.Installation.LocalSize * 100);

            if (toDownload > 0)
            {
                var progress = ((double)downloaded / toDownload) * 100;
                TotalProgress = (int)progress;
            }
            else
            {
                TotalProgress = 0;
            }

            // The speed is multiplied by 100 to match the percent-weighted units. At a speed of
            // 100, (100000 - 60000) / 10000 = 4 periods of the reported speed.
            var remainingTime = CalculateRemainingTime(_downloadSpeed * 100, downloaded, toDownload);
            Mediator.NotifyColleagues("RemainingTime", remainingTime);
        }

        /// <summary>
        /// Integer division truncates, and a speed of 0 or less gives 0.
        /// </summary>
        private long CalculateRemainingTime(long downloadSpeed, long downloaded, long toDownload)
        {
            if (downloadSpeed > 0)
            {
                return (toDownload - downloaded) / downloadSpeed;
            }

            return 0;
        }
        private void OnAllItemsDownloaded(bool success)
        {
            AllItemsDownloaded?.Invoke(this, new ProductDownloadedEventArgs(success));
        }

        private void OnDownloadPathError(string path)
        {
            DownloadPathError?.Invoke(this, new DownloadPathErrorEventArgs(path));
        }

        #endregion

        #region event handlers

        /// <summary>
        /// Runs once per DownloadAsync call. For a cancelled transfer nothing is renamed and no
        /// further item starts, and failure is reported only if the work list is already empty and
        /// some items failed.
        /// </summary>
        private void Downloader_DownloadCompleted(object sender, AsyncCompletedEventArgs e)
        {
            //Jeżeli pobieranie nie jest anulowane
            if (!e.Cancelled)
            {
                // A failed download counts as a failed item, so that it is not requested again at once.
                if (e.Error != null && _currentComponent != null)
                {
                    if (_currentComponent.Component != null) _currentComponent.Component.IsDownloadFailed = true;
                    _failed.Add(_currentComponent);
                    _remainingItems.Remove(_currentComponent);
                }
                else
                {
                    // The temporary file is moved to LocalPath here, and its content is tested by
                    // the CheckDownloaded call that follows.
                    RenameAndSetCreatedTime();
                }

                // Raises AllItemsDownloaded once nothing remains.
                DownloadRemaining();
            }
            //Jeżeli pobieranie jest anulowane
            else if (_remainingItems.Count == 0 && _failed.Count > 0)
            {
                OnAllItemsDownloaded(false);
            }
        }
        /// <summary>
        /// The reported percent belongs to _currentComponent, the item that DownloadItem started
        /// last.
        /// </summary>
        private void Downloader_DownloadProgress(object sender, DownloadProgressChangedEventArgs e)
        {
            if (_currentComponent.Component != null)
            {
                _currentComponent.Component.DownloadProgress = e.ProgressPercentage;
            }

            // Totals are recomputed only when the percent rises by more than one point or falls;
            // from 10, a report of 11 is skipped and 12 triggers it. The fall case covers the next
            // item starting low, since _lastProgressPercentage is not reset between items.
            if (e.ProgressPercentage > _lastProgressPercentage + 1 || e.ProgressPercentage < _lastProgressPercentage)
            {
                _lastProgressPercentage = e.ProgressPercentage;
                CalculateTotalProgress();
            }
        }

        /// <summary>
        /// Forwarded with the original sender, and the current item stays in the work list.
        /// </summary>
        private void Downloader_DownloadTimeout(object sender, DownloadTimeoutEventArgs e)
        {
            DownloadTimeout?.Invoke(sender, e);
        }

        #endregion

    }
}
