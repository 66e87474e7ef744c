/*
 * Maps booleans to strings; both values start as empty strings and can be replaced afterwards
 * through FalseValue and TrueValue.
 */
namespace BrivoVio.Wpf.Converter
{
    public sealed class BooleanToStringConverter : BooleanToValueConverter<string>
    {
        public BooleanToStringConverter()
            : base("", "")
        {
        }
    }
}
