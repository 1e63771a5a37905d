/*
 * Static navigation hub for the wizard. It holds one shared instance of each screen, switches
 * MainWindowViewModel.CurrentViewModel and remembers at most one previous screen. A screen
 * announces itself through Notify, which sends its type name through Mediator, and the handlers
 * added in Register answer by calling that screen's Init with a fresh model, or with the saved
 * model for installation. SetMainWindowViewModel must run first, because until then both Navigate
 * overloads return without doing anything.
 */
using Instalator.Model;
using NLog;
using System.Collections.Generic;

namespace Instalator.ViewModel.Helpers
{
    static class Navigator
    {
        public static MainWindowViewModel MainWindowViewModel;
        public static BindableViewModel Previous;

        private static Instalator.Model.ProductInstallationModel _productInstallationModelSaved = null;

        /// <summary>
        /// The saved installation state is read and then removed from storage, so an interrupted
        /// installation is resumed from it only once. The model read here is kept for
        /// OnProductInstallationView. Previous is set after navigating because the one-argument
        /// Navigate clears it.
        /// </summary>
        public static void SetMainWindowViewModel(MainWindowViewModel viewModel)
        {
            MainWindowViewModel = viewModel;
            Register();
            var state = new Instalator.Commons.InstalatorSavedState().Instance;
            _productInstallationModelSaved = state.ReadConfiguration();
            if (_productInstallationModelSaved != null)
            {
                state.Remove();
                Navigate(ProductInstallationViewModel);
            } else
            {
                Navigate(ProductSelectionViewModel);
            }
            Previous = StartViewModel;
        }

        /// <summary>
        /// These are built with notify false, so creating them does not call Init. They live for
        /// the whole application run and keep their state between visits.
        /// </summary>
        public static StartViewModel StartViewModel = new StartViewModel(false);
        public static ProductSelectionViewModel ProductSelectionViewModel = new ProductSelectionViewModel(false);
        public static ProductSelectedViewModel ProductSelectedViewModel = new ProductSelectedViewModel(false);
        public static ProductDownloadViewModel ProductDownloadViewModel = new ProductDownloadViewModel(false);
        public static ProductLicenseAcceptViewModel ProductLicenseAcceptViewModel = new ProductLicenseAcceptViewModel(false);
        public static ProductInstallationViewModel ProductInstallationViewModel = new ProductInstallationViewModel(false);

        private static Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// This form clears Previous. After NavigatePrevious, a second call finds Previous null and
        /// returns without changing the screen.
        /// </summary>
        public static void Navigate(BindableViewModel viewModel)
        {
            if (MainWindowViewModel is null || viewModel is null) return;
            MainWindowViewModel.CurrentViewModel = viewModel;
            Previous = null;
            _logger.Info("Nawiguję do " + viewModel.GetType().Name);
        }

        /// <summary>
        /// Records the source screen so NavigatePrevious can return to it.
        /// </summary>
        public static void Navigate(BindableViewModel toViewModel, BindableViewModel fromViewModel)
        {
            if (MainWindowViewModel is null || toViewModel is null) return;
            Previous = fromViewModel;
            MainWindowViewModel.CurrentViewModel = toViewModel;
            _logger.Info("Nawiguję do " + toViewModel.GetType().Name);
        }

        public static void NavigatePrevious()
        {
            Navigate(Previous);
        }

        /// <summary>
        /// The type name is the message key, matching the keys added in Register. A screen gets its
        /// Init call only if its type is one of the six registered there.
        /// </summary>
        public static void Notify(BindableViewModel viewModel)
        {
            Mediator.NotifyColleagues(viewModel.GetType().Name, viewModel);
        }

        private static void Register()
        {
            Mediator.Register(StartViewModel.GetType().Name, (s) =>
            {
                OnStartView(s);
            });
            Mediator.Register(ProductSelectionViewModel.GetType().Name, (s) =>
            {
                OnProductSelectionView(s);
            });
            Mediator.Register(ProductSelectedViewModel.GetType().Name, (s) =>
            {
                OnProductSelectedView(s);
            });
            Mediator.Register(ProductDownloadViewModel.GetType().Name, (s) =>
            {
                OnProductDownloadView(s);
            });
            Mediator.Register(ProductLicenseAcceptViewModel.GetType().Name, (s) =>
            {
                OnProductLicenseAcceptView(s);
            });
            Mediator.Register(ProductInstallationViewModel.GetType().Name, (s) =>
            {
                OnProductInstallationView(s);
            });
        }

        private static void OnProductLicenseAcceptView(object s)
        {
            if (s is ProductLicenseAcceptViewModel viewmodel)
            {
                viewmodel.Init(null);
            }
        }

        private static void OnProductInstallationView(object s)
        {
            if (s is ProductInstallationViewModel viewmodel)
            {
                Instalator.Model.ProductInstallationModel model;
                // The saved model goes to the first installation screen only; later ones get a new one.
                if (_productInstallationModelSaved != null)
                {
                    model = _productInstallationModelSaved;
                    _productInstallationModelSaved = null;
                }
                else
                {
                    model = new Instalator.Model.ProductInstallationModel();
                }
                viewmodel.Init(model);
            }
        }

        private static void OnProductDownloadView(object s)
        {
            if (s is ProductDownloadViewModel viewmodel)
            {
                Instalator.Model.ProductDownloadModel model = new Instalator.Model.ProductDownloadModel();
                viewmodel.Init(model);
            }
        }

        private static void OnProductSelectedView(object s)
        {
            if (s is ProductSelectedViewModel viewmodel)
            {
                Instalator.Model.ProductSelectedModel model = new Instalator.Model.ProductSelectedModel();
                viewmodel.Init(model);
            }
        }

        private static void OnProductSelectionView(object s)
        {
            if (s is ProductSelectionViewModel viewmodel)
            {
                viewmodel.Init(null);
            }
        }

        private static void OnStartView(object s)
        {
            if (s is StartViewModel viewmodel)
            {
                viewmodel.Init(null);
            }
        }
    }
}
