/*
 * Attached properties that, once ShowPopupIfAlreadyInstalled is true on a ListView, hook its
 * SelectionChanged event and check each newly selected component before the selection stands. The
 * handler first asks a yes/no question about a Fakturka database conversion. It then shows at most
 * one of three popups: a SQL-update message, an already-installed message or the component's
 * default info message, using the texts and message type set on the same ListView. Declining a
 * popup removes the newly added items from the selection. Unless the Fakturka question is
 * declined, it then selects dependencies marked for auto selection and drops auto-selected items
 * that no manually selected item still depends on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Instalator.Commons;
using Instalator.View.Popups;

namespace Instalator.View.Behaviors
{
    internal class ListViewProductAlreadyInstalledPopupBehavior
    {
        /// <summary>
        /// Read by ShowPopup from the ListView and handed unchanged to CustomMessageBox.MessageType
        /// for every popup.
        /// </summary>
        public static readonly System.Windows.DependencyProperty MessageTypeProperty =
            System.Windows.DependencyProperty.RegisterAttached(
                "MessageType", typeof(object), typeof(ListViewProductAlreadyInstalledPopupBehavior), new System.Windows.PropertyMetadata(default(int)));

        /// <summary>
        /// Text shown when an added component's version is equal to or lower than the installed
        /// one; empty unless set on the ListView.
        /// </summary>
        public static readonly System.Windows.DependencyProperty MessageAlreadyInstalledProperty =
            System.Windows.DependencyProperty.RegisterAttached(
                "MessageAlreadyInstalled", typeof(string), typeof(ListViewProductAlreadyInstalledPopupBehavior), new System.Windows.PropertyMetadata(string.Empty));

        /// <summary>
        /// Template for the SQL-update popup: the handler replaces the literal {0} with the
        /// installed display version and {1} with the selected version number, so "{0} -&gt; {1}"
        /// becomes, for example, "8.89 -&gt; 8.90.2".
        /// </summary>
        public static readonly System.Windows.DependencyProperty MessageRequiresSqlUpdateProperty =
            System.Windows.DependencyProperty.RegisterAttached(
                "MessageRequiresSqlUpdate", typeof(string), typeof(ListViewProductAlreadyInstalledPopupBehavior), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Switch that attaches or detaches the selection handler; only a boxed bool true turns it
        /// on, and any other value or null turns it off.
        /// </summary>
        public static readonly System.Windows.DependencyProperty ShowPopupIfAlreadyInstalledProperty =
            System.Windows.DependencyProperty.RegisterAttached(
                "ShowPopupIfAlreadyInstalled", typeof(object), typeof(ListViewProductAlreadyInstalledPopupBehavior),
                new System.Windows.PropertyMetadata(ShowPopupIfAlreadyInstalledChanged));

        public static object GetMessageType(DependencyObject obj)
        {
            return obj.GetValue(MessageTypeProperty);
        }

        public static void SetMessageType(DependencyObject obj, object value)
        {
            obj.SetValue(MessageTypeProperty, value);
        }

        public static string GetMessageAlreadyInstalled(DependencyObject obj)
        {
            return (string)obj.GetValue(MessageAlreadyInstalledProperty);
        }

        public static void SetMessageAlreadyInstalled(DependencyObject obj, string value)
        {
            obj.SetValue(MessageAlreadyInstalledProperty, value);
        }

        public static string GetMessageRequiresSqlUpdate(DependencyObject obj)
        {
            return (string)obj.GetValue(MessageRequiresSqlUpdateProperty);
        }

        public static void SetMessageRequiresSqlUpdate(DependencyObject obj, string value)
        {
            obj.SetValue(MessageRequiresSqlUpdateProperty, value);
        }

        public static object GetShowPopupIfAlreadyInstalled(DependencyObject obj)
        {
            return obj.GetValue(ShowPopupIfAlreadyInstalledProperty);
        }

        public static void SetShowPopupIfAlreadyInstalled(DependencyObject obj, object value)
        {
            obj.SetValue(ShowPopupIfAlreadyInstalledProperty, value);
        }

        private static void ShowPopupIfAlreadyInstalledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ListView listView)
            {
                // Only ListView targets are handled; removing the handler before possibly adding
                // it keeps repeated true values from subscribing it twice.
                listView.SelectionChanged -= ListView_SelectionChanged;

                bool show = e.NewValue is bool && (bool)e.NewValue;

                if (show)
                {
                    listView.SelectionChanged += ListView_SelectionChanged;
                }
            }
        }

        private static void FrameworkElement_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is ListView listview)
                listview.SelectionChanged += ListView_SelectionChanged;
        }

        /// <summary>
        /// Shared by every ListView using this behavior. AutoSelectDependencies and
        /// RemoveAutoSelected set it before changing SelectedItems, so a SelectionChanged raised
        /// while it is true skips the checks; the handler clears it when it finishes.
        /// </summary>
        private static bool AutoSelected = false;

        private static void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            if (!AutoSelected)
            {
                // AddedItems holds only the items this change selected, while selectedComponents
                // below is the whole selection; both are lazy OfType views, so they read the
                // ListView's collections again each time they are enumerated.
                var addedComponents = e.AddedItems?.OfType<ComponentVersionExtended>();

                if (addedComponents != null)
                {
                    if (sender is ListView listView)
                    {
                        var selectedComponents = listView.SelectedItems?.OfType<ComponentVersionExtended>();

                        if (selectedComponents != null)
                        {
                            if (sender is DependencyObject dependencyObject)
                            {
                                // The Any lambda writes into this captured variable, so once Any
                                // returns true it holds the parsed version of the matching item,
                                // which the question then shows; IsVisible keeps a hidden list
                                // from raising popups.
                                Version fakturkaVersion = new Version();
                                // Example: selecting WAPROFAKTURKA 8.90.2 over an installed 8.89
                                // asks the question; over an installed 8.90.2, or when nothing is
                                // installed (Last null), it does not.
                                if (listView.IsVisible &&
                                    addedComponents.Any(p => p.Component.Symbol == "WAPROFAKTURKA" &&
                                    Version.TryParse(p.ComponentVersion?.VersionNumber, out fakturkaVersion) && fakturkaVersion >= new Version("8.90.2") && p.Last?.Version != null && p.Last.Version < new Version("8.90.2")))
                                {
                                    var msg = $"Fakturka {fakturkaVersion} wymaga konwersji bazy danych. Ten proces jest nieodwracalny i nie będzie możliwy powrót do starszej wersji. Czy chcesz kontynuować?";

                                    // A refusal has already removed the added items inside
                                    // ShowPopup, and returning here also skips the later popups
                                    // and the dependency selection. A confirmation falls through,
                                    // so the same item can still get the SQL-update popup next.
                                    if (!ShowPopup(sender, e, msg))
                                    {
                                        return;
                                    }
                                }

                                // Picks the first added component, other than the two excluded
                                // symbols, whose major version is higher than the installed one,
                                // or whose minor version, counted in tens, rose by at least one
                                // step within the same major. Example: 8.85 installed against 8.91
                                // gives 9 - 8 = 1, so the popup shows; 8.90 against 8.95 gives 9 -
                                // 9 = 0, so it does not.
                                if (listView.IsVisible &&
                                    addedComponents.FirstOrDefault(p => p.Component.Symbol != "WAPROZDF" && p.Component.Symbol != "WAPROUPDATE" &&      //WAPROZDF i WAPOUPDATE nie trzeba updatować
                                                             Version.TryParse(p.ComponentVersion.VersionNumber, out var pVersion) &&
                                                             p.Last != null && p.Last.Version != null && (pVersion.Major > p.Last.Version.Major || (pVersion.Major >= p.Last.Version.Major &&     //nowsza wersja major
                                                                 pVersion.Minor / 10 - p.Last.Version.Minor / 10 >= 1))) is ComponentVersionExtended upgrade) // lub zmiana wersji w minorze np. z 899 na co najmniej 900
                                {
                                    // When the property is not set, GetValue returns its
                                    // string.Empty default.
                                    var msg = dependencyObject.GetValue(MessageRequiresSqlUpdateProperty).ToString();

                                    var latestVersion = upgrade.ComponentVersion.VersionNumber;
                                    var currentVersion = upgrade.Last.DisplayVersion;

                                    // Plain Replace rather than string.Format, so any other braces
                                    // in the text are left as they are.
                                    msg = msg.Replace("{0}", currentVersion).Replace("{1}", latestVersion);

                                    // The answer is not checked here: a refusal removes the added
                                    // items in ShowPopup, and the dependency handling below still
                                    // runs on whatever remains selected.
                                    ShowPopup(sender, e, msg);
                                }
                                else if (listView.IsVisible &&
                                    addedComponents.Any(p => Version.TryParse(p.ComponentVersion.VersionNumber, out var pVersion) && p.Last != null && (pVersion <= p.Last.Version)))
                                {
                                    var msg = dependencyObject.GetValue(MessageAlreadyInstalledProperty).ToString();

                                    ShowPopup(sender, e, msg);
                                }
                                else if (listView.IsVisible)
                                {
                                    // Gathers the messages of all added components in list order;
                                    // only the first one with MessageKey 0 is shown.
                                    IEnumerable<InstalatorCore.Components.DatabaseEntities.Message> messages = addedComponents.Where(p => p.ComponentVersion.Message != null).SelectMany(p => p.ComponentVersion.Message);

                                    if (messages != null)
                                    {
                                        InstalatorCore.Components.DatabaseEntities.Message defaultInfoMessage = messages.FirstOrDefault(p => p.MessageKey == 0);

                                        if (defaultInfoMessage != null)
                                        {
                                            //wyświetl komunikat związany z dodatkiem wg kolejności na liście tylko jeżeli żadna z zależności nie jest w liście zaznaczonych lub jeżeli dodatek nie jest zainstalowany
                                            if (!DependenciesAlreadySelectedOrInstalled(listView.Items.OfType<ComponentVersionExtended>().ToList(), selectedComponents.ToList(), addedComponents.ToList()))
                                            {
                                                ShowPopup(sender, e, defaultInfoMessage.Content);
                                            }
                                        }
                                    }
                                }

                                // These run after any popup, so items removed by a refusal are
                                // already gone from selectedComponents. Auto-selection comes
                                // first, and afterwards auto-selected items that no manual
                                // selection depends on are cleared.
                                AutoSelectDependencies(listView, selectedComponents);
                                RemoveAutoSelected(listView, selectedComponents);
                            }
                        }
                    }
                }
            }

            // This also runs for calls that skipped the checks, so the next change made by the
            // user is checked again.
            AutoSelected = false;
        }

        /// <summary>
        /// Shows a modal yes/no box centred over the window that contains the ListView. It returns
        /// true only when ShowDialog returns true, so closing the box any other way counts as no.
        /// </summary>
        private static bool ShowPopup(object sender, SelectionChangedEventArgs e, string msg)
        {
            if (sender is DependencyObject depObj)
            {
                string caption = "Pytanie";
                object messageType = depObj.GetValue(MessageTypeProperty);
                Window mainWindow = Window.GetWindow(depObj);

                bool isOkClicked = new Window
                {
                    Content = new CustomMessageBox
                    {
                        Message = msg,
                        Caption = caption,
                        MessageType = messageType,
                        OKButtonText = "Tak",
                        CancelButtonText = "Nie"
                    },
                    Owner = mainWindow,
                    SizeToContent = SizeToContent.WidthAndHeight,
                    WindowStyle = WindowStyle.None,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    ResizeMode = ResizeMode.NoResize,
                    ShowInTaskbar = false
                }.ShowDialog() == true;

                // On no, every item this change added is taken back out of the selection, which
                // raises SelectionChanged again for the removal.
                if (e.AddedItems.Count > 0 && !isOkClicked)
                {
                    if (sender is ListView listView)
                    {
                        foreach (var item in e.AddedItems)
                        {
                            listView.SelectedItems.Remove(item);
                        }
                    }
                }

                return isOkClicked;
            }
            // A sender that is not a DependencyObject gets no popup and counts as a refusal.
            return false;
        }

        /// <summary>
        /// Selects the list items that the current selection depends on with AutoSelection set.
        /// Example: if selected A depends on B with AutoSelection, and B is not installed or is
        /// installed in an older version, B is added. If any selected item already has an id in the
        /// dependency set, no item is added. selectedItems is the handler's lazy view, so it
        /// reflects SelectedItems each time it is evaluated.
        /// </summary>
        private static void AutoSelectDependencies(ListView listView, IEnumerable<ComponentVersionExtended> selectedItems)
        {
            AutoSelected = true;

            //pobierz zależności ze wszystkich zaznaczonych dodatków
            IEnumerable<InstalatorCore.Components.DatabaseEntities.Depends> depends =
                selectedItems.SelectMany(p => p.ComponentVersion.Depends)
                .Where(p => p != null)          // jakoś sie wyszukały nulle
                .Where(p => p.AutoSelection);   // tylko te wybrane które mają przypisane AutoSelection

            //pobierz id dodatków na liście które mają być automatycznie zaznaczone
            IEnumerable<int> itemsToAdd = depends.Select(p => p.DependencyId).Distinct();

            //pobierz dodatki z listy, które mają zostać zaznaczone
            var components = listView.Items.OfType<ComponentVersionExtended>().
                Where(x => itemsToAdd.Contains(x.ComponentVersion.Id) &&    //ten dodatek jest w liście do dodania
                        !selectedItems.Any(c => itemsToAdd.Contains(c.ComponentVersion.Id)) &&  //żaden z dodatków zaznaczonych nie jest w liście dodatków do dodania
                        InstalledVersionOlderThanNew(x));                                       //niezainstalowany lub zainstalowany w starszej wersji

            //zaznacz tylko te które nie są zaznaczone
            foreach (var item in components)
            {
                // The flag tells RemoveAutoSelected that the user did not choose this item.
                item.AutoSelected = true;
                listView.SelectedItems.Add(item);
            }
        }

        /// <summary>
        /// Deselects auto-selected items that no manually selected item lists as a dependency of
        /// any kind, and clears their flag. Example: after the user unselects A, an auto-selected B
        /// that only A depended on is removed; if another manual item also depends on B, B stays.
        /// </summary>
        private static void RemoveAutoSelected(ListView listView, IEnumerable<ComponentVersionExtended> selectedItems)
        {
            AutoSelected = true;

            //pobierz zależności ze wszystkich zaznaczonych dodatków które nie są automatycznie zaznaczone
            IEnumerable<int> itemsToKeepSelected = selectedItems.Where(p => p.AutoSelected == false)
                .SelectMany(p => p.ComponentVersion.Depends)
                .Where(p => p != null)          // jakoś sie wyszukały nulle
                .Select(x => x.DependencyId).ToList();

            //pobierz wszystkie automatycznie zaznaczone dodatki
            IEnumerable<ComponentVersionExtended> autoSelectedItems = selectedItems.Where(p => p.AutoSelected == true);

            //wyłączanie od wybierania z listy i z zaznaczenia
            var componentsToBeUnselected = new List<ComponentVersionExtended>();
            // Items are collected first and removed in a second loop, because autoSelectedItems
            // reads SelectedItems lazily and removing inside this loop would change the collection
            // being enumerated.
            foreach (var item in autoSelectedItems)
            {
                if (itemsToKeepSelected.Any(x => x == item.ComponentVersion.Id) == false)
                {
                    item.AutoSelected = false;
                    componentsToBeUnselected.Add(item);
                }
            }

            foreach (var item in componentsToBeUnselected)
            {
                listView.SelectedItems.Remove(item);
            }
        }

        /// <summary>
        /// Returns true when nothing is installed (Last null) or when the installed version is
        /// lower than the parsed new one; for example, 8.89 installed against 8.90 gives true. An
        /// unparsable version number or any exception gives false.
        /// </summary>
        private static bool InstalledVersionOlderThanNew(ComponentVersionExtended componentVersionExtended)
        {
            try
            {
                if (componentVersionExtended.Last == null)
                {
                    return true;
                }

                if (Version.TryParse(componentVersionExtended.ComponentVersion.VersionNumber, out var componentVersion))
                {
                    return componentVersionExtended.Last.Version < componentVersion;
                }

                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true as soon as one PromptSelection dependency of an added item is already
        /// selected, or is in the list with an installed version (Last not null). With no such
        /// dependencies it returns false, so the info message is shown.
        /// </summary>
        private static bool DependenciesAlreadySelectedOrInstalled(List<ComponentVersionExtended> allItems, List<ComponentVersionExtended> alreadySelected, List<ComponentVersionExtended> addeditems)
        {
            var depends = addeditems.SelectMany(p => p.ComponentVersion.Depends).Where(p => p != null).Where(p => p.PromptSelection);

            foreach (var item in depends)
            {
                if (alreadySelected.Any(p => p.ComponentVersion.Id == item.DependencyId) ||
                    allItems.Any(p => p.ComponentVersion.Id == item.DependencyId && p.Last != null))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
