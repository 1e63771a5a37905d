/*
 * Syncs a bound collection to a ListView's selection in one direction. When SelectedItems is set
 * to a collection that is both an IList and raises CollectionChanged, the ListView's selection is
 * replaced with its contents and a handler is subscribed. Later additions to the collection are
 * added to the selection, but removals are not mirrored, and selection changes made in the
 * ListView are not written back.
 */
using System.Collections;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;

namespace Instalator.View.Behaviors
{
    internal class ListViewSelectedItemsBehavior
    {
        public static readonly DependencyProperty SelectedItemsProperty =
                DependencyProperty.RegisterAttached("SelectedItems", typeof(object), typeof(ListViewSelectedItemsBehavior),
                new PropertyMetadata(SelectedItemsChanged));

        public static object GetSelectedItems(DependencyObject obj)
        {
            return obj.GetValue(SelectedItemsProperty);
        }

        public static void SetSelectedItems(DependencyObject obj, object value)
        {
            obj.SetValue(SelectedItemsProperty, value);
        }

        private static void SelectedItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is INotifyCollectionChanged newValue)
            {
                if (e.NewValue is IList list)
                {
                    if (d is ListView listView)
                    {
                        // Clearing first makes the selection match the collection exactly,
                        // dropping anything that was selected before.
                        listView.SelectedItems.Clear();
                        foreach (var item in list)
                        {
                            listView.SelectedItems.Add(item);
                        }

                        // The lambda captures the ListView, so the handler knows which control to
                        // update when the collection raises the event.
                        newValue.CollectionChanged += (sender, args) =>
                        {
                            ListViewSelectedItemsBehavior_CollectionChanged(d, sender, args);
                        };
                    }
                }
            }
        }

        private static void ListViewSelectedItemsBehavior_CollectionChanged(DependencyObject depObj, object sender, NotifyCollectionChangedEventArgs e)
        {
            if (depObj is ListView listView)
            {
                // An item is selected only if it is in the ListView's Items and not yet selected,
                // so items missing from the list are ignored and none is added twice.
                if (e.NewItems != null && e.NewItems.Count > 0)
                {
                    foreach (var item in e.NewItems)
                        if (listView.Items.Contains(item) && !listView.SelectedItems.Contains(item))
                            listView.SelectedItems.Add(item);
                }
            }
        }

    }
}
