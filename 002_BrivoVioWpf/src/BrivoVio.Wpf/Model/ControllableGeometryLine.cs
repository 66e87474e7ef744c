/*
 * Models a line segment between points A and B, with every value derived reactively for binding. A
 * change to A, B or RenderBase recomputes the bounding rectangle. That rectangle drives both the
 * offsets relative to the render base and a frozen path geometry drawn in rectangle-local
 * coordinates. The two move commands shift whichever endpoint is currently on the left or on the
 * right, and the change flows back through the same chain. The derived properties are collected in
 * one disposable group that Dispose releases.
 */
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Media;

using WinPoint = System.Windows.Point;
using WinRect = System.Windows.Rect;

namespace BrivoVio.Wpf.Model;

public class ControllableGeometryLine : Prism.Mvvm.BindableBase, IDisposable
{
    private bool disposedValue;

    public ControllableGeometryLine(string name, LineCategory category, WinRect renderBase, WinPoint a, WinPoint b, Color strokeColor)
    {
        Name = new ReactivePropertySlim<string>(name);
        LineCategory = new ReactivePropertySlim<LineCategory>(category);
        RenderBase = new ReactivePropertySlim<WinRect>(renderBase);
        A = new ReactivePropertySlim<WinPoint>(a);
        B = new ReactivePropertySlim<WinPoint>(b);
        StrokeColor = new ReactivePropertySlim<Color>(strokeColor);
        // The explicit initial brush makes sure Stroke has a value before any notification
        // arrives. Each later color change builds a new brush.
        Stroke = StrokeColor.Select(x => new SolidColorBrush(x) as Brush).ToReadOnlyReactivePropertySlim(new SolidColorBrush(strokeColor)).AddTo(Disposable);

        // Merges the three sources so a change to any of them recomputes the box from the current
        // endpoints. The width and height are clamped to at least 0.0001, so an axis-aligned line
        // keeps a nonzero size. For example, A=(10,5) and B=(30,5) give Rect (10, 5, 20, 0.0001).
        Rect = Observable.Merge(
            A.Select(_ => true),
            B.Select(_ => true),
            RenderBase.Select(_ => true)
            ).Select(_ =>
                {
                    return new WinRect(
                        Math.Min(A.Value.X, B.Value.X), Math.Min(A.Value.Y, B.Value.Y),
                        Math.Max(Math.Abs(Math.Max(A.Value.X, B.Value.X) - Math.Min(A.Value.X, B.Value.X)), 0.0001),
                        Math.Max(Math.Abs(Math.Max(A.Value.Y, B.Value.Y) - Math.Min(A.Value.Y, B.Value.Y)), 0.0001));
                }
            ).ToReadOnlyReactivePropertySlim().AddTo(Disposable);
        // The offsets subtract the renderBase argument captured by the lambda. For example,
        // Rect.X=120 with renderBase.X=100 gives RelativeLeft 20.
        RelativeLeft = Rect.Select(rect => rect.X - renderBase.X).ToReadOnlyReactivePropertySlim().AddTo(Disposable);
        RelativeTop = Rect.Select(rect => rect.Y - renderBase.Y).ToReadOnlyReactivePropertySlim().AddTo(Disposable);
        // The geometry is rebuilt on every Rect change. The initial call can read Rect.Value
        // because Rect was subscribed above and has already taken its first value.
        Geometry = Rect.Select(_ => true).Select(_ => GetCalculatedGeometry()).ToReadOnlyReactivePropertySlim(GetCalculatedGeometry()).AddTo(Disposable);
        // "Left" means the endpoint with the smaller X. When both X values are equal, B is moved.
        // The command's point is added as a delta, not set as a position.
        MoveLeftPoint.Subscribe(point =>
        {
            if (A.Value.X < B.Value.X)
            {
                A.Value = new WinPoint(A.Value.X + point.X, A.Value.Y + point.Y);
            }
            else
            {
                B.Value = new WinPoint(B.Value.X + point.X, B.Value.Y + point.Y);
            }
        });
        // Mirrors the left move. When A.X < B.X, B is the right endpoint; otherwise A is,
        // including when the X values are equal.
        MoveRightPoint.Subscribe(point =>
        {
            if (A.Value.X < B.Value.X)
            {
                B.Value = new WinPoint(B.Value.X + point.X, B.Value.Y + point.Y);
            }
            else
            {
                A.Value = new WinPoint(A.Value.X + point.X, A.Value.Y + point.Y);
            }
        });
    }

    public ControllableGeometryLine(LineCategory category, WinRect renderBase, WinPoint a, WinPoint b, Color strokeColor) :
        this(string.Empty, category, renderBase, a, b, strokeColor)
    {
    }

    public ControllableGeometryLine(WinRect renderBase, WinPoint a, WinPoint b, Color strokeColor) : this(Model.LineCategory.Neutral, renderBase, a, b, strokeColor)
    {
    }

    public ReactivePropertySlim<string> Name { get; set; }
    public ReactivePropertySlim<LineCategory> LineCategory { get; set; }
    public ReactivePropertySlim<WinPoint> A { get; set; }
    public ReactivePropertySlim<WinPoint> B { get; set; }
    public ReadOnlyReactivePropertySlim<Geometry> Geometry { get; set; }
    public ReactivePropertySlim<Color> StrokeColor { get; set; }
    public ReadOnlyReactivePropertySlim<Brush> Stroke { get; set; }
    public ReactivePropertySlim<WinRect> RenderBase { get; set; }
    public ReadOnlyReactivePropertySlim<WinRect> Rect { get; set; }
    public ReadOnlyReactivePropertySlim<double> RelativeLeft { get; set; }
    public ReadOnlyReactivePropertySlim<double> RelativeTop { get; set; }
    public ReactiveCommand<WinPoint> MoveLeftPoint { get; set; } = new ReactiveCommand<WinPoint>();
    public ReactiveCommand<WinPoint> MoveRightPoint { get; set; } = new ReactiveCommand<WinPoint>();

    private CompositeDisposable Disposable { get; } = new CompositeDisposable();


    /// <summary>
    /// Translates both endpoints by the rectangle's origin so the path is local to Rect. For
    /// example, with Rect at (10,5), A=(10,5) maps to (0,0). The figure is left open. Freezing
    /// makes the geometry immutable, so WPF can use it from other threads.
    /// </summary>
    private Geometry GetCalculatedGeometry()
    {
        var rect = Rect.Value;
        var figures = new List<PathFigure>
        {
            new PathFigure(
                new WinPoint(A.Value.X - rect.X, A.Value.Y - rect.Y),
                [new LineSegment(new WinPoint(B.Value.X - rect.X, B.Value.Y - rect.Y), true)],
                false)
        };
        var geometry = new GeometryCollection
        {
            new PathGeometry(figures)
        };
        var geometryGroup = new GeometryGroup
        {
            Children = geometry,
            FillRule = FillRule.EvenOdd,
        };
        geometryGroup.Freeze();
        return geometryGroup;
    }

    #region IDisposable Support

    /// <summary>
    /// Releases the derived properties and their subscriptions once. Later calls do nothing.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!disposedValue)
        {
            if (disposing)
            {
                Disposable.Dispose();
            }

            disposedValue = true;
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    #endregion
}
