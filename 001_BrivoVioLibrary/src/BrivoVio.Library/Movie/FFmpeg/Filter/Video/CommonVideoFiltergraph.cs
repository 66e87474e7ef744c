/*
 * Filter with one input and one output, rendered as the input's processed label, the name, an
 * optional '=' with parameters, the output's label and a closing ';'.
 */
using System;
using System.Collections.Generic;

namespace BrivoVio.Library.Movie.FFmpeg
{
    public class CommonVideoFiltergraph : ManagedFiltergraph
    {
        public CommonVideoFiltergraph() { }

        public CommonVideoFiltergraph(ISource inputSource, ISource outputSource) : base(outputSource)
        {
            InputSource = inputSource;
        }

        public ISource InputSource { get; set; }

        public override string Value
        {
            get
            {
                // With either source missing the filter renders as an empty string rather than a
                // half-built segment.
                if (OutputSource == null || InputSource == null) { return ""; }
                if (Parameters == null || Parameters.Count == 0)
                {
                    return InputSource.ProcessedLinkLabel + Name + OutputSource.LinkLabel + ";";
                }
                // For example, Name "scale" with parameters w=1280 and h=720 renders as the input
                // label, then scale=w='1280':h='720', then the output label and ';'.
                return InputSource.ProcessedLinkLabel + Name + "=" + ConcatParameters() + OutputSource.LinkLabel + ";";
            }
        }
        public override IEnumerable<ISource> GetAllInputSources()
        {
            if (InputSource == null) { return Array.Empty<ISource>(); }
            return new ISource[] { InputSource };
        }
    }
}
