namespace BrivoVio.Library.Movie.Mixer
{
    /// <summary>
    /// Processor that runs the filters. CPU is the only defined value.
    /// </summary>
    public enum FilterProcessor
    {
        CPU,
    }
}
