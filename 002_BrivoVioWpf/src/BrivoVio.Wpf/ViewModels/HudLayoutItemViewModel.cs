/*
 * Binds one HUD layout, stored as fractions of its parent area, to a WPF view in pixels, and edits
 * it in response to resize and drag commands. The constructor turns the layout's Left, Top, Width
 * and Height fractions into pixel values by multiplying them by ParentSize. Every change that
 * ScaleChanged, DragMove or ChangeHudOriginalSize makes to the layout object therefore reaches the
 * bound view through those values. ScaleChanged and DragMove run through ScaleChangeCommand and
 * DragMoveCommand. MoveRenderArea can be called after a size change to bring an area that has gone
 * past the parent's edge back inside.
 */
using System;
using System.IO;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Media;
using BrivoVio.Library.Movie.Hud;
using BrivoVio.Wpf.Behavior;
using Prism.Mvvm;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace BrivoVio.Wpf.ViewModels;

public class HudLayoutItemViewModel : BindableBase, IDisposable
{
    public HudLayoutItemViewModel(Size parentSize, CommonHudLayout layout)
    {
        ParentSize = parentSize;
        // The pixel values below observe the layout object held here when the constructor runs.
        // Each value arrives as a 0–1 fraction and is scaled by ParentSize at that moment, e.g. a
        // Height of 0.25 in a parent 1080 px tall gives 270.
        HudLayout = new ReactivePropertySlim<CommonHudLayout>(layout);
        Height = HudLayout.Value.ObserveProperty(x => x.Height)
            .Select(x => ParentSize.Height * x)
            .ToReadOnlyReactivePropertySlim()!;
        Width = HudLayout.Value.ObserveProperty(x => x.Width)
            .Select(x => ParentSize.Width * x)
            .ToReadOnlyReactivePropertySlim()!;
        // Left is scaled by the parent width and Top by the parent height, each matching the axis
        // of its edge.
        Left = HudLayout.Value.ObserveProperty(x => x.Left)
            .Select(x => ParentSize.Width * x)
            .ToReadOnlyReactivePropertySlim()!;
        Top = HudLayout.Value.ObserveProperty(x => x.Top)
            .Select(x => ParentSize.Height * x)
            .ToReadOnlyReactivePropertySlim()!;

        AspectRatio = HudLayout.Value.ObserveProperty(x => x.StretchAspectRatio)
            .ToReadOnlyReactivePropertySlim()!
            .AddTo(Disposable);

        // StretchToFit maps to Fill, which lets the image fill the box whatever its shape. Any
        // other aspect setting maps to Uniform, which keeps the image proportions.
        Stretch = HudLayout.Value.ObserveProperty(x => x.StretchAspectRatio)
            .Select(x => x == HudAspectRatio.StretchToFit
                ? System.Windows.Media.Stretch.Fill
                : System.Windows.Media.Stretch.Uniform)
            .ToReadOnlyReactivePropertySlim()!
            .AddTo(Disposable);

        ScaleChangeCommand = new ReactiveCommand<ScaleDragEventArgs>();
        ScaleChangeCommand.Subscribe(ScaleChanged);

        DragMoveCommand = new ReactiveCommand<Point>();
        DragMoveCommand.Subscribe(DragMove);

        Category = HudLayout.Value.ObserveProperty(x => x.Category)
            .ToReadOnlyReactivePropertySlim()!;

        // Starts with a placeholder image whose path is built from the application's base
        // directory. A null base directory leaves only the relative part.
        ImageUri = new ReactivePropertySlim<Uri>(new Uri(Path.Combine(AppDomain.CurrentDomain.BaseDirectory ?? "",
            @"Media\Placeholder\noimage.png"), UriKind.RelativeOrAbsolute)); //デフォルトの画像

        VerticalPosition = new ReactivePropertySlim<VerticalAlignment>(VerticalAlignment.Stretch);
        HorizontalPosition = new ReactivePropertySlim<HorizontalAlignment>(HorizontalAlignment.Stretch);
    }

    /// <summary>
    /// 親の大きさ
    /// 親(上位ビュー) のレンダリングサイズに依存する
    /// </summary>
    private Size ParentSize { get; set; }

    public ReadOnlyReactivePropertySlim<double> Width { get; }

    public ReadOnlyReactivePropertySlim<double> Height { get; }

    public ReadOnlyReactivePropertySlim<double> Left { get; }

    public ReadOnlyReactivePropertySlim<double> Top { get; }

    public ReadOnlyReactivePropertySlim<HudCategory> Category { get; }

    public ReactivePropertySlim<CommonHudLayout> HudLayout { get; }

    public ReactiveCommand<ScaleDragEventArgs> ScaleChangeCommand { get; }

    public ReactiveCommand<Point> DragMoveCommand { get; }

    public ReactivePropertySlim<Uri> ImageUri { get; set; }

    public ReadOnlyReactivePropertySlim<HudAspectRatio> AspectRatio { get; }

    public ReadOnlyReactivePropertySlim<Stretch> Stretch { get; }

    public ReactivePropertySlim<VerticalAlignment> VerticalPosition { get; }

    public ReactivePropertySlim<HorizontalAlignment> HorizontalPosition { get; }

    /// <summary>
    /// Holds the AspectRatio and Stretch subscriptions, which Dispose releases.
    /// </summary>
    private CompositeDisposable Disposable { get; } = new();

    /// <summary>
    /// リサイズ
    /// </summary>
    /// <param name="e"></param>
    private void ScaleChanged(ScaleDragEventArgs e)
    {
        //HUDの位置はxyの座標で保存
        var targetWidth = (double)HudLayout.Value.OriginalWidth / HudLayout.Value.OriginalHeight;
        // Height per unit of width of the source, used in proportional mode to get the new height
        // from the dragged width, e.g. 1080 / 1920 = 0.5625.
        var targetHeight = (double)HudLayout.Value.OriginalHeight / HudLayout.Value.OriginalWidth;

        // The new pixel size is the size from GetWidthPx/GetHeightPx plus the drag delta. It is
        // floored at 0 and then raised to 10 below, so this step never leaves either side under 10
        // px.
        var actualTargetSize = new Size(
            Math.Max(0, HudLayout.Value.GetWidthPx(ParentSize.Width) + e.Delta.X),
            Math.Max(0, HudLayout.Value.GetHeightPx(ParentSize.Height) + e.Delta.Y));

        if (actualTargetSize.Width <= 10d)
        {
            actualTargetSize.Width = Math.Max(10d, actualTargetSize.Width);
        }

        if (actualTargetSize.Height <= 10d)
        {
            actualTargetSize.Height = Math.Max(10d, actualTargetSize.Height);
        }

        //比率を維持
        if (HudLayout.Value.StretchAspectRatio == HudAspectRatio.Proportional)
        {
            //フルサイズ
            var outputSize = new Size(
                Math.Max(actualTargetSize.Width, 1d),
                Math.Max(actualTargetSize.Width, 1d) * targetHeight);

            // Width follows the drag and height follows the ratio, e.g. a width of 200 px with a
            // ratio of 0.5625 gives 112.5 px. The change is then turned into a fraction of the
            // parent so it can be added to the stored edges.
            var deltaXp = (outputSize.Width - HudLayout.Value.GetWidthPx(ParentSize.Width)) /
                          ParentSize.Width;
            var deltaYp = (outputSize.Height - HudLayout.Value.GetHeightPx(ParentSize.Height)) /
                          ParentSize.Height;

            // Height is derived from width, so it can still fall under 10 px after the clamp
            // above: 10 px wide at 0.5625 gives 5.625. In that case the resize is dropped
            // entirely.
            if (outputSize.Width <= 10d || outputSize.Height <= 10d)
            {
                return;
            }

            // Only the two edges that meet at the dragged corner change, and the opposite edges
            // stay put. In this branch the top edge is lowered by the height change, while the
            // horizontal edge gets the width change added.
            if (e.IsTopLeft)
            {
                HudLayout.Value.Top -= deltaYp;
                HudLayout.Value.Left += deltaXp;
            }
            else if (e.IsBottomRight)
            {
                HudLayout.Value.Bottom += deltaYp;
                HudLayout.Value.Right += deltaXp;
            }
            else if (e.IsTopRight)
            {
                HudLayout.Value.Top -= deltaYp;
                HudLayout.Value.Right += deltaXp;
            }
            else if (e.IsBottomLeft)
            {
                HudLayout.Value.Bottom += deltaYp;
                HudLayout.Value.Left += deltaXp;
            }
        }
        //比率無視
        else
        {
            // Each axis follows the drag on its own. For example, a current width of 192 px in a
            // 1920 px parent with a Delta.X of 96 gives 288 px, so deltaX is 0.05.
            var deltaX = (actualTargetSize.Width - HudLayout.Value.GetWidthPx(ParentSize.Width)) /
                         ParentSize.Width;
            var deltaY = (actualTargetSize.Height - HudLayout.Value.GetHeightPx(ParentSize.Height)) /
                         ParentSize.Height;

            if (e.IsTopLeft)
            {
                HudLayout.Value.Top += deltaY;
                HudLayout.Value.Left += deltaX;
            }
            else if (e.IsBottomRight)
            {
                HudLayout.Value.Bottom += deltaY;
                HudLayout.Value.Right += deltaX;
            }
            else if (e.IsTopRight)
            {
                HudLayout.Value.Top += deltaY;
                HudLayout.Value.Right += deltaX;
            }
            else if (e.IsBottomLeft)
            {
                HudLayout.Value.Bottom += deltaY;
                HudLayout.Value.Left += deltaX;
            }
        }
    }

    /// <summary>
    /// 元データの大きさを変更する
    /// </summary>
    /// <param name="width"></param>
    /// <param name="height"></param>
    public void ChangeHudOriginalSize(int width, int height)
    {
        // The parent size is cut to whole pixels before it is passed on. MoveRenderArea then runs
        // because the new source size can push the area past the parent's edges.
        HudLayout.Value.ChangeSourceSize((int)ParentSize.Width, (int)ParentSize.Height, width, height);
        MoveRenderArea();
    }

    /// <summary>
    /// Moves the rendering area.
    /// </summary>
    public void MoveRenderArea()
    {
        //X
        MoveRenderAreaX();

        //Y
        MoveRenderAreaY();
    }

    private void MoveRenderAreaX()
    {
        // Edges are fractions of the parent, so the valid range is 0 to 1. A negative Left is
        // handled first: the whole area shifts right by that overshoot, but only if its right edge
        // then stays within 1, e.g. Left -0.1 and Right 0.3 become 0 and 0.4. An area wider than
        // the parent fails the check and is left where it is.
        if (HudLayout.Value.Left < 0)
        {
            var moveX = Math.Abs(HudLayout.Value.Left);
            var widthR = HudLayout.Value.Right + moveX;
            if (widthR <= 1d)
            {
                //一度に移動
                HudLayout.Value.Left += moveX;
                HudLayout.Value.Right += moveX;
            }
        }
        else if (HudLayout.Value.Right > 1d)
        {
            // Mirror case for a right edge past 1: the area shifts left by the excess only if Left
            // stays at or above 0. Because of the else-if, only one side is corrected per call.
            var moveWidth = HudLayout.Value.Right - 1d;
            var widthL = HudLayout.Value.Left - moveWidth;
            if (widthL >= 0) //一度に移動
            {
                HudLayout.Value.Left -= moveWidth;
                HudLayout.Value.Right -= moveWidth;
            }
        }
    }

    private void MoveRenderAreaY()
    {
        // The same rule applies vertically. A Top below 0 moves the area down if Bottom stays
        // within 1; otherwise a Bottom above 1 moves it up if Top stays at or above 0.
        if (HudLayout.Value.Top < 0)
        {
            var moveY = Math.Abs(HudLayout.Value.Top);
            var widthB = HudLayout.Value.Bottom + moveY;
            if (widthB <= 1d)
            {
                //一度に移動
                HudLayout.Value.Top += moveY;
                HudLayout.Value.Bottom += moveY;
            }
        }
        else if (HudLayout.Value.Bottom > 1d)
        {
            var moveHeight = HudLayout.Value.Bottom - 1d;
            var widthT = HudLayout.Value.Top - moveHeight;
            if (widthT >= 0) //一度に移動
            {
                HudLayout.Value.Top -= moveHeight;
                HudLayout.Value.Bottom -= moveHeight;
            }
        }
    }

    /// <summary>
    /// ドラッグ移動
    /// </summary>
    /// <param name="point"></param>
    private void DragMove(Point point)
    {
        // point is an offset in pixels. Dividing it by the parent size gives the fractional offset
        // that is added to the stored edges.
        var targetPoint = new Point(point.X / ParentSize.Width, point.Y / ParentSize.Height);

        // Each axis is checked and moved on its own, using pixel values. A move is kept only if
        // the new left edge is at least 1 px and the new right edge does not pass the parent
        // width. For example, parent 1920, Left 100, Width 200 and point.X 50 give 150 and 350, so
        // Left and Right both grow by 50/1920. A diagonal drag that is blocked on one axis still
        // moves along the other.
        if (Left.Value + point.X >= 1d)
        {
            if (Left.Value + Width.Value + point.X <= ParentSize.Width)
            {
                HudLayout.Value.Left += targetPoint.X;
                HudLayout.Value.Right += targetPoint.X;
            }
        }

        if (Top.Value + point.Y >= 1d)
        {
            if (Top.Value + Height.Value + point.Y <= ParentSize.Height)
            {
                HudLayout.Value.Top += targetPoint.Y;
                HudLayout.Value.Bottom += targetPoint.Y;
            }
        }
    }

    #region IDispose

    private bool disposedValue;

    protected virtual void Dispose(bool disposing)
    {
        // disposedValue makes every Dispose call after the first do nothing.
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
