/*
 * Renders the course map image once and fills MapParams.MapPlots with one pixel position per map
 * frame, tracing the recorded GPS rows of each exported lap. ConstructMapTracing pads the list
 * with (-1, -1) for the before and after margins. It draws the map from the course package when
 * that has coordinates, otherwise from the recorded rows, and converts every row against the area
 * returned by that render. When the GPS rate is below the map frame rate, extra points are
 * interpolated between consecutive rows.
 */
using System.Collections.Generic;
using System.Linq;
using Geodesy;
using BrivoVio.Library.Common;
using BrivoVio.Library.Course;
using BrivoVio.Library.Gps;
using SkiaSharp;
using System;

namespace BrivoVio.Library.Movie.Mixer
{
    /// <summary>
    /// Construct map tracing.
    /// </summary>
    public class MapMixer
    {
        private readonly CourseBitmapRendererSkia _renderer;
        private readonly MovieMixerOptions _options;
        private readonly MovieMixerVideoOptions _video;

        public MapMixer(MovieMixerOptions options, MovieMixerVideoOptions video)
        {
            _renderer = new CourseBitmapRendererSkia(new EllipticalMercatorProjection());
            _options = options;
            _video = video;
        }

        /// <summary>
        /// Construct map tracing.
        /// </summary>
        public string ConstructMapTracing(
                int width,
                int height,
                MovieParamsContainer container,
                GprmcCollection rows,
                CoursePackage? course)
        {
            if (container is null) throw new ArgumentNullException(nameof(container));
            if (rows is null) throw new ArgumentNullException(nameof(rows));

            // Margin frames are counted at MapFps, not at the GPS rate.
            int beforeMarginFrame = (int)Math.Round(_options.BeforeMargin.TotalSeconds * container.MapParams.MapFps);
            if (beforeMarginFrame >= 1)
            {
                container.MapParams.MapPlots.AddRange(Enumerable.Repeat(new PackablePoint(-1, -1), beforeMarginFrame));
            }

            int stroke = 1;
            var path = container.MapParams.MapImagePath;
            Common.Area2d area;
            if (course?.Coordinates.Any() == true)
            {
                // The returned area is passed to every ConvertFromBasePoint call below, tying the
                // plots to the image just written.
                area = _renderer.GenerateMapImageFromCourse(course, width, height, stroke, path);
            }
            else
            {
                area = _renderer.GenerateMapImageFromRecord(rows, width, height, stroke, path);
            }

            var isFirst = false;
            foreach (var lap in _video.ExportLaps)
            {
                int index = lap.StartIndex;
                // Only the first exported lap skips its leading sector-offset rows, truncated to
                // whole rows; isFirst turns true after that lap.
                if (!isFirst)
                {
                    index += (int)(_video.SectorOffset.TotalSeconds * _video.Rows.Rate);
                    isFirst = true;
                }

                double plotCount = 0;
                while (index <= lap.EndIndex)
                {
                    var row = rows[index];
                    // The following row is clamped to the last row, so the final row interpolates
                    // toward itself.
                    var next = rows[Math.Min(rows.Count - 1, index + 1)];

                    var from = CourseBitmapRendererSkia
                        .ConvertFromBasePoint(_renderer.ConvertGlobalCoordinateToPoint(row.Position), area, width, height, stroke);

                    var point = new PackablePoint((int)Math.Round(from.X), (int)Math.Round(from.Y));
                    container.MapParams.MapPlots.Add(point);

                    // Interpolate GPS plot points.
                    if (container.GpsRate < container.MapParams.MapFps)
                    {
                        var to = CourseBitmapRendererSkia
                            .ConvertFromBasePoint(_renderer.ConvertGlobalCoordinateToPoint(next.Position), area, width, height, stroke);

                        // plotCount carries the fraction of extra frames per row and restarts at 0
                        // for each lap. At 10 Hz GPS and 25 fps it grows by 1.5, giving 1 filler
                        // and then 2 alternately; at 30 fps it is exactly 2 per row.
                        plotCount += ((double)container.MapParams.MapFps - container.GpsRate) / container.GpsRate;
                        var fillCount = (int)plotCount;
                        // The spline runs from 0 at this row to fillCount + 1 at the next, so
                        // fillers land at even steps; with 2 fillers they sit one third and two
                        // thirds of the way.
                        var splineX = MathNet.Numerics.Interpolation.LinearSpline
                            .InterpolateSorted(new double[] { 0, fillCount + 1 }, new double[] { from.X, to.X });
                        var splineY = MathNet.Numerics.Interpolation.LinearSpline
                            .InterpolateSorted(new double[] { 0, fillCount + 1 }, new double[] { from.Y, to.Y });

                        for (int scene = 1; scene <= fillCount; scene++)
                        {
                            container.MapParams.MapPlots.Add(new PackablePoint(
                                    (int)Math.Round(splineX.Interpolate(scene)),
                                    (int)Math.Round(splineY.Interpolate(scene))
                            ));
                            plotCount--; // minus number of already plotted
                        }
                    }

                    index++;
                }
            }

            int afterMarginFrame = (int)Math.Round(_options.AfterMargin.TotalSeconds * container.MapParams.MapFps);
            if (afterMarginFrame >= 1)
            {
                container.MapParams.MapPlots.AddRange(Enumerable.Repeat(new PackablePoint(-1, -1), afterMarginFrame));
            }

            // Returns the map image path the render wrote to.
            return path;
        }
    }
}
