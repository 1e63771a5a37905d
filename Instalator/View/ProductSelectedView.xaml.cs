/*
 * Code-behind for the selected-products view: the constructor only loads the XAML with its
 * ComponentsListView items control, and adds no logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace Instalator.View
{
    /// <summary>
    /// Logika interakcji dla klasy ProductSelectedView.xaml
    /// </summary>
    public partial class ProductSelectedView : UserControl
    {
        /// <summary>
        /// Inicjalizuje nową kontrolkę
        /// </summary>
        public ProductSelectedView()
        {
            InitializeComponent();
        }
    }
}
