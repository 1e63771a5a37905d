/*
 * Formats a byte count stored as a long as whole kilobytes or megabytes, chosen by the parameter
 * "K" or "M", using truncating integer division. Any other value type, including int, or any other
 * parameter, yields an empty string. For example, 1572864 gives "1536 KB" with "K" and "1 MB" with
 * "M".
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Instalator.View.Converters
{
    class UnitPrefixConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if(value is long number)
            {
                return ConvertSize(parameter, number);
            }

            return "";
        }

        private static object ConvertSize(object parameter, long number)
        {
            string unitPrefix = parameter as string;

            if (unitPrefix is not null)
            {
                switch (unitPrefix)
                {
                    case "K":
                        {
                            // Integer division drops the remainder, so 2047 bytes shows as "1 KB"
                            // and anything under 1024 as "0 KB".
                            return $"{number / 1024 } KB";
                        }

                    case "M":
                        {
                            return $"{number / 1024 / 1024 } MB";
                        }
                }
            }

            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Display-only; binding back throws.
            throw new NotSupportedException();
        }
    }
}
