/*
 * Binds a number to a boolean that is true when the number equals the string converter parameter.
 * ConvertBack turns true back into the parameter's number, typed by the binding's target type.
 * Only int and double are handled, and the parameter is always parsed with the invariant culture.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace BrivoVio.Wpf.Converter
{
    public class NumberBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object? parameter, CultureInfo culture)
        {
            var parameterString = parameter as string;
            if (parameterString == null)
                return DependencyProperty.UnsetValue;

            // The check is on the exact runtime type, so long, float or decimal values fall
            // through to NotImplementedException.
            if (value.GetType() == typeof(int))
            {
                var parameterValue = int.Parse(parameterString, CultureInfo.InvariantCulture);
                var realValue = (int)value;
                return parameterValue.Equals(realValue);
            }
            else if (value.GetType() == typeof(double))
            {
                // Equality is exact. Parameter "0.5" matches 0.5, but a computed value such as
                // 0.1+0.2 does not match "0.3".
                var parameterValue = double.Parse(parameterString, CultureInfo.InvariantCulture);
                var realValue = (double)value;
                return parameterValue.Equals(realValue);
            }

            throw new NotImplementedException();
        }

        public object ConvertBack(object value, Type targetType, object? parameter, CultureInfo culture)
        {
            var parameterString = parameter as string;
            if (parameterString == null)
                return DependencyProperty.UnsetValue;

            // False or null returns Binding.DoNothing, so the source is only written when the
            // bound control becomes true.
            if (value is not true)
                return Binding.DoNothing;

            // The target type, not the parameter's text, decides the parse. "2.5" toward an int
            // target throws FormatException.
            if (targetType == typeof(int))
            {
                return int.Parse(parameterString, CultureInfo.InvariantCulture);
            }
            else if (targetType == typeof(double))
            {
                return double.Parse(parameterString, CultureInfo.InvariantCulture);
            }

            throw new NotImplementedException();
        }
    }
}
