/*
 * Shows a license document in a DocumentViewer driven by two attached properties, a list of
 * licenses and a selected variant. Each change callback reads the other property's current value,
 * so loading happens on whichever is set second and again on every later change of either. Loading
 * picks the first license whose Variant contains the selected variant, ignoring case. It shows the
 * document only if that license's LocalPath is an existing .xps file. After loading, a one-shot
 * handler adjusts the viewer's offset and zoom once the pages are laid out.
 */
using InstalatorCore.Components.DatabaseEntities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Xps.Packaging;

namespace Instalator.View.Behaviors
{
    class DocumentViewerBehavior
    {
        public static readonly DependencyProperty LicensesProperty
            = DependencyProperty.RegisterAttached("Licenses", typeof(List<InstalatorCore.Components.DatabaseEntities.License>), typeof(DocumentViewerBehavior),
                new PropertyMetadata(ChangedLicenses));

        public static readonly DependencyProperty SelectedVariantProperty
            = DependencyProperty.RegisterAttached("SelectedVariant", typeof(string), typeof(DocumentViewerBehavior),
                new PropertyMetadata(ChangedSelection));

        public static List<InstalatorCore.Components.DatabaseEntities.License> GetLicenses(DependencyObject obj)
        {
            return (List<InstalatorCore.Components.DatabaseEntities.License>)obj.GetValue(LicensesProperty);
        }

        public static void SetLicenses(DependencyObject obj, List<InstalatorCore.Components.DatabaseEntities.License> value)
        {
            obj.SetValue(LicensesProperty, value);
        }

        public static string GetSelectedVariant(DependencyObject obj)
        {
            return (string)obj.GetValue(SelectedVariantProperty);
        }

        public static void SetSelectedVariant(DependencyObject obj, string value)
        {
            obj.SetValue(SelectedVariantProperty, value);
        }

        /// <summary>
        /// Reacts only on a DocumentViewer and only once a variant is already set; a null new list
        /// leaves the current document in place.
        /// </summary>
        private static void ChangedLicenses(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is DocumentViewer viewer)
            {
                string selectedVariant = viewer.GetValue(SelectedVariantProperty) as string;
                if (selectedVariant is not null)
                {
                    IEnumerable licenses = e.NewValue as IEnumerable;

                    if (licenses is not null)
                    {
                        CreateDocument(viewer, selectedVariant, licenses);
                    }
                }
            }
        }

        /// <summary>
        /// A null variant leaves the current document unchanged rather than clearing it.
        /// </summary>
        private static void ChangedSelection(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is DocumentViewer viewer)
            {
                string variant = e.NewValue as string;
                if (variant is not null)
                {
                    IEnumerable licenses = viewer.GetValue(LicensesProperty) as IEnumerable;

                    if (licenses is not null)
                    {
                        CreateDocument(viewer, variant, licenses);
                    }
                }
            }
        }

        /// <summary>
        /// Non-License items in the collection are skipped by OfType; an empty result returns
        /// without touching the viewer.
        /// </summary>
        private static void CreateDocument(DocumentViewer documentViewer, string variant, IEnumerable licenses)
        {
            IEnumerable<InstalatorCore.Components.DatabaseEntities.License> licenseEntries = licenses.OfType<InstalatorCore.Components.DatabaseEntities.License>();

            if (!licenseEntries.Any()) { return; }

            // Containment match, ignoring case: variant "pro" selects a license whose Variant is
            // "Professional", because IndexOf returns 0 there. If no license matches, the path is
            // "".
            string localPath = licenseEntries.FirstOrDefault(p => p.Variant.IndexOf(variant, StringComparison.OrdinalIgnoreCase) > -1)?.LocalPath ?? "";

            FileInfo fileInfo = new FileInfo(localPath);
            string[] extensions = { ".xps" };
            // The extension check ignores case, so ".XPS" is accepted; any other extension, or a
            // missing file, leaves the viewer's current document untouched.
            if (fileInfo.Exists && extensions.Any(p => string.Compare(fileInfo.Extension, p, StringComparison.OrdinalIgnoreCase) == 0))
            {
                documentViewer.Document = new XpsDocument(fileInfo.FullName, FileAccess.Read).GetFixedDocumentSequence();
                // Subscribed on each successful load; the handler detaches itself after its first
                // run, so the offset and zoom are applied once per loaded document.
                documentViewer.PageViewsChanged += DocumentViewer_PageViewsChanged;
            }
        }

        private static void DocumentViewer_PageViewsChanged(object sender, EventArgs e)
        {
            if (sender is DocumentViewer viewer)
            {
                // Applied only after page views exist, because setting them before layout would
                // have no pages to act on. The handler then detaches so later page changes keep
                // the user's own scrolling and zoom.
                viewer.HorizontalOffset = 88;
                viewer.Zoom = 90;
                viewer.PageViewsChanged -= DocumentViewer_PageViewsChanged;
            }
        }
    }
}
