/*
 * Wraps a WPF Geometry in bindable reactive properties. StrokeColor and FillColor feed the derived
 * Stroke and Fill brushes. Rect and CustomTransform feed RelativeLeft and RelativeTop, the
 * position of Rect relative to RenderBase plus the extra offset. Geometry and the derived
 * properties are collected in a CompositeDisposable that Dispose releases once.
 */
using Prism.Mvvm;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Media;

namespace BrivoVio.Wpf.Model;

public class RenderableGeometry : BindableBase, IDisposable
{
    /// <summary>
    /// Passes an empty dash array, which WPF draws as a solid stroke.
    /// </summary>
    public RenderableGeometry(
        Geometry geometry, 
        Rect renderBase, 
        Rect rect, 
        Color strokeColor) : this(
            geometry, 
            renderBase, 
            rect, 
            strokeColor, 
            [])
    {
    }

    /// <summary>
    /// Extra offset added to both relative coordinates; at (0,0) it has no effect.
    /// </summary>
    public ReactivePropertySlim<Point> CustomTransform { get; } =
        new(new Point(0, 0));

    private CompositeDisposable Disposable { get; } = [];

    public RenderableGeometry(
        Geometry geometry, 
        Rect renderBase, 
        Rect rect, 
        Color strokeColor, 
        DoubleCollection strokeDashArray)
    {
        Geometry = new ReactivePropertySlim<Geometry>(geometry).AddTo(Disposable);
        RenderBase = new ReactivePropertySlim<Rect>(renderBase);
        StrokeColor = new ReactivePropertySlim<Color>(strokeColor);
        Rect = new ReactivePropertySlim<Rect>(rect);
        // Each StrokeColor change produces a new SolidColorBrush; the constructor's color gives
        // the initial value.
        Stroke = StrokeColor
            .Select(x => new SolidColorBrush(x) as Brush)
            .ToReadOnlyReactivePropertySlim(new SolidColorBrush(strokeColor))
            .AddTo(Disposable);

        FillColor = new ReactivePropertySlim<Color?>();
        // FillColor starts empty, so Fill is null (no fill) until a color is set.
        Fill = FillColor
            .Select(x => x.HasValue ? new SolidColorBrush(x.Value) as Brush : null)
            .ToReadOnlyReactivePropertySlim()
            .AddTo(Disposable);

        // RenderBase is read here but not observed, so changing only RenderBase publishes nothing
        // until Rect or CustomTransform emits. Example: Rect.X 120, RenderBase.X 100 and
        // CustomTransform.X 5 give 25.
        RelativeLeft = Rect.CombineLatest(CustomTransform)
            .Select(_ => Rect.Value.X - RenderBase.Value.X + CustomTransform.Value.X)
            .ToReadOnlyReactivePropertySlim(Rect.Value.X - RenderBase.Value.X + CustomTransform.Value.X)
            .AddTo(Disposable);
        RelativeTop = Rect.CombineLatest(CustomTransform)
            .Select(_ => Rect.Value.Y - RenderBase.Value.Y + CustomTransform.Value.Y)
            .ToReadOnlyReactivePropertySlim(Rect.Value.Y - RenderBase.Value.Y + CustomTransform.Value.Y)
            .AddTo(Disposable);

        if (strokeDashArray.IsFrozen)
        {
            strokeDashArray.Freeze();
        }
        StrokeDashArray = new ReactivePropertySlim<DoubleCollection>(strokeDashArray);
    }

    public ReactivePropertySlim<Rect> RenderBase { get; set; }
    public ReactivePropertySlim<Color> StrokeColor { get; set; }
    public ReactivePropertySlim<Color?> FillColor { get; set; }
    public ReadOnlyReactivePropertySlim<Brush> Stroke { get; set; }
    public ReadOnlyReactivePropertySlim<Brush?> Fill { get; set; }
    public ReactivePropertySlim<Geometry> Geometry { get; set; }
    public ReactivePropertySlim<Rect> Rect { get; set; }
    public ReadOnlyReactivePropertySlim<double> RelativeLeft { get; set; }
    public ReadOnlyReactivePropertySlim<double> RelativeTop { get; set; }
    public ReactivePropertySlim<DoubleCollection> StrokeDashArray { get; }

    #region IDisposable
    private bool disposedValue;

    /// <summary>
    /// disposedValue makes repeated calls harmless.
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
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }
    #endregion
}
