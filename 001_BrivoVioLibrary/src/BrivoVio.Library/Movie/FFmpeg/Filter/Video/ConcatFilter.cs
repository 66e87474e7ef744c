/*
 * Renders a concat filter: every source's processed label in order, "concat", optional parameters,
 * then every output's processed label. The parameterless and params constructors default the
 * missing arrays to empty arrays, so Value returns "" only when null is passed explicitly.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrivoVio.Library.Movie.FFmpeg
{
    public class ConcatFilter : ManagedFilter
    {
        public ConcatFilter() : this(Array.Empty<ISource>())
        {
        }
        public ConcatFilter(params ISource[] sources) : this(sources, Array.Empty<ISource>())
        {
        }
        public ConcatFilter(ISource[] sources, ISource[] outputs)
        {
            Name = "concat";
            Sources = sources;
            Outputs = outputs;
        }
        public IEnumerable<ISource> Sources { get; }
        public IEnumerable<ISource> Outputs { get; }
        public override string Value
        {
            get
            {
                if (Sources == null || Outputs == null) { return ""; }
                // Outputs use ProcessedLinkLabel here, whereas the other filters use LinkLabel for
                // their output.
                var output = string.Join("", Outputs.Select(x => x.ProcessedLinkLabel));
                if (Parameters == null || Parameters.Count == 0)
                {
                    // The ';' is written only when some output label is present. With no outputs,
                    // the text ends at the name or parameters. With sources labelled [a] and [b],
                    // parameter n=2 and output [v], the text is [a][b]concat=n='2'[v];.
                    return string.Join("", Sources.Select(x => x.ProcessedLinkLabel))
                        + Name
                        + output
                        + (string.IsNullOrWhiteSpace(output) ? "" : ";");
                }
                return string.Join("", Sources.Select(x => x.ProcessedLinkLabel))
                    + Name
                    + "="
                    + ConcatParameters()
                    + output
                    + (string.IsNullOrWhiteSpace(output) ? "" : ";");
            }
        }

        /// <summary>
        /// Returns the same sequence given to the constructor, so it is null if null was passed.
        /// </summary>
        public override IEnumerable<ISource> GetAllInputSources()
        {
            return Sources;
        }

        public override IEnumerable<ISource> GetAllOutputSources()
        {
            return Outputs;
        }
    }
}
