/*
 * Draws one or more line series on a shared scale, with y-axis labels, x-axis labels and two
 * playback markers, all driven by dependency-property callbacks. Changing Values or LineColors
 * rebuilds one stretched path per series and then the x labels. Changing the y maximum or y step
 * rebuilds the y labels. Scale changes and viewport resizes widen the plot inside the scroll
 * viewer, move the markers and recompute the x labels. The largest X across all series, kept in
 * _xMaxValue, is the common denominator for path bounds, label columns, marker positions and
 * scrolling; clicks report a 0–1 fraction of the plot width to GraphClickCommand.
 */
using BrivoVio.Wpf.ViewModels;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace BrivoVio.Wpf.Views
{
    /// <summary>
    /// LineGraphControl.xaml の相互作用ロジック
    /// </summary>
    public partial class LineGraphControl : UserControl
    {
        /// <summary>
        /// Top of the y range. GenerateLine also uses it as the height of every series' bounds, and
        /// the markers scale their Y against it.
        /// </summary>
        public static readonly DependencyProperty YAxisMaxValueProperty = DependencyProperty.Register("YAxisMaxValue", typeof(int), typeof(LineGraphControl), new PropertyMetadata(100, new PropertyChangedCallback(YAxisValueChanged)));
        public int YAxisMaxValue
        {
            get => (int)GetValue(YAxisMaxValueProperty);
            set => SetValue(YAxisMaxValueProperty, value);
        }

        public static readonly DependencyProperty YAxisStepValueProperty = DependencyProperty.Register("YAxisStepValue", typeof(double), typeof(LineGraphControl), new PropertyMetadata(50.0, new PropertyChangedCallback(YAxisValueChanged)));
        public double YAxisStepValue
        {
            get => (double)GetValue(YAxisStepValueProperty);
            set => SetValue(YAxisStepValueProperty, value);
        }

        /// <summary>
        /// Multiplier on the viewport width that gives the plot width. A value of 2.0 makes the
        /// plot twice as wide as the visible area, so it scrolls.
        /// </summary>
        public static readonly DependencyProperty ScaleProperty = DependencyProperty.Register("Scale", typeof(double), typeof(LineGraphControl), new PropertyMetadata(1.0, new PropertyChangedCallback(UpdateScale)));
        public double Scale
        {
            get => (double)GetValue(ScaleProperty);
            set => SetValue(ScaleProperty, value);
        }

        /// <summary>
        /// Holds one point list per series. Every inner list needs at least one point, because
        /// UpdateXAxisValues takes Max over it and GenerateLine calls First on it, and both throw
        /// on an empty sequence.
        /// </summary>
        public static readonly DependencyProperty ValuesProperty = DependencyProperty.Register("Values", typeof(IReadOnlyList<IReadOnlyList<Point>>), typeof(LineGraphControl), new PropertyMetadata(Array.Empty<IReadOnlyList<Point>>(), new PropertyChangedCallback(ValuesChanged)));
        public IReadOnlyList<IReadOnlyList<Point>> Values
        {
            get => (IReadOnlyList<IReadOnlyList<Point>>)GetValue(ValuesProperty);
            set => SetValue(ValuesProperty, value);
        }

        /// <summary>
        /// Fixed distance between x labels, in data units. Any value of 0 or less makes
        /// UpdateXLabels pick a step from the available width instead.
        /// </summary>
        public static readonly DependencyProperty XAxisValueStepProperty = DependencyProperty.Register("XAxisValueStep", typeof(double), typeof(LineGraphControl), new PropertyMetadata(500.0, new PropertyChangedCallback(XAxisLabelChanged)));
        public double XAxisValueStep
        {
            get => (double)GetValue(XAxisValueStepProperty);
            set => SetValue(XAxisValueStepProperty, value);
        }

        static void XAxisLabelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((LineGraphControl)d).UpdateXLabels();

        /// <summary>
        /// Colours are matched to series by index, so this list needs at least as many entries as
        /// Values. It shares ValuesChanged, so a colour change rebuilds every path.
        /// </summary>
        public static readonly DependencyProperty LineColorsProperty = DependencyProperty.Register("LineColors", typeof(IReadOnlyList<Color>), typeof(LineGraphControl), new PropertyMetadata(Array.Empty<Color>(), new PropertyChangedCallback(ValuesChanged)));
        public IReadOnlyList<Color> LineColors
        {
            get => (IReadOnlyList<Color>)GetValue(LineColorsProperty);
            set => SetValue(LineColorsProperty, value);
        }

        static void YAxisValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((LineGraphControl)d).UpdateYAxis();

        static void ValuesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((LineGraphControl)d).UpdateXAxisValues();

        /// <summary>
        /// This property and XAxisUnitText have no change callback, and no code in this class reads
        /// them.
        /// </summary>
        public static readonly DependencyProperty YAxisUnitProperty = DependencyProperty.Register("YAxisUnit", typeof(string), typeof(LineGraphControl), new PropertyMetadata("[y-axis]"));
        public string YAxisUnit
        {
            get => (string)GetValue(YAxisUnitProperty);
            set => SetValue(YAxisUnitProperty, value);
        }

        public static readonly DependencyProperty XAxisUnitTextProperty = DependencyProperty.Register("XAxisUnitText", typeof(string), typeof(LineGraphControl), new PropertyMetadata("[x-axis]"));
        public string XAxisUnitText
        {
            get => (string)GetValue(XAxisUnitTextProperty);
            set => SetValue(XAxisUnitTextProperty, value);
        }

        /// <summary>
        /// Selects both the automatic step table and the label format. Distance gives rounded
        /// integers; any other unit is read as seconds and shown as mm:ss or hh:mm:ss.
        /// </summary>
        public static readonly DependencyProperty XAxisUnitProperty = DependencyProperty.Register("XAxisUnit", typeof(GraphDialogViewModel.PlotUnit), typeof(LineGraphControl), new PropertyMetadata(GraphDialogViewModel.PlotUnit.Distance, new PropertyChangedCallback(XAxisLabelChanged)));
        public GraphDialogViewModel.PlotUnit XAxisUnit
        {
            get => (GraphDialogViewModel.PlotUnit)GetValue(XAxisUnitProperty);
            set => SetValue(XAxisUnitProperty, value);
        }

        /// <summary>
        /// Y labels bind to this value and follow later changes, while x labels copy the value when
        /// they are built.
        /// </summary>
        public static readonly DependencyProperty LabelLineBrushProperty = DependencyProperty.Register("LabelLineBrush", typeof(Brush), typeof(LineGraphControl), new PropertyMetadata(Brushes.Black));
        public Brush LabelLineBrush
        {
            get => (Brush)GetValue(LabelLineBrushProperty);
            set => SetValue(LabelLineBrushProperty, value);
        }

        /// <summary>
        /// Receives the clicked position as a fraction of the plot width. The mouse event is marked
        /// handled only when the command can execute.
        /// </summary>
        public static readonly DependencyProperty GraphClickCommandProperty = DependencyProperty.Register("GraphClickCommand", typeof(ICommand), typeof(LineGraphControl), new PropertyMetadata(null));
        public ICommand GraphClickCommand
        {
            get => (ICommand)GetValue(GraphClickCommandProperty);
            set => SetValue(GraphClickCommandProperty, value);
        }

        /// <summary>
        /// Data-space position of the first playback marker. A negative Y hides its dot and a
        /// negative X hides its vertical line, so the (-1,-1) default hides both. Changing it also
        /// scrolls the marker toward the centre of the view.
        /// </summary>
        public static readonly DependencyProperty Line1PlayingPositionProperty = DependencyProperty.Register("Line1PlayingPosition", typeof(Point), typeof(LineGraphControl), new PropertyMetadata(new Point(-1, -1), new PropertyChangedCallback(UpdateLine1PlayingPosition)));
        public Point Line1PlayingPosition
        {
            get => (Point)GetValue(Line1PlayingPositionProperty);
            set => SetValue(Line1PlayingPositionProperty, value);
        }

        /// <summary>
        /// Behaves like the first marker, except that updating it does not scroll.
        /// </summary>
        public static readonly DependencyProperty Line2PlayingPositionProperty = DependencyProperty.Register("Line2PlayingPosition", typeof(Point), typeof(LineGraphControl), new PropertyMetadata(new Point(-1, -1), new PropertyChangedCallback(UpdateLine2PlayingPosition)));
        public Point Line2PlayingPosition
        {
            get => (Point)GetValue(Line2PlayingPositionProperty);
            set => SetValue(Line2PlayingPositionProperty, value);
        }

        /// <summary>
        /// Largest X over all series. UpdateXAxisValues and UpdateXLabels set it; path bounds,
        /// markers and scrolling read it.
        /// </summary>
        double _xMaxValue;

        public LineGraphControl()
        {
            InitializeComponent();
            // Property callbacks do not fire for default values, so the y labels for the default
            // maximum and step are built once here.
            UpdateYAxis();
        }

        void UpdateYAxis()
        {
            yAxisGrid.Children.Clear();
            // With 100 and 50 this gives 2 rows, labelled 100 and 50. With 100 and 30 it gives 3
            // rows, labelled 90, 60 and 30, so the maximum is labelled only when the step divides
            // it.
            var steps = (int)Math.Floor(YAxisMaxValue / YAxisStepValue);
            yAxisGrid.Rows = steps;
            // Counting down puts the largest value in the first row, and zero gets no row of its
            // own.
            for (int i = steps; i >= 1; i--)
            {
                LineGraphYAxisControl legend = new LineGraphYAxisControl()
                {
                    LegendText = ((int)Math.Round(YAxisStepValue * i)).ToString(CultureInfo.InvariantCulture),
                };
                // Uses a binding to this control rather than a copied value, so later
                // LabelLineBrush changes reach every y label.
                var binding = new Binding("LabelLineBrush")
                {
                    Source = this,
                };
                legend.SetBinding(LineGraphYAxisControl.LabelLineBrushProperty, binding);
                yAxisGrid.Children.Add(legend);
            }
        }

        /// <summary>
        /// Step and maximum the current x labels were built for. UpdateXLabels compares against
        /// both to decide whether to rebuild.
        /// </summary>
        double _currentXStepValue;
        double _currentXMaxValue;

        void UpdateXAxisValues()
        {
            xAxisGraphGrid.Children.Clear();
            if (Values.Count == 0)
            {
                return;
            }
            // Computed before GenerateLine runs, because each geometry's invisible bounding figure
            // ends at this value.
            _xMaxValue = Values.Max(x => x.Max(point => point.X));

            for (int i = 0; i < Values.Count; i++)
            {
                var streamGeometry = GenerateLine(Values[i]);
                // Stretch.Fill scales each geometry's bounds to the path's area. All bounds span
                // (0,0) to (_xMaxValue, YAxisMaxValue), so series overlaid in the same grid share
                // one scale.
                Path path = new()
                {
                    Data = streamGeometry,
                    Stroke = new SolidColorBrush(LineColors[i]),
                    StrokeThickness = 1.0,
                    VerticalAlignment = VerticalAlignment.Stretch,
                    Height = double.NaN,
                    Stretch = Stretch.Fill,
                };
                xAxisGraphGrid.Children.Add(path);
            }

            // The x labels depend on the maximum just recomputed, so they are refreshed after the
            // paths.
            UpdateXLabels();
        }

        StreamGeometry GenerateLine(IEnumerable<Point> values)
        {
            var graphicsPath = new StreamGeometry();
            using (var context = graphicsPath.Open())
            {
                // Starts at x = 0 with the first point's Y, so the stroke begins at the left edge
                // even when the first X is above zero.
                context.BeginFigure(new Point(0, values.First().Y), false, false);
                foreach (var v in values)
                {
                    context.LineTo(v, isStroked: true, isSmoothJoin: true);
                }
                // This unstroked second figure draws nothing but fixes the geometry's bounds;
                // without it Stretch.Fill would scale each series to its own extent. A point
                // outside this box widens the bounds of its own series only.
                context.BeginFigure(new Point(0, 0), false, false);
                context.LineTo(new Point(_xMaxValue, YAxisMaxValue), false, false);
            }
            graphicsPath.Freeze();
            return graphicsPath;
        }

        void UpdateXLabels()
        {
            if (Values.Count == 0)
            {
                xAxisLabels.Children.Clear();
                xAxisLabels.ColumnDefinitions.Clear();
                return;
            }
            _xMaxValue = Values.Max(x => x.Max(point => point.X));

            // Allows roughly one label per 200 pixels of plot width, so a 1000-pixel plot gives 6
            // slots.
            var length = (int)(xAxisParentGrid.ActualWidth / 200) + 1;
            double step;
            if (XAxisValueStep <= 0)
            {
                // Example of the automatic step: 6 slots and a maximum of 1200 give 200. The
                // Distance table then picks 100, and length becomes floor(1200/100) + 1 = 13.
                var minValue = _xMaxValue / length;
                if (XAxisUnit == GraphDialogViewModel.PlotUnit.Distance)
                {
                    if (minValue < 25)
                    {
                        step = 10;
                    }
                    else if (minValue < 50)
                    {
                        step = 25;
                    }
                    else if (minValue < 100)
                    {
                        step = 50;
                    }
                    else if (minValue < 250)
                    {
                        step = 100;
                    }
                    else if (minValue < 500)
                    {
                        step = 250;
                    }
                    else if (minValue < 1000)
                    {
                        step = 500;
                    }
                    else
                    {
                        step = 1000;
                    }
                }
                else
                {
                    // Time values are in seconds, so the steps are 2 s, 5 s, 15 s, 30 s, 1 min and
                    // 5 min. A value of 45 picks 30 s.
                    if (minValue < 5)
                    {
                        step = 2;
                    }
                    else if (minValue < 10)
                    {
                        step = 5;
                    }
                    else if (minValue < 30)
                    {
                        step = 15;
                    }
                    else if (minValue < 60)
                    {
                        step = 30;
                    }
                    else if (minValue < 300)
                    {
                        step = 60;
                    }
                    else
                    {
                        step = 300;
                    }
                }

                // Number of columns needed to cover the maximum with this step, including a final
                // partial column.
                length = (int)Math.Floor(_xMaxValue / step) + 1;
            }
            else
            {
                step = XAxisValueStep;
                length = (int)Math.Floor(_xMaxValue / step) + 1;
            }

            // Resize and scale updates call this often. When neither the step nor the maximum
            // changed, the existing labels are kept.
            if (step == _currentXStepValue &&
                _currentXMaxValue == _xMaxValue)
            {
                return;
            }
            xAxisLabels.Children.Clear();
            xAxisLabels.ColumnDefinitions.Clear();
            _currentXStepValue = step;
            _currentXMaxValue = _xMaxValue;

            // Without a column setting, the "0" text sits in column 0.
            xAxisLabels.Children.Add(new TextBlock() { Text = "0", VerticalAlignment = VerticalAlignment.Bottom });
            // Each column's star width equals the data span it covers, so the columns line up with
            // the stretched paths. With maximum 1200 and step 500 the widths are 500, 500 and 200,
            // because end is capped at the maximum and truncated to an integer.
            for (int i = 0; i < length; i++)
            {
                var start = (int)Math.Round(step * i);
                var end = (int)Math.Min(Math.Round(step * (i + 1)), _xMaxValue);
                xAxisLabels.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(end - start, GridUnitType.Star) });
            }
            // Step labels start at column 1, so label i sits in the column that begins at step ×
            // i.
            for (int i = 1; i < length; i++)
            {
                string content;
                if (XAxisUnit == GraphDialogViewModel.PlotUnit.Distance)
                {
                    var distance = (int)Math.Round(step * i);
                    content = distance.ToString(CultureInfo.InvariantCulture);
                }
                else
                {
                    // Rounded to whole seconds: 90 shows as 01:30 and 3725 as 01:02:05.
                    var time = TimeSpan.FromSeconds(Math.Round(step * i));
                    if (time.Hours >= 1)
                    {
                        content = time.ToString(@"hh\:mm\:ss", CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        content = time.ToString(@"mm\:ss", CultureInfo.InvariantCulture);
                    }
                }
                var legend = new LineGraphXAxisControl()
                {
                    LegendText = content,
                    LabelLineBrush = LabelLineBrush,
                };
                Grid.SetColumn(legend, i);
                xAxisLabels.Children.Add(legend);
            }
            if (XAxisUnit == GraphDialogViewModel.PlotUnit.Distance)
            {
                // The end of the axis gets its own label with the maximum itself, which need not
                // be a multiple of the step.
                xAxisLastLabel.Text = ((int)Math.Round(_xMaxValue)).ToString(CultureInfo.InvariantCulture);
            }
            else
            {
                var time = TimeSpan.FromSeconds(_xMaxValue);
                if (time.Hours >= 1)
                {
                    xAxisLastLabel.Text = time.ToString(@"hh\:mm\:ss", CultureInfo.InvariantCulture);
                }
                else
                {
                    xAxisLastLabel.Text = time.ToString(@"mm\:ss", CultureInfo.InvariantCulture);
                }
            }
        }

        public static void UpdateScale(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((LineGraphControl)d).UpdateScale();

        void UpdateScale()
        {
            // Sizes the plot relative to the viewport before the markers and labels are
            // repositioned against the new width.
            xAxisParentGrid.Width = scrollViewer.ActualWidth * Scale;
            UpdateLine1PlayingPosition();
            UpdateLine2PlayingPosition();
            // Forces a layout pass so that xAxisParentGrid.ActualWidth reflects the new Width
            // before UpdateXLabels reads it to count label slots.
            UpdateLayout();
            UpdateXLabels();
        }


        void xAxisParentGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var position = e.GetPosition(xAxisParentGrid);
            // Fraction of the plot width, independent of Scale: a click at 300 px on a 1200 px
            // plot sends 0.25.
            var r = position.X / xAxisParentGrid.ActualWidth;
            if (GraphClickCommand?.CanExecute(r) ?? false)
            {
                GraphClickCommand?.Execute(r);
                e.Handled = true;
            }
        }

        void scrollViewer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Keeps the plot width a fixed multiple of the viewport whenever the viewport resizes.
            UpdateScale();
        }

        public static void UpdateLine1PlayingPosition(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((LineGraphControl)d).UpdateLine1PlayingPosition();
        public static void UpdateLine2PlayingPosition(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((LineGraphControl)d).UpdateLine2PlayingPosition();

        void UpdateLine1PlayingPosition()
        {
            UpdateLinePlayingPosition(line1PlayingEllipsePath, Line1PlayingPosition, line1PlayingLinePath);
            // Only the first marker drives scrolling.
            ScrollToCenter();
        }
        void UpdateLine2PlayingPosition()
        {
            UpdateLinePlayingPosition(line2PlayingEllipsePath, Line2PlayingPosition, line2PlayingLinePath);
        }

        void UpdateLinePlayingPosition(Ellipse ellipse, Point point, Path path)
        {
            ellipse.Visibility = point.Y >= 0 ? Visibility.Visible : Visibility.Collapsed;
            if (point.Y >= 0)
            {
                // The bottom margin puts the dot's centre at the value's height. A 200 px grid, Y
                // = 50, a maximum of 100 and a 10 px dot give 100 − 5 = 95.
                ellipse.Margin = new Thickness(ellipse.Margin.Left, 0, 0, playingGrid.ActualHeight * (point.Y / YAxisMaxValue) - ellipse.Height / 2);
            }
            if (point.X >= 0)
            {
                // Pixel position from the plot's assigned Width, shifted left by half a unit. The
                // dot is then centred on the same x.
                var x = xAxisParentGrid.Width * (point.X / _xMaxValue) - 0.5;
                path.Margin = new Thickness(x, 0, 0, 0);
                // Keeps the bottom margin set above, so the dot follows x even while a negative Y
                // hides it.
                ellipse.Margin = new Thickness(x - ellipse.Width / 2, 0, 0, ellipse.Margin.Bottom);
                path.Visibility = Visibility.Visible;
            }
            else
            {
                path.Visibility = Visibility.Collapsed;
            }
        }

        private void ScrollToCenter()
        {
            // Scrolls so the first marker sits mid-viewport. On a 2000 px plot, with the marker at
            // half the maximum and an 800 px viewport, the offset is 1000 − 400 = 600.
            var playingPositionRatio = Line1PlayingPosition.X / _xMaxValue;
            var offset = xAxisParentGrid.Width * playingPositionRatio;
            scrollViewer.ScrollToHorizontalOffset(offset - scrollViewer.ViewportWidth / 2);
        }
    }
}
