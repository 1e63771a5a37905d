/*
 * Holds the main window's bound state and keeps it current from messages that other code sends
 * through Mediator. The constructor runs Init, which registers each message callback, hands this
 * instance to Navigator, builds the title from the program mode and assembly version, and checks
 * connectivity once. EnableToggleOnline is worked out again whenever CurrentViewModel changes; it
 * needs both that startup check to have succeeded and the product selection view to be showing.
 * The four commands are built lazily. Toggle and Reload act only by flipping a shared
 * configuration flag and broadcasting a "Reload" message.
 */
using System;
using System.Windows;
using Instalator.ViewModel.Helpers;
using InstalatorCore.Configuration;
using InstalatorCore.Download;
using InstalatorCore.Windows;
using NLog;

namespace Instalator.ViewModel
{
    internal class MainWindowViewModel : BindableViewModel
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Set once in Init from a direct connectivity check. OnlineStatus is separate and changes
        /// only through "OnlineStatus" messages.
        /// </summary>
        private bool isOnline;
        private BindableViewModel _currentViewModel;
        private string _title;
        private bool _onlineStatus;
        private string _windowsVersion;
        private int _progress;
        private bool _noInternetAccess;
        private bool _onlyDownloadMode;
        private bool _showTlsInstallation;
        private bool _showRestart;
        private bool _showConfigurationDownloadFailed;
        private bool _enableToggleOnline;
        private string _remainingTime;
        private bool _slowDownload;
        private CommandHandler _restartCommand;
        private CommandHandler _closeCommand;
        private CommandHandler _reloadCommand;
        private CommandHandler _toggleConnection;
        private double _downloadSpeed;

        public BindableViewModel CurrentViewModel
        {
            get => _currentViewModel; set
            {
                _currentViewModel = value;
                OnPropertyChanged(nameof(CurrentViewModel));

                // Because isOnline never changes after Init, later changes to the toggle come only
                // from switching views.
                EnableToggleOnline = isOnline && CurrentViewModel is ProductSelectionViewModel;
            }
        }

        public string Title { get => _title; set { _title = value; OnPropertyChanged(nameof(Title)); } }
        public bool OnlineStatus { get => _onlineStatus; set { _onlineStatus = value; OnPropertyChanged(nameof(OnlineStatus)); } }
        public string WindowsVersion { get => _windowsVersion; set { _windowsVersion = value; OnPropertyChanged(nameof(WindowsVersion)); } }
        public int Progress { get => _progress; set { _progress = value; OnPropertyChanged(nameof(Progress)); } }
        public bool NoInternetAccess { get => _noInternetAccess; set { _noInternetAccess = value; OnPropertyChanged(nameof(NoInternetAccess)); } }
        public bool OnlyDownloadMode { get => _onlyDownloadMode; set { _onlyDownloadMode = value; OnPropertyChanged(nameof(OnlyDownloadMode)); } }
        public bool ShowTlsInstallation { get => _showTlsInstallation; set { _showTlsInstallation = value; OnPropertyChanged(nameof(ShowTlsInstallation)); } }
        public bool ShowRestart { get => _showRestart; set { _showRestart = value; OnPropertyChanged(nameof(ShowRestart)); } }
        public bool ShowConfigurationDownloadFailed { get => _showConfigurationDownloadFailed; set { _showConfigurationDownloadFailed = value; OnPropertyChanged(nameof(ShowConfigurationDownloadFailed)); } }
        public bool EnableToggleOnline { get => _enableToggleOnline; set { _enableToggleOnline = value; OnPropertyChanged(nameof(EnableToggleOnline)); } }
        public string RemainingTime { get => _remainingTime; set { _remainingTime = value; OnPropertyChanged(nameof(RemainingTime)); } }
        public bool SlowDownload { get => _slowDownload; set { _slowDownload = value; OnPropertyChanged(nameof(SlowDownload)); } }

        /// <summary>
        /// Each command is created on first access and the same instance is returned afterwards.
        /// </summary>
        public CommandHandler RestartCommand => _restartCommand ?? (_restartCommand = new CommandHandler(Restart, true));
        public CommandHandler CloseCommand => _closeCommand ?? (_closeCommand = new CommandHandler(Close, true));
        public CommandHandler ReloadCommand => _reloadCommand ?? (_reloadCommand = new CommandHandler(Reload, true));
        public CommandHandler ToggleConnection => _toggleConnection ?? (_toggleConnection = new CommandHandler(Toggle, true));
        public double DownloadSpeed { get => _downloadSpeed; set { _downloadSpeed = value; OnPropertyChanged(nameof(DownloadSpeed)); } }

        public MainWindowViewModel()
        {
            Init(null);
        }

        public override void Init(object model)
        {
            // These lambdas unbox their payloads, so senders must box exactly a bool or an int;
            // any other type throws InvalidCastException.
            Mediator.Register("OnlineStatus", (s) => OnlineStatus = (bool)s);
            Mediator.Register("TotalProgress", (s) => Progress = (int)s);
            // The payload must be a boxed Int64. It is divided by 2^20, so 3,145,728 becomes 3.0.
            Mediator.Register("DownloadSpeed", (s) => DownloadSpeed = (Int64)s / Math.Pow(2, 20));
            Mediator.Register("RemainingTime", (s) => SetRemainingTime(s));
            Mediator.Register("NoInternetAccess", (s) => NoInternetAccess = (bool)s);
            Mediator.Register("OnlyDownloadMode", (s) => OnlyDownloadMode = (bool)s);
            Mediator.Register("TlsInstallation", TlsInstallation);
            Mediator.Register("DownloadQuality", DownloadQualityCallback);

            // Navigator runs before the online check, so any view it sets here sees isOnline as
            // false.
            Navigator.SetMainWindowViewModel(this);

            var mode = ProgramMode.GetMode(Environment.CommandLine);
            // Normal mode adds nothing to the title; any other mode appends its enum name.
            var modeString = mode != Mode.Normal ? mode.ToString() : "";
            Title = $"Instalator RALSAVEL ERP {System.Reflection.Assembly.GetExecutingAssembly().GetName().Version} {modeString}";
            _logger.Info(Title);

            WindowsVersion = OSHelper.GetWindowsVersion();
            _logger.Info(WindowsVersion);

            isOnline = OSHelper.CheckOnline(ProgramMode.GetOnlineCheckUrl());
            // Recomputed here because a view set earlier in Init was evaluated while isOnline was
            // still false.
            EnableToggleOnline = isOnline && CurrentViewModel is ProductSelectionViewModel;
        }

        void DownloadQualityCallback(object obj)
        {
            if (obj is DownloadQualityEventArgs qualityArgs)
            {
                // The thresholds form a band. A quality of 0 or 1 sets the flag, 5 or more clears
                // it, and 2 to 4 leave it as it was, so small swings do not flip the warning.
                if (qualityArgs.Quality < 2)
                    SlowDownload = true;

                if (qualityArgs.Quality > 4)
                    SlowDownload = false;
            }
        }

        void SetRemainingTime(object s)
        {
            // Payloads that are not a boxed Int64 are ignored and RemainingTime keeps its last
            // value.
            if (s is Int64 totalSeconds)
            {
                // Only the nonzero leading units are shown. 3725 gives "1h 2m 5s", 125 gives "2m
                // 5s", 0 gives "0s", and -5 also gives "0s" because seconds is -5.
                Int64 hours = totalSeconds / 3600;
                Int64 minutes = (totalSeconds % 3600) / 60;
                Int64 seconds = totalSeconds % 60;

                if (hours > 0)
                    RemainingTime = $"{hours}h {minutes}m {seconds}s";
                else if (minutes > 0)
                    RemainingTime = $"{minutes}m {seconds}s";
                else if (seconds > 0)
                    RemainingTime = $"{seconds}s";
                else
                    RemainingTime = "0s";
            }
        }

        void TlsInstallation(object obj)
        {
            // The payload must be a non-null string, or the Equals calls throw.
            var s = obj as string;
            // Every message sets this flag, so any value other than "show" hides the TLS panel.
            // ShowRestart and ShowConfigurationDownloadFailed are only ever set to true here and
            // never cleared.
            ShowTlsInstallation = s.Equals("show");

            if (s.Equals("restart"))
            {
                ShowRestart = true;
                return;
            }

            if (s.Equals("unsupported"))
            {
                ShowConfigurationDownloadFailed = true;
            }
        }

        void Restart()
        {
            // Auto-run is enabled before the restart is requested.
            OSHelper.AutoRunEnable();
            OSHelper.Restart();
        }

        void Close()
        {
            Application.Current.Shutdown();
        }

        void Reload()
        {
            // This class does not register for "Reload"; only the colleagues that subscribed to it
            // react.
            Mediator.NotifyColleagues("Reload", true);
        }

        void Toggle()
        {
            // The flag is static, so flipping it affects every reader of ConfigurationRepository.
            // Reload then broadcasts so that listeners reload with the new value.
            ConfigurationRepository.ForceOnline = !ConfigurationRepository.ForceOnline;
            Reload();
        }
    }
}
