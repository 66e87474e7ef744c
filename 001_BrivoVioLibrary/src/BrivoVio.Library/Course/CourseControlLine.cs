/*
 * Holds a named start and finish line, optional localized names and a preset flag, and is read
 * from and written to JSON by the course loader and exporter.
 */
using System.Collections.Generic;
using System.Linq;

namespace BrivoVio.Library.Course
{
    public class CourseControlLine
    {
        /// <summary>
        ///     Course名, リードラインの数だけ CourseB CourseC ...
        /// </summary>
        public string Name { get; set; } = "";

        /// <summary>
        /// May be null; DeepCopy keeps it null and otherwise copies the pairs into a new
        /// dictionary.
        /// </summary>
        public Dictionary<string, string> LocalizedNames { get; set; }

        /// <summary>
        ///     スタートライン
        /// </summary>
        public GlobalCoordinateLine StartLine { get; set; }

        /// <summary>
        ///     ゴールライン
        /// </summary>
        public GlobalCoordinateLine FinishLine { get; set; }

        /// <summary>
        ///     定義済みのラインかどうか
        /// </summary>
        public bool IsPreset { get; set; }

        /// <summary>
        ///     スタートラインとゴールラインが同一かどうか
        /// </summary>
        public bool IsLineEqual => StartLine == FinishLine;

        /// <summary>
        /// Copies each line through its own DeepCopy, so the copy holds two distinct line objects
        /// even when start and finish were one object in the source. IsLineEqual on the copy then
        /// depends on how GlobalCoordinateLine implements ==.
        /// </summary>
        public CourseControlLine DeepCopy()
        {
            return new CourseControlLine
            {
                Name = Name,
                StartLine = StartLine?.DeepCopy(),
                FinishLine = FinishLine?.DeepCopy(),
                LocalizedNames = LocalizedNames?.ToDictionary(x => x.Key, v => v.Value),
                IsPreset = IsPreset
            };
        }
    }
}
