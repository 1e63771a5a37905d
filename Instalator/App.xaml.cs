/*
 * Runs start-up: a modal error popup and exit code 6 on unsupported systems, then logging tagged
 * with a session GUID, extraction of an embedded DLL that OnExit deletes, a single-copy guard
 * through a named mutex, and then either the silent command parsed from the command line or the
 * splash screen and main window. Afterwards a background task enables TLS for .NET 4 and installs
 * updates when needed, and it reports its state through Mediator messages keyed "TlsInstallation".
 */
using InstalatorCore.Catalogue.Abstract;
using InstalatorCore.Commons;
using InstalatorCore.Components.Abstract;
using InstalatorCore.Configuration;
using InstalatorCore.Download;
using InstalatorCore.Instal;
using InstalatorCore.Windows;
using Instalator.ViewModel.Helpers;
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using NLog;
using LogLevel = NLog.LogLevel;
using Instalator.SilentMode;
using System.Runtime.InteropServices;

namespace Instalator
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Kept in a field so that the owned named mutex stays referenced for the whole process; a
        /// local variable could be collected and release the mutex early.
        /// </summary>
        private System.Threading.Mutex mutex;
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        private void ApplicationStartup(object sender, StartupEventArgs e)
        {
            if (!OSHelper.SystemCompatible())
            {
                new Window()
                {
                    Content = new Instalator.View.Popups.OkPopup()
                    {
                        Message = "Produkty RALSAVEL ERP działają tylko w systemie Windows Vista SP2, Windows 7 SP1 lub nowszym!",
                        Caption = "Instalator RALSAVEL ERP - Niewspierany system",
                        MessageType = "Error"
                    },
                    WindowStyle = WindowStyle.None,
                    SizeToContent = SizeToContent.WidthAndHeight,
                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                    ResizeMode = ResizeMode.NoResize
                }.ShowDialog();

                Application.Current.Shutdown(6);
                // Shutdown only schedules the exit, so returning here keeps the rest of startup
                // from running.
                return;
            }

            ConfigureLogging();

            // OnExit deletes the file under the same name, so the two names must change together.
            EmbeddedResourceExtractor.ExtractAndSaveResource("Instalator.ABS.RALSAVEL.SecureSQL.dll", "ABS.RALSAVEL.SecureSQL.dll");

            _logger.Info($"Uruchomiono program w wersji {Assembly.GetExecutingAssembly().GetName().Version} z parametrami {Environment.CommandLine}");

            // True only for the first copy. Only then is the forced SQL installation flag cleared,
            // so a duplicate that is shutting down leaves the flag alone.
            if (PreventDuplicateInstance())
            {
                ProgramConfiguration.Instance.ClearForceSqlInstallation();
            }
            else
            {
                // The duplicate has already asked to shut down; nothing more of start-up runs.
                return;
            }

            OSHelper.RemoveTaskFromTaskScheduler();

            if (Environment.GetCommandLineArgs().Contains("/help"))
            {
                var helpWindow = new View.Popups.Help();
                helpWindow.Show();

                return;
            }

            try
            {
                // The |= adds TLS 1.1 and 1.2 to the protocols already enabled rather than
                // replacing them. Where they are not available, the setter throws
                // NotSupportedException, which is only logged.
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            }
            catch (NotSupportedException ex)
            {
                _logger.Error(ex, "Nie udało się wymusić TLS1.2");
            }

            var silentMode = new Silent(Environment.CommandLine);
            if (silentMode.ParsingResult.Success)
            {
                _logger.Info($"Uruchomiono program w trybie silent {silentMode.ParsingResult.CommandType}");
                silentMode.Process();
            }
            else
            {
                var splashImage = new Uri("pack://application:,,,/Ralsavel_splash.png", UriKind.Absolute);
                SplashScreen splash = new SplashScreen(splashImage.LocalPath);
                splash.Show(true);

                View.MainWindow main = new View.MainWindow();
                main.Show();
            }

            // Started last on a pool thread so that registry checks, downloads and installs never
            // block the dispatcher; their outcomes reach the UI only through Mediator.
            Task.Factory.StartNew(() =>
            {
                EnableTls();
            });
        }

        private void ConfigureLogging()
        {
            // Matches case-insensitively, and the lazy group stops at the first closing brace. For
            // example, "/SESSION={abc}" yields "abc", which fails TryParse and gets a fresh GUID.
            Regex r = new Regex(@"/session={(\S*?)}", RegexOptions.IgnoreCase);
            Match m = r.Match(Environment.CommandLine);
            Guid sessionGuid;
            if (m.Success && m.Groups.Count == 2)
            {
                sessionGuid = Guid.TryParse(m.Groups[1].Value, out Guid parsedGuid)
                    ? parsedGuid
                    : Guid.NewGuid();
            }
            else
            {
                sessionGuid = Guid.NewGuid();
            }

            LogManager.Configuration = NLogConfiguration.GetLoggingConfiguration(
                ProgramMode.GetLogApiUrl(),
                ProgramMode.GetTokenUrl(),
                ProgramMode.GetFileLogApiUrl(),
                sessionGuid
            );

            _logger.Debug($"GUID {sessionGuid}");
        }

        private void EnableTls()
        {
            try
            {
                TlsEnabler te = new TlsEnabler(new RegistryCheck(), new Downloader(), new InstallationService());
                // Subscribed before any work starts so that completion is never missed; an Ok
                // status sends "restart" and any other status sends "hide".
                te.InstallationComplete += (s, e) =>
                {
                    Mediator.NotifyColleagues("TlsInstallation", e.Status == InstallationStatus.Ok ? "restart" : "hide");
                };
                te.EnableTlsForDotNet4();

                // Sends "unsupported" and stops only when all five conditions hold: the check
                // address answers, a CA update is needed, the configuration is not local, no TLS
                // installation is pending and the CA certificates are missing. An offline machine
                // goes straight to the installation check.
                if (OSHelper.CheckOnline(ProgramMode.GetOnlineCheckUrl())
                    && te.CheckCAUpdateRequired()
                    && !ConfigurationRepository.IsLocal
                    && !te.CheckInstallationRequired()
                    && !te.CheckCertificateAuthInstalled())
                {
                    Mediator.NotifyColleagues("TlsInstallation", "unsupported");
                    _logger.Error("Brak nowych CA - wymagana aktualizacja systemu");
                    return;
                }

                if (te.CheckInstallationRequired())
                {
                    Mediator.NotifyColleagues("TlsInstallation", "show");
                    te.Install();
                }
            }
            catch (NotSupportedException ex)
            {
                _logger.Error(ex, "Nie można ustawić TLS 1.1 lub 1.2");
            }
        }

        /// <summary>
        /// Returns true when this process created the named mutex; otherwise it raises the running
        /// copy's window, requests shutdown and returns false.
        /// </summary>
        private bool PreventDuplicateInstance()
        {
            string[] args = Environment.GetCommandLineArgs();
            bool isNewInstance = false;
            if (args.Length > 0)
            {
                // A restarted copy gets an argument such as "/restart1234"; removing "/restart"
                // leaves 1234, the ID of the process it waits for.
                string argId = args.FirstOrDefault(p => p.Contains("/restart"));
                if (argId != null)
                {
                    int processId;
                    bool success = int.TryParse(argId.Replace("/restart", ""), out processId);
                    if (success)
                    {
                        try
                        {
                            // The wait matters because the old process still owns the mutex
                            // created below; if that process has not exited by then, this copy is
                            // treated as a duplicate.
                            Process process = Process.GetProcessById(processId);

                            // give old process 5 seconds to exit
                            process.WaitForExit(5 * 1000);
                            process.Dispose();
                        }
                        catch (ArgumentException)
                        {
                            // error occured, probably old process was faster closing than parent,
                            // let new instance run
                        }
                        catch (Exception ex)
                        {
                            _logger.Error(ex, $"Nie udało się uruchomić nowej instancji programu - {ex.Message}");
                        }
                    }
                }
            }

            mutex = new System.Threading.Mutex(true, "{8f15b75b-275d-48ae-a3b9-372da1ab84cf}", out isNewInstance);
            if (!isNewInstance)
            {
                try
                {
                    RunningInstance.BringMainWindowToFront("Instalator");
                }
                catch (Exception)
                {

                }
                finally
                {
                    Application.Current.Shutdown();
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs on every Shutdown call, including the early exit before the DLL was extracted.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            EmbeddedResourceExtractor.DeleteResource("ABS.RALSAVEL.SecureSQL.dll");

            _logger.Info("Zamknięto program");

            base.OnExit(e);
        }

        /// <summary>
        /// Covers only exceptions raised on the UI dispatcher. Instead of the default crash, the
        /// exception is logged and the program exits with code -1000.
        /// </summary>
        private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // Prevent default unhandled exception processing
            e.Handled = true;
            _logger.Error(e.Exception, e.Exception.Message);
            Application.Current.Shutdown(-1000);
        }
    }
}
