/*
 * Renders one transparent PNG speed graph per exported lap and builds the per-frame GraphParams
 * records that point into those images. GenerateImages pads the point list with margin frames
 * before and after. Depending on the compare target, it calls GenerateImage for each main lap
 * against the best lap, or first against the paired lap of the second video and then against the
 * best lap. GenerateImage scales every lap row into pixels with GetPlotPoints, using a shared
 * speed range and a horizontal range from the distance or time helper. It then draws the lines
 * with SkiaSharp, saves the file to a temporary folder and appends points tagged with the new
 * image index. Image paths and points are appended to the shared container lists, so their order
 * is the order of the calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrivoVio.Library.Common;
using BrivoVio.Library.Extension;
using BrivoVio.Library.Record;
using SkiaSharp;
using System.Drawing;
using System.IO;

namespace BrivoVio.Library.Movie.Mixer
{
    public class GraphMixer
    {
        public enum GraphAxis
        {
            Distance,
            Time,
        }

        public enum GraphCompareTarget
        {
            BestLap,
            OtherVideo,
        }

        private readonly MovieMixerOptions _options;
        private readonly MovieMixerVideoOptions _mainVideo;
        /// <summary>
        /// Only read in the OtherVideo branch, which throws InvalidOperationException when it is
        /// null.
        /// </summary>
        private readonly MovieMixerVideoOptions _diffVideo;

        /// <summary>
        /// Constructor
        /// </summary>
        public GraphMixer(
                MovieMixerOptions options,
                MovieMixerVideoOptions mainVideo,
                MovieMixerVideoOptions diffVideo)
        {
            _options = options;
            _mainVideo = mainVideo;
            _diffVideo = diffVideo;
        }

        /// <summary>
        /// Generate plot image and construct plot parameters.
        /// </summary>
        /// <param name="width">Width of the plot image.</param>
        /// <param name="height">Height of the plot image.</param>
        /// <param name="target">Plot target for comparison.</param>
        /// <param name="axis">Horizontal axis.</param>
        public void GenerateImages(
                int width,
                int height,
                GraphCompareTarget target,
                GraphAxis axis,
                MovieParamsContainer container)
        {
            if (container is null) throw new ArgumentNullException(nameof(container));

            // Margin seconds become a frame count at the main video's row rate: 2.5 s at 10 rows
            // per second rounds to 25 points whose image index and positions are all -1.
            var beforeMarginFrame = (int)Math.Round(_options.BeforeMargin.TotalSeconds * _mainVideo.Rows.Rate);
            if (beforeMarginFrame >= 1)
            {
                container.GraphParams.Points.AddRange(
                    Enumerable.Repeat(new GraphPoint(-1, new PackablePoint(-1, -1), new PackablePoint(-1, -1)), beforeMarginFrame));
            }

            var folderPath = TemporaryFileHelper.GetMovieExportTemporaryFolderPath();
            if (target == GraphCompareTarget.BestLap)
            {
                foreach (var lap in _mainVideo.ExportLaps)
                {
                    // Only the first exported lap gets isUseSectorOffset, so only its rows before
                    // the sector offset are left out of the recorded points.
                    var isUseSectorOffset = _mainVideo.ExportLaps[0] == lap;
                    GenerateImage(lap, _mainVideo, _mainVideo.BestLap, target, width, height, axis, folderPath, container, isUseSectorOffset);
                }
            }
            else
            {
                if (_diffVideo is null) throw new InvalidOperationException();

                // Laps identifiers that exist in both movies
                var laps = _mainVideo.ExportLaps
                    .Zip(_diffVideo.ExportLaps, (main, diff) => (main, diff))
                    .ToList();

                // Laps identifiers that exist only main video
                laps.AddRange(
                    _mainVideo.ExportLaps
                        .Skip(laps.Count)
                        .Select(lap => (lap, diff: (Lap?)null)));

                // Zip pairs laps by position and stops at the shorter list. With 3 main laps and 2
                // diff laps, the third main lap is plotted with a null diff lap and only its own
                // line, and diff laps beyond the main count are never plotted.
                foreach (var (main, diff) in laps)
                {
                    var isUseSectorOffset = _mainVideo.ExportLaps[0] == main;
                    // The main lap is still wrapped with _mainVideo inside GenerateImage;
                    // _diffVideo is used only for the diff lap.
                    GenerateImage(main, _diffVideo, diff, target, width, height, axis, folderPath, container, isUseSectorOffset);
                }

                // After the paired images, a second image per main lap is made against the main
                // video's best lap, with target still OtherVideo, so colours and point counts
                // follow the OtherVideo rules.
                foreach (var lap in _mainVideo.ExportLaps)
                {
                    var isUseSectorOffset = _mainVideo.ExportLaps[0] == lap;
                    GenerateImage(lap, _mainVideo, _mainVideo.BestLap, target, width, height, axis, folderPath, container, isUseSectorOffset);
                }
            }

            // Trailing padding mirrors the leading padding, using AfterMargin.
            var afterMarginFrame = (int)Math.Round(_options.AfterMargin.TotalSeconds * _mainVideo.Rows.Rate);
            if (afterMarginFrame >= 1)
            {
                container.GraphParams.Points.AddRange(
                    Enumerable.Repeat(new GraphPoint(-1, new PackablePoint(-1, -1), new PackablePoint(-1, -1)), afterMarginFrame));
            }
        }

        /// <summary>
        /// Generate plot image and construct plot parameters.
        /// </summary>
        /// <param name="width">Width of the plot image.</param>
        /// <param name="height">Height of the plot image.</param>
        /// <param name="target">Plot target for comparison.</param>
        /// <param name="axis">Horizontal axis.</param>
        public void GenerateImage(
                Lap lap,
                MovieMixerVideoOptions diffVideo,
                Lap? diffLap,
                GraphCompareTarget target,
                int width,
                int height,
                GraphAxis axis,
                string folderPath,
                MovieParamsContainer container,
                bool isUseSectorOffset)
        {
            if (lap is null) throw new ArgumentNullException(nameof(lap));
            if (container is null) throw new ArgumentNullException(nameof(container));

            // Both laps share one speed range and one horizontal range, so the two lines are drawn
            // to the same scale and the lap with the larger distance or lap time sets the right
            // edge.
            var wrappedLap = new WrappedLap(lap, _mainVideo);
            // The diff lap is wrapped only when both the lap and its video are present; otherwise
            // only the main line is drawn and allPoints stays empty.
            var diffWrappedLap = diffLap is null || diffVideo is null ? null : new WrappedLap(diffLap, diffVideo);
            var speedRange = CalcSpeedRange(wrappedLap, diffWrappedLap);

            ValueRange<double> xAxisRange;
            if (axis == GraphAxis.Distance)
            {
                xAxisRange = CalcDistanceRange(lap, diffLap);
            }
            else
            {
                xAxisRange = CalcTimeRange(lap, diffLap);
            }

            using var bitmap = new SKBitmap(width, height);
            using var canvas = new SKCanvas(bitmap);
            canvas.Clear(SKColors.Transparent);

            // At 1000 px or wider the widths scale with the image but are capped, so 1200 px gives
            // min(3.0, 1.8) = 1.8 for the main line; narrower images use the fixed 1.9 and 1.6.
            var mainStrokeWidth = width >= 1000 ? Math.Min(width * 0.0025f, 1.8f) : 1.9f;
            var otherStrokeWidth = width >= 1000 ? Math.Min(width * 0.002f, 1.5f) : 1.6f;

            var otherColor = target == GraphCompareTarget.BestLap ? new SKColor(246, 171, 0) : new SKColor(0, 184, 9);
            IReadOnlyList<PointF> allPoints = Array.Empty<PointF>();
            if (diffWrappedLap is not null)
            {
                // The larger stroke width is passed as the margin, keeping the line at the lowest
                // speed clear of the bottom edge.
                allPoints = GetPlotPoints(new Size(bitmap.Width, bitmap.Height), Math.Max(mainStrokeWidth, otherStrokeWidth), diffWrappedLap, axis, xAxisRange, speedRange);
                var otherPoints = allPoints.Select(p => new SKPoint(p.X, p.Y)).ToArray();
                // A polygon needs at least two points; a single point is not drawn but is still
                // recorded below.
                if (otherPoints.Length > 1)
                {
                    using var otherPaint = new SKPaint
                    {
                        Color = otherColor,
                        StrokeWidth = otherStrokeWidth,
                        IsAntialias = true,
                        Style = SKPaintStyle.Stroke,
                    };

                    canvas.DrawPoints(SKPointMode.Polygon, otherPoints, otherPaint);
                }
            }

            var mainColor = target == GraphCompareTarget.BestLap ? new SKColor(255, 0, 255) : new SKColor(255, 0, 0);
            using var mainPaint = new SKPaint
            {
                Color = mainColor,
                StrokeWidth = mainStrokeWidth,
                IsAntialias = true,
                Style = SKPaintStyle.Stroke,
            };

            // border color
            using var borderPaint = new SKPaint
            {
                Color = new SKColor(255, 255, 255, 128),
                StrokeWidth = mainStrokeWidth + 1f,
                IsAntialias = true,
                Style = SKPaintStyle.Stroke,
            };

            var mainPoints = GetPlotPoints(new Size(bitmap.Width, bitmap.Height), Math.Max(mainStrokeWidth, otherStrokeWidth), wrappedLap, axis, xAxisRange, speedRange)
                .Select(p => new SKPoint(p.X, p.Y))
                .ToArray();

            // The main line is drawn after the other line and over a translucent border one pixel
            // wider, so it stays on top and outlined.
            if (mainPoints.Length > 1)
            {
                canvas.DrawPoints(SKPointMode.Polygon, mainPoints, borderPaint);  // border
                canvas.DrawPoints(SKPointMode.Polygon, mainPoints, mainPaint);
            }

            canvas.Flush();

            // save image
            var path = TemporaryFileHelper.GetTemporaryFilePath(folderPath, ".png");
            // The path is added to Images only after the PNG data is written, and its position in
            // that list becomes the image index stored in each point below.
            using (var image = SKImage.FromBitmap(bitmap))
            using (var data = image.Encode(SKEncodedImageFormat.Png, 100))
            using (var fileStream = File.OpenWrite(path))
            {
                data.SaveTo(fileStream);
                container.GraphParams.Images.Add(path);
            }

            // record
            var imageIndex = container.GraphParams.Images.Count - 1;
            // For BestLap the count is the longer of the two lines, with the shorter padded by
            // (-1, -1); for OtherVideo it is the main line's length, so extra diff rows are not
            // recorded.
            var size = (target == GraphCompareTarget.BestLap) ? Math.Max(mainPoints.Length, allPoints.Count) : mainPoints.Length;
            // The sector offset is converted to rows; 1.5 s at 10 rows per second gives 15, so
            // rows 0 to 14 of the first lap get no point.
            var sectorOffsetFrame = isUseSectorOffset ? _mainVideo.SectorOffset.TotalSeconds * _mainVideo.Rows.Rate : 0;
            for (var i = 0; i < size; i++)
            {
                var otherPoint = i < allPoints.Count
                    ? new PackablePoint((int)Math.Round(allPoints[i].X), (int)Math.Round(allPoints[i].Y)) : new PackablePoint(-1, -1);
                var mainPoint = i < mainPoints.Length
                    ? new PackablePoint((int)Math.Round(mainPoints[i].X), (int)Math.Round(mainPoints[i].Y)) : new PackablePoint(-1, -1);
                if (i >= sectorOffsetFrame)
                {
                    container.GraphParams.Points.Add(new GraphPoint(imageIndex, mainPoint, otherPoint));
                }
            }
        }

        private List<PointF> GetPlotPoints(
                Size size,
                float margin,
                WrappedLap wrappedLap,
                GraphAxis axis,
                ValueRange<double> xAxis,
                ValueRange<float> yAxis)
        {
            // Each row from StartIndex to EndIndex inclusive becomes a pixel: x is the accumulated
            // distance or time over the range width times the image width, and y puts yAxis.End at
            // the top and yAxis.Start at height minus margin. With height 200, margin 1.8, a 40 to
            // 120 km/h range and 80 km/h, y = (1 - 0.5) * 198.2 = 99.1.
            float x = 0;
            int width = size.Width;
            float height = size.Height - margin;
            var points = new List<PointF>(wrappedLap.Lap.EndIndex - wrappedLap.Lap.StartIndex);
            for (int i = wrappedLap.Lap.StartIndex; i <= wrappedLap.Lap.EndIndex; i++)
            {
                // x is read before it is advanced, so the first row sits at pixel 0.
                float xPoint = (float)(x / (xAxis.End - xAxis.Start)) * width;
                float yPoint = (1 - (float)(wrappedLap.Video.Rows[i].SpeedKm - yAxis.Start) / (yAxis.End - yAxis.Start)) * height;
                var point = new PointF(xPoint, yPoint);
                points.Add(point);

                if (axis == GraphAxis.Distance)
                {
                    // Adds the row speed converted from km/h to metres per second, divided by the
                    // row rate; 72 km/h at 10 rows per second adds 20 / 10 = 2.
                    x += (float)(wrappedLap.Video.Rows[i].SpeedKm / 3.6 / wrappedLap.Video.Rows.Rate);
                }
                else if (axis == GraphAxis.Time)
                {
                    // Adds one row period in seconds.
                    x += 1f / wrappedLap.Video.Rows.Rate;
                }
            }
            return points;
        }

        /// <summary>
        /// Scans every row of each lap left by ExcludeNull for the lowest and highest SpeedKm,
        /// giving both lines one vertical scale.
        /// </summary>
        private ValueRange<float> CalcSpeedRange(params WrappedLap[] wrappedLaps)
        {
            var minValue = float.MaxValue;
            var maxValue = float.MinValue;
            foreach (var wrappedLap in wrappedLaps.ExcludeNull())
            {
                for (int i = wrappedLap.Lap.StartIndex; i <= wrappedLap.Lap.EndIndex; i++)
                {
                    minValue = Math.Min(minValue, wrappedLap.Video.Rows[i].SpeedKm);
                    maxValue = Math.Max(maxValue, wrappedLap.Video.Rows[i].SpeedKm);
                }
            }

            return new ValueRange<float>(minValue, maxValue);
        }

        /// <summary>
        /// The largest lap Distance is scaled by 1000 to match the per-row distance increments
        /// summed in GetPlotPoints.
        /// </summary>
        private ValueRange<double> CalcDistanceRange(params Lap?[] laps)
        {
            var maxValue = double.MinValue;
            foreach (var lap in laps.ExcludeNull())
            {
                maxValue = Math.Max(maxValue, lap.Distance);
            }

            return new ValueRange<double>(0, maxValue * 1000);
        }

        /// <summary>
        /// Runs from 0 to the longest LapTime in seconds, matching the per-row period increments in
        /// GetPlotPoints.
        /// </summary>
        private ValueRange<double> CalcTimeRange(params Lap?[] laps)
        {
            var maxValue = double.MinValue;
            foreach (var lap in laps.ExcludeNull())
            {
                maxValue = Math.Max(maxValue, lap.LapTime.TotalSeconds);
            }

            return new ValueRange<double>(0, maxValue);
        }

        private class ValueRange<T>
        {
            public T Start { get; }
            public T End { get; }

            public ValueRange(T start, T end)
            {
                Start = start;
                End = end;
            }
        }

        /// <summary>
        /// Pairs a lap with the video whose Rows its StartIndex and EndIndex index into, since main
        /// and diff laps come from different recordings.
        /// </summary>
        private class WrappedLap
        {
            public Lap Lap { get; }
            public MovieMixerVideoOptions Video { get; }

            public WrappedLap(Lap lap, MovieMixerVideoOptions video)
            {
                Lap = lap;
                Video = video;
            }
        }
    }
}
