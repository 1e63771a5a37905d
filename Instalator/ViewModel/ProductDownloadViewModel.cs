/*
 * Drives the download screen. Init takes the components of the summary from ParametersBag and
 * starts the model's download; the total progress, speed and remaining time reach the main window
 * through Mediator, each item's progress through its own bindings. The model's events are handled
 * on the dispatcher. When every file is there the licences follow or, in the download-only mode,
 * a note tells the folder that holds the files. A failed, stalled or unwritable download shows why
 * and can be retried; Cancel stops it and goes back to the selection.
 */
using Instalator.Commons;
using Instalator.Model;
using Instalator.ViewModel.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

namespace Instalator.ViewModel
{
    internal class ProductDownloadViewModel : BindableViewModel
    {
        private ProductDownloadModel _model;
        private bool _showSpinner;
        private bool _downloadFailed;
        private string _message;
        private CommandHandler _retryCommand;
        private CommandHandler _cancelCommand;

        public ObservableCollection<ComponentVersionExtended> Components { get; } = new ObservableCollection<ComponentVersionExtended>();
        public bool ShowSpinner { get => _showSpinner; set { _showSpinner = value; OnPropertyChanged(nameof(ShowSpinner)); } }
        public bool DownloadFailed { get => _downloadFailed; set { _downloadFailed = value; OnPropertyChanged(nameof(DownloadFailed)); } }
        public string Message { get => _message; set { _message = value; OnPropertyChanged(nameof(Message)); } }

        public CommandHandler RetryCommand => _retryCommand ?? (_retryCommand = new CommandHandler(Retry, true));
        public CommandHandler CancelCommand => _cancelCommand ?? (_cancelCommand = new CommandHandler(Cancel, true));

        public ProductDownloadViewModel()
        {
            Navigator.Notify(this);
        }

        public ProductDownloadViewModel(bool notify)
        {
            if (notify) Navigator.Notify(this);
        }

        public override void Init(object model)
        {
            _model = model as ProductDownloadModel ?? new ProductDownloadModel();
            _model.AllItemsDownloaded += (s, e) => OnDispatcher(() => AllItemsDownloaded(e.Success));
            _model.DownloadTimeout += (s, e) => OnDispatcher(() => Failed("Od dłuższego czasu nie nadchodzą dane. Sprawdź połączenie z internetem i spróbuj ponownie."));
            _model.DownloadPathError += (s, e) => OnDispatcher(() => Failed("Brak dostępu do folderu " + e.Path));
            _model.DownloadVerification += (s, e) => OnDispatcher(() => ShowSpinner = e.Running);

            if (ParametersBag.Get("SelectedComponents") is List<ComponentVersionExtended> items)
            {
                ParametersBag.Remove("SelectedComponents");
                items.ForEach(Components.Add);
                _model.ItemsToDownload = items;
                _model.Download();
            }
        }

        private void AllItemsDownloaded(bool success)
        {
            if (!success)
            {
                Failed("Nie udało się pobrać wszystkich plików.");
                return;
            }

            var configuration = _model.GetCatalogConfiguration();
            if (configuration.OnlyDownloadMode)
            {
                Message = "Pobrano wszystkie pliki do folderu " + configuration.DownloadPath;
                return;
            }

            ParametersBag.AddOrUpdate("DownloadedComponents", _model.ItemsToDownload);
            Navigator.Navigate(Navigator.ProductLicenseAcceptViewModel);
        }

        private void Failed(string message)
        {
            DownloadFailed = true;
            Message = message;
        }

        private void Retry()
        {
            DownloadFailed = false;
            Message = null;
            _model.RemoveFailed();
            _model.Download();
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
