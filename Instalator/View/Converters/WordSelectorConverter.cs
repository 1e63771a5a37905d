/*
 * Picks words out of a string split on single spaces, where consecutive spaces produce empty
 * words. A numeric parameter returns the word at that index, so "Alpha Beta Gamma" with "1" gives
 * "Beta". The parameter "1.." returns everything after the first word, so the same input gives
 * "Beta Gamma". An out-of-range index, any other parameter or a non-string value returns the input
 * unchanged.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Instalator.View.Converters
{
    class WordSelectorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string str && parameter is string indexStr && int.TryParse(indexStr, out int index))
            {
                string[] words = str.Split(' ');

                if (index > -1 && index < words.Length)
                {
                    return words[index];
                }
            }
            else if (value is string && parameter is string indexes && indexes == "1..")
            {
                var listWords = (value as string).Split(' ').Skip(1);

                return string.Join(" ", listWords);
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
