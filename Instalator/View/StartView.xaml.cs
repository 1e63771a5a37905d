/*
 * Code-behind for the start view: the constructor only loads the XAML, an empty grid, and there
 * are no handlers or state.
 */
using System.Windows;
using System.Windows.Controls;

namespace Instalator.View
{
    /// <summary>
    /// Logika interakcji dla klasy StartView.xaml
    /// </summary>
    public partial class StartView : UserControl
    {
        /// <summary>
        /// Inicjalizuje nową kontrolkę
        /// </summary>
        public StartView()
        {
            InitializeComponent();
        }
    }
}
