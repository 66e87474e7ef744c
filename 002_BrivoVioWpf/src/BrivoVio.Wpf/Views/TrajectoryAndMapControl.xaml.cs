/*
 * Lays out a course, trajectory lines, two position markers, a debug rectangle and a distance
 * legend on a canvas inside a scroll viewer, using map coordinates supplied through dependency
 * properties. The union of CoursePathRect and TrajectoryPathRect, widened by PathPadding, becomes
 * RenderRect. The canvas is sized to it, and each element is placed at its map position minus
 * RenderRect's top-left, so a path rect change must rebuild RenderRect before anything is
 * repositioned. A Scale change sets stroke widths and marker sizes to the inverse of Scale,
 * recenters the viewer on the first marker and refreshes the legend. Mouse clicks and moves on the
 * canvas are turned back into map coordinates by adding RenderRect's origin, then handed to the
 * click and hover commands.
 */
using BrivoVio.Wpf.Model;
using Reactive.Bindings;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace BrivoVio.Wpf.Views;

public partial class TrajectoryAndMapControl : UserControl
{
    /// <summary>
    /// Registered without a change callback, so setting it moves nothing here; where the course
    /// sits on the canvas comes from CoursePathRect.
    /// </summary>
    public static readonly DependencyProperty CourseGeometryProperty = DependencyProperty.Register(
  "CourseGeometry", typeof(Geometry), typeof(TrajectoryAndMapControl),
  new PropertyMetadata(null)
  );

    public Geometry CourseGeometry { get => (Geometry)GetValue(CourseGeometryProperty); set => SetValue(CourseGeometryProperty, value); }

    /// <summary>
    /// レンダリング時の左上の位置の調整に使用。
    /// </summary>
    public static readonly DependencyProperty CoursePathRectProperty = DependencyProperty.Register(
      "CoursePathRect", typeof(Rect), typeof(TrajectoryAndMapControl),
      new PropertyMetadata(new Rect(0, 0, 0, 0), UpdateCoursePathRect)
      );

    /// <summary>
    /// RenderRect must be recomputed first, because both positioning calls subtract its top-left
    /// from the path rects' positions.
    /// </summary>
    private static void UpdateCoursePathRect(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        TrajectoryAndMapControl target = (TrajectoryAndMapControl)d;
        target.UpdateRenderRect();
        target.UpdateTrajectoryActualPosition();
        target.UpdateCoursePathActualPosition();
    }

    public Rect CoursePathRect { get => (Rect)GetValue(CoursePathRectProperty); set => SetValue(CoursePathRectProperty, value); }

    /// <summary>
    /// コースとスペースラインを描画するのに使用
    /// </summary>
    public static readonly DependencyProperty MainTrajectoriesProperty = DependencyProperty.Register(
      "MainTrajectories",
      typeof(IList<RenderableGeometry>),
      typeof(TrajectoryAndMapControl),
      new PropertyMetadata(Array.Empty<RenderableGeometry>())
      );

    /// <summary>
    /// Like SpecialLines, it has no change callback, so replacing the list starts no layout work in
    /// this class.
    /// </summary>
    public IList<RenderableGeometry> MainTrajectories { get => (IList<RenderableGeometry>)GetValue(MainTrajectoriesProperty); set => SetValue(MainTrajectoriesProperty, value); }

    /// <summary>
    /// コースとスペースラインを描画するのに使用
    /// </summary>
    public static readonly DependencyProperty SpecialLinesProperty = DependencyProperty.Register(
      "SpecialLines",
      typeof(IList<RenderableGeometry>),
      typeof(TrajectoryAndMapControl),
      new PropertyMetadata(Array.Empty<RenderableGeometry>())
      );

    public IList<RenderableGeometry> SpecialLines { get => (IList<RenderableGeometry>)GetValue(SpecialLinesProperty); set => SetValue(SpecialLinesProperty, value); }

    /// <summary>
    /// レンダリング時の左上の位置の調整に使用。
    /// </summary>
    public static readonly DependencyProperty TrajectoryPathRectProperty = DependencyProperty.Register(
      "TrajectoryPathRect", typeof(Rect), typeof(TrajectoryAndMapControl),
      new PropertyMetadata(new Rect(0, 0, 0, 0), UpdateTrajectoryPathRect)
      );

    /// <summary>
    /// Same sequence as the course rect callback: either rect can widen or shrink RenderRect, which
    /// shifts both the course and the trajectory layers.
    /// </summary>
    private static void UpdateTrajectoryPathRect(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        TrajectoryAndMapControl target = (TrajectoryAndMapControl)d;
        target.UpdateRenderRect();
        target.UpdateTrajectoryActualPosition();
        target.UpdateCoursePathActualPosition();
    }

    public Rect TrajectoryPathRect { get => (Rect)GetValue(TrajectoryPathRectProperty); set => SetValue(TrajectoryPathRectProperty, value); }


    /// <summary>
    /// 現在のスケール
    /// </summary>
    public static readonly DependencyProperty ScaleProperty =
      DependencyProperty.Register(
        "Scale",
        typeof(double),
        typeof(TrajectoryAndMapControl),
       new PropertyMetadata(1.0, UpdateScale)
       );

    /// <summary>
    /// The callback runs the asynchronous UpdateScale only when the value changes, not for the 1.0
    /// default itself.
    /// </summary>
    public double Scale { get => (double)GetValue(ScaleProperty); set => SetValue(ScaleProperty, value); }

    /// <summary>
    /// プレイ中の現在位置1
    /// </summary>
    public static readonly DependencyProperty PlayingLocation1Property = DependencyProperty.Register(
        "PlayingLocation1",
      typeof(PointAngle),
      typeof(TrajectoryAndMapControl),
      new PropertyMetadata(new PointAngle(double.NaN, double.NaN, double.NaN), UpdatePlayingLocation1)
      );

    private static void UpdatePlayingLocation1(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((TrajectoryAndMapControl)d).UpdatePlayingLocation1();
    }

    /// <summary>
    /// A NaN in any component is what UpdatePlayingLocation treats as off the course; the all-NaN
    /// default is such a value.
    /// </summary>
    public PointAngle PlayingLocation1 { get => (PointAngle)GetValue(PlayingLocation1Property); set => SetValue(PlayingLocation1Property, value); }

    /// <summary>
    /// プレイ中の現在位置2
    /// </summary>
    public static readonly DependencyProperty PlayingLocation2Property = DependencyProperty.Register(
        "PlayingLocation2",
      typeof(PointAngle),
      typeof(TrajectoryAndMapControl),
      new PropertyMetadata(new PointAngle(double.NaN, double.NaN, double.NaN), UpdatePlayingLocation2)
      );
    private static void UpdatePlayingLocation2(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((TrajectoryAndMapControl)d).UpdatePlayingLocation2();
    }

    public PointAngle PlayingLocation2 { get => (PointAngle)GetValue(PlayingLocation2Property); set => SetValue(PlayingLocation2Property, value); }



    /// <summary>
    /// Forwards to the instance UpdateScale, which awaits internally, so this callback returns
    /// before scrolling has happened.
    /// </summary>
    private static void UpdateScale(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((TrajectoryAndMapControl)d).UpdateScale();
    }

    /// <summary>
    /// 座標をクリックしたときのコマンド
    /// </summary>
    public static readonly DependencyProperty MapClickCommandProperty =
        DependencyProperty.Register(
        "MapClickCommand",
        typeof(ICommand),
        typeof(TrajectoryAndMapControl),
        new PropertyMetadata(null));


    /// <summary>
    /// Executed with the clicked point in map coordinates, the same space as the path rects.
    /// </summary>
    public ICommand MapClickCommand
    {
        get { return (ICommand)GetValue(MapClickCommandProperty); }
        set { SetValue(MapClickCommandProperty, value); }
    }

    /// <summary>
    /// 座標上のにカーソルを置いたときのコマンド
    /// </summary>
    public static readonly DependencyProperty MapHoverCommandProperty =
        DependencyProperty.Register(
        "MapHoverCommand",
        typeof(ICommand),
        typeof(TrajectoryAndMapControl),
        new PropertyMetadata(null));


    /// <summary>
    /// Executed with the hovered point in map coordinates, on every mouse move the command accepts.
    /// </summary>
    public ICommand MapHoverCommand
    {
        get { return (ICommand)GetValue(MapHoverCommandProperty); }
        set { SetValue(MapHoverCommandProperty, value); }
    }

    /// <summary>
    /// 曲線の色。周回ごとに順番に使われる
    /// </summary>
    public static readonly DependencyProperty LineColorsProperty =
      DependencyProperty.Register(
        "LineColors",
        typeof(IReadOnlyList<Color>),
        typeof(TrajectoryAndMapControl),
        new PropertyMetadata(Array.Empty<Color>()));

    public IReadOnlyList<Color> LineColors
    {
        get { return (IReadOnlyList<Color>)GetValue(LineColorsProperty); }
        set { SetValue(LineColorsProperty, value); }
    }

    /// <summary>
    /// 座標パスの周りの余白
    /// </summary>
    public static readonly DependencyProperty PathPaddingProperty =
      DependencyProperty.Register(
        "PathPadding",
        typeof(double),
        typeof(TrajectoryAndMapControl),
        new PropertyMetadata(0.0)
        );

    /// <summary>
    /// No change callback: a new padding takes effect only the next time a path rect changes and
    /// RenderRect is rebuilt.
    /// </summary>
    public double PathPadding { get => (double)GetValue(PathPaddingProperty); set => SetValue(PathPaddingProperty, value); }

    public static readonly DependencyProperty CollisionDebugRectProperty = DependencyProperty.Register(
"CollisionDebugRect", typeof(Rect), typeof(TrajectoryAndMapControl),
new PropertyMetadata(new Rect(0, 0, 0, 0), UpdateCollisionDebugRect)
);

    /// <summary>
    /// Places the debug rectangle relative to RenderRect as it is at this moment; a later change of
    /// RenderRect alone does not move it.
    /// </summary>
    private static void UpdateCollisionDebugRect(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        TrajectoryAndMapControl target = (TrajectoryAndMapControl)d;
        Rect rect = target.CollisionDebugRect;
        Rectangle rectangle = target.collisionRect;
        rectangle.Width = rect.Width;
        rectangle.Height = rect.Height;
        // A rect at X 120 with RenderRect.X 100 sits 20 units from the canvas's left edge.
        Canvas.SetLeft(rectangle, rect.X - target.RenderRect.X);
        Canvas.SetTop(rectangle, rect.Y - target.RenderRect.Y);
    }

    public Rect CollisionDebugRect
    {
        get { return (Rect)GetValue(CollisionDebugRectProperty); }
        set { SetValue(CollisionDebugRectProperty, value); }
    }


    public static readonly DependencyProperty MeterLegendProperty = DependencyProperty.Register(
      "MeterLegend",
      typeof(double),
      typeof(TrajectoryAndMapControl),
      new PropertyMetadata(0.0, UpdateMeterLegend)
        );

    /// <summary>
    /// Recomputes the legend at the current Scale.
    /// </summary>
    private static void UpdateMeterLegend(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((TrajectoryAndMapControl)d).UpdateMeterLegend();
    }

    public double MeterLegend { get => (double)GetValue(MeterLegendProperty); set => SetValue(MeterLegendProperty, value); }






    /// <summary>
    /// 現在位置を設定した位置に合わせてレンダリングする
    /// </summary>
    public void UpdatePlayingLocation1()
    {
        // Positions and rotates the first marker, then recenters the viewer on it.
        UpdatePlayingLocation(PlayingLocation1, playingLocation1Grid);

        ScrollToCenter();
    }

    /// <summary>
    /// 現在位置Bを設定した位置に合わせてレンダリングする
    /// </summary>
    public void UpdatePlayingLocation2()
    {
        // The second marker only moves; it never drives scrolling.
        UpdatePlayingLocation(PlayingLocation2, playingLocation2Grid);
    }


    /// <summary>
    /// 現在位置を設定した位置に合わせてレンダリングする
    /// </summary>
    private void UpdatePlayingLocation(PointAngle location, FrameworkElement locationUiElment)
    {
        //コース外の場合には非表示に
        if (double.IsNaN(location.Degree) || double.IsNaN(location.Point.X) || double.IsNaN(location.Point.Y))
        {
            // Any NaN component hides the marker; its last canvas position and angle are left as
            // they were.
            locationUiElment.Visibility = Visibility.Collapsed;
        }
        else
        {
            locationUiElment.Visibility = Visibility.Visible;
            // The margin is cleared so the Canvas offsets alone decide where the marker sits.
            locationUiElment.Margin = new Thickness(0);
            // Map to canvas coordinates: a point at X 150 with RenderRect.Left 100 lands at 50.
            Canvas.SetLeft(locationUiElment, location.Point.X - RenderRect.Left);
            Canvas.SetTop(locationUiElment, location.Point.Y - RenderRect.Top);

            // Relies on the transform group built in the constructor, rotation at index 0; any
            // other RenderTransform leaves the marker unrotated.
            if (locationUiElment.RenderTransform is TransformGroup transformGroup
                && transformGroup.Children[0] is RotateTransform rotateTransform)
            {
                rotateTransform.Angle = location.Degree;
            }
        }
    }

    private void UpdatePlayingLocationScale(FrameworkElement locationUiElment)
    {
        //拡大率は維持したいので…
        if (locationUiElment.RenderTransform is TransformGroup transformGroup
                && transformGroup.Children[1] is ScaleTransform scaleTransform)
        {
            // Sets the marker's scale to the inverse of Scale, rounded to two places: Scale 3
            // gives 0.33, Scale 0.5 gives 2.
            scaleTransform.ScaleX = scaleTransform.ScaleY = Math.Round((1 / Scale), 2);
        }
    }



    /// <summary>
    /// スケールの変更に合わせて表示を更新する
    /// </summary>
    private async void UpdateScale()
    {
        // A forced layout pass makes the scroll viewer's extent and viewport reflect the new scale
        // before ScrollToCenter reads them. The short delay with ConfigureAwait(true) then yields
        // once and resumes on the UI thread, where the scroll calls must run.
        courseScrollViewer.UpdateLayout();
        await Task.Delay(1).ConfigureAwait(true);
        ScrollToCenter();

        // Strokes shrink as Scale grows: Scale 4 gives 0.5, and 1.0 for the special lines. Until
        // Scale first changes, the initial values 1.5 and 4.0 below apply instead.
        StrokeThickness.Value = 2 / Scale;
        SpecialLineStrokeThickness.Value = 4 / Scale;

        // Both markers are rescaled, although only the first one is used for centering.
        UpdatePlayingLocationScale(playingLocation1Grid);
        UpdatePlayingLocationScale(playingLocation2Grid);

        // The legend depends on Scale, so every zoom refreshes it.
        UpdateMeterLegend();
    }

    /// <summary>
    /// Reactive properties, so bindings pick up each new thickness when UpdateScale assigns it.
    /// </summary>
    public ReactivePropertySlim<double> StrokeThickness { get; } = new ReactivePropertySlim<double>(1.5);
    public ReactivePropertySlim<double> SpecialLineStrokeThickness { get; } = new ReactivePropertySlim<double>(4.0);

    /// <summary>
    /// Map-space rectangle covered by the canvas. Its top-left is subtracted when placing elements
    /// and added back when reading mouse positions. It is all zeros until the first path rect
    /// change.
    /// </summary>
    Rect RenderRect { get; set; }

    private void UpdateRenderRect()
    {
        // A rect narrower than 1 is left out of the X bounds by giving it MaxValue here and
        // MinValue for the maximum; height does the same for Y. Example: course (10,20,100,50) and
        // trajectory (0,30,40,10) give X 0 to 110 and Y 20 to 70.
        var rectMinX = Math.Min(
                CoursePathRect.Width < 1 ? double.MaxValue : CoursePathRect.X,
                TrajectoryPathRect.Width < 1 ? double.MaxValue : TrajectoryPathRect.X);
        var rectMinY = Math.Min(
                CoursePathRect.Height < 1 ? double.MaxValue : CoursePathRect.Y,
                TrajectoryPathRect.Height < 1 ? double.MaxValue : TrajectoryPathRect.Y);
        var rectMaxX = Math.Max(
                CoursePathRect.Width < 1 ? double.MinValue : CoursePathRect.Right,
                TrajectoryPathRect.Width < 1 ? double.MinValue : TrajectoryPathRect.Right);
        var rectMaxY = Math.Max(
                CoursePathRect.Height < 1 ? double.MinValue : CoursePathRect.Bottom,
                TrajectoryPathRect.Height < 1 ? double.MinValue : TrajectoryPathRect.Bottom);
        // Both rects were left out on this axis, so min is still MaxValue and max is MinValue; the
        // axis collapses to zero extent at 0.
        if (rectMinX > rectMaxX)
        {
            rectMinX = rectMaxX = 0;
        }
        if (rectMinY > rectMaxY)
        {
            rectMinY = rectMaxY = 0;
        }
        // Padding widens every side: with PathPadding 5 the example above becomes (-5,15,120,60).
        RenderRect = new Rect(rectMinX - PathPadding, rectMinY - PathPadding,
                rectMaxX - rectMinX + PathPadding * 2, rectMaxY - rectMinY + PathPadding * 2);

        // The canvas takes the size of the padded union, so every element placed relative to
        // RenderRect fits inside it.
        canvas.Height = RenderRect.Height;
        canvas.Width = RenderRect.Width;
    }

    private void UpdateCoursePathActualPosition()
    {
        // Offset of the course layer inside the canvas; with the example above it is (15,5).
        double left = CoursePathRect.Left - RenderRect.Left;
        double top = CoursePathRect.Top - RenderRect.Top;
        Canvas.SetLeft(courseRender, left);
        Canvas.SetTop(courseRender, top);
    }

    private void UpdateTrajectoryActualPosition()
    {
        // The trajectory layer is offset by TrajectoryPathRect instead: (5,15) in the example.
        double left = TrajectoryPathRect.Left - RenderRect.Left;
        double top = TrajectoryPathRect.Top - RenderRect.Top;
        Canvas.SetLeft(mainTrajectoryRender, left);
        Canvas.SetTop(mainTrajectoryRender, top);

        // Special lines share the trajectory rect, so they always move with the trajectory layer.
        UpdateSpecialLineActualPosition();
    }

    private void UpdateSpecialLineActualPosition()
    {
        double left = TrajectoryPathRect.Left - RenderRect.Left;
        double top = TrajectoryPathRect.Top - RenderRect.Top;
        Canvas.SetLeft(courseSpecialLineRender, left);
        Canvas.SetTop(courseSpecialLineRender, top);
    }

    void UpdateMeterLegend()
    {
        // m is 1 divided by (MeterLegend times Scale). A zero MeterLegend makes m infinite, which
        // falls through to the last branch.
        var m = (1 / MeterLegend) / Scale;
        string legend = "--";
        double width = 0;
        // The first threshold that m fits picks a round distance, and the bar width is that
        // distance divided by m. MeterLegend 2 at Scale 1 gives m 0.5, so "50m" and width 100.
        // Past 16 the bar is fixed at 100 and the label is m times 100 expressed in km, so m 20
        // gives "2km".
        if (m <= 0.2) { legend = "5m"; width = 5 / m; }
        else if (m <= 0.4) { legend = "25m"; width = 25 / m; }
        else if (m <= 0.8) { legend = "50m"; width = 50 / m; }
        else if (m <= 2) { legend = "100m"; width = 100 / m; }
        else if (m <= 4) { legend = "250m"; width = 250 / m; }
        else if (m <= 8) { legend = "500m"; width = 500 / m; }
        else if (m <= 16) { legend = "1000m"; width = 1000 / m; }
        else { legend = $"{Math.Round(m * 100 / 1000, 2)}km"; width = 100; }

        meterLegendText.Text = legend;
        meterLegendBar.Width = width;
    }

    public TrajectoryAndMapControl()
    {
        InitializeComponent();
        // Each marker gets rotation at index 0 and scale at index 1. UpdatePlayingLocation and
        // UpdatePlayingLocationScale look them up by those indexes, so the order must stay.
        playingLocation1Grid.RenderTransform = new TransformGroup
        {
            Children = new TransformCollection
            {
          new RotateTransform(0,0,0),
          new ScaleTransform(1,1,0,0)
            }
        };
        playingLocation2Grid.RenderTransform = new TransformGroup
        {
            Children = new TransformCollection
            {
          new RotateTransform(0,0,0),
          new ScaleTransform(1,1,0,0)
            }
        };
    }
    private void canvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        // Canvas position plus RenderRect's top-left gives map coordinates, the space of the path
        // rects and PlayingLocation values.
        Point point = e.GetPosition((Canvas)sender);
        var mapPoint = new Point(point.X + RenderRect.Left, point.Y + RenderRect.Top);

        // A null command or a CanExecute of false means the click is ignored.
        if (MapClickCommand?.CanExecute(mapPoint) ?? false)
        {
            MapClickCommand?.Execute(mapPoint);
        }
    }

    private void MouseMoveHandle(object sender, MouseEventArgs e)
    {
        Point point = e.GetPosition((Canvas)sender);
        // Same conversion as the click handler, so hover and click report points in the same
        // space.
        var mapPoint = new Point(point.X + RenderRect.Left, point.Y + RenderRect.Top);
        if (MapHoverCommand?.CanExecute(mapPoint) ?? false)
        {
            MapHoverCommand?.Execute(mapPoint);
        }
    }

    private void ScrollToCenter()
    {
        // Fraction of RenderRect at which the first marker lies, such as 0.4 when it is 40%
        // across.
        var percentHorizontal = (PlayingLocation1.Point.X - RenderRect.X) / RenderRect.Width;
        var percentVertical = (PlayingLocation1.Point.Y - RenderRect.Y) / RenderRect.Height;

        // Half the visible fraction of the content.
        var modifierHorizontal = courseScrollViewer.ViewportWidth / courseScrollViewer.ExtentWidth / 2;
        var modifierVertical = courseScrollViewer.ViewportHeight / courseScrollViewer.ExtentHeight / 2;

        // IsNormal rejects NaN, infinity and zero. A hidden NaN marker, a zero-size RenderRect or
        // an unmeasured viewer therefore leaves the scroll position unchanged.
        if (!(double.IsNormal(modifierHorizontal)
            && double.IsNormal(modifierVertical)
            && double.IsNormal(percentHorizontal)
            && double.IsNormal(percentVertical)))
        {
            return;
        }

        // Puts the marker at the viewport's centre: extent 1000, viewport 200 and fraction 0.4
        // give modifier 0.1 and offset 300, so the view spans 300 to 500 with 400 in the middle.
        courseScrollViewer
            .ScrollToHorizontalOffset((percentHorizontal - modifierHorizontal) * courseScrollViewer.ExtentWidth);
        courseScrollViewer
            .ScrollToVerticalOffset((percentVertical - modifierVertical) * courseScrollViewer.ExtentHeight);
    }
}
