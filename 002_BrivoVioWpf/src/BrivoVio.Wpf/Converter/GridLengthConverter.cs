/*
 * Converts a double into a star-sized GridLength and back. Null, negative and NaN all become Auto,
 * and Auto converts back to -1, so the pair round-trips.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace BrivoVio.Wpf.Converter
{
    public class GridLengthConverter : IValueConverter
    {
        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return GridLength.Auto;
            }

            var v = (double)value;
            GridLength ret;
            // For example, 2.0 becomes 2* and -1 or NaN becomes Auto. Zero stays a star length of
            // 0*.
            if (v < 0 || double.IsNaN(v))
            {
                ret = GridLength.Auto;
            }
            else
            {
                ret = new GridLength((double)value, GridUnitType.Star);
            }

            return ret;
        }

        public object ConvertBack(object value, Type targetType, object? parameter, CultureInfo culture)
        {
            var grid = (GridLength)value;

            // Auto becomes -1, which Convert maps back to Auto. Any other length returns its Value
            // whatever its unit type.
            if (grid == GridLength.Auto)
            {
                return -1;
            }

            return grid.Value;
        }
    }
}
