/*
 * Installs a list of product components one after another on a background task and reports the
 * outcome through events. Install runs each uninstalled component in InstallationOrder through
 * InstallProgram and InstallItem, then runs ConfigureAfterInstallation and Cleanup, and raises
 * InstallationCompleted or InstallationFailed. Progress is derived from the IsInstalled and
 * IsInstalling flags of Components, and a timer nudges it between components. The _restartRequired
 * flag is shared by the loop, the timer and the restart check, and stops the loop after a failed
 * component. The SQL instance name used in install commands and in later configuration is chosen
 * once, in the constructor.
 */
using Instalator.Commons;
using Instalator.ViewModel.Helpers;
using InstalatorCore.Components;
using InstalatorCore.Configuration;
using InstalatorCore.Instal;
using InstalatorCore.Sql;
using InstalatorCore.Windows;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;

namespace Instalator.Model
{
    internal class ProductInstallationModel
    {
        #region consts,fields,properties

        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private readonly IInstallationService _installation;
        private readonly RestartPending _restartPending;
        private readonly ISqlConfiguration _sqlConfiguration;
        private readonly ISqlInstalledCheck _sqlCheckInstance;
        private readonly CatalogConfiguration _configuration;
        private readonly IComponentCheck _componentCheck;
        /// <summary>
        /// Created anew by each Install call and null until the first one, which Cancel has to
        /// handle.
        /// </summary>
        private CancellationTokenSource _cts;
        /// <summary>
        /// Passed to every install command and later used to find the instance to configure.
        /// </summary>
        private string _instanceName;
        /// <summary>
        /// Set by CheckRestartRequired or OnRestartRequired; while true the timer stops nudging
        /// progress and a failed component ends the install loop early.
        /// </summary>
        private bool _restartRequired;

        private int _totalProgress;
        public bool SqlServerInstalled { get; private set; }

        public event EventHandler<InstallationCompletedEventArgs> InstallationCompleted;

        public event EventHandler<InstallationFailedEventArgs> InstallationFailed;

        public event EventHandler<EventArgs> ConfigurationPhase;

        public event EventHandler<InstallationCurrentItemEventArgs> CurrentItemChanged;

        public event EventHandler<EventArgs> RestartRequired;

        public List<ComponentVersionExtended> Components
        {
            get;
            set;
        }

        /// <summary>
        /// Percentage from 0 to 100; setting it also sends the new value under the key
        /// "TotalProgress" through Mediator.
        /// </summary>
        public int TotalProgress
        {
            get
            {
                return _totalProgress;
            }

            private set
            {
                _totalProgress = value;
                Mediator.NotifyColleagues("TotalProgress", TotalProgress);
            }
        }

        /// <summary>
        /// Fires every 2000 ms on a timer thread to make progress move while a single component is
        /// being installed.
        /// </summary>
        private System.Timers.Timer progressTimer = new System.Timers.Timer(2000);
        private Random random = new Random();
        public bool Restarted { get; set; }

        #endregion consts,fields,properties

        #region Constructor

        public ProductInstallationModel()
        {
            Components = new List<ComponentVersionExtended>();
            _componentCheck = new ComponentCheck(new RegistryCheck());
            _installation = new InstallationService();
            _installation.InstallationCompleted += Installation_InstallationCompleted;
            _restartPending = new RestartPending();
            var registryCheck = new RegistryCheck();
            var firewallTool = new FirewallTool();
            _sqlConfiguration = new SqlConfiguration(firewallTool, registryCheck);
            _sqlCheckInstance = new SqlInstalledCheck(registryCheck, new SqlInstanceFactory(registryCheck), firewallTool);
            // The configuration is read once here, so later changes to the installation path are
            // not seen by this instance.
            _configuration = ProgramConfiguration.Instance.ReadConfiguration();

            // Components is still empty here, so this sets 0 and sends that value.
            TotalProgress = CalculateTotalProgress();

            // Also sets SqlServerInstalled from the instances found at startup.
            _instanceName = FindAvailableInstanceName();

            progressTimer.Elapsed += ProgressTimer_Elapsed;
            progressTimer.Start();
        }

        private void ProgressTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (Components.Count == 0 || _restartRequired)
            {
                return;
            }
            
            // Only creeps while progress is more than 10 points below one component's share, e.g.
            // with 4 components 100/4 = 25, so it grows only while TotalProgress is under 15, by 0
            // to 4 each tick.
            if ((TotalProgress + 10) < (100 / Components.Count))
            {
                TotalProgress += random.Next(5);
            }
        }

        #endregion Constructor

        #region Methods

        /// <summary>
        /// Runs when the service reports a finished installation and recomputes progress from the
        /// component flags, overwriting any timer increments.
        /// </summary>
        private void Installation_InstallationCompleted(object sender, InstallationCompletedEventArgs e)
        {
            TotalProgress = CalculateTotalProgress();
        }

        public List<string> CheckProcessesRunning()
        {
            var processesList = new List<string>();
            // Without an "OwnComponents" entry in ParametersBag nothing is checked and the result
            // is empty.
            var componentsToCheck = ParametersBag.Contains("OwnComponents") ?
                (List<ComponentVersionExtended>)ParametersBag.Get("OwnComponents") : new List<ComponentVersionExtended>();

            foreach (var component in componentsToCheck)
            {
                var processes = _componentCheck.FindRunningProcess(component.Component);

                if (processes is { Length: > 0 })
                {
                    foreach (var process in processes)
                    {
                        processesList.Add(process.ProcessName);
                    }
                }
            }

            // Several components can share a process, so names are deduplicated.
            return processesList.Distinct().ToList();
        }

        /// <summary>
        /// Sprawdź czy restart jest oczekujący
        /// </summary>
        /// <returns></returns>
        public bool CheckRestartRequired()
        {
            // Storing the result also pauses the progress timer and changes how Install reacts to
            // a failed component.
            _restartRequired = _restartPending.Check();
            return _restartRequired;
        }

        public void Install(List<ComponentVersionExtended> components)
        {
            foreach (var component in components)
            {
                _logger.Info("components "+component.ComponentVersion.VersionName);
            }
            Components = components;

            // The query is deferred, so it is evaluated inside the task when the loop first
            // enumerates it.
            var componentsToInstall = Components
                .Where(p => !p.IsInstalled)
                .OrderBy(p => p.ComponentVersion.Installation.InstallationOrder);

            _cts = new CancellationTokenSource();

            try
            {
                // The token is passed both as state, read back below, and as the task's
                // cancellation token.
                Task.Factory.StartNew(s =>
                {
                    _logger.Info("rozpoczęto proces instalacji");
                    PreInstallationProcessKill();
                    var failedInstallations = new List<ComponentVersionExtended>();
                    var cancellationToken = (CancellationToken)s;

                    // Cancellation is checked only between components, so the component in
                    // progress always runs to the end.
                    foreach (var item in componentsToInstall)
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            _logger.Info("Przerwano instalację " + item.ComponentVersion.VersionName);
                            // Returning here skips configuration, cleanup and both result events.
                            return;
                        }
                        _logger.Info("Instalowanie " + item.ComponentVersion.VersionName);
                        bool installationStatus = InstallProgram(item);

                        if (!installationStatus)
                        {
                            // A failed component does not stop the loop; the rest still install
                            // and the failures are reported together at the end.
                            failedInstallations.Add(item);
                        }

                        // A failure while a restart is pending ends the loop without configuring,
                        // cleaning up or raising a result event.
                        if (!installationStatus && _restartRequired)
                        {
                            return;
                        }
                    }

                    _logger.Info("Konfiguracja instalacji");
                    ConfigureAfterInstallation();

                    _logger.Info("Czyszczenie po instalacji");
                    Cleanup();

                    if (failedInstallations.Count == 0)
                    {
                        OnInstalationCompleted(0);
                    }
                    else
                    {
                        OnInstallationFailed(failedInstallations);
                    }
                }, _cts.Token).ContinueWith(t =>
                {
                    // An error inside the task ends the installation as failed instead of leaving it waiting.
                    _logger.Error(t.Exception, "Błąd instalacji - finalizowanie instlacji");
                    Cleanup();
                    // Every component not yet marked installed is reported, not only the one that
                    // was running.
                    OnInstallationFailed(Components.Where(p => !p.IsInstalled).ToList());
                }, TaskContinuationOptions.OnlyOnFaulted);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Błąd instalacji - finalizowanie instlacji");
                ConfigureAfterInstallation();
                Cleanup();
            }

        }

        /// <summary>
        /// Kills every process found under the update service name before installing; any error is
        /// logged and installation goes on.
        /// </summary>
        private void PreInstallationProcessKill()
        {
            try
            {
                var processes = OSHelper.CheckProcessRunning("waproupdate");
                if (processes.Any())
                {
                    _logger.Info("Zatrzymywanie usługi ralsavel update");
                    foreach (var process in processes)
                    {
                        process.Kill();
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, "Nie udało się zabić procesu ralsavel update");
            }
        }

        public void Cancel()
        {
            try
            {
                // Before the first Install _cts is null, which lands in the first catch.
                _cts.Cancel();
            }
            catch (NullReferenceException e)
            {
                _logger.Error(e, "Nie można przerwać instalaji token jest null");
            }
            catch (ObjectDisposedException e)
            {
                _logger.Error(e, "Nie można przerwać instalaji token jest disposed");
            }
        }

        /// <summary>
        /// Uruchom instalację
        /// </summary>
        /// <param name="component"></param>
        /// <returns></returns>
        private bool InstallProgram(ComponentVersionExtended component)
        {
            try
            {
                component.IsInstalling = true;
                OnCurrentItemChanged(component);
                _logger.Info("sprawdzanie folderu docelowego instalacji");
                // Falls back to Program Files (x86) when the configured directory does not exist;
                // each component then gets a subfolder named after its VersionName.
                var installationDirectory = Directory.Exists(_configuration.InstallationPath) ? _configuration.InstallationPath : Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
                var appInstallationPath = Path.Combine(installationDirectory, component.ComponentVersion.VersionName);
                var installationTool = component.GetInstallationPath();
                _logger.Info("sciezka "+installationTool);
                // The configured and default installation paths are passed in before the command
                // is built from the target folder and the chosen SQL instance name.
                var installationCommand = component
                    .RemoveInstallDirFromPath(_configuration.InstallationPath, ProgramConfiguration.DefaultConfiguration()
                    .InstallationPath)
                    .GetInstallationCommand(appInstallationPath, _instanceName);
                _logger.Info("komenda " + installationCommand);

                var success = InstallItem(component, installationTool, installationCommand);

                // Cleared and announced again so listeners see the component leave the installing
                // state.
                component.IsInstalling = false;
                OnCurrentItemChanged(component);

                return success;
            }
            catch (Exception e)
            {
                _logger.Error(e);
                // On an exception no second CurrentItemChanged is raised, but the component is
                // marked failed.
                component.IsInstalling = false;
                component.IsInstallationFailed = true;
                return false;
            }

        }

        /// <summary>
        /// Wykonaj instalację
        /// </summary>
        /// <param name="component"></param>
        /// <param name="installationTool"></param>
        /// <param name="installationCommand"></param>
        /// <returns></returns>
        private bool InstallItem(ComponentVersionExtended component, string installationTool, string installationCommand)
        {
            try
            {
                _logger.Info("Start właściwej instalacji, " + component.ComponentVersion.VersionName);
                // Only both values being empty is an error; either one alone is accepted.
                if (string.IsNullOrEmpty(installationTool) && string.IsNullOrEmpty(installationCommand))
                {
                    throw new InstallationException("Błędna ścieżka instalacji programu " + component.ComponentVersion.VersionName);
                }

                // The downloaded installer must be present on disk before anything is run.
                if (!File.Exists(component.ComponentVersion.Installation.LocalPath))
                {
                    throw new InstallationException("Nie znaleziono instalatora " + component.ComponentVersion.VersionName);
                }

                // Every InstallationException thrown below is caught at the end of this method, so
                // callers only see true or false.
                int? exitCode = _installation.Install(installationTool, installationCommand, true, 30);
                if (exitCode != null)
                {
                    switch (exitCode.Value)
                    {
                        // instalacja wymaga restartu
                        case 0:
                        // The three codes 0, 1641 and 3010 are all treated as a successful
                        // install.
                        case 1641:
                        case 3010:
                            component.IsInstalled = true;
                            _logger.Info("Zainstalowano " + component.ComponentVersion.VersionName);
                            return true;

                        // For this code the method waits until no msiexec process remains, then
                        // retries once; any result other than the three success codes fails the
                        // component.
                        case 1618:
                            // sprobuj zainstalowac po raz kolejny
                            WaitForMsiexec();
                            exitCode = _installation.Install(installationTool, installationCommand, true, 30);
                            if (exitCode.Value == 0 || exitCode.Value == 1641 || exitCode.Value == 3010)
                            {
                                component.IsInstalled= true;
                                _logger.Info("Zainstalowano " + component.ComponentVersion.VersionName);
                                return true;
                            }
                            component.IsInstallationFailed = true;
                            throw new InstallationException($"Installation return code {exitCode}");
                       
                        // -2068054016 windows installer wymaga restartu
                        case int n when (n == -2068054016 && Restarted == false):
                            component.IsInstallationFailed = true;
                            OnRestartRequired();
                            // instalacja nie zakonczona
                            return false;
                        
                        default:
                            component.IsInstallationFailed = true;
                            throw new InstallationException($"Installation return code {exitCode}");
                    }
                }
                else WaitForMsiexec();
                    return true;
            }
            catch (Exception e)
            {
                _logger.Error(e, "Błąd instalacji "+ component.ComponentVersion.VersionName);
                return false;
            }
        }

        /// <summary>
        /// Polls once a second until no msiexec process is running; after more than 60 polls it
        /// kills the first one found and starts counting again, so there is no overall time limit.
        /// </summary>
        private void WaitForMsiexec()
        {
            var counter = 0;
            while (OSHelper.CheckProcessRunning("msiexec").Length != 0)
            {
                Thread.Sleep(1000);
                counter++;
                if (counter > 60)
                {
                    _logger.Warn("Próba zabicia procesu msiexec");
                    OSHelper.CheckProcessRunning("msiexec").FirstOrDefault()?.Kill();
                    counter = 0;
                }
            }
        }

        /// <summary>
        /// Ponowne uruchomienie systemu
        /// </summary>
        /// <param name="runAtStartup"></param>
        public void Restart(bool runAtStartup)
        {
            // On the auto-run path the model state is saved first, and the machine restarts only
            // if OSHelper.AutoRunEnable returns true; otherwise nothing restarts.
            if (runAtStartup)
            {
                new InstalatorSavedState().Instance
                    .SaveConfiguration(this);

                if (OSHelper.AutoRunEnable())
                {
                    OSHelper.Restart();
                }
            }
            else
            {
                OSHelper.Restart();
            }
        }

        /// <summary>
        /// Konfigurowanie instalacji po zakończeniu właściwego procesu instalacji
        /// </summary>
        public void ConfigureAfterInstallation()
        {
            // SQL configuration runs only if a component with Symbol "SQL Server" was part of this
            // installation.
            if (Components.Any(p => p.Component.Symbol == "SQL Server"))
            {
                // Instances are queried again because the list taken at construction predates the
                // installation.
                var instances = _sqlCheckInstance.CheckSqlInstances("", new List<string>());
                SqlServerInstalled = instances.Any();
                if (SqlServerInstalled ==true)
                {
                    // Matching is a case-insensitive substring test, so the name "Ralsavel" would
                    // also match "Ralsavel2"; the first match is configured.
                    var installedSqlInstance = instances.Where(p => p.SqlInstance.InstanceName.ToLower().Contains(_instanceName.ToLower())).FirstOrDefault();
                    if (installedSqlInstance!=null)
                    {
                        // Listeners are told about the configuration phase just before the SQL
                        // instance is configured.
                        OnConfigurationPhase();
                        _sqlConfiguration.Configure(installedSqlInstance.SqlInstance.InstanceName);
                    }
                }
            }

            // A default printer is set only when there is none, using the last printer from
            // OSHelper.GetPrinters.
            if (string.IsNullOrEmpty(OSHelper.GetDefaultPrinter()))
            {
                var printers = OSHelper.GetPrinters();

                if (printers.Any())
                {
                    // set default 
                    OSHelper.SetDefaultPrinter(printers.Last());
                }
            }
        }

        public void Cleanup()
        {
            try
            {
                // Removes the media folder left by the SQL Server setup, found through its log in
                // the temp directory.
                if (Components.Any(p => p.Component.Symbol == "SQL Server"))
                {
                    var logFilePath = Path.Combine(Path.GetTempPath(), "SqlSetup.log");
                    if (File.Exists(logFilePath))
                    {
                        // The log is read as UCS-2, i.e. UTF-16.
                        var logContent = File.ReadAllText(logFilePath, Encoding.GetEncoding("UCS-2"));
                        var regex = new Regex("Media source: (\\S+)", RegexOptions.Multiline);
                        var result = regex.Match(logContent);

                        // Two groups means the whole match plus the captured path; that directory
                        // is deleted recursively with all its contents.
                        if (result.Success && result.Groups.Count == 2 && Directory.Exists(result.Groups[1].Value))
                        {
                            Directory.Delete(result.Groups[1].Value, true);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are only logged, so a failed cleanup never affects the installation
                // result.
                _logger.Error(e, "Nie udało się usunąć plików tymczasowych instaltora");
            }
        }

        /// <summary>
        /// Znajdź wolną nazwę instancji dla sql server
        /// </summary>
        /// <returns></returns>
        private string FindAvailableInstanceName()
        {
            var instances = _sqlCheckInstance.CheckSqlInstances("", new List<string>());
            SqlServerInstalled = instances.Any();
            if (SqlServerInstalled)
            {
                // Because the digits are optional, this is true for any name ending in the prefix,
                // numbered or not.
                bool isPresentNotNumbered = instances.Any(p => Regex.IsMatch(p.SqlInstance?.InstanceName ?? "", @"ralsavel(\d*)$", RegexOptions.IgnoreCase));

                // Takes the largest trailing number among matching names, treating non-matching
                // names as 0.
                int max = instances.Select(x =>
                {
                    var match = Regex.Match(x.SqlInstance?.InstanceName ?? "", @"ralsavel(\d+)$", RegexOptions.IgnoreCase);
                    return match.Success && match.Groups.Count > 1 ? match.Groups[1].Value : "0";
                })
                    .Select(x => int.TryParse(x, out int value) ? value : 0).Max();

                // Examples: no matching name gives "Ralsavel"; only "RALSAVEL" gives "Ralsavel1";
                // "Ralsavel" and "Ralsavel2" give "Ralsavel3".
                if (max == 0 && !isPresentNotNumbered)
                {
                    return "Ralsavel";
                }

                return $"Ralsavel{++max}";
            }

            // działając na wolnym komputerze nie szukamy wolnej nazwy instancji
            return "MSSQLSERVER";
        }

        /// <summary>
        /// Components being installed count as done, e.g. 1 installed and 1 installing out of 5
        /// gives 40; an empty list gives 0.
        /// </summary>
        private int CalculateTotalProgress()
        {
            int installedCount = Components.Count(p => p.IsInstalled || p.IsInstalling);
            int allCount = Components.Count;

            if (allCount > 0)
            {
                return (int)((installedCount / (double)allCount) * 100);
            }

            return 0;
        }

        #endregion Methods

        #region event

        private void OnCurrentItemChanged(ComponentVersionExtended component)
        {
            CurrentItemChanged?.Invoke(this, new InstallationCurrentItemEventArgs(component));
        }

        private void OnInstalationCompleted(int status)
        {
            InstallationCompleted?.Invoke(this, new InstallationCompletedEventArgs(status));
        }

        private void OnInstallationFailed(List<ComponentVersionExtended> failedInstallations)
        {
            // The list starts with a line break and puts each VersionName on its own line.
            var installationList = Environment.NewLine;
            List<string> logFileList = new List<string>();
            foreach (var item in failedInstallations)
            {
                installationList = installationList + item.ComponentVersion.VersionName + Environment.NewLine;
                // One log file path is collected per failed component, in the same order as the
                // names.
                var file = item.GetLogFile();
                logFileList.Add(file);
            }
            InstallationFailed?.Invoke(this, new InstallationFailedEventArgs(installationList,logFileList));
        }

        private void OnConfigurationPhase()
        {
            ConfigurationPhase?.Invoke(this, new EventArgs());
        }

        private void OnRestartRequired()
        {
            _logger.Error("Instalacja wymaga restartu komputera");
            // Setting both flags stops the progress timer, ends the install loop after this
            // failure and keeps the restart code from triggering a second restart.
            _restartRequired = true;
            Restarted = true;
            RestartRequired?.Invoke(this, new EventArgs());
        }

        #endregion event
    }
}
