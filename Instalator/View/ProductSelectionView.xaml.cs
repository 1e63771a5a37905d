/*
 * Code-behind for the product selection view: the constructor only loads the XAML with its list,
 * SQL checkbox and next button, and adds no logic.
 */
using System.Windows;
using System.Windows.Controls;
using Instalator.ViewModel;

namespace Instalator.View
{
    /// <summary>
    /// Logika interakcji dla klasy ProductSelectionView.xaml
    /// </summary>
    public partial class ProductSelectionView : UserControl
    {
        /// <summary>
        /// Inicjalizuje nową kontrolkę
        /// </summary>
        public ProductSelectionView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Hands the list's whole selection to the view model after every change.
        /// </summary>
        private void ComponentsListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (DataContext as ProductSelectionViewModel)?.SelectionChangedCommand.Execute(ComponentsListView.SelectedItems);
        }
    }
}
