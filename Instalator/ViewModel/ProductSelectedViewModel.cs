/*
 * Shows a summary of the chosen packages and leads either to download or to license acceptance.
 * Init uses the passed ProductSelectedModel, or a new one, and reads the "SelectedComponents" list
 * from ParametersBag. From that list it computes the required space and sets the low-space flags
 * that control the Next button. The download path puts the list back under "SelectedComponents".
 * The license path first checks the local installation files on a background task. Only if that
 * check passes does it hand the list to the license screen under "DownloadedComponents"; Verifying
 * and ShowFailedOnVerify report the state of the check.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Instalator.Commons;
using Instalator.Model;
using Instalator.ViewModel.Helpers;
using InstalatorCore.Components.DatabaseEntities;
using InstalatorCore.Configuration;
using InstalatorCore.Windows;

namespace Instalator.ViewModel
{
    /// <summary>
    /// Klasa obsługuje ekran ze zestawieniem wybranych pakietów i uruchamia instalację. Nie posiada widoku, wykorzystywana przez
    /// ImportantMessageView (popup)
    /// </summary>
    internal class ProductSelectedViewModel : BindableViewModel
    {
        private ProductSelectedModel _model;
        private bool _isLocalRepository;
        private bool _showLowSpaceForDownload;
        private bool _showLowSpaceForInstallation;
        private bool _showNextButton;
        private bool _veryfing;
        private bool _showFailedOnVerify;
        private CommandHandler _navigatePrev;
        private CommandHandler _navigateDownload;
        private CommandHandler _navigateLicenseAccept;
        private CommandHandler _closeCommand;

        /// <summary>
        /// Ustawiona lokalizacja repozytorium (UNC/Dostp z komputera lokalnego)
        /// </summary>
        public bool IsLocalRepository
        {
            get { return _isLocalRepository; }
            set
            {
                _isLocalRepository = value;
                OnPropertyChanged("IsLocalRepository");
            }
        }

        /// <summary>
        /// Czy pokazać kontrolkę ShowLowSpaceForDownload
        /// </summary>
        public bool ShowLowSpaceForDownload
        {
            get { return _showLowSpaceForDownload; }
            set
            {
                _showLowSpaceForDownload = value;
                OnPropertyChanged("ShowLowSpaceForDownload");
            }
        }

        /// <summary>
        /// Czy pokazać kontrolkę ShowLowSpaceForInstallation
        /// </summary>
        public bool ShowLowSpaceForInstallation
        {
            get { return _showLowSpaceForInstallation; }
            set
            {
                _showLowSpaceForInstallation = value;
                OnPropertyChanged("ShowLowSpaceForInstallation");
            }
        }

        /// <summary>
        /// Wymagane miejsce do pobrania
        /// </summary>
        public long RequiredSpaceForDownload { get; set; }

        /// <summary>
        /// Wymagane miejsce do instalacji
        /// </summary>
        public long RequiredSpaceForInstallation { get; set; }

        /// <summary>
        /// Ilość pakietów do pobrania
        /// </summary>
        public ObservableCollection<ComponentVersionExtended> SelectedComponents { get; set; } = new ObservableCollection<ComponentVersionExtended>();

        /// <summary>
        /// Czy pokazać przycisk "Dalej"
        /// </summary>
        public bool ShowNextButton
        {
            get { return _showNextButton; }
            set
            {
                _showNextButton = value;
                OnPropertyChanged("ShowNextButton");
            }
        }

        /// <summary>
        /// Ładowanie ekranu weryfikacji
        /// </summary>
        public bool Verifying
        {
            get { return _veryfing; }
            set
            {
                _veryfing = value;
                OnPropertyChanged("Verifying");
            }
        }

        /// <summary>
        /// Zweryfikowano pliki. Błąd weryfikacji
        /// </summary>
        public bool ShowFailedOnVerify
        {
            get { return _showFailedOnVerify; }
            set
            {
                _showFailedOnVerify = value;
                OnPropertyChanged("ShowFailedOnVerify");
            }
        }

        /// <summary>
        /// Przejście do ekranu wyboru wersji
        /// </summary>
        public CommandHandler NavigatePrev
        {
            // Each command is built on first access and cached in its field.
            get { return _navigatePrev ?? (_navigatePrev = new CommandHandler(OnNavigatePrev, true)); }
        }

        /// <summary>
        /// Przejście do ekranu pobierania
        /// </summary>
        public CommandHandler NavigateDownload
        {
            get { return _navigateDownload ?? (_navigateDownload = new CommandHandler(OnNavigateDownload, true)); }
        }

        /// <summary>
        /// Przejście do ekranu licencji
        /// </summary>
        public CommandHandler NavigateLicenseAccept
        {
            get { return _navigateLicenseAccept ?? (_navigateLicenseAccept = new CommandHandler(OnNavigateLicenseAccept, true)); }
        }

        /// <summary>
        /// Zamknij aplikację
        /// </summary>
        public CommandHandler CloseCommand
        {
            get { return _closeCommand ?? (_closeCommand = new CommandHandler(OnCloseCommand, true)); }
        }

        /// <summary>
        /// Konstruktor, rejestruje model widoku w nawigatorze
        /// </summary>
        public ProductSelectedViewModel() : base()
        {
            // Registers this instance with Navigator; the bool constructor allows an instance that
            // is not registered.
            Navigator.Notify(this);
        }

        /// <summary>
        /// Konstruktor, opcjonalnie rejestruje model widoku w nawigatorze
        /// </summary>
        public ProductSelectedViewModel(bool notify) : base()
        {
            if (notify)
            {
                Navigator.Notify(this);
            }
        }

        public override void Init(object model)
        {
            // Any other argument, including null, gets a default ProductSelectedModel, so _model
            // is never null after Init.
            if (model is ProductSelectedModel argsModel)
            {
                _model = argsModel;
            }
            else
            {
                _model = new ProductSelectedModel();
            }

            if (ParametersBag.Get("SelectedComponents") is System.Collections.Generic.List<ComponentVersionExtended> items)
            {
                foreach (ComponentVersionExtended item in items)
                {
                    SelectedComponents.Add(item);
                }
                // Math.Pow returns 1,000,000 as a double, which is cast to long before an integer
                // division. A model total of 2,500,000 gives 2, because the fraction is dropped.
                RequiredSpaceForDownload = _model.CalculateRequiredSpaceForDownload(items) / (long)Math.Pow(10, 6);
                RequiredSpaceForInstallation = _model.CalculateRequiredSpaceForInstallation(items) / (long)Math.Pow(10, 6);
                ShowLowSpaceForDownload = !_model.CheckEnoughSpaceForDownload(items);

                // Installation space is checked only when download space is enough. If download
                // space is short, ShowLowSpaceForInstallation keeps its earlier value, which
                // starts as false, so only the download warning is raised.
                if (!ShowLowSpaceForDownload)
                {
                    ShowLowSpaceForInstallation = !_model.CheckEnoughSpaceForInstallation(items);
                }

                // Next is shown only when neither shortage flag is set.
                ShowNextButton = !ShowLowSpaceForDownload && !ShowLowSpaceForInstallation;

                // The entry is consumed, so a later Init without a new list adds nothing to
                // SelectedComponents.
                ParametersBag.Remove("SelectedComponents");
            }

            // Read on every Init, whether or not a component list was found.
            IsLocalRepository = (ConfigurationRepository.IsLocal);
        }

        private void OnNavigatePrev()
        {
            Navigator.Navigate(Navigator.ProductSelectionViewModel);
        }

        private void OnNavigateDownload()
        {
            ParametersBag.AddOrUpdate("SelectedComponents", SelectedComponents.ToList());
            Navigator.Navigate(Navigator.ProductDownloadViewModel);
        }

        private void OnNavigateLicenseAccept()
        {
            // Verifying is set before the check starts, and any failure message from an earlier
            // attempt is cleared.
            Verifying = true;
            ShowFailedOnVerify = false;

            // ToList hands the background check its own list, while the item objects stay shared
            // with SelectedComponents.
            AllFilesGoodAsync(SelectedComponents.ToList(), (result) =>
            {
                // The callback runs inside the task started by AllFilesGoodAsync, so these
                // property changes and the navigation come from that task's thread.
                Verifying = false;

                if (result)
                {
                    // ProductLicenseAcceptViewModel.Init reads and removes this entry.
                    ParametersBag.AddOrUpdate("DownloadedComponents", SelectedComponents.ToList());
                    Navigator.Navigate(Navigator.ProductLicenseAcceptViewModel);                    
                }
                else
                {
                    ShowFailedOnVerify = true;
                }
            });
        }

        /// <summary>
        /// Uruchomienie asynchronicznej weryfikacji
        /// </summary>
        private void AllFilesGoodAsync(System.Collections.Generic.List<ComponentVersionExtended> items, System.Action<bool> callback)
        {
            // Returns at once; the result reaches the caller only through the callback, after the
            // check ends.
            Task.Factory.StartNew(() =>
            {
                bool result = AllFilesGood(items);
                callback(result);
            });
        }

        private bool AllFilesGood(System.Collections.Generic.List<ComponentVersionExtended> items)
        {
            // All stops at the first failing item and returns true for an empty list. Missing
            // Installation data is passed on as an empty string or 0.
            return items.All(p => FileHelper.CheckFileCondition(p.ComponentVersion?.Installation?.LocalPath ?? "", p.ComponentVersion?.Installation?.LocalSize ?? 0, p.ComponentVersion?.Installation?.FileVersion ?? "", p.ComponentVersion?.Installation?.Hash ?? ""));
        }

        private void OnCloseCommand()
        {
            // Ends the whole process at once with exit code 3, without going through Navigator.
            Environment.Exit(3);
        }
    }
}
