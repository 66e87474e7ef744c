/*
 * Turns left-button drags on a FrameworkElement into a series of movement deltas and leaves the
 * moving itself to DragMoveCommand. A press records a base point and captures the mouse. Each
 * captured MouseMove sends the offset since the last position to the command and then makes the
 * current position the new base. Positions are measured against RelativeCanvas, so deltas are in
 * that canvas's units. IsEnabled gates the start of a drag and, through UpdateEnable, switches the
 * cursor between SizeAll and the default.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;

namespace BrivoVio.Wpf.Behavior;


/// <summary>
/// ドラッグするとアタッチしたビューを移動する
/// </summary>
public class DragMoveBehavior: Microsoft.Xaml.Behaviors.Behavior<System.Windows.FrameworkElement>
{
    /// <summary>
    /// The change callback lets a runtime change of IsEnabled update the cursor straight away.
    /// </summary>
    public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.Register(
        nameof(IsEnabled),
        typeof(bool),
        typeof(DragMoveBehavior),
        new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender, EnabledFlagChanged));

    public bool IsEnabled
    {
        get => (bool)GetValue(IsEnabledProperty);
        set => SetValue(IsEnabledProperty, value);
    }

    /// <summary>
    /// Execute receives a Point used as an offset since the previous mouse position, not as a
    /// location.
    /// </summary>
    public static readonly DependencyProperty DragMoveCommandProperty = DependencyProperty.Register(
        nameof(DragMoveCommand),
        typeof(ICommand),
        typeof(DragMoveBehavior),
        new FrameworkPropertyMetadata(default(ICommand), FrameworkPropertyMetadataOptions.AffectsRender));

    public ICommand? DragMoveCommand
    {
        get => (ICommand)GetValue(DragMoveCommandProperty);
        set => SetValue(DragMoveCommandProperty, value);
    }

    private static void EnabledFlagChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not DragMoveBehavior self)
            return;

        self.UpdateEnable((bool)e.NewValue);
    }

    /// <summary>
    /// Coordinate reference for every GetPosition call; when it is null, WPF measures relative to
    /// the root element.
    /// </summary>
    public static readonly DependencyProperty RelativeCanvasProperty = DependencyProperty.Register(
        nameof(RelativeCanvas),
        typeof(Canvas),
        typeof(DragMoveBehavior),
        new FrameworkPropertyMetadata(default(Canvas), FrameworkPropertyMetadataOptions.AffectsRender));

    public Canvas? RelativeCanvas
    {
        get => (Canvas)GetValue(RelativeCanvasProperty);
        set => SetValue(RelativeCanvasProperty, value);
    }

    /// <summary>
    /// It is reset after every move, so each delta is incremental.
    /// </summary>
    private Point relativeBasePoint; // 相対移動のための基準ポイント


    protected override void OnAttached()
    {
        this.AssociatedObject.MouseLeftButtonDown += AssociatedObject_MouseLeftButtonDown;
        this.AssociatedObject.MouseLeftButtonUp += AssociatedObject_MouseLeftButtonUp;
        this.AssociatedObject.MouseMove += AssociatedObject_MouseMove;

        // The change callback fires only on later changes, so the cursor for the initial IsEnabled
        // value is applied here.
        this.UpdateEnable(this.IsEnabled);
        base.OnAttached();
    }

    private void AssociatedObject_MouseMove(object sender, MouseEventArgs e)
    {
        if (!this.AssociatedObject.IsMouseCaptured)
            return;

        var currentPoint = e.GetPosition(this.RelativeCanvas);

        // For example, a base of (100,50) and a cursor at (103,48) send (3,-2) to the command, and
        // the base becomes (103,48). Summed over the drag, the deltas equal the total distance.
        var vectol = new Point(currentPoint.X - this.relativeBasePoint.X, currentPoint.Y - this.relativeBasePoint.Y);

        if (this.DragMoveCommand?.CanExecute(null) ?? false)
        {
            this.DragMoveCommand.Execute(vectol);
        }


        this.relativeBasePoint = e.GetPosition(this.RelativeCanvas);
    }
    private void AssociatedObject_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        // IsEnabled is not checked here, so a drag started before disabling still ends and
        // releases capture.
        this.AssociatedObject.ReleaseMouseCapture();
    }

    private void AssociatedObject_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (!this.IsEnabled)
            return;

        this.relativeBasePoint = e.GetPosition(this.RelativeCanvas);
        // The base point is taken before capture, and capture is what MouseMove checks before
        // acting.
        this.AssociatedObject.CaptureMouse();
    }


    protected override void OnDetaching()
    {
        this.AssociatedObject.MouseLeftButtonDown -= AssociatedObject_MouseLeftButtonDown;
        this.AssociatedObject.MouseLeftButtonUp -= AssociatedObject_MouseLeftButtonUp;
        this.AssociatedObject.MouseMove -= AssociatedObject_MouseMove;
        // Clears the SizeAll cursor while AssociatedObject is still set.
        this.UpdateEnable(false);
        base.OnDetaching();
    }

    /// <summary>
    /// Does nothing when no element is attached, because the property callback can run before
    /// OnAttached.
    /// </summary>
    private void UpdateEnable(bool newValue)
    {
        if (this.AssociatedObject == null)
            return;

        if (newValue)
        {
            this.AssociatedObject.Cursor = Cursors.SizeAll;
        }
        else
        {
            this.AssociatedObject.Cursor = null;
        }
    }
}
