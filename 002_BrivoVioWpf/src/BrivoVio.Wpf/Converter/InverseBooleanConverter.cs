/*
 * Negates a boolean for bindings toward bool targets. Converting back is not supported and always
 * throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace BrivoVio.Wpf.Converter
{
    [ValueConversion(typeof(bool), typeof(bool))]
    public class InverseBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object? parameter, CultureInfo culture)
        {
            // A non-bool target type, such as a string property, throws instead of producing a
            // value.
            if (targetType != typeof(bool))
                throw new InvalidOperationException();

            return !(bool)value;
        }

        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
