/*
 * Drives the product-selection screen. Init starts a configuration load in a new model, and on
 * LoadComplete the view model copies the installable components and restores earlier choices from
 * Application.Current.Properties. It then lists unsupported SQL instances and modules, and checks
 * for an installer update once per application run. Every change to the list selection or to the
 * SQL or demo checkbox reruns EnableSQL and EnableDemo, which decide whether the SQL server and
 * demo options may be chosen and whether they are ticked. Next appends SQL server and demo to the
 * model's selection, adds required components, saves state and passes the combined list through
 * ParametersBag.
 */
using InstalatorCore.Configuration;
using InstalatorCore.Sql;
using Instalator.Commons;
using Instalator.Model;
using Instalator.ViewModel.Helpers;
using NLog;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;

namespace Instalator.ViewModel
{
    internal class ProductSelectionViewModel : BindableViewModel
    {
        private ProductSelectionModel _model;
        /// <summary>
        /// Set to true only by ExecuteSqlCheckboxCommand when the user unticks SQL server, and
        /// otherwise changed only when GetPreviousState restores it. While true, the SQL rules may
        /// still untick SQL server but never tick it automatically.
        /// </summary>
        private bool installSqlServerManualOverride = false;

        private SqlInstance _sqlInstance;
        public SqlInstance SqlInstance
        {
            get { return _sqlInstance; }
            set
            {
                _sqlInstance = value;
                OnPropertyChanged("SqlInstance");
            }
        }

        private bool _installSqlServer;
        public bool InstallSqlServer
        {
            get { return _installSqlServer; }
            set
            {
                _installSqlServer = value;
                OnPropertyChanged("InstallSqlServer");
                // Next is re-evaluated here because ticking only SQL server or demo, with no
                // module selected, is enough to continue.
                NextButtonSetEnabled();
            }
        }

        private bool _instalDemo;
        public bool InstallDemo
        {
            get { return _instalDemo; }
            set
            {
                _instalDemo = value;
                OnPropertyChanged("InstallDemo");
                NextButtonSetEnabled();
            }
        }

        private ComponentVersionExtended _ralsavelDemo;
        public ComponentVersionExtended RalsavelDemo
        {
            get { return _ralsavelDemo; }
            set
            {
                _ralsavelDemo = value;
                OnPropertyChanged("RalsavelDemo");
            }
        }

        private ComponentVersionExtended _sqlServer;
        public ComponentVersionExtended SqlServer
        {
            get { return _sqlServer; }
            set
            {
                _sqlServer = value;
                OnPropertyChanged("SqlServer");
            }
        }

        /// <summary>
        /// Mirrors _model.OwnComponents for the list. The user's live selection is kept in
        /// _model.SelectedComponents, while SelectedComponents below is filled only with the
        /// restored selection so the view can preselect it.
        /// </summary>
        public ObservableCollection<ComponentVersionExtended> Components { get; private set; } = new ObservableCollection<ComponentVersionExtended>();
        public ObservableCollection<ComponentVersionExtended> SelectedComponents { get; private set; } = new ObservableCollection<ComponentVersionExtended>();
        public ObservableCollection<SqlInstanceStatus> UnsupportedSqlInstances { get; private set; } = new ObservableCollection<SqlInstanceStatus>();
        public ObservableCollection<string> UnsupportedPrograms { get; private set; } = new ObservableCollection<string>();

        private bool _loaded;
        public bool Loaded
        {
            get { return _loaded; }
            set
            {
                _loaded = value;
                OnPropertyChanged("Loaded");
            }
        }


        private bool _nextButtonEnabled;
        public bool NextButtonEnabled
        {
            get { return _nextButtonEnabled; }
            set
            {
                _nextButtonEnabled = value;
                OnPropertyChanged("NextButtonEnabled");
            }
        }

        private bool _updateDetected;
        public bool UpdateDetected
        {
            get { return _updateDetected; }
            set
            {
                _updateDetected = value;
                OnPropertyChanged("UpdateDetected");
            }
        }

        private string _updateVersion;
        public string UpdateVersion
        {
            get { return _updateVersion; }
            set
            {
                _updateVersion = value;
                OnPropertyChanged("UpdateVersion");
            }
        }

        private bool _allowSelectSqlServer;
        public bool AllowSelectSqlServer
        {
            get { return _allowSelectSqlServer; }
            set
            {
                _allowSelectSqlServer = value;
                OnPropertyChanged("AllowSelectSqlServer");
            }
        }

        private bool _allowSelectDemo;
        public bool AllowSelectDemo
        {
            get { return _allowSelectDemo; }
            set
            {
                _allowSelectDemo = value;
                OnPropertyChanged("AllowSelectDemo");
            }
        }

        private bool _showPopup = false;
        public bool ShowPopup
        {
            get { return _showPopup; }
            set
            {
                _showPopup = value;
                OnPropertyChanged("ShowPopup");
            }
        }

        private bool _windowsUnsupportedShow;
        public bool WindowsUnsupportedShow
        {
            get { return _windowsUnsupportedShow; }
            set
            {
                _windowsUnsupportedShow = value;
                OnPropertyChanged("WindowsUnsupportedShow");
            }
        }

        private bool _showUnsupprotedTooltip;
        public bool ShowUnsupportedTooltip
        {
            get { return _showUnsupprotedTooltip; }
            set
            {
                _showUnsupprotedTooltip = value;
                OnPropertyChanged(nameof(ShowUnsupportedTooltip));
            }
        }

        private bool _showSpinner;
        public bool ShowSpinner
        {
            get { return _showSpinner; }
            set
            {
                _showSpinner = value;
                OnPropertyChanged(nameof(ShowSpinner));
            }
        }

        /// <summary>
        /// Each command is built on first read and then reused, so the view always binds the same
        /// instance.
        /// </summary>
        private CommandHandler _selectionChangedCommand;
        public CommandHandler SelectionChangedCommand
        {
            get
            {
                return _selectionChangedCommand ?? (_selectionChangedCommand = new CommandHandler(ExecuteSelectionChangedCommand, true));
            }
        }

        private CommandHandler _navigateNext;
        public CommandHandler NavigateNext
        {
            get
            {
                return _navigateNext ?? (_navigateNext = new CommandHandler(OnNavigateNext, true));
            }
        }

        private CommandHandler _saveConfiguration;
        public CommandHandler SaveConfiguration
        {
            get
            {
                return _saveConfiguration ?? (_saveConfiguration = new CommandHandler(ExecuteSaveConfiguration, true));
            }
        }

        private CommandHandler _openDescriptionLink;
        public CommandHandler OpenDescriptionLink
        {
            get
            {
                return _openDescriptionLink ?? (_openDescriptionLink = new CommandHandler(ExecuteOpenDescriptionLink, true));
            }
        }

        private CommandHandler _selfUpdate;
        public CommandHandler SelfUpdate
        {
            get
            {
                return _selfUpdate ?? (_selfUpdate = new CommandHandler(ExecuteSelfUpdate, true));
            }
        }

        private CommandHandler _demoCheckboxCommand;
        public CommandHandler DemoCheckboxCommand
        {
            get
            {
                return _demoCheckboxCommand ?? (_demoCheckboxCommand = new CommandHandler(ExecuteDemoCheckboxCommand, true));
            }
        }

        private CommandHandler _sqlCheckboxCommand;
        public CommandHandler SqlCheckboxCommand
        {
            get
            {
                // The checkbox passes its new value as the command parameter.
                return _sqlCheckboxCommand ?? (_sqlCheckboxCommand = new CommandHandler((s) => { ExecuteSqlCheckboxCommand(s); }, true));
            }
        }


        /// <summary>
        /// Notify goes through Navigator and Mediator, and the registered handler answers by
        /// calling Init on this instance.
        /// </summary>
        public ProductSelectionViewModel()
        {
            Navigator.Notify(this);
        }

        /// <summary>
        /// Navigator's static instances use false, so building them does not start a load.
        /// </summary>
        public ProductSelectionViewModel(bool notify)
        {
            if (notify) Navigator.Notify(this);
        }


        /// <summary>
        /// Each call builds a fresh model and starts loading, and the results arrive through the
        /// two events. "Reload" from Mediator reruns the whole load, and ExecuteSaveConfiguration
        /// also calls Init(null) directly.
        /// </summary>
        public override void Init(object model)
        {
            ShowSpinner = true;
            Mediator.Register("Reload", (state) =>
            {
                Init(null);
            });
            _model = new ProductSelectionModel();
            _model.LoadComplete += Model_LoadComplete;
            _model.ConfigurationDownloadFailed += model_ConfigurationDownloadFailed;
            _model.GetConfiguration();
        }

        /// <summary>
        /// On failure the spinner is hidden and the main window tells of it. Nothing is populated
        /// and Loaded keeps its earlier value.
        /// </summary>
        private void model_ConfigurationDownloadFailed(object sender, ErrorEventArgs e)
        {
            ShowSpinner = false;
            Navigator.MainWindowViewModel.ShowConfigurationDownloadFailed = true;
        }

        /// <summary>
        /// Order matters. Own components come first so the SQL and demo rules see the loaded
        /// SqlInstance, SqlServer and RalsavelDemo. The restored state then overwrites those flags,
        /// and the Next state is computed last, after both.
        /// </summary>
        private void Model_LoadComplete(object sender, EventArgs e)
        {
            ShowSpinner = false;
            Navigator.MainWindowViewModel.ShowConfigurationDownloadFailed = false;
            ApplyBindingsOwnComponents();
            ApplyBindingsPreviouslySelected();
            FindUnsupportedPrograms();
            NextButtonSetEnabled();
            // The "UpdateChecked" key lives for the whole application run, so only the first load
            // calls CheckUpdate. Later loads keep whatever UpdateDetected already holds, but still
            // refresh UpdateVersion.
            if (!Application.Current.Properties.Contains("UpdateChecked"))
            {
                UpdateDetected = _model.CheckUpdate();
                Application.Current.Properties.Add("UpdateChecked", true);
            }

            UpdateVersion = _model.GetUpdateVersionNumber();
            Loaded = true;

            // Unsubscribing stops a second LoadComplete from the same model from rebuilding the
            // bindings again.
            _model.LoadComplete -= Model_LoadComplete;
        }

        private void ApplyBindingsOwnComponents()
        {
            Components.Clear();
            foreach (ComponentVersionExtended c in _model.OwnComponents)
            {
                Components.Add(c);
            }
            SqlInstance = _model.SqlInstanceInstalled;
            RalsavelDemo = _model.RalsavelDemo;
            SqlServer = _model.SqlServer;

            // An empty selection is passed, so only installed state counts. Trace for SQL: with
            // nothing selected, EnableSQLAtSelection sets AllowSelectSqlServer and
            // InstallSqlServer to false, and only AllowForceSqlInstallation turns the choice back
            // on, still unticked. For demo: the choice is allowed only if the demo or a
            // SuggestDemo component reports IsInstalled.
            EnableDemo(new List<ComponentVersionExtended>(), _model.OwnComponents);
            EnableSQL(new List<ComponentVersionExtended>(), _model.OwnComponents);
        }

        private void FindUnsupportedPrograms()
        {
            // The instance list is rebuilt only when no usable instance was found. Otherwise its
            // earlier content and the tooltip flag stay as they were.
            if (SqlInstance is null)
            {
                UnsupportedSqlInstances.Clear();
                foreach (SqlInstanceStatus s in _model.IncorrectInstances)
                {
                    UnsupportedSqlInstances.Add(s);
                }
                ShowUnsupportedTooltip = UnsupportedSqlInstances.Count > 0;
            }

            UnsupportedPrograms.Clear();
            foreach (ComponentVersionExtended c in _model.FindUnsupportedModules())
            {
                UnsupportedPrograms.Add(c.ComponentVersion.VersionName);
            }
            // The warning appears only until SaveCurrentState has run once in this application
            // run, because that is when "ProductSelection_Visited" is set.
            WindowsUnsupportedShow = UnsupportedPrograms.Count > 0 && !Application.Current.Properties.Contains("ProductSelection_Visited");
        }

        private void ApplyBindingsPreviouslySelected()
        {
            SelectedComponents.Clear();
            GetPreviousState();
        }

        /// <summary>
        /// SQL server and demo enter _model.SelectedComponents only here, and they are marked
        /// IsSelected. Until Next, their choice lives only in InstallSqlServer and InstallDemo.
        /// </summary>
        private void OnNavigateNext()
        {
            if (InstallSqlServer)
            {
                if (SqlServer is object)
                {
                    SqlServer.IsSelected = true;

                    _model.SelectedComponents.Add(SqlServer);
                }
            }
            if (InstallDemo && RalsavelDemo is object)
            {
                RalsavelDemo.IsSelected = true;
                _model.SelectedComponents.Add(RalsavelDemo);
            }

            List<ComponentVersionExtended> selected = new List<ComponentVersionExtended>();
            // This snapshot is taken after SQL server and demo are appended but before required
            // components are added. As a result, the saved state below holds only the user's own
            // choices plus those two.
            selected.AddRange(_model.SelectedComponents);

            List<ComponentVersionExtended> required = _model.FindRequiredComponents(_model.SelectedComponents);

            _model.RequiredComponents = required;

            SaveCurrentState();

            // Distinct uses the element type's default equality, so a required component that is
            // also selected appears once only when it is the same object or compares equal.
            List<ComponentVersionExtended> all = selected.Concat(required).Distinct().ToList();
            ParametersBag.AddOrUpdate("SelectedComponents", all);
            Navigator.Navigate(Navigator.ProductSelectedViewModel, this);
        }

        private void ExecuteSaveConfiguration()
        {
            // ShowPopup is cleared here, but the Init call below reloads through GetPreviousState,
            // which sets it to true again.
            ShowPopup = false;
            EnableSQL(_model.SelectedComponents, _model.OwnComponents);
            SaveCurrentState();
            Init(null);
        }

        private void ExecuteOpenDescriptionLink(object item)
        {
            // The component's Description is passed to Process.Start as a path or address. A null
            // or empty value does nothing.
            if (item is ComponentVersionExtended component)
            {
                if (!string.IsNullOrEmpty(component.Component.Description))
                    Process.Start(component.Component.Description);
            }
        }

        private void ExecuteSelectionChangedCommand(object item)
        {
            // Any IList parameter takes this branch, and entries that are not
            // ComponentVersionExtended are ignored. Any other parameter, including null, unticks
            // SQL server and demo and leaves the model's selection unchanged.
            if (item is IList items)
            {
                var components = items.OfType<ComponentVersionExtended>();
                if (components is object)
                {
                    var selection = components.ToList();
                    // UpdateSelection must run before NextButtonSetEnabled, which reads
                    // _model.SelectedComponents rather than the list passed here.
                    UpdateSelection(selection);
                    EnableSQL(components.ToList(), _model.OwnComponents);
                    EnableDemo(components.ToList(), _model.OwnComponents);
                    NextButtonSetEnabled();
                    return;
                }
            }

            InstallSqlServer = false;
            InstallDemo = false;

        }

        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The final state is set by the later steps. EnableSQLAtSelection always sets
        /// AllowSelectSqlServer, an installed SuggestSql component then disables and unticks SQL,
        /// and the configuration flag can re-enable the choice without ticking it. Example: with no
        /// instance, SqlServer known, a SuggestSql module selected and no override, the result is
        /// allowed and ticked. If that module has a Last value, it is disallowed and unticked. With
        /// AllowForceSqlInstallation also set, it is allowed but stays unticked.
        /// </summary>
        private void EnableSQL(List<ComponentVersionExtended> selectedComponents, List<ComponentVersionExtended> ownComponents)
        {
            if (SqlInstance != null)
            {
                AllowSelectSqlServer = true;
            }

            if (InstallDemo)
            {
                AllowSelectSqlServer = true;
                if (!installSqlServerManualOverride)
                {
                    InstallSqlServer = true;
                }
            }

            EnableSQLAtSelection(selectedComponents, ownComponents);

            // jeżeli już jest zainstalowany, i chce aktualizować, to nie pozwalaj wybrać sql server'a
            if (IsUpgradeOfInstalledRalsavel(ownComponents))
            {
                AllowSelectSqlServer = false;
                InstallSqlServer = false;
            }

            // The program configuration is read on every call, so a change to it takes effect at
            // the next selection change.
            if (ProgramConfiguration.Instance.ReadConfiguration().AllowForceSqlInstallation)
            {
                AllowSelectSqlServer = true;
            }
        }

        /// <summary>
        /// This is true when any SuggestSql component in the own list has a Last value, whatever is
        /// currently selected.
        /// </summary>
        private bool IsUpgradeOfInstalledRalsavel(List<ComponentVersionExtended> ownComponents)
        {
            return ownComponents.Any(p => p.Component.SuggestSql && p.Last is object);
        }

        private void EnableSQLAtSelection(List<ComponentVersionExtended> selectedComponents, List<ComponentVersionExtended> ownComponents)
        {
            // SQL server can be offered only when no usable instance was detected and the SQL
            // server package itself is known.
            if (SqlInstance is null && SqlServer is object)
            {
                if (selectedComponents.Any(p => p.Component.SuggestSql))
                {
                    AllowSelectSqlServer = true;
                    // After a manual untick, the choice is still offered but left unticked.
                    if (installSqlServerManualOverride)
                        return;
                    InstallSqlServer = true;
                    _logger.Info("Zaznaczono automatycznie instalację sql server");
                    return;
                }
            }
            AllowSelectSqlServer = false;
            InstallSqlServer = false;
        }

        private void EnableDemo(List<ComponentVersionExtended> selectedComponents, List<ComponentVersionExtended> ownComponents)
        {
            // These early returns allow the choice but leave InstallDemo as it is, so an installed
            // demo or SuggestDemo component never unticks the demo.
            if (RalsavelDemo?.Last?.IsInstalled == true)
            {
                AllowSelectDemo = true;
                return;
            }

            if (ownComponents.Any(p => p.Component.SuggestDemo && p.Last?.IsInstalled == true))
            {
                AllowSelectDemo = true;
                return;
            }

            EnableDemoAtSelection(selectedComponents, ownComponents);
        }

        private void EnableDemoAtSelection(List<ComponentVersionExtended> selectedComponents, List<ComponentVersionExtended> ownComponents)
        {
            if (selectedComponents.Any(p => p.Component.SuggestDemo))
            {
                // The versions are compared part by part. A missing DisplayVersion becomes "", so
                // any non-empty VersionNumber counts as newer. If RalsavelDemo is null, both sides
                // are "" and the result is 0, so the demo is disabled.
                if (ComponentVersionExtended.CompareVersions(RalsavelDemo?.ComponentVersion?.VersionNumber ?? "", RalsavelDemo?.Last?.DisplayVersion ?? "") > 0)
                {
                    AllowSelectDemo = true;
                    return;
                }
            }
            AllowSelectDemo = false;
            InstallDemo = false;
        }

        private void NextButtonSetEnabled()
        {
            // Next is enabled when at least one module is selected or SQL server or demo is
            // ticked.
            NextButtonEnabled = _model.SelectedComponents.Any() || InstallSqlServer || InstallDemo;
        }

        /// <summary>
        /// Only the model's list is replaced, and the view's SelectedComponents is left untouched.
        /// </summary>
        private void UpdateSelection(List<ComponentVersionExtended> components)
        {
            _model.SelectedComponents.Clear();
            components.ForEach(p =>
            {
                _model.SelectedComponents.Add(p);
            });
        }

        private void ExecuteSelfUpdate()
        {
            _model.SelfUpdate();
        }

        private void ExecuteDemoCheckboxCommand()
        {
            // Demo runs first so the SQL rules see InstallDemo after EnableDemo may have cleared
            // it.
            EnableDemo(_model.SelectedComponents, _model.OwnComponents);
            EnableSQL(_model.SelectedComponents, _model.OwnComponents);
        }

        private void ExecuteSqlCheckboxCommand(object input)
        {
            // Only an untick records the override, and ticking again does not clear it. A non-bool
            // parameter is ignored.
            if (input is bool value)
            {
                if (value is false) // tylko jak sie wylacza recznie
                {
                    installSqlServerManualOverride = true;
                }
            }
        }

        /* STAN */

        private void SaveCurrentState()
        {
            // These keys stay in Application.Current.Properties for the whole application run.
            // That lets a reload of this view model, or a return from a later screen, restore the
            // same choices through GetPreviousState.
            Application.Current.Properties["ProductSelection_SelectedComponents"] = _model.SelectedComponents.ToList();
            Application.Current.Properties["ProductSelection_SelectedSql"] = InstallSqlServer;
            Application.Current.Properties["ProductSelection_SelectedDemo"] = InstallDemo;
            Application.Current.Properties["ProductSelection_AllowSelectSqlServer"] = AllowSelectSqlServer;
            Application.Current.Properties["ProductSelection_AllowSelectDemo"] = AllowSelectDemo;
            Application.Current.Properties["ProductSelection_installSqlServerManualOverride"] = installSqlServerManualOverride;
            Application.Current.Properties["ProductSelection_Visited"] = true;
        }

        /// <summary>
        /// A missing key reads as null, so its pattern fails and the value from
        /// ApplyBindingsOwnComponents stays. The flags are restored only in pairs: a selection flag
        /// without its allow flag is ignored.
        /// </summary>
        private void GetPreviousState()
        {
            if (Application.Current.Properties["ProductSelection_SelectedComponents"] is List<ComponentVersionExtended> selected)
            {
                // Saved items are matched by ComponentVersion.Id because each Init builds new
                // component objects. Saved entries with no matching id in OwnComponents, for
                // example SQL server or demo appended at Next, are dropped.
                var selection = _model.OwnComponents.Where(s => selected.Any(x => x.ComponentVersion.Id == s.ComponentVersion.Id)).ToList();
                UpdateSelection(selection);
                selection.ForEach(p => SelectedComponents.Add(p));
            }

            if (Application.Current.Properties["ProductSelection_SelectedSql"] is bool sql
                && Application.Current.Properties["ProductSelection_AllowSelectSqlServer"] is bool sqlSelect)
            {
                InstallSqlServer = sql;
                AllowSelectSqlServer = sqlSelect;
            }

            if (Application.Current.Properties["ProductSelection_SelectedDemo"] is bool demo
                && Application.Current.Properties["ProductSelection_AllowSelectDemo"] is bool demoSelect)
            {
                InstallDemo = demo;
                AllowSelectDemo = demoSelect;
            }

            if (Application.Current.Properties["ProductSelection_installSqlServerManualOverride"] is bool manualOverride)
            {
                installSqlServerManualOverride = manualOverride;
            }

            // The popup is shown after every completed load, whether or not any state was
            // restored.
            ShowPopup = true;
        }

    }
}
