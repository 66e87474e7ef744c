/*
 * Draws a circular plot on a fixed 450-unit square: concentric guide rings, one translucent dot
 * cloud per series, two optional polyline traces and two position markers. Each dependency
 * property callback redraws only its own part. Values and LineColors rebuild the canvas children,
 * the trace properties regenerate trace1 or trace2, and the playing points move the markers and
 * hide both traces. DisplayMaxValue resizes limitterGrid and its label. Dots and traces share one
 * mapping: GetArkPointFrom2d, then ×50, then a shift to the centre, with points outside the square
 * dropped. When Values is non-empty, LineColors needs one entry per series and at least two
 * overall.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using BrivoVio.Library.Extension;
using BrivoVio.Wpf.Helper;

namespace BrivoVio.Wpf.Views
{
    public partial class CirclePlotControl
    {
        /// <summary>
        /// Side length of the square plot area in device-independent units; the plot centre is
        /// therefore (225, 225).
        /// </summary>
        private int MaxValue { get; } = 450;

        public CirclePlotControl()
        {
            InitializeComponent();
        }
        
        /// <summary>
        /// With the default 2.0, UpdateScale would size limitterGrid to 200 and label it "2G".
        /// </summary>
        public static readonly DependencyProperty DisplayMaxValueProperty
            = DependencyProperty.Register(nameof(DisplayMaxValue), typeof(double), typeof(CirclePlotControl),
                                          new PropertyMetadata(2.0, ScaleChanged));

        public double DisplayMaxValue
        {
            get => (double)GetValue(DisplayMaxValueProperty);
            set => SetValue(DisplayMaxValueProperty, value);
        }
        
        private static void ScaleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) 
            => ((CirclePlotControl)d).UpdateScale();

        /// <summary>
        /// Values and LineColors share ValuesChanged, so changing either one rebuilds every guide
        /// ring and series.
        /// </summary>
        public static readonly DependencyProperty ValuesProperty 
            = DependencyProperty.Register(nameof(Values), typeof(IReadOnlyList<IReadOnlyList<Point>>), typeof(CirclePlotControl), new PropertyMetadata(Array.Empty<IReadOnlyList<Point>>(), ValuesChanged));
        
        public static readonly DependencyProperty LineColorsProperty 
            = DependencyProperty.Register(nameof(LineColors), typeof(IReadOnlyList<Color>), typeof(CirclePlotControl), new PropertyMetadata(Array.Empty<Color>(), ValuesChanged));

        public IReadOnlyList<IReadOnlyList<Point>> Values
        {
            get => (IReadOnlyList<IReadOnlyList<Point>>)GetValue(ValuesProperty);
            set => SetValue(ValuesProperty, value);
        }

        public IReadOnlyList<Color> LineColors
        {
            get => (IReadOnlyList<Color>)GetValue(LineColorsProperty);
            set => SetValue(LineColorsProperty, value);
        }
        
        public static readonly DependencyProperty Line1TraceProperty
            = DependencyProperty.Register(nameof(Line1Trace), typeof(IReadOnlyList<Point>), typeof(CirclePlotControl),
                new PropertyMetadata(Array.Empty<Point>(),
                                     UpdateLine1Trace));

        public IReadOnlyList<Point> Line1Trace
        {
            get => (IReadOnlyList<Point>)GetValue(Line1TraceProperty);
            set => SetValue(Line1TraceProperty, value);
        }

        public static readonly DependencyProperty Line2TraceProperty
            = DependencyProperty.Register(nameof(Line2Trace), typeof(IReadOnlyList<Point>), typeof(CirclePlotControl),
                new PropertyMetadata(Array.Empty<Point>(),
                                     UpdateLine2Trace));

        public IReadOnlyList<Point> Line2Trace
        {
            get => (IReadOnlyList<Point>)GetValue(Line2TraceProperty);
            set => SetValue(Line2TraceProperty, value);
        }
        
        private static void ValuesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) 
            => ((CirclePlotControl)d).UpdateValues();
        
        /// <summary>
        /// A NaN default keeps the marker hidden until a real point is assigned.
        /// </summary>
        public static readonly DependencyProperty PlayingPoint1Property 
            = DependencyProperty.Register(nameof(PlayingPoint1), typeof(Point), typeof(CirclePlotControl), 
                                          new PropertyMetadata(new Point(double.NaN, double.NaN), UpdatePlayingLocation1));

        public static readonly DependencyProperty PlayingPoint2Property 
            = DependencyProperty.Register(nameof(PlayingPoint2), typeof(Point), typeof(CirclePlotControl), 
                                          new PropertyMetadata(new Point(double.NaN, double.NaN), UpdatePlayingLocation2));
        
        public Point PlayingPoint1
        {
            get => (Point)GetValue(PlayingPoint1Property);
            set => SetValue(PlayingPoint1Property, value);
        }
        public Point PlayingPoint2
        {
            get => (Point)GetValue(PlayingPoint2Property);
            set => SetValue(PlayingPoint2Property, value);
        }

        /// <summary>
        /// Clearing removes old series and guide rings alike, so the rings are added again first
        /// and the series are then drawn above them.
        /// </summary>
        private void UpdateValues()
        {
            plotCanvas.Children.Clear();

            {
                // GenerateGuideLine(100, 100) yields rings of radius 50, 100, 150 and 200; 250
                // exceeds the 225 limit.
                var guidePath = new Path()
                                {
                                    Data = GenerateGuideLine(100, 100),
                                    Stroke = Brushes.DimGray,
                                    StrokeThickness = 1.5,
                                    Height = MaxValue,
                                    Width = MaxValue,
                                    HorizontalAlignment = HorizontalAlignment.Left,
                                    VerticalAlignment = VerticalAlignment.Top,
                                    Stretch = Stretch.Fill,
                                };
                plotCanvas.Children.Add(guidePath);
            }
            {
                // GenerateGuideLine(50, 100) yields thinner rings of radius 25, 75, 125, 175 and
                // 225, placed between the darker ones.
                var guidePath = new Path()
                                {
                                    Data = GenerateGuideLine(50, 100),
                                    Stroke = Brushes.Gray,
                                    StrokeThickness = 0.5,
                                    Height = MaxValue,
                                    Width = MaxValue,
                                    HorizontalAlignment = HorizontalAlignment.Left,
                                    VerticalAlignment = VerticalAlignment.Top,
                                    Stretch = Stretch.Fill,
                                };
                plotCanvas.Children.Add(guidePath);
            }

            // With no series the method returns here, so the marker fills keep their previous
            // brushes.
            if (Values.Count == 0) return;
            for (var index = 0; index < Values.Count; index++)
            {
                var geo = GeneratePlot(Values[index]);
                var color = LineColors[index];
                // Color is a struct, so this changes only the local copy; the alpha of 127 draws
                // the series at roughly half opacity, while the markers keep full opacity.
                color.A = 127;
                var path = new Path()
                {
                    Data = geo,
                    Stroke = new SolidColorBrush(color),
                    StrokeThickness = 1,
                    Height = MaxValue,
                    Width = MaxValue,
                    HorizontalAlignment = HorizontalAlignment.Left,
                    VerticalAlignment = VerticalAlignment.Top,
                    Stretch = Stretch.Fill,
                };
                plotCanvas.Children.Add(path);
            }

            // Markers take the first two colors unmodified, so LineColors needs at least two
            // entries whenever Values has any.
            playingLocation1.Fill = new SolidColorBrush(LineColors[0]);
            playingLocation2.Fill = new SolidColorBrush(LineColors[1]);
        }

        /// <summary>
        /// Builds one frozen geometry holding a small mark for each distinct in-range point;
        /// duplicate points are drawn once.
        /// </summary>
        private StreamGeometry GeneratePlot(IEnumerable<Point> values)
        {
            var sg = new StreamGeometry();
            using (var ctx = sg.Open())
            {
                ctx.BeginFigure(new Point(0, 0), false, false);

                foreach (var point in values.Distinct())
                {
                    var x = point.X;
                    var y = point.Y;

                    (x, y) = MathExtension.GetArkPointFrom2d(x, y, false);
                    x *= 50;
                    y *= 50;
                    x += MaxValue / 2;
                    y += MaxValue / 2;
                    // A point is kept only when its mapped coordinates, before scaling, lie at or
                    // above -4.5 and below 4.5; anything reaching 450 or falling below 0 is
                    // skipped.
                    if (x >= MaxValue || y >= MaxValue || x < 0 || y < 0) continue;
                    ctx.DrawLikeEllipse(new Point(x, y), 2, 2);
                }
                // This unstroked corner-to-corner segment makes the geometry bounds always span
                // the full 450 square, so Stretch.Fill at 450×450 maps geometry units 1:1
                // whichever points were drawn.
                ctx.BeginFigure(new Point(0, 0), false, false);
                ctx.LineTo(new Point(MaxValue, MaxValue), false, false);
            }

            sg.Freeze();
            return sg;
        }
        
        /// <summary>
        /// start and step are diameters and are halved to radii; rings are added while the radius
        /// is at most 225, each centred on the square's middle.
        /// </summary>
        private StreamGeometry GenerateGuideLine(int start, int step)
        {
            var sg = new StreamGeometry();
            using (var ctx = sg.Open())
            {
                ctx.BeginFigure(new Point(0, 0), false, false);

                var s = step / 2.0;
                var maxRadius = MaxValue / 2.0;
                var c = new Point(MaxValue / 2.0, MaxValue / 2.0);
                var value = start / 2.0;
                while (maxRadius >= value)
                {
                    ctx.DrawGeometry(new EllipseGeometry(c, value, value));
                    value += s;
                }
                // Same invisible diagonal as in GeneratePlot, keeping the bounds at the full
                // square so the rings are not stretched.
                ctx.BeginFigure(new Point(0, 0), false, false);
                ctx.LineTo(new Point(MaxValue, MaxValue), false, false);
            }
            sg.Freeze();
            return sg;
        }

        /// <summary>
        /// Unlike GeneratePlot, order and duplicates are kept and consecutive points are joined;
        /// skipped out-of-range points leave no break, so the line runs straight from the last kept
        /// point to the next one.
        /// </summary>
        private StreamGeometry GenerateTrace(IEnumerable<Point> values)
        {
            var sg = new StreamGeometry();
            using (var ctx = sg.Open())
            {
                var isStarted = false;
                
                foreach (var point in values)
                {
                    var x = point.X;
                    var y = point.Y;
                    (x, y) = MathExtension.GetArkPointFrom2d(x, y, false);
                    x *= 50;
                    y *= 50;
                    x += MaxValue / 2;
                    y += MaxValue / 2;
                    if (x >= MaxValue || y >= MaxValue || x < 0 || y < 0) continue;
                    // The figure starts at the first in-range point rather than the origin, so no
                    // line is drawn from (0, 0).
                    if (!isStarted)
                    {
                        ctx.BeginFigure(new Point(x, y), false, false);
                        isStarted = true;
                    }
                    ctx.LineTo(new Point(x, y), isStroked: true, isSmoothJoin: true);
                }
                // The unstroked diagonal gives trace geometries the same full-square bounds as the
                // dot plots.
                ctx.BeginFigure(new Point(0, 0), false, false);
                ctx.LineTo(new Point(MaxValue, MaxValue), false, false);
            }
            sg.Freeze();
            return sg;
        }

        /// <summary>
        /// For example, DisplayMaxValue 1.5 gives a 150×150 grid, the label "1.5G" and traces 1.5
        /// thick; the default 2 gives 200, "2G" and 2.0.
        /// </summary>
        private void UpdateScale()
        {
            var size = 100 * DisplayMaxValue;
            limitterGrid.Width = size;
            limitterGrid.Height = size;
            outerUnitText.Text = DisplayMaxValue.ToString("0.#", CultureInfo.InvariantCulture) + "G";
            trace2.StrokeThickness = trace1.StrokeThickness = 2.0 * size / 200.0;
        }

        private static void UpdatePlayingLocation1(DependencyObject d, DependencyPropertyChangedEventArgs e)
            => ((CirclePlotControl)d).UpdatePlayingLocation1();
        
        private void UpdatePlayingLocation1()
        {
            // A NaN in either coordinate hides the marker, which is how a caller removes it.
            if (double.IsNaN(PlayingPoint1.X) || double.IsNaN(PlayingPoint1.Y))
            {
                playingLocation1.Visibility = Visibility.Hidden;
            }
            else
            {
                playingLocation1.Visibility = Visibility.Visible;
                var point = MathExtension.GetCirclePlot(
                                                        PlayingPoint1.X, PlayingPoint1.Y, MaxValue, 4.5);

                // The margin offsets the marker by half its size, so its centre sits on the point
                // returned by GetCirclePlot.
                playingLocation1.Margin = new Thickness(point.X - playingLocation1.Width / 2, point.Y - playingLocation1.Height / 2, 0, 0);
            }

            // Any move of either marker hides both traces; a trace shows again only when a
            // different non-empty list is assigned, because the change callback fires only on a
            // new value.
            trace1.Visibility = Visibility.Hidden;
            trace2.Visibility = Visibility.Hidden;
        }
        
        private static void UpdatePlayingLocation2(DependencyObject d, DependencyPropertyChangedEventArgs e)
            => ((CirclePlotControl)d).UpdatePlayingLocation2();

        private void UpdatePlayingLocation2()
        {
            if (double.IsNaN(PlayingPoint2.X) || double.IsNaN(PlayingPoint2.Y))
            {
                playingLocation2.Visibility = Visibility.Hidden;
            }
            else
            {
                playingLocation2.Visibility = Visibility.Visible;
                var point = MathExtension.GetCirclePlot(
                                                        PlayingPoint2.X, PlayingPoint2.Y, MaxValue, 4.5);

                playingLocation2.Margin = new Thickness(point.X - playingLocation2.Width / 2, point.Y - playingLocation2.Height / 2, 0, 0);
            }

            trace1.Visibility = Visibility.Hidden;
            trace2.Visibility = Visibility.Hidden;
        }

        private static void UpdateLine1Trace(DependencyObject d, DependencyPropertyChangedEventArgs args)
            => ((CirclePlotControl)d).UpdateLine1Trace();
        
        private void UpdateLine1Trace()
        {
            // Null or empty input hides the trace and leaves its old geometry in place.
            if (Line1Trace == null || Line1Trace.Count == 0)
            {
                trace1.Visibility = Visibility.Hidden;
                return;
            }
            
            trace1.Data = GenerateTrace(Line1Trace);
            trace1.Visibility = Visibility.Visible;
        }
        private static void UpdateLine2Trace(DependencyObject d, DependencyPropertyChangedEventArgs args)
            => ((CirclePlotControl)d).UpdateLine2Trace();
        
        /// <summary>
        /// Mirrors UpdateLine1Trace for the second trace path.
        /// </summary>
        private void UpdateLine2Trace()
        {
            if (Line2Trace == null || Line2Trace.Count == 0)
            {
                trace2.Visibility = Visibility.Hidden;
                return;
            }
            
            trace2.Data = GenerateTrace(Line2Trace);
            trace2.Visibility = Visibility.Visible;
        }
    }
}
