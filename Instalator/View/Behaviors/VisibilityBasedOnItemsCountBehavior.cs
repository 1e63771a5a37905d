using System.Windows;

namespace Instalator.View.Behaviors
{
    internal class VisibilityBasedOnItemsCountBehavior
    {
        /// <summary>
        /// Get the Count of Items in the ListView.
        /// </summary>
        /// <param name="obj">DependencyObject whose value is to be returned.</param>
        /// <returns>Returns the Count of Items.</returns>
        public static int GetCount(DependencyObject obj)
        {

            return (int)obj.GetValue(CountProperty);
        }

        /// <summary>
        /// Set the Count of Items in the ListView.
        /// <param name="obj">DependencyObject whose value is to be set.</param>
        /// <param name="value">Value to set.</param>
        /// </summary>
        public static void SetCount(DependencyObject obj, int value)
        {
            obj.SetValue(CountProperty, value);
        }

        public static readonly System.Windows.DependencyProperty CountProperty =
            System.Windows.DependencyProperty.RegisterAttached("Count", typeof(int), typeof(VisibilityBasedOnItemsCountBehavior),
                new PropertyMetadata(CountPropertyChanged));

        private static void CountPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is FrameworkElement frameworkElement)
            {
                if (e.NewValue is int countValue)
                {
                    frameworkElement.Visibility = countValue > 1 ? Visibility.Visible : Visibility.Collapsed;
                }
            }
        }
    }

}
