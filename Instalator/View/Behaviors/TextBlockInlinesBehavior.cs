/*
 * Turns a string into TextBlock inlines, painting the text between the markers 'color=red' and
 * 'color' red and leaving everything else in the default colour.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using NLog;

namespace Instalator.View.Behaviors
{
	class TextBlockInlinesBehavior
	{
		private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

		public static readonly DependencyProperty InlinesProperty =
			DependencyProperty.RegisterAttached("Inlines", typeof(string), typeof(TextBlockInlinesBehavior),
				new PropertyMetadata(InlinesPropertyChanged));

		public static string GetInlines(DependencyObject obj)
		{
			return (string) obj.GetValue(InlinesProperty);
		}

		public static void SetInlines(DependencyObject obj, string value)
		{
			obj.SetValue(InlinesProperty, value);
		}
		
		private static void InlinesPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is TextBlock txb)
			{
				// Existing inlines are cleared first, so a null or empty value leaves the
				// TextBlock blank.
				txb.Inlines.Clear();
				if (e.NewValue is string message && !string.IsNullOrEmpty(message))
				{
					// Each match is either a plain prefix followed by a red part and its closing
					// marker, or, where no marker pair remains, all the remaining text in group 3.
					// For "a 'color=red'b'color' c", the first match yields "a " and red "b", and
					// a later match yields " c".
					var regex = new Regex("([\\s\\S]*?)'color=red'([\\s\\S]*?)'color'|([\\s\\S]*)",
						RegexOptions.Multiline);
					var matchData = regex.Matches(message);

					if (matchData.Count > 0)
					{
						// A group that took no part in a match has an empty Value, so it adds an
						// empty inline rather than failing.
						foreach (Match mat in matchData)
						{
							// lewa strona od koloru czerwonego
							if (mat.Groups.Count > 1)
							{
								txb.Inlines.Add(mat.Groups[1].Value);
							}

							// tekst o kolorze czerwonym
							if (mat.Groups.Count > 2)
							{
								txb.Inlines.Add(new Run(mat.Groups[2].Value) {Foreground = Brushes.Red});
							}

							// prawa strona kończąca kolor czerwony
							if (mat.Groups.Count > 3)
							{
								txb.Inlines.Add(new Run(mat.Groups[3].Value));
							}
						}
					}
					else
					{
						txb.Inlines.Add(message);
					}
				}
			}
		}
	}
}
