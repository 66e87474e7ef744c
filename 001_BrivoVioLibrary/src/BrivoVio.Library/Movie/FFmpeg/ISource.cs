/*
 * ISource is one node of an FFmpeg filter graph: a label for its incoming stream, a label after
 * its own filter chain, that chain, and an IsFinal flag that marks the output. FileSource
 * addresses a stream of an input file by index numbers.
 */
using System.Collections.Generic;

namespace BrivoVio.Library.Movie.FFmpeg
{
    public interface ISource
    {
        string LinkLabel { get; }
        string ProcessedLinkLabel { get; }
        List<ManagedFilterchain> Filters { get; }
        bool IsFinal { get; set; }
    }

    public class FileSource : ISource
    {
        public int VideoIndex { get; set; }
        public int AudioIndex { get; set; }
        public string StreamSpecifier { get; set; } = string.Empty;
        public string FileName { get; set; } = "";
        public FileSource(int videoIndex, int audioIndex)
        {
            this.VideoIndex = videoIndex;
            this.AudioIndex = audioIndex;
            this.Filters = new List<ManagedFilterchain>();
            this.LoadParameters = new List<string>();
        }

        /// <summary>
        /// ScriptGenerator writes each entry with a leading dash before this file's -i.
        /// </summary>
        public List<string> LoadParameters { get; }

        /// <summary>
        /// VideoIndex 0, StreamSpecifier "v" and AudioIndex 1 give "[0:v:1]", and the processed
        /// label below gives "[0_v_1__next]". A whitespace-only specifier is treated as absent.
        /// </summary>
        public string LinkLabel
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(this.StreamSpecifier))
                {
                    return $"[{this.VideoIndex}:{this.StreamSpecifier}:{this.AudioIndex}]";
                }
                return $"[{this.VideoIndex}:{this.AudioIndex}]";
            }
        }

        public string ProcessedLinkLabel
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(this.StreamSpecifier))
                {
                    return $"[{this.VideoIndex}_{this.StreamSpecifier}_{this.AudioIndex}__next]";
                }
                return $"[{this.VideoIndex}_{this.AudioIndex}__next]";
            }
        }

        public List<ManagedFilterchain> Filters { get; }
        public bool IsFinal { get; set; }
    }
}
