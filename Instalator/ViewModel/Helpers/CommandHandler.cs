using System;
using System.Windows.Input;

namespace Instalator.ViewModel.Helpers
{
    /// <summary>
    /// A command bound from the views: runs its action with the command parameter, or without it;
    /// whether it can run is fixed when it is made.
    /// </summary>
    internal class CommandHandler : ICommand
    {
        private readonly Action<object> _execute;
        private readonly bool _canExecute;

        public CommandHandler(Action execute, bool canExecute) : this(parameter => execute(), canExecute)
        {
        }

        public CommandHandler(Action<object> execute, bool canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) => _canExecute;

        public void Execute(object parameter) => _execute(parameter);
    }
}
