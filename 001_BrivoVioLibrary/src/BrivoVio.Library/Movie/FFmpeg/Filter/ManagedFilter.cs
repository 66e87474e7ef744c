/*
 * Base for filters that render themselves as FFmpeg filter text. Subclasses build Value from Name,
 * their sources and the Parameters list, which ConcatParameters turns into an option string.
 * ToString returns Value, so a filter can be placed straight into string concatenation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BrivoVio.Library.Movie.FFmpeg
{
    public abstract class ManagedFilter : IFilter
    {
        protected ManagedFilter() { }

        public string Name { get; set; } = "";
        public List<KeyValuePair<string, string>> Parameters { get; } = new List<KeyValuePair<string, string>>();

        public abstract string Value { get; }
        public abstract IEnumerable<ISource> GetAllInputSources();
        public abstract IEnumerable<ISource> GetAllOutputSources();

        public override string ToString()
        {
            return Value;
        }
        /// <summary>
        /// Joins parameters with ':' and trims the last one. A key with a blank value is written
        /// bare; any other value is quoted, so the value a:b\c becomes 'a\:b\\c'.
        /// </summary>
        protected string ConcatParameters()
        {
            var sb = new StringBuilder();
            foreach (var parameter in Parameters)
            {
                sb.Append(parameter.Key);
                if (!string.IsNullOrWhiteSpace(parameter.Value))
                {
                    sb.Append("=\'");
                    // Backslashes are doubled before colons are escaped; in the reverse order the
                    // backslash added before each colon would be doubled too.
                    sb.Append(parameter.Value.Replace("\\", "\\\\", StringComparison.InvariantCulture).Replace(":", "\\:", StringComparison.InvariantCulture));
                    sb.Append('\'');
                }
                sb.Append(':');
            }
            return sb.ToString().TrimEnd(':');
        }
    }
}
