/*
 * Loads the installer configuration, from a local copy when one exists and otherwise from the
 * network, and turns it into the lists and choices the product selection screen works with. When
 * the repository raises DownloadedConfiguration, the handler builds the own-component list, picks
 * an installed SQL Server instance, chooses the newest installable SQL Server package and the demo
 * package, and reads program flags before raising LoadComplete. The public methods
 * FindRequiredComponents, FindUnsupportedModules and GetUpdateVersionNumber read that loaded
 * state, so they are meant to run after LoadComplete. Status changes reach the rest of the UI
 * through Mediator notifications and ParametersBag entries.
 */
using Instalator.Commons;
using Instalator.ViewModel.Helpers;
using InstalatorCore.Components;
using InstalatorCore.Components.DatabaseEntities.Types;
using InstalatorCore.Configuration;
using InstalatorCore.Download;
using InstalatorCore.Extensions;
using InstalatorCore.Sql;
using InstalatorCore.Update;
using InstalatorCore.Windows;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace Instalator.Model
{
    internal class ProductSelectionModel
    {
        private ConfigurationRepository _configurationRepository;
        /// <summary>
        /// One RegistryCheck instance is created in the constructor and shared by the SQL instance
        /// factory, the component check and the SQL installed check.
        /// </summary>
        private RegistryCheck _registryCheck;
        private FirewallTool _firewallTool;
        private SqlInstanceFactory _sqlInstanceFactory;
        private InstalatorCore.Components.IComponentCheck _componentCheck;
        private ISqlInstalledCheck _sqlInstalledCheck;
        private SelfUpdate _selfUpdate;
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public event EventHandler LoadComplete;

        public event EventHandler<ErrorEventArgs> ConfigurationDownloadFailed;

        public List<Component> AllComponents { get; set; }
        public List<ComponentVersionExtended> OwnComponents { get; set; }
        public List<ComponentVersionExtended> SelectedComponents { get; set; }
        public List<ComponentVersionExtended> RequiredComponents { get; set; }
        /// <summary>
        /// Filled only by CheckInstances, and only when no found instance has an acceptable status.
        /// </summary>
        public List<SqlInstanceStatus> IncorrectInstances { get; set; } = new List<SqlInstanceStatus>();
        public SqlInstance SqlInstanceInstalled { get; set; }
        public ComponentVersionExtended SqlServer { get; set; }             //SqlServer to file for install. Do not confuse it with installed SQL Server!
        public ComponentVersionExtended RalsavelDemo { get; set; }             //RalsavelDemo NOT obligatory! Use null check!

        /// <summary>
        /// Both flags stay false until the downloaded-configuration handler reads the program
        /// configuration.
        /// </summary>
        public bool AllowForceSqlInstallation { get; private set; }
        public bool AllowDownloadAll { get; private set; }

        /// <summary>
        /// The lists start empty rather than null, so callers reading them before the configuration
        /// loads get empty lists. SelfUpdate receives the same repository, so it compares against
        /// the same configuration this model loads.
        /// </summary>
        public ProductSelectionModel()
        {
            _registryCheck = new RegistryCheck();
            _firewallTool = new FirewallTool();
            _sqlInstanceFactory = new SqlInstanceFactory(_registryCheck);
            _configurationRepository = new ConfigurationRepository(new ConfigurationRepositoryRestore());
            _configurationRepository.DownloadedConfiguration += _configurationRepository_DownloadedConfiguration;
            _configurationRepository.Failed += _configurationRepository_Failed;
            _componentCheck = new ComponentCheck(_registryCheck);
            _sqlInstalledCheck = new SqlInstalledCheck(_registryCheck, _sqlInstanceFactory, _firewallTool);
            _selfUpdate = new SelfUpdate(new Downloader(), _configurationRepository);
            _selfUpdate.FileSubstituted += SelfUpdate_FileSubstituted;

            AllComponents = new List<Component>();
            OwnComponents = new List<ComponentVersionExtended>();
            SelectedComponents = new List<ComponentVersionExtended>();
            RequiredComponents = new List<ComponentVersionExtended>();
        }

        /// <summary>
        /// A local configuration always wins: the online check runs only when none is available.
        /// With no internet the failure event is raised directly with a WebException rather than
        /// through the repository's Failed event, so subscribers handle both cases the same way.
        /// </summary>
        public void GetConfiguration()
        {
            if (_configurationRepository.LocalAvailable())
            {
                _configurationRepository.LoadLocal();
                Mediator.NotifyColleagues("NoInternetAccess", false);
                Mediator.NotifyColleagues("OnlineStatus", false);
                _logger.Info("Załadowano lokalną konfigurację");
            }
            else
            {
                if (OSHelper.CheckOnline(ProgramMode.GetOnlineCheckUrl()))
                {
                    // The callback forwards each download quality value reported by the repository
                    // to the "DownloadQuality" notification.
                    _configurationRepository.LoadRemote(quality =>
                    {
                        Mediator.NotifyColleagues("DownloadQuality", quality);
                    });
                    Mediator.NotifyColleagues("NoInternetAccess", false);
                    Mediator.NotifyColleagues("OnlineStatus", true);
                    _logger.Info("Ładowanie zdalnej konfiguracji");                
                }
                else
                {
                    Mediator.NotifyColleagues("NoInternetAccess", true);
                    Mediator.NotifyColleagues("OnlineStatus", false);
                    _logger.Info("Brak internetu");                
                    OnConfigurationDownloadFailed(this, new ErrorEventArgs(new System.Net.WebException("Brak internetu")));
                }
            }
        }

        /// <summary>
        /// Order matters: GetComponents fills AllComponents, which FindSqlServerForInstallation and
        /// GetRalsavelDemo read, and GetRalsavelDemo returns early unless
        /// FindSqlServerForInstallation has set SqlServer.
        /// </summary>
        private void _configurationRepository_DownloadedConfiguration(object sender, ConfigurationRepositoryEventArgs e)
        {
            GetComponents();
            GetGlobalMessages();
            CheckInstances();
            FindSqlServerForInstallation();
            GetRalsavelDemo();

            ParametersBag.AddOrUpdate("TelemetryLicense", e.InstallerConfiguration.TelemetryPath);

            // Unsubscribing makes the handler run at most once per model, so later
            // DownloadedConfiguration events do not rebuild the lists or append to
            // IncorrectInstances again.
            _configurationRepository.DownloadedConfiguration -= _configurationRepository_DownloadedConfiguration;

            var configuration = ProgramConfiguration.Instance.ReadConfiguration();
            AllowForceSqlInstallation = configuration.AllowForceSqlInstallation;
            // Download-all needs both flags: with AllowDownloadAll true but OnlyDownloadMode false
            // the result is false.
            AllowDownloadAll = configuration.AllowDownloadAll && configuration.OnlyDownloadMode;

            // Raised only after every property above is set, so LoadComplete subscribers see the
            // finished state.
            LoadComplete?.Invoke(this, new EventArgs());
            Mediator.NotifyColleagues("OnlyDownloadMode", configuration.OnlyDownloadMode);
            _logger.Info("Załadowano zdalną konfigurację");
        }

        /// <summary>
        /// Repository failures go out through the same ConfigurationDownloadFailed event as the
        /// offline case in GetConfiguration.
        /// </summary>
        private void _configurationRepository_Failed(object sender, ErrorEventArgs e)
        {
            OnConfigurationDownloadFailed(sender, e);
        }

        /// <summary>
        /// Inicjalizuje globalne komunikaty dla aplikacji
        /// </summary>
        private void GetGlobalMessages()
        {
            // Only messages with LanguageId 1 are passed, ordered by MessageKey, and only their
            // Content, so the position of each message follows its key order.
            GlobalMessages.InitializeMessages(_configurationRepository.InstallerConfiguration.GlobalMessage
                .Where(p=>p.LanguageId == 1)?
                .OrderBy(p => p.MessageKey)
                .Select(p => p.Content));
        }

        private void GetComponents()
        {
            var own = new List<ComponentVersionExtended>();
            AllComponents = _configurationRepository.SelectAllComponents().ToList();

            // Each own component contributes only its first ComponentVersion, and its installed
            // state comes from the registry-based check.
            foreach (var item in _configurationRepository.SelectOwnComponents().OrderBy(p => p.DisplayOrder))
            {
                var ver = item.ComponentVersion.FirstOrDefault();
                var details = _componentCheck.CheckInstalled(ver);
                own.Add(new ComponentVersionExtended(item, ver, details, true));
                if (details.Any())
                {
                    _logger.Info($"Znaleziono program {ver.Symbol} - {details.FirstOrDefault().Version}");
                }
            }

            // Components whose Last is set come first, then all are sorted by VersionName. The
            // sort is stable, so DisplayOrder only decides ties. For example, X (Last set, "Beta")
            // precedes Y (Last null, "Alpha").
            OwnComponents = own.OrderByDescending(p => p.Last != null).ThenBy(p => p.ComponentVersion.VersionName).ToList();
            ParametersBag.AddOrUpdate("OwnComponents", OwnComponents);
        }

        private void CheckInstances()
        {
            // Only the first SQL requirement is used. With none, nothing is checked and
            // SqlInstanceInstalled stays null.
            var sqlRequirement = _configurationRepository.InstallerConfiguration.SqlRequirements.FirstOrDefault();

            if (sqlRequirement != null)
            {
                // A null Editions value becomes an empty list. Otherwise "Express,Standard"
                // becomes two entries, split on commas with no trimming.
                var editions = sqlRequirement.Editions?.Split(',')?.ToList() ?? new List<string>();
                var candidates = _sqlInstalledCheck.CheckSqlInstances(sqlRequirement.MinVersion, editions);

                if (candidates.Any())
                {
                    // Among instances that match or are only remotely unreachable, the one with
                    // the highest PatchLevel is taken, since LastOrDefault picks the end of the
                    // ascending sort.
                    var instance = candidates
                        .Where(p => p.Status == CandidateStatus.Match || p.Status == CandidateStatus.RemotelyNotAccessible)
                        .OrderBy(p => p.SqlInstance.PatchLevel).LastOrDefault();
                    if (instance != null)
                    {
                        SqlInstanceInstalled = instance.SqlInstance;
                        _logger.Info("Wybrano instancje " + SqlInstanceInstalled.PatchLevel);
                    }
                    else
                    {
                        // The instances are checked a second time, and every candidate whose
                        // status is neither Match nor RemotelyNotAccessible is kept as needing
                        // attention.
                        var needUpdate = _sqlInstalledCheck.CheckSqlInstances(sqlRequirement.MinVersion, editions).Where(p => p.Status == CandidateStatus.SQL_Server_Version_Is_Too_Low || (p.Status != CandidateStatus.Match && p.Status != CandidateStatus.RemotelyNotAccessible));
                        IncorrectInstances.AddRange(needUpdate);
                    }
                }

                foreach (var item in candidates)
                {
                    _logger.Info("Znaleziono instancje " + item.SqlInstance.InstanceName + ", o statusie " + item.Status.ToString());
                }
            }
        }

        /// <summary>
        /// Looks up the component whose Symbol is "SQL Server" and keeps its versions that are
        /// installable on the configured Windows types and not below the requirement's MinVersion.
        /// If there is no requirement or no such component, SqlServer stays null.
        /// </summary>
        private void FindSqlServerForInstallation()
        {
            var sqlRequirement = _configurationRepository.InstallerConfiguration.SqlRequirements.FirstOrDefault();
            var sqlServers = AllComponents
                ?.Where(p => p.Symbol == "SQL Server")
                ?.FirstOrDefault()
                ?.ComponentVersion;

            var candidates = new List<ComponentVersion>();
            var windowsTypes = _configurationRepository.SelectAllWindowsTypes().ToList();

            if (sqlServers != null && sqlRequirement != null)
            {
                foreach (var sql in sqlServers)
                {
                    if (_componentCheck.IsInstallable(sql, windowsTypes) && ComponentVersionExtended.CompareVersions(sql.VersionNumber, sqlRequirement.MinVersion) >= 0)
                    {
                        candidates.Add(sql);
                    }
                }
            }

            if (candidates.Any())
            {
                // Picks the highest version using the same string comparer as the MinVersion
                // check, so the result never falls below the requirement.
                var sqlServerVersion = candidates.OrderByDescending(p => p.VersionNumber, Comparer<string>.Create(ComponentVersionExtended.CompareVersions)).First();
                var component = sqlServerVersion.ConvertToComponent( AllComponents);

                // The package is wrapped with empty install details, so it is treated as not
                // installed.
                SqlServer = new ComponentVersionExtended(component, sqlServerVersion, new List<ProductDetails>(), false);
            }
        }

        /// <summary>
        /// Sets RalsavelDemo to the highest "RALSAVEL DEMO" version, only when an installable SQL
        /// Server package was found. Otherwise it stays null.
        /// </summary>
        private void GetRalsavelDemo()
        {
            if (SqlServer == null)
            {
                return;
            }

            var demoVersion = AllComponents?
                .Where(p => p.Symbol == "RALSAVEL DEMO")?
                .FirstOrDefault()?
                .ComponentVersion?
                .OrderByDescending(p => p.VersionNumber, Comparer<string>.Create(ComponentVersionExtended.CompareVersions))?
                .FirstOrDefault();
            if (demoVersion == null)
            {
                return;
            }

            var details = _componentCheck.CheckInstalled(demoVersion);
            if (details.Any())
            {
                _logger.Info($"Znaleziono program {demoVersion.Symbol} - {details.FirstOrDefault().Version}");
            }

            var component = demoVersion.ConvertToComponent( AllComponents);
            RalsavelDemo = new ComponentVersionExtended(component, demoVersion, details, false);
        }

        /// <summary>
        /// Szuka wymaganych komponentów dla listy komponentów podanej w argumencie
        /// </summary>
        /// <param name="selectedComponents">Pole wejściowe</param>
        /// <returns>Pole wyjściowe</returns>
        public List<ComponentVersionExtended> FindRequiredComponents(List<ComponentVersionExtended> selectedComponents)
        {
            var allComponents = _configurationRepository.InstallerConfiguration.Component;
            var componentTable = _configurationRepository.InstallerConfiguration.GetComponentVersionTable().ToList();
            var windowsTypes = _configurationRepository.SelectAllWindowsTypes().ToList();

            var fullList = new List<ComponentVersion>();
            var result = new List<ComponentVersionExtended>();

            foreach (var item in selectedComponents)
            {
                fullList.AddRange(item.ComponentVersion.GetAllDependencies(componentTable));
            }

            foreach (var item in fullList.Distinct().ToList())
            {
                var details = _componentCheck.CheckInstalled(item);
                // Whether the item counts as installed is read from the first detail entry only.
                // With no details it counts as not installed.
                var installed = details.FirstOrDefault()?.IsInstalled ?? false;
                if (_componentCheck.IsInstallable(item, windowsTypes))
                {
                    // Example: package 2.1 with installed DisplayVersion 2.0.5 gives
                    // CompareVersions 1, so it is added even though installed.
                    if (!installed || AllowDownloadAll || CompareVersions(item, details) > 0)
                    {
                        result.Add(new ComponentVersionExtended(item.ConvertToComponent(allComponents), item, details, false));
                        _logger.Info($"Znaleziono zależność {item.Symbol} {item.VersionNumber} , zainstalowana? {installed}");
                        continue;
                    }
                }

                // Also logged for dependencies that are installable but already installed at the
                // same or a newer version, since they fall through here too.
                _logger.Info($"Znaleziono zależność, którą nie można zainstalować na tym systemie {item.Symbol} {item.VersionNumber} , zainstalowana? {installed}");
            }

            return result;
        }

        /// <summary>
        /// Returns the sign of package version against installed version. If the package version
        /// cannot be parsed, the result is -1, so the item counts as not newer.
        /// </summary>
        private int CompareVersions(ComponentVersion item, IEnumerable<ProductDetails> details)
        {
            if (!Version.TryParse(item.VersionNumber, out var v1))
            {
                // Version.TryParse needs at least two parts, so "15" fails but "15.0" succeeds.
                Version.TryParse(item.VersionNumber + ".0", out v1);
            }

            if (v1 == null)
            {
                return -1;
            }

            // With no install details the package counts as newer (1). An unparsable
            // DisplayVersion gives 0, so the item counts as not newer.
            if (details.FirstOrDefault() == null)
            {
                return 1;
            }

            ProductDetails detail;
            if ((detail = details.FirstOrDefault()) != null && Version.TryParse(detail.DisplayVersion, out var v2))
            {
                return v1.CompareTo(v2);
            }

            return 0;
        }

        /// <summary>
        /// Lists modules that cannot run on this Windows build. The build string must parse as an
        /// integer and match a configured WindowsTypeBuild, ignoring case. Otherwise the result is
        /// empty.
        /// </summary>
        public IEnumerable<ComponentVersionExtended> FindUnsupportedModules()
        {
            var build = OSHelper.GetWindowsBuild();
            var isBuildNumber = int.TryParse(build, out var buildNumber);
            var windowsType = _configurationRepository.SelectAllWindowsTypes()
                .FirstOrDefault(x => string.Equals(x.WindowsTypeBuild, build, StringComparison.CurrentCultureIgnoreCase));

            if (isBuildNumber && windowsType != null)
            {
                // WindowsType Ids are compared as a rank: a component whose DesktopOSMin is above
                // the current type's Id is unsupported.
                var result = OwnComponents.Where(p => p.ComponentVersion.Requirement.DesktopOSMin > windowsType.Id).ToList();
                if (SqlServer == null)
                {
                    // When no SQL Server package qualified, a placeholder entry named "Microsoft
                    // SQL Server Express" with LocalSize 1 stands for it in the list.
                    var newComponent = new ComponentVersionExtended(new Component(), new ComponentVersion { VersionName = "Microsoft SQL Server Express", Installation = new InstalatorCore.Instal.Installation { LocalSize = 1 } }, new List<ProductDetails>(), false);
                    result.Add(newComponent);
                }

                if (RalsavelDemo == null)
                {
                    var demo = AllComponents.FirstOrDefault(p => p.Symbol == "RALSAVEL DEMO");
                    if (demo != null)
                    {
                        // The demo is reported through its first listed version, not the highest
                        // one.
                        var extend = new ComponentVersionExtended(demo, demo.ComponentVersion.FirstOrDefault(), new List<ProductDetails>(), false);
                        result.Add(extend);
                    }
                }

                return result;
            }

            return Enumerable.Empty<ComponentVersionExtended>();
        }

        /// <summary>
        /// A local configuration disables update checks, so offline or local installs never offer a
        /// self-update.
        /// </summary>
        public bool CheckUpdate()
        {
            if (_configurationRepository.LocalAvailable())
            {
                return false;
            }

            return _selfUpdate.IsNewer();
        }

        /// <summary>
        /// Reads ClientVersion from the loaded configuration, so it needs a configuration to have
        /// been loaded first.
        /// </summary>
        public string GetUpdateVersionNumber()
        {
            return _configurationRepository.InstallerConfiguration.ClientVersion;
        }

        public void SelfUpdate()
        {
            _selfUpdate.Update();
        }

        private void SelfUpdate_FileSubstituted(object sender, EventArgs e)
        {
            // Restarts the same executable with "/restart" followed directly by the current
            // process id (for example "/restart4120"), then shuts down the WPF application.
            var path = new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath;
            var processId = System.Diagnostics.Process.GetCurrentProcess().Id;

            System.Diagnostics.Process.Start(path, "/restart" + processId);
            Application.Current.Shutdown();
        }

        private void OnConfigurationDownloadFailed(object sender, ErrorEventArgs ex)
        {
            ConfigurationDownloadFailed?.Invoke(sender, ex);
        }
    }
}
