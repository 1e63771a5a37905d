using InstalatorCore.Configuration;
using InstalatorCore.Download;
using InstalatorCore.Instal;
using Microsoft.Win32;
using NLog;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;

namespace InstalatorCore.Windows
{
    /// <summary>
    /// Lets .NET 4 programs use TLS 1.1 and 1.2 and, on Windows 7, installs the system update that
    /// WinHTTP needs for them, downloaded from the address of the settings (TlsUpdateX64 or
    /// TlsUpdateX86 of the mode). Windows Vista has no TLS 1.1 or 1.2 for them.
    /// </summary>
    public class TlsEnabler
    {
        private const string DotNetKey = @"SOFTWARE\Microsoft\.NETFramework\v4.0.30319";
        private const string SchannelKey = @"SYSTEM\CurrentControlSet\Control\SecurityProviders\SCHANNEL\Protocols\";
        private const string WinHttpKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Internet Settings\WinHttp";
        private const string PackagesKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Component Based Servicing\Packages";
        private const string TlsUpdate = "KB3140245";
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private readonly RegistryCheck _registryCheck;
        private readonly IDownloader _downloader;
        private readonly IInstallationService _installationService;
        private readonly string _updatePath = Path.Combine(Path.GetTempPath(), TlsUpdate + ".msu");

        public TlsEnabler(RegistryCheck registryCheck, IDownloader downloader, IInstallationService installationService)
        {
            _registryCheck = registryCheck;
            _downloader = downloader;
            _installationService = installationService;
            _downloader.DownloadCompleted += Downloader_DownloadCompleted;
        }

        public event EventHandler<TlsInstallationEventArgs> InstallationComplete;

        private static Version OSVersion => Environment.OSVersion.Version;

        private static bool IsWindows7 => OSVersion.Major == 6 && OSVersion.Minor == 1;

        /// <summary>
        /// Sets strong cryptography and the system's TLS versions for .NET 4 in both registry views
        /// and, on Windows 7, turns on TLS 1.1 and 1.2 for SChannel clients, off there by default.
        /// </summary>
        public void EnableTlsForDotNet4()
        {
            if (OSVersion < new Version(6, 1))
            {
                throw new NotSupportedException("TLS 1.1 i 1.2 wymagają systemu Windows 7 lub nowszego");
            }

            foreach (var view in RegistryCheck.MachineViews)
            {
                _registryCheck.SetValue(RegistryHive.LocalMachine, view, DotNetKey, "SchUseStrongCrypto", 1);
                _registryCheck.SetValue(RegistryHive.LocalMachine, view, DotNetKey, "SystemDefaultTlsVersions", 1);
            }

            if (IsWindows7)
            {
                foreach (var protocol in new[] { "TLS 1.1", "TLS 1.2" })
                {
                    _registryCheck.SetValue(RegistryHive.LocalMachine, RegistryCheck.MachineViews[0], SchannelKey + protocol + @"\Client", "DisabledByDefault", 0);
                    _registryCheck.SetValue(RegistryHive.LocalMachine, RegistryCheck.MachineViews[0], SchannelKey + protocol + @"\Client", "Enabled", 1);
                }
            }
        }

        /// <summary>
        /// Windows older than 8 no longer gets the newer root certificate authorities by itself.
        /// </summary>
        public bool CheckCAUpdateRequired()
        {
            return OSVersion < new Version(6, 2);
        }

        /// <summary>
        /// Windows 7 without the WinHTTP update.
        /// </summary>
        public bool CheckInstallationRequired()
        {
            return IsWindows7 && !_registryCheck.GetSubKeyNames(RegistryHive.LocalMachine, RegistryCheck.MachineViews[0], PackagesKey)
                .Any(p => p.StartsWith("Package_for_" + TlsUpdate, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Whether the certificate of the catalogue's server chains to a root authority that this
        /// machine trusts; true when the catalogue is not fetched over HTTPS or the server gives no
        /// certificate to judge.
        /// </summary>
        public bool CheckCertificateAuthInstalled()
        {
            if (!Uri.TryCreate(ProgramMode.GetCatalogueUrl(), UriKind.Absolute, out var uri) || uri.Scheme != Uri.UriSchemeHttps)
            {
                return true;
            }

            var trusted = true;
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(uri);
                request.Method = "HEAD";
                request.Timeout = 10000;
                request.ServerCertificateValidationCallback = (sender, certificate, chain, errors) =>
                {
                    trusted = (errors & SslPolicyErrors.RemoteCertificateChainErrors) == 0;
                    return errors == SslPolicyErrors.None;
                };
                using (request.GetResponse())
                {
                }
            }
            catch (WebException ex)
            {
                _logger.Info($"Sprawdzenie certyfikatu {uri}: {ex.Message}");
            }

            return trusted;
        }

        /// <summary>
        /// Downloads the update; once it is there, installs it and raises InstallationComplete.
        /// </summary>
        public void Install()
        {
            var url = ProgramMode.GetTlsUpdateUrl();
            if (string.IsNullOrEmpty(url))
            {
                _logger.Error("Brak adresu aktualizacji TLS w ustawieniach");
                OnInstallationComplete(InstallationStatus.Failed);
                return;
            }

            _logger.Info("Pobieranie aktualizacji TLS " + url);
            _downloader.DownloadAsync(url, _updatePath);
        }

        /// <summary>
        /// wusa ends with 3010 when the update waits for a restart and 0x240006 when it was installed
        /// already. WinHTTP then gets TLS 1.1 and 1.2 as its defaults.
        /// </summary>
        private void Downloader_DownloadCompleted(object sender, AsyncCompletedEventArgs e)
        {
            var status = InstallationStatus.Failed;
            try
            {
                if (e.Error == null && !e.Cancelled)
                {
                    var exitCode = _installationService.Install("wusa.exe", $"\"{_updatePath}\" /quiet /norestart", true, 30);
                    if (exitCode == 0 || exitCode == 3010 || exitCode == 0x240006)
                    {
                        foreach (var view in RegistryCheck.MachineViews)
                        {
                            _registryCheck.SetValue(RegistryHive.LocalMachine, view, WinHttpKey, "DefaultSecureProtocols", 0xA00);
                        }

                        status = InstallationStatus.Ok;
                    }
                }
            }
            catch (Win32Exception ex)
            {
                _logger.Error(ex, "Nie udało się zainstalować aktualizacji TLS");
            }

            OnInstallationComplete(status);
        }

        private void OnInstallationComplete(InstallationStatus status)
        {
            _logger.Info("Instalacja aktualizacji TLS: " + status);
            InstallationComplete?.Invoke(this, new TlsInstallationEventArgs(status));
        }
    }
}
