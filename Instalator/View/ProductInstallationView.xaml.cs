/*
 * Code-behind for the installation view: the constructor only loads the XAML with its
 * ComponentsListView items control, and there are no handlers or state.
 */
using System.Windows;
using System.Windows.Controls;
using Instalator.ViewModel;

namespace Instalator.View
{
    /// <summary>
    /// Logika interakcji dla klasy ProductInstallationView.xaml
    /// </summary>
    public partial class ProductInstallationView : UserControl
    {
        /// <summary>
        /// Inicjalizuje nową kontrolkę
        /// </summary>
        public ProductInstallationView()
        {
            InitializeComponent();
        }
    }
}
