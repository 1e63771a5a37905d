/*
 * Drives the license acceptance screen. Init takes the component list left in ParametersBag under
 * "DownloadedComponents" and clears each item's acceptance flag. It copies every item into
 * DownloadedComponents and puts the own-product items that carry a license into OwnComponents. A
 * telemetry entry is added when the bag holds "TelemetryLicense" and a telemetry path is found.
 * The UpdateCheckedCounter command recounts the accepted own components and enables the
 * installation button only when all of them are accepted. That navigation stores the whole
 * downloaded list in the bag as "AcceptedComponents" for the next screen.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Instalator.Commons;
using Instalator.ViewModel.Helpers;
using InstalatorCore.Components.DatabaseEntities;
using InstalatorCore.Windows;
namespace Instalator.ViewModel
{
    /// <summary>
    /// Klasa obsługuje ekran akceptacji licencji
    /// </summary>
    internal class ProductLicenseAcceptViewModel : BindableViewModel
    {
        private int _acceptedCounter;
        private bool _navigateInstallationIsEnabled;
        private CommandHandler _navigateInstallation;
        private CommandHandler _navigateProductSelection;
        private CommandHandler _updateCheckedCounter;
        private CommandHandler _setTelemetry;
        private bool _showTelemetryPanel;
        private bool _showLicenseUpgradePopup;

        /// <summary>
        /// Przejście do ekranu instalacji
        /// </summary>
        public CommandHandler NavigateInstallation
        {
            // The command is created on first access and cached, so every binding gets the same
            // instance.
            get { return _navigateInstallation ?? (_navigateInstallation = new CommandHandler(OnNavigateInstallation, true)); }
        }

        /// <summary>
        /// Przejście do ekranu wyboru wersji
        /// </summary>
        public CommandHandler NavigateProductSelection
        {
            get
            {
                return _navigateProductSelection ?? (_navigateProductSelection = new CommandHandler(
                           () => Navigator.Navigate(Navigator.ProductSelectionViewModel), true));
            }
        }

        /// <summary>
        /// Liczenie zaakceptowanych licencji
        /// </summary>
        public CommandHandler UpdateCheckedCounter
        {
            get
            {
                // Nothing in this class reacts when an item's IsLicenseAccepted changes, so the
                // counter and the button state only change when this command or Init runs.
                return _updateCheckedCounter ?? (_updateCheckedCounter = new CommandHandler(ExecuteUpdateCheckedCounter, true));
            }
        }

        /// <summary>
        /// Polecenie ustawienia telemetrii
        /// </summary>
        public CommandHandler SetTelemetry
        {
            get
            {
                return _setTelemetry ?? (_setTelemetry = new CommandHandler(new System.Action<object>(
                    component => ExecuteSetTelemetry(component)), true));
            }
        }

        /// <summary>
        /// Ilość zaakceptowanych Licencji
        /// </summary>
        public int AcceptedCounter
        {
            get { return _acceptedCounter; }
            set
            {
                _acceptedCounter = value;
                OnPropertyChanged("AcceptedCounter");
            }
        }

        /// <summary>
        /// Czy aktywny jest przycisk NavigateInstallation.
        /// </summary>
        public bool NavigateInstallationIsEnabled
        {
            get { return _navigateInstallationIsEnabled; }
            set
            {
                _navigateInstallationIsEnabled = value;
                OnPropertyChanged("NavigateInstallationIsEnabled");
            }
        }

        /// <summary>
        ///Czy wyświetlić panel zgody.
        /// </summary>
        public bool ShowTelemetryPanel
        {
            get { return _showTelemetryPanel; }
            set
            {
                _showTelemetryPanel = value;
                OnPropertyChanged("ShowTelemetryPanel");
            }
        }

        /// <summary>
        ///Czy wyświetlić popup informujący o potrzebie aktualizacji licencji.
        /// </summary>
        public bool ShowLicenseUpgradePopup
        {
            get { return _showLicenseUpgradePopup; }
            set
            {
                _showLicenseUpgradePopup = value;
                OnPropertyChanged("ShowLicenseUpgradePopup");
            }
        }

        /// <summary>
        ///Informuje program w jakim trybie pracuje InstalatorRALSAVEL, standardowy czy po pobraniu plików w innej instalacji (rekomendowany)
        /// </summary>
        private RegistryCheck registryCheck = new RegistryCheck();

        /// <summary>
        /// Pobrane komponenty
        /// </summary>
        public ObservableCollection<ComponentVersionExtended> DownloadedComponents { get; set; } = new ObservableCollection<ComponentVersionExtended>();

        /// <summary>
        /// Komponenty konieczne do wyświetlenia licencji
        /// </summary>
        public ObservableCollection<ComponentVersionExtended> OwnComponents { get; set; } = new ObservableCollection<ComponentVersionExtended>();

        /// <summary>
        /// Telemetria
        /// </summary>
        public ObservableCollection<License> Telemetry { get; set; } = new ObservableCollection<License>();
        
        /// <summary>
        /// Konstruktor, rejestruje model widoku w nawigatorze
        /// </summary>
        public ProductLicenseAcceptViewModel() : base()
        {
            // Registers this instance with Navigator; the bool constructor lets a caller create an
            // instance without registering it.
            Navigator.Notify(this);
        }

        /// <summary>
        /// Konstruktor, opcjonalnie rejestruje model widoku w nawigatorze
        /// </summary>
        public ProductLicenseAcceptViewModel(bool notify) : base()
        {
            if (notify)
            {
                Navigator.Notify(this);
            }
        }

        public override void Init(object model)
        {
            // The upgrade popup is hidden on every Init, even when no new component list is
            // waiting in the bag.
            ShowLicenseUpgradePopup = false;
            // If the bag has no entry, or the entry is not a List of ComponentVersionExtended, the
            // collections keep their previous contents and only the counter is recomputed below.
            if (ParametersBag.Get("DownloadedComponents") is System.Collections.Generic.List<ComponentVersionExtended> items)
            {
                DownloadedComponents.Clear();
                OwnComponents.Clear();
                foreach (ComponentVersionExtended item in items)
                {
                    // The flag is cleared on the shared item objects themselves, so checks from an
                    // earlier visit do not count as accepted.
                    item.IsLicenseAccepted = false;
                    DownloadedComponents.Add(item);
                }

                // uzyskanie komponentów z własnej licencji - konieczna do ich wyswietlenia
                var ownComponents = items.Where(p => p.Component.OwnProduct && p.ComponentVersion.License?.Any() == true);

                // ownComponents is a deferred query that keeps only own products whose License is
                // non-null and non-empty; it is evaluated again by GetTelemetryLocalPath and by
                // the loop below.
                Telemetry.Clear();
                string telemetryPath = TelemetryHelper.GetTelemetryLocalPath(ownComponents);

                // Both conditions must hold; otherwise ShowTelemetryPanel is not set here and
                // keeps whatever value it already had.
                if (ParametersBag.Contains("TelemetryLicense") && !string.IsNullOrEmpty(telemetryPath))
                {
                    ShowTelemetryPanel = true;
                    Telemetry.Add(new License { LocalPath = telemetryPath, Variant = "Telemetria" });
                }
                
                foreach (ComponentVersionExtended item in ownComponents)
                {
                    OwnComponents.Add(item);
                }

                // Removing the entry means a later Init without a fresh list does not rebuild the
                // collections.
                ParametersBag.Remove("DownloadedComponents");
            }

            // Runs whether or not a list was found, so the counter and the button always match the
            // current OwnComponents.
            ExecuteUpdateCheckedCounter();
        }

        private void OnNavigateInstallation()
        {
            // The full DownloadedComponents list is passed on, not only the own components whose
            // licenses were checked.
            ParametersBag.AddOrUpdate("AcceptedComponents", DownloadedComponents.ToList());
            Navigator.Navigate(Navigator.ProductInstallationViewModel);
        }

        private void ExecuteUpdateCheckedCounter()
        {
            // Counts only OwnComponents; the other downloaded components need no acceptance.
            AcceptedCounter = OwnComponents.Count(p => p.IsLicenseAccepted);
            // With 3 own components and 2 accepted, 3 - 2 = 1, so the button stays disabled. With
            // no own components, 0 - 0 = 0, so it is enabled at once.
            NavigateInstallationIsEnabled = OwnComponents.Count - AcceptedCounter == 0;
        }

        private void ExecuteSetTelemetry(object component)
        {
        }
    }
}
