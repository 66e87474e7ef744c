/*
 * Produces one lap-indicator frame per row index, plus per-lap start times and best-lap
 * differences for one video. AddRow finds the exported lap that holds the index through FindLap,
 * which caches the last match so consecutive indexes skip the scan, and then picks a lap number
 * and display state. AddAnalyzedLap does not use that cache and fills both timing lists in one
 * pass.
 */
using System;
using System.Linq;
using BrivoVio.Library.Common;
using BrivoVio.Library.Course;
using BrivoVio.Library.Extension;
using BrivoVio.Library.Gps;
using BrivoVio.Library.Record;
using SkiaSharp;
using Serilog;

namespace BrivoVio.Library.Movie.Mixer
{
    /// <summary>
    /// Mix the lap indicators.
    /// </summary>
    public class LapIndicatorMixer
    {
        private readonly MovieMixerOptions _options;
        private readonly MovieMixerVideoOptions _video;

        /// <summary>
        /// The lap FindLap last returned and its position in ExportLaps, reused while the next
        /// index stays inside that lap.
        /// </summary>
        private int cacheLapIndex;
        private Lap? cacheLap;

        /// <summary>
        /// Constructor.
        /// </summary>
        public LapIndicatorMixer(MovieMixerOptions options, MovieMixerVideoOptions video)
        {
            _options = options;
            _video = video;
        }

        /// <summary>
        /// Add lap frame.
        /// </summary>
        public void AddRow(int index, MovieParamsContainer container)
        {
            if (container is null) throw new ArgumentNullException(nameof(container));
            
            var (lapIndex, lap) = FindLap(index);
            // -1 means the index is before the first lap: the frame shows the number before the
            // first exported lap with state None.
            if (lapIndex < 0)
            {
                AddRowWithInterpolate(container, _video.ExportLaps[0].LapNumber - 1, lapIndex, LapFrame.HudState.None,
                    _video.Rows.Rate);
                return;
            }

            // int.MaxValue means past the last lap: the number is one after the last exported lap
            // and the state is Finished.
            if (lapIndex == int.MaxValue)
            {
                AddRowWithInterpolate(container, _video.ExportLaps[^1].LapNumber + 1, lapIndex, LapFrame.HudState.Finished,
                    _video.Rows.Rate);
                return;
            }
            else if (lap is null)
            {
                throw new InvalidOperationException();
            }

            // The first exported lap has no previous lap time to show, so it always counts up.
            if (lapIndex < 1)
            {
                AddRowWithInterpolate(container, lap.LapNumber, lapIndex, LapFrame.HudState.Countup, _video.Rows.Rate);
                return;
            }

            // The lap difference stays up for LapTimeDisplaySecond seconds after the previous lap
            // ends: with that lap ending at row 1000, 10 rows per second and 3 s, rows up to 1031
            // show ShowLapDiff and later rows count up.
            var indicatorEndIndex = _video.ExportLaps[lapIndex - 1].EndIndex + 1 + _video.Rows.Rate * _options.LapTimeDisplaySecond;
            var state = index <= indicatorEndIndex ? LapFrame.HudState.ShowLapDiff : LapFrame.HudState.Countup;

            AddRowWithInterpolate(container, lap.LapNumber, lapIndex, state, _video.Rows.Rate);
        }

        private void AddRowWithInterpolate(MovieParamsContainer container, int lapNumber, int localIndex, LapFrame.HudState state, int gpsRate)
        {
            container.LapParams.LapFrames.Add(new LapFrame
            {
                Index = localIndex,
                Number = lapNumber,
                State = state,
            });
        }

        /// <summary>
        /// Add analyzed lap.
        /// </summary>
        public void AddAnalyzedLap(MovieParamsContainer container)
        {
            if (container is null) throw new ArgumentNullException(nameof(container));

            // Start times are cumulative milliseconds: a 3 s before margin, a 1 s sector offset
            // and laps of 60 s and 62 s give 2000, 62000, 124000, one more entry than there are
            // laps.
            double startTime = (_options.BeforeMargin - _video.SectorOffset).TotalMilliseconds;
            container.LapParams.LapStartTimes.Add(startTime);
            foreach (var lap in _video.ExportLaps)
            {
                startTime += lap.LapTime.TotalMilliseconds;
                container.LapParams.LapStartTimes.Add(startTime);
            }

            foreach (var lap in _video.ExportLaps)
            {
                // Each entry is this lap minus the best lap in milliseconds, so the best lap gives
                // 0 and slower laps are positive.
                container.LapParams.BestTimeDiffs.Add((lap.LapTime - _video.BestLap.LapTime).TotalMilliseconds);
            }
        }

        private (int LapIndex, Lap? Lap) FindLap(int gpsIndex)
        {
            if (cacheLap is not null && cacheLap.StartIndex <= gpsIndex && gpsIndex <= cacheLap.EndIndex)
            {
                return (cacheLapIndex, cacheLap);
            }

            if (_video.ExportLaps[0].StartIndex > gpsIndex)
            {
                return (-1, null);
            }

            for (var index = 0; index < _video.ExportLaps.Count; index++)
            {
                var lap = _video.ExportLaps[index];
                if (lap.StartIndex <= gpsIndex && gpsIndex <= lap.EndIndex)
                {
                    // This query picks the same lap as the loop, since both take the earliest lap
                    // that holds the index.
                    var first = _video.ExportLaps.First(x =>
                        x.StartIndex <= gpsIndex && !(gpsIndex > x.EndIndex)
                    );
                    cacheLap = first;
                    cacheLapIndex = index;
                    return (cacheLapIndex, cacheLap);
                }
            }

            // An index past every lap's end gives int.MaxValue; an index in a gap between laps
            // matches nothing and throws.
            var maxIndex = _video.ExportLaps.Max(x => x.EndIndex);
            if (maxIndex < gpsIndex)
            {
                return (int.MaxValue, null);
            }

            throw new InvalidOperationException();
        }
    }
}
