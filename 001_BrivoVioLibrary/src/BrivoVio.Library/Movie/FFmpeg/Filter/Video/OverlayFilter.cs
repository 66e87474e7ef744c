/*
 * Two-input filter: the base class's input is the main input, and a second overlay input sits on
 * it. Renders both processed labels, the name ("overlay" unless another is given), optional
 * parameters, the output label and ';'.
 */
namespace BrivoVio.Library.Movie.FFmpeg
{
    public class OverlayFilter : CommonVideoFiltergraph
    {
        public OverlayFilter()
        {
            Name = "overlay";
        }

        public OverlayFilter(ISource mainInput, ISource overlayInput, ISource output)
            : base(mainInput, output)
        {
            Name = "overlay";
            OverlayInputSource = overlayInput;
        }

        /// <summary>
        /// Lets the same two-input layout render under a different filter name.
        /// </summary>
        public OverlayFilter(string filterName, ISource mainInput, ISource overlayInput, ISource output)
            : base(mainInput, output)
        {
            Name = filterName;
            OverlayInputSource = overlayInput;
        }

        public ISource OverlayInputSource { get; set; }

        public override string Value
        {
            get
            {
                // Only the two inputs are required. A missing output gives an empty label but
                // still writes ';', whereas the base class returns "" when the output is missing.
                if (OverlayInputSource == null || InputSource == null) { return ""; }
                var output = OutputSource?.LinkLabel ?? "";
                if (Parameters == null || Parameters.Count == 0)
                {
                    return InputSource.ProcessedLinkLabel + OverlayInputSource.ProcessedLinkLabel + Name + output + ";";
                }
                return InputSource.ProcessedLinkLabel + OverlayInputSource.ProcessedLinkLabel + Name + "=" + ConcatParameters() + output + ";";
            }
        }
    }
}
