/*
 * Wraps one catalog component and one of its versions with observable download, install, selection
 * and license state, raising PropertyChanged so bound views refresh. The constructor derives the
 * newest product detail (Last), IsActive and the disk space needed once; they are not recomputed
 * later. Installation text is built by replacing placeholders in the configured command template.
 * RemoveInstallDirFromPath edits that template in place, so it must run before
 * GetInstallationCommand to have any effect. Two wrappers are equal, and hash alike, when their
 * ComponentVersion.Id matches.
 */
using InstalatorCore.Components;
using InstalatorCore.Configuration;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace Instalator.Commons
{
    public class ComponentVersionExtended : INotifyPropertyChanged, IEquatable<ComponentVersionExtended>
    {
        private int _downloadProgress;
        private bool _isInstalling;
        private bool _isInstalled;
        private bool _isInstallationFailed;
        private bool _isLicenseAccepted;
        private bool _isDownloaded;
        private bool _isDownloadFailed;
        private bool _isSelected;
        private bool _isActive;
        private bool _autoSelected;
        private bool _telemetry;

        public Component Component { get; private set; }
        public ComponentVersion ComponentVersion { get; private set; }
        public List<ProductDetails> ProductDetails { get; private set; }
        public ProductDetails Last { get; private set; }

        public int DownloadProgress
        {
            get => _downloadProgress;
            set
            {
                // Only this setter skips unchanged values, so frequent progress reports with the
                // same percentage raise no event; every other setter notifies even when the value
                // is unchanged.
                if (value != _downloadProgress)
                {
                    _downloadProgress = value;
                    OnPropertyChanged("DownloadProgress");
                }
            }
        }

        public bool IsInstalling
        {
            get => _isInstalling;
            set
            {
                _isInstalling = value;
                OnPropertyChanged("IsInstalling");
                // ShowInstalling is computed, so every setter whose field feeds it must announce
                // it too, or bound views keep a stale value.
                OnPropertyChanged("ShowInstalling");
            }
        }

        public bool IsInstalled
        {
            get => _isInstalled;
            set
            {
                _isInstalled = value;
                OnPropertyChanged("IsInstalled");
            }
        }

        public bool IsInstallationFailed
        {
            get => _isInstallationFailed;
            set
            {
                _isInstallationFailed = value;
                OnPropertyChanged("IsInstallationFailed");
                OnPropertyChanged("ShowInstalling");
            }
        }

        public bool IsLicenseAccepted
        {
            get => _isLicenseAccepted;
            set
            {
                _isLicenseAccepted = value;
                OnPropertyChanged("IsLicenseAccepted");
            }
        }

        public bool IsDownloaded
        {
            get => _isDownloaded;
            set
            {
                _isDownloaded = value;
                OnPropertyChanged("IsDownloaded");
            }
        }

        public bool IsDownloadFailed
        {
            get => _isDownloadFailed;
            set
            {
                _isDownloadFailed = value;
                OnPropertyChanged("IsDownloadFailed");
            }
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                OnPropertyChanged("IsSelected");
                OnPropertyChanged("ShowInstalling");
            }
        }

        public bool IsActive
        {
            get => _isActive;
            set
            {
                _isActive = value;
                OnPropertyChanged("IsActive");
            }
        }

        public long SpaceRequiredForInstallation { get; private set; }

        public bool ShowInstalling => IsSelected || IsDownloadFailed || IsInstalling;

        public bool AutoSelected
        {
            get => _autoSelected;
            set
            {
                _autoSelected = value;
                OnPropertyChanged("AutoSelected");
            }
        }

        public bool Telemetry
        {
            get => _telemetry;
            set
            {
                _telemetry = value;
                OnPropertyChanged("Telemetry");
            }
        }

        public ComponentVersionExtended(Component component, ComponentVersion componentVersion, IEnumerable<ProductDetails> productDetails, bool isSelected)
        {
            Component = component;
            ComponentVersion = componentVersion;
            ProductDetails = productDetails.ToList();
            // Goes through the setter, but no handler can be attached yet, so the event reaches no
            // one.
            IsSelected = isSelected;
            // Takes the detail with the highest Version, or null when the list is empty.
            Last = ProductDetails.OrderBy(p => p.Version).LastOrDefault();
            // Active when the version is not blocked and Last's DisplayVersion is not above
            // VersionNumber: "2.1" against "2.3" gives -1, so active; "2.4" gives 1, so inactive.
            // With no details, "" is compared as text and is below any non-empty version, so the
            // component is active.
            IsActive = !ComponentVersion.IsBlocked && CompareVersions(Last?.DisplayVersion ?? "", ComponentVersion.VersionNumber) <= 0;
            SpaceRequiredForInstallation = CalculateSpaceRequiredForInstallation();
        }

        public string GetInstallationPath()
        {
            // Resolves a template such as "{sourcePath}\app" against the local download path.
            return ComponentVersion.Installation.InstallationPath.Replace("{sourcePath}", ComponentVersion.Installation.LocalPath);
        }

        public ComponentVersionExtended RemoveInstallDirFromPath(string installationPath, string defaultInstallationPath)
        {
            if (installationPath == defaultInstallationPath)
            {
                // Matches only the exact text with a leading space and backslash-escaped quotes,
                // and only while the {installationPath} placeholder is still unreplaced. It
                // changes the shared ComponentVersion, so the change persists for every later
                // command built from it.
                ComponentVersion.Installation.InstallationCommand = ComponentVersion.Installation.InstallationCommand.Replace(" INSTALLDIR=\\\"{installationPath}\\\"", "");
                return this;
            }

            return this;
        }

        public string GetInstallationCommand(string installationPath, string instanceName)
        {
            var catalog = ProgramConfiguration.Instance.ReadConfiguration();
            // Loads the configuration on every call just to get DownloadPath. {adminPassword}
            // becomes the fixed marker "<ADMIN_PASSWORD>", not a real password. Path.GetTempPath
            // ends with a separator, so replacing "%temp%\" keeps exactly one backslash.
            return ComponentVersion.Installation.InstallationCommand.Replace("{sourcePath}", ComponentVersion.Installation.LocalPath)
                .Replace("{installationPath}", installationPath)
                .Replace("{adminPassword}", "<ADMIN_PASSWORD>")
                .Replace("%temp%\\", Path.GetTempPath())
                .Replace("{instanceName}", instanceName)
                .Replace("{SQLSVCACCOUNT}", GetSqlSvcAccount(instanceName))
                .Replace("{downloadDir}", catalog.DownloadPath);
        }

        private string GetSqlSvcAccount(string instanceName)
        {
            // "MSSQLSERVER" in any case gives "NT SERVICE\MSSQLSERVER"; a named instance
            // "SQLEXPRESS" gives "NT SERVICE\MSSQL$SQLEXPRESS".
            return @"NT SERVICE\MSSQL" + (@"MSSQLSERVER".Equals(instanceName, StringComparison.OrdinalIgnoreCase) ? "SERVER" : $"${instanceName}");
        }

        public string GetDismCommandFromUrlPath2()
        {
            // IndexOf == 0 means the path starts with "dism" in any letter case; Substring(5)
            // drops those four letters and the character after them, so "dism /online /x" yields
            // "/online /x".
            if (ComponentVersion.Installation.UrlPath2.IndexOf("dism", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return ComponentVersion.Installation.UrlPath2.Substring(5);
            }
            // An empty string signals that UrlPath2 holds no DISM command.
            return string.Empty;
        }

        public string GetLogFile()
        {
            if (Component.Symbol == "SQL Server")
            {
                // SQL Server setup logs under Program Files on 32- and 64-bit Windows alike; the newest of today.
                var folder = @"C:\Program Files\Microsoft SQL Server\";
                // Returns null when the folder is absent. Otherwise it keeps .cab files whose path
                // contains today's date as yyyyMMdd, and takes the alphabetically last, or null if
                // none match.
                return !Directory.Exists(folder) ? null : Directory.EnumerateFiles(folder, "*.cab", SearchOption.AllDirectories)
                        .Where(p => p.IndexOf(DateTime.Today.ToString("yyyyMMdd")) >= 0)
                        .OrderBy(p => p)
                        .LastOrDefault();
            }
            else
            {
                // For an installer at "C:\dl\setup.exe" this gives "setup.log" in the user's temp
                // folder.
                return Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(ComponentVersion.Installation.LocalPath) + ".log");
            }
        }

        /// <summary>
        /// Compares version numbers part by part, so "10.0" is above "9.0"; when either is no version
        /// number (such as an empty one) they compare as text.
        /// </summary>
        public static int CompareVersions(string a, string b)
        {
            // Version.TryParse needs at least two parts, so a single number such as "10" is
            // retried as "10.0".
            Version Parse(string s) => Version.TryParse(s, out var v) || Version.TryParse(s + ".0", out v) ? v : null;
            var va = Parse(a);
            var vb = Parse(b);
            // CompareVersions("10", "9.5") compares 10.0 with 9.5 and returns a positive value; if
            // either side fails to parse, both are compared as text ignoring case.
            return va != null && vb != null ? va.CompareTo(vb) : string.Compare(a ?? "", b ?? "", StringComparison.OrdinalIgnoreCase);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }

        public override int GetHashCode()
        {
            // Only ComponentVersion.Id varies, which keeps the hash consistent with Equals.
            return unchecked(-473479316 * -1521134295) + ComponentVersion.Id;
        }

        public bool Equals(ComponentVersionExtended other)
        {
            return other.ComponentVersion.Id == ComponentVersion.Id;
        }

        private long CalculateSpaceRequiredForInstallation()
        {
            if (string.Compare(Component.Symbol, "SQL Server", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // SQL Server always reserves a fixed 6,000,000,000, whatever its download size.
                return (long)(6 * Math.Pow(10, 9));
            }

            // Other components need their download size times 5.11, truncated: LocalSize 100 gives
            // 511.
            return (long)(ComponentVersion.Installation.LocalSize * 5.11);
        }
    }
}
