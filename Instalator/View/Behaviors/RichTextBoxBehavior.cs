/*
 * Loads an RTF license file into a RichTextBox, chosen by two attached properties: a license list
 * and a selected variant. Whichever of the two is set last calls CreateDocument, and only when
 * both hold values. CreateDocument picks the first matching license and starts a background task.
 * That task loads the file through the UI dispatcher and reloads while the box is still not
 * visible, because only a successful load makes it visible.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using NLog;
using InstalatorCore.Components.DatabaseEntities;

namespace Instalator.View.Behaviors
{
	class RichTextBoxBehavior
	{
		private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

		public static readonly DependencyProperty LicensesProperty =
			DependencyProperty.RegisterAttached("Licenses", typeof(IEnumerable<License>), typeof(RichTextBoxBehavior),
				new PropertyMetadata(ChangedLicenses));

		public static List<License> GetLicenses(DependencyObject obj)
		{
			return (List<License>) obj.GetValue(LicensesProperty);
		}

		public static void SetLicenses(DependencyObject obj, List<License> value)
		{
			obj.SetValue(LicensesProperty, value);
		}

		public static readonly DependencyProperty SelectedVariantProperty =
			DependencyProperty.RegisterAttached("SelectedVariant", typeof(string), typeof(RichTextBoxBehavior),
				new PropertyMetadata(ChangedSelection));

		public static string GetSelectedVariant(DependencyObject obj)
		{
			return (string) obj.GetValue(SelectedVariantProperty);
		}

		public static void SetSelectedVariant(DependencyObject obj, string value)
		{
			obj.SetValue(SelectedVariantProperty, value);
		}

		private static void ChangedLicenses(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is RichTextBox tb)
			{
				var variant = tb.GetValue(SelectedVariantProperty) as string;
				if (variant != null)
				{
					if (e.NewValue is IEnumerable licenses)
					{
						CreateDocument(tb, variant, licenses);
					}
				}
			}
		}

		private static void ChangedSelection(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is RichTextBox tb)
			{
				var variant = e.NewValue as string;
				if (variant != null)
				{
					if (tb.GetValue(LicensesProperty) is IEnumerable licenses)
					{
						CreateDocument(tb, variant, licenses);
					}
				}
			}
		}

		private static void CreateDocument(RichTextBox richTextBox, string variant, IEnumerable licenses)
		{
			// OfType skips null entries and anything that is not a License, so a list with no
			// License objects returns here without touching the box.
			var licenseEntries = licenses.OfType<License>();

			if (!licenseEntries.Any())
				return;

			// The match is a case-insensitive substring test, and the first license in list order
			// wins: with variant "pro", a license whose Variant is "Standard PRO" is chosen.
			var documentPath =
				licenseEntries.FirstOrDefault(p => p.Variant.IndexOf(variant, StringComparison.OrdinalIgnoreCase) > -1)
					?.LocalPath ?? "";
			var fi = new FileInfo(documentPath);

			try
			{
				// Runs off the UI thread so the one-second sleeps below do not freeze the window.
				Task.Factory.StartNew(() =>
				{
					if (fi.Exists)
					{
						LoadDocument(richTextBox, documentPath);

						// After the first load, the loop checks visibility up to five times,
						// sleeping a second and reloading whenever the box is not Visible. That
						// means at most six loads over about five seconds.
						for (int i = 0; i < 5; i++)
						{
							if (richTextBox.Dispatcher.Invoke(() => richTextBox.Visibility) == Visibility.Visible)
							{
								break;
							}

							Thread.Sleep(1000);
							LoadDocument(richTextBox, documentPath);
						}
					}
				});
			}
			catch (Exception e)
			{
				_logger.Error(e, "Nie udało się załadować dokumentu z licencją");
			}
		}

		private static void LoadDocument(RichTextBox richTextBox, string documentPath)
		{
			// Marshals to the application dispatcher because the TextRange and the RichTextBox
			// belong to the UI thread. A failure is logged here and leaves Visibility unchanged,
			// which is what makes the caller try again.
			Application.Current.Dispatcher.Invoke(() =>
				{
					try
					{
						using (FileStream fStream = File.Open(documentPath, FileMode.Open, FileAccess.Read))
						{
							// The range spans the whole document, so Load replaces all existing
							// content with the RTF read from the file.
							TextRange textRange = new TextRange(richTextBox.Document.ContentStart,
								richTextBox.Document.ContentEnd);

							textRange.Load(fStream, DataFormats.Rtf);
							richTextBox.Visibility = Visibility.Visible;
						}
					}
					catch (Exception e)
					{
						_logger.Error(e, "Nie udało się załadować dokumentu z licencją");
					}
				}
			);
		}
	}
}
