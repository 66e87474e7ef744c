/*
 * Adds one optional output source to ManagedFilter. GetAllOutputSources reports it as a
 * one-element sequence, or as an empty array when unset, so this method never returns null.
 */
using System;
using System.Collections.Generic;

namespace BrivoVio.Library.Movie.FFmpeg
{
    public abstract class ManagedFiltergraph : ManagedFilter
    {
        public ISource OutputSource { get; set; }

        public ManagedFiltergraph() { }

        protected ManagedFiltergraph(ISource outputSource)
        {
            OutputSource = outputSource;
        }

        public override IEnumerable<ISource> GetAllOutputSources()
        {
            if (OutputSource == null) { return Array.Empty<ISource>(); }
            return new ISource[] { OutputSource };
        }
    }
}
