/*
 * Base class for every wizard screen. It raises PropertyChanged for WPF bindings and logs creation
 * and finalization under a per-instance GUID, so the two log lines can be paired. Each screen must
 * implement Init, which Navigator's handlers call with that screen's model or with null.
 */
using NLog;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Instalator.ViewModel.Helpers
{
    internal abstract class BindableViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }

        private Guid guid;
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        public BindableViewModel()
        {
            string name = GetType().Name;
            guid = System.Guid.NewGuid();
            _logger.Info($"Utworzono {name}: {guid}");
        }

        ~BindableViewModel()
        {
            string name = GetType().Name;
            _logger.Info($"Zamknieto {name}: {guid}");
        }

        public abstract void Init(object model);
    }
}
