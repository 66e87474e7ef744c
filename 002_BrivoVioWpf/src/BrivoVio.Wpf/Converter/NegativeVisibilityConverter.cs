/*
 * Chooses visibility from the sign of a number or from a boolean. A negative number or false
 * collapses the element, and anything else, null included, leaves it visible.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace BrivoVio.Wpf.Converter
{
    public class NegativeVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object? parameter, CultureInfo culture)
        {
            bool ret = false;

            if (value == null)
            {
                // A null value is treated as not negative, so the element stays visible.
                ret = false;
            }
            else if (value is double)
            {
                var v = (double)value;
                ret = v < 0;
            }
            else if (value is float)
            {
                var v = (float)value;
                ret = v < 0;
            }
            else if (value is int)
            {
                var v = (int)value;
                ret = v < 0;
            }
            else if (value is bool)
            {
                var v = (bool)value;
                ret = !v;
            }
            else
            {
                // Any other type is parsed as an integer from its text using the binding culture.
                // For example, "5" stays visible and "-3" collapses. Non-integer text throws
                // FormatException, and a null ToString result parses as -1, which collapses.
                ret = int.Parse(value.ToString() ?? "-1", culture) < 0;
            }
            return ret ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object? parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
