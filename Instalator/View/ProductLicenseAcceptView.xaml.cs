/*
 * Code-behind for the license acceptance view: the constructor only loads the XAML, whose single
 * ListView is named ComponentsListView.
 */
using System.Windows;
using System.Windows.Controls;

namespace Instalator.View
{
    /// <summary>
    /// Logika interakcji dla klasy ProductLicenseAcceptView.xaml
    /// </summary>
    public partial class ProductLicenseAcceptView : UserControl
    {
        /// <summary>
        /// Inicjalizuje nową kontrolkę
        /// </summary>
        public ProductLicenseAcceptView()
        {
            InitializeComponent();
        }
    }
}
