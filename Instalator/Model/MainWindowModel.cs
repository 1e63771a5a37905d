/*
 * Holds no state or behaviour, and its constructor does nothing.
 */
using System.Windows;
using Instalator.Model;
using System.Windows.Controls;
using Instalator.ViewModel.Helpers;

namespace Instalator.Model
{
    class MainWindowModel
    {
        public MainWindowModel()
        {

        }
    }
}
