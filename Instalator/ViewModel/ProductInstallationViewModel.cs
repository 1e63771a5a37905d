/*
 * Drives the installation screen. Init takes the model restored after a restart, with its
 * components, or a new model and the components whose licences were accepted. A restart that
 * Windows waits for is offered first, and running products must be closed first; then the model
 * installs on a worker task and its events are handled here on the dispatcher: the current item,
 * the configuration of SQL Server, a restart that an installer asks for (the state is saved and
 * the installer starts again after it), the end, and a failure, which names the programs and can
 * be retried. Cancel stops before the next program and goes back to the selection.
 */
using Instalator.Commons;
using Instalator.Model;
using Instalator.ViewModel.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace Instalator.ViewModel
{
    internal class ProductInstallationViewModel : BindableViewModel
    {
        private ProductInstallationModel _model;
        private string _currentItem;
        private bool _installing;
        private bool _configuring;
        private bool _showRestart;
        private bool _showRunningProcesses;
        private bool _completed;
        private bool _installationFailed;
        private string _failedComponents;
        private CommandHandler _installCommand;
        private CommandHandler _restartCommand;
        private CommandHandler _cancelCommand;
        private CommandHandler _closeCommand;

        public ObservableCollection<ComponentVersionExtended> Components { get; } = new ObservableCollection<ComponentVersionExtended>();
        public ObservableCollection<string> RunningProcesses { get; } = new ObservableCollection<string>();
        public string CurrentItem { get => _currentItem; set { _currentItem = value; OnPropertyChanged(nameof(CurrentItem)); } }
        public bool Installing { get => _installing; set { _installing = value; OnPropertyChanged(nameof(Installing)); } }
        public bool Configuring { get => _configuring; set { _configuring = value; OnPropertyChanged(nameof(Configuring)); } }
        public bool ShowRestart { get => _showRestart; set { _showRestart = value; OnPropertyChanged(nameof(ShowRestart)); } }
        public bool ShowRunningProcesses { get => _showRunningProcesses; set { _showRunningProcesses = value; OnPropertyChanged(nameof(ShowRunningProcesses)); } }
        public bool Completed { get => _completed; set { _completed = value; OnPropertyChanged(nameof(Completed)); } }
        public bool InstallationFailed { get => _installationFailed; set { _installationFailed = value; OnPropertyChanged(nameof(InstallationFailed)); } }
        public string FailedComponents { get => _failedComponents; set { _failedComponents = value; OnPropertyChanged(nameof(FailedComponents)); } }

        /// <summary>
        /// Starts the installation, or starts it again after running programs were closed or after a failure.
        /// </summary>
        public CommandHandler InstallCommand => _installCommand ?? (_installCommand = new CommandHandler(Install, true));
        public CommandHandler RestartCommand => _restartCommand ?? (_restartCommand = new CommandHandler(Restart, true));
        public CommandHandler CancelCommand => _cancelCommand ?? (_cancelCommand = new CommandHandler(Cancel, true));
        public CommandHandler CloseCommand => _closeCommand ?? (_closeCommand = new CommandHandler(() => Application.Current.Shutdown(), true));

        public ProductInstallationViewModel()
        {
            Navigator.Notify(this);
        }

        public ProductInstallationViewModel(bool notify)
        {
            if (notify) Navigator.Notify(this);
        }

        public override void Init(object model)
        {
            _model = model as ProductInstallationModel ?? new ProductInstallationModel();
            _model.CurrentItemChanged += (s, e) => OnDispatcher(() => CurrentItem = e.ComponentVersion.ComponentVersion.VersionName);
            _model.ConfigurationPhase += (s, e) => OnDispatcher(() => Configuring = true);
            _model.RestartRequired += (s, e) => OnDispatcher(() => { Installing = false; ShowRestart = true; });
            _model.InstallationCompleted += (s, e) => OnDispatcher(() => { Installing = Configuring = false; Completed = true; });
            _model.InstallationFailed += (s, e) => OnDispatcher(() =>
            {
                Installing = Configuring = false;
                FailedComponents = e.InstallationList;
                InstallationFailed = true;
            });

            var items = _model.Components.Any() ? _model.Components : ParametersBag.Get("AcceptedComponents") as List<ComponentVersionExtended>;
            ParametersBag.Remove("AcceptedComponents");
            if (items != null)
            {
                items.ForEach(Components.Add);
                Install();
            }
        }

        private void Install()
        {
            ShowRunningProcesses = InstallationFailed = false;
            ShowRestart = _model.CheckRestartRequired();
            if (ShowRestart)
            {
                return;
            }

            RunningProcesses.Clear();
            _model.CheckProcessesRunning().ForEach(RunningProcesses.Add);
            ShowRunningProcesses = RunningProcesses.Any();
            if (ShowRunningProcesses)
            {
                return;
            }

            foreach (var item in Components)
            {
                item.IsInstallationFailed = false;
            }

            Installing = true;
            _model.Install(Components.ToList());
        }

        private void Restart()
        {
            _model.Components = Components.ToList();
            _model.Restart(true);
        }

        private void Cancel()
        {
            _model.Cancel();
            Navigator.Navigate(Navigator.ProductSelectionViewModel);
        }

        private static void OnDispatcher(Action action)
        {
            Application.Current.Dispatcher.BeginInvoke(action);
        }
    }
}
