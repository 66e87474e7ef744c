/*
 * Filter used inside a chain: Value is the name plus optional parameters, followed by ',' so
 * consecutive entries can be joined by plain concatenation.
 */
namespace BrivoVio.Library.Movie.FFmpeg
{
    public abstract class ManagedFilterchain : ManagedFilter
    {
        public ManagedFilterchain() { }
        public ManagedFilterchain(string name)
        {
            Name = name;
        }

        public override string Value
        {
            get
            {
                if (Parameters == null || Parameters.Count == 0)
                {
                    return Name + ",";
                }
                return Name + "=" + ConcatParameters() + ",";
            }
        }
    }
}
