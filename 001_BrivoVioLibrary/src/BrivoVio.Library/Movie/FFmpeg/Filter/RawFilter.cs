/*
 * Filter whose text is set directly in Value and written out unchanged.
 */
namespace BrivoVio.Library.Movie.FFmpeg
{
    public class RawFilter : IFilter
    {
        public string Value { get; set; } = "";
        public override string ToString()
        {
            return Value;
        }
    }
}
