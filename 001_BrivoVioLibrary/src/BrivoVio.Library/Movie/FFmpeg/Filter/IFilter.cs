namespace BrivoVio.Library.Movie.FFmpeg
{
    public interface IFilter
    {
        /// <summary>
        /// ScriptGenerator appends this text verbatim to the filtergraph.
        /// </summary>
        string Value { get; }
    }
}
