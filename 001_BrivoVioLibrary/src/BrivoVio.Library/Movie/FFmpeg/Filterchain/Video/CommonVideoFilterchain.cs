/*
 * Chain filter that has no sources of its own; both source queries return empty arrays.
 */
using System;
using System.Collections.Generic;

namespace BrivoVio.Library.Movie.FFmpeg
{
    public class CommonVideoFilterchain : ManagedFilterchain
    {
        public CommonVideoFilterchain() { }
        public CommonVideoFilterchain(string name) : base(name) { }
        /// <summary>
        /// The second argument becomes a key with an empty value, which ConcatParameters writes
        /// bare and unescaped, so ("scale", "1280:720") renders scale=1280:720, with its colon
        /// intact.
        /// </summary>
        public CommonVideoFilterchain(string name, string value) : this(name, value, string.Empty) { }
        public CommonVideoFilterchain(string name, string key, string value) : base(name)
        {
            Parameters.Add(new KeyValuePair<string, string>(key, value));
        }

        public override IEnumerable<ISource> GetAllInputSources()
        {
            return Array.Empty<ISource>();
        }

        public override IEnumerable<ISource> GetAllOutputSources()
        {
            return Array.Empty<ISource>();
        }
    }
}
