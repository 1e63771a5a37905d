/*
 * Code-behind for the download view: the constructor only loads the XAML with its
 * ComponentsListView items control, and adds no logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace Instalator.View
{
    /// <summary>
    /// Logika interakcji dla klasy ProductDownloadView.xaml
    /// </summary>
    public partial class ProductDownloadView : UserControl
    {
        /// <summary>
        /// Inicjalizuje nową kontrolkę
        /// </summary>
        public ProductDownloadView()
        {
            InitializeComponent();
        }
    }
}
