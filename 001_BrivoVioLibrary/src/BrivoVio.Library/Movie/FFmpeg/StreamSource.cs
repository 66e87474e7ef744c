/*
 * Two ISource kinds named by a graph label rather than by an input file. For a name "v1",
 * StreamSource uses "[v1]" as input and "[v1__next]" after its own filters. ThroughSource returns
 * its input label as its processed label, so anything that refers to its processed output gets the
 * stream under its original label.
 */
using System.Collections.Generic;

namespace BrivoVio.Library.Movie.FFmpeg
{
    public class StreamSource : ISource
    {
        public StreamSource(string targetName)
        {
            this.LinkLabel = $"[{targetName}]";
            this.ProcessedLinkLabel = $"[{targetName}__next]";
            this.Filters = new List<ManagedFilterchain>();
        }

        public string LinkLabel { get; private set; }
        public string ProcessedLinkLabel { get; private set; }
        public List<ManagedFilterchain> Filters { get; }
        public bool IsFinal { get; set; }
    }

    public class ThroughSource : ISource
    {
        public ThroughSource(string targetName)
        {
            this.LinkLabel = $"[{targetName}]";
            this.Filters = new List<ManagedFilterchain>();
        }

        public string LinkLabel { get; private set; }
        public string ProcessedLinkLabel { get { return this.LinkLabel; } }
        public List<ManagedFilterchain> Filters { get; }
        public bool IsFinal { get; set; }
    }
}
