/*
 * A generic two-way WPF converter that maps a boolean to one of two configurable values and maps a
 * value back to a boolean by comparing it with TrueValue. The subclasses only choose the starting
 * pair through the constructor.
 */
using System;
using System.Windows.Data;

namespace BrivoVio.Wpf.Converter
{
    public class BooleanToValueConverter<T> : IValueConverter
    {
        public BooleanToValueConverter(T falseValue, T trueValue)
        {
            FalseValue = falseValue;
            TrueValue = trueValue;
        }

        public T FalseValue { get; set; }

        public T TrueValue { get; set; }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null source counts as false. Any other non-bool value makes the cast below throw
            // InvalidCastException.
            if (value == null)
            {
                return FalseValue;
            }

            return (bool)value ? TrueValue : FalseValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only a value equal to TrueValue gives true. Null and every other value, FalseValue
            // included, give false.
            return value != null ? value.Equals(TrueValue) : false;
        }
    }
}
