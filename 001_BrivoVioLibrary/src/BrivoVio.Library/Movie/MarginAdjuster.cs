/*
 * Computes how far a preview clip may run before the start-line crossing and after the run's end
 * without going past either end of the video. Both margins are fixed at construction as whole
 * seconds. The two-video overload clamps against each video and keeps the smaller value on each
 * side, so one pair of margins fits both.
 */
using System;

namespace BrivoVio.Library.Movie
{
    public class MarginAdjuster
    {
        public TimeSpan LapBeforeMarginSeconds { get; private set; }

        public TimeSpan LapAfterMarginSeconds { get; private set; }

        public MarginAdjuster(int lapBeforeMarginSeconds, int lapAfterMarginSeconds)
        {
            this.LapBeforeMarginSeconds = TimeSpan.FromSeconds(lapBeforeMarginSeconds);
            this.LapAfterMarginSeconds = TimeSpan.FromSeconds(lapAfterMarginSeconds);
        }

        /// <summary>
        /// プレビュー範囲の余白を調整1
        /// </summary>
        public (TimeSpan LapBeforeMargin, TimeSpan LapAfterMargin) CalcMargin(MarginAdjusterOptions options)
        {
            // The before-margin cannot exceed the time already elapsed at the start line: with a 5
            // s margin and StartLineVideoTime 3 s the result is 3 s, so the preview begins at the
            // video start.
            var lapBeforeMargin
                = options.StartLineVideoTime <= this.LapBeforeMarginSeconds ? options.StartLineVideoTime : this.LapBeforeMarginSeconds;
            // The after-margin is cut to the time left after StartLineVideoTime + GpsDuration:
            // video 60 s, start 3 s, GPS 50 s and margin 10 s give 63 > 60, so the result is 7 s.
            var lapAfterMargin
                = options.StartLineVideoTime + options.GpsDuration + this.LapAfterMarginSeconds > options.VideoDuration
                ? options.VideoDuration - options.StartLineVideoTime - options.GpsDuration : this.LapAfterMarginSeconds;

            return (lapBeforeMargin, lapAfterMargin);
        }

        /// <summary>
        /// プレビュー範囲の余白を調整2
        /// </summary>
        public (TimeSpan LapBeforeMargin, TimeSpan LapAfterMargin) CalcMargin(
            MarginAdjusterOptions options1, MarginAdjusterOptions options2)
        {
            var result1 = this.CalcMargin(options1);
            var result2 = this.CalcMargin(options2);

            // Each side takes the smaller of the two results, so the shared margins stay inside
            // both videos.
            var lapBeforeMargin
                = result1.LapBeforeMargin >= result2.LapBeforeMargin ? result2.LapBeforeMargin : result1.LapBeforeMargin;
            var lapAfterMargin 
                = result1.LapAfterMargin >= result2.LapAfterMargin ? result2.LapAfterMargin : result1.LapAfterMargin;

            return (lapBeforeMargin, lapAfterMargin);
        }
    }

    public class MarginAdjusterOptions
    {
        /// <summary>
        /// ビデオの全長
        /// </summary>
        public TimeSpan VideoDuration { get; set; }

        /// <summary>
        /// ゴール到着までのビデオ経過時刻
        /// </summary>
        public TimeSpan GpsDuration { get; set; }

        /// <summary>
        /// スタートラインを通過したビデオ経過時刻
        /// </summary>
        public TimeSpan StartLineVideoTime { get; set; }
    }
}
