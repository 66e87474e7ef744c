/*
 * Maps true to Visible and false or null to Collapsed, and maps them back through the base
 * converter.
 */
using System.Windows;


namespace BrivoVio.Wpf.Converter
{
    public sealed class BooleanToVisibilityConverter : BooleanToValueConverter<Visibility>
    {
        public BooleanToVisibilityConverter()
            : base(Visibility.Collapsed, Visibility.Visible)
        {
        }
    }

}
