/*
 * Lets the user draw a straight line on a Canvas by dragging with the left mouse button. A press
 * captures the mouse and adds a new DrawingLineAdorner to the canvas's adorner layer. MouseMove
 * then keeps the adorner's CurrentPoint on the cursor, so the preview line follows the drag. A
 * release removes the adorner and reports the press and release points, both in canvas
 * coordinates, first through the DrawFixed event and then through DrawFixedCommand when it can
 * execute. Stroke and Thickness are read only when an adorner is created, so a change shows up on
 * the next press.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;

namespace BrivoVio.Wpf.Behavior;

public class DragLineDrawBehavior : Microsoft.Xaml.Behaviors.Behavior<System.Windows.Controls.Canvas>
{
    public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register(
        nameof(Stroke),
        typeof(System.Windows.Media.Brush),
        typeof(DragLineDrawBehavior),
        new FrameworkPropertyMetadata(default(System.Windows.Media.Brush), FrameworkPropertyMetadataOptions.AffectsRender));

    public System.Windows.Media.Brush? Stroke
    {
        get => (System.Windows.Media.Brush)this.GetValue(StrokeProperty);
        set => this.SetValue(StrokeProperty, value);
    }

    /// <summary>
    /// When this is false, all three mouse handlers return at once, so nothing is captured,
    /// previewed or reported; the default is true.
    /// </summary>
    public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.Register(
        nameof(IsEnabled),
        typeof(bool),
        typeof(DragLineDrawBehavior),
        new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender));

    public bool IsEnabled
    {
        get => (bool)this.GetValue(IsEnabledProperty);
        set => this.SetValue(IsEnabledProperty, value);
    }

    /// <summary>
    /// Line width in whole units, default 2; it goes into the pen of the adorner built at each
    /// press.
    /// </summary>
    public static readonly DependencyProperty ThicknessProperty = DependencyProperty.Register(
        nameof(Thickness),
        typeof(int),
        typeof(DragLineDrawBehavior),
        new FrameworkPropertyMetadata(2, FrameworkPropertyMetadataOptions.AffectsRender));

    public int Thickness
    {
        get => (int)this.GetValue(ThicknessProperty);
        set => this.SetValue(ThicknessProperty, value);
    }

    /// <summary>
    /// CanExecute is queried with null, and Execute receives a DrawedEventArgs separate from the
    /// one given to DrawFixed, holding the same two points.
    /// </summary>
    public static readonly DependencyProperty DrawFixedCommandProperty = DependencyProperty.Register(
        nameof(DrawFixedCommand),
        typeof(ICommand),
        typeof(DragLineDrawBehavior),
        new FrameworkPropertyMetadata(default(ICommand), FrameworkPropertyMetadataOptions.AffectsRender));
    
    public ICommand? DrawFixedCommand
    {
        get => (ICommand)this.GetValue(DrawFixedCommandProperty);
        set => this.SetValue(DrawFixedCommandProperty, value);
    }

    public delegate void DrawFixedEventHandler(object sender, DrawedEventArgs e);
    public event DrawFixedEventHandler? DrawFixed;

    /// <summary>
    /// The press sets drawStartPosition, each captured move updates currentPosition, and
    /// drawEndPosition is cleared on press and set on release.
    /// </summary>
    private Point drawStartPosition;
    private Point currentPosition;
    private Point? drawEndPosition;

    private DrawingLineAdorner? adorner;

    
    protected override void OnAttached()
    {
        this.AssociatedObject.MouseLeftButtonDown += LeftButtonDown;
        this.AssociatedObject.MouseLeftButtonUp += LeftButtonUp;
        this.AssociatedObject.MouseMove += MouseMove;

        this.adorner = new DrawingLineAdorner(this.AssociatedObject, this.Thickness, this.Stroke);
    }

    protected override void OnDetaching()
    {
        this.AssociatedObject.MouseLeftButtonDown -= LeftButtonDown;
        this.AssociatedObject.MouseLeftButtonUp -= LeftButtonUp;
        this.AssociatedObject.MouseMove -= MouseMove;
    }

    private void LeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (IsEnabled == false)
            return;
        // Capture keeps mouse-move and button-up events coming to the canvas even outside its
        // bounds, and MouseMove uses IsMouseCaptured to tell that a drag is under way.
        this.AssociatedObject.CaptureMouse();
        this.drawEndPosition = null;
        this.drawStartPosition = e.GetPosition(this.AssociatedObject);
        this.currentPosition = e.GetPosition(this.AssociatedObject);

        // Building the adorner here picks up the current Stroke and Thickness. Both points start
        // at the press position, so the first render is a zero-length line. Adding it requires an
        // adorner layer above the canvas.
        this.adorner = new DrawingLineAdorner(this.AssociatedObject, this.Thickness, this.Stroke);
        AdornerLayer.GetAdornerLayer(this.AssociatedObject).Add(adorner);
        if(this.adorner is not null)
        {
            this.adorner.StartPoint = this.drawStartPosition;
            this.adorner.CurrentPoint = this.currentPosition;
        }
    }

    private void LeftButtonUp(object sender, MouseButtonEventArgs e)
    {
       if (IsEnabled == false)
            return;
        this.AssociatedObject.ReleaseMouseCapture();
        // Only the press and release points count. For example, a press at (10,20) and a release
        // at (110,70) give Point1 (10,20) and Point2 (110,70), whatever path the cursor took
        // between them.
        this.drawEndPosition = e.GetPosition(this.AssociatedObject);
        
        AdornerLayer.GetAdornerLayer(this.AssociatedObject).Remove(adorner);

        if (this.drawEndPosition is null)
            return;

        var args = new DrawedEventArgs()
        {
            Point1 = this.drawStartPosition,
            Point2 = this.drawEndPosition.Value,
        };

        // The event fires before the command, and its sender is the canvas, not the behavior.
        this.DrawFixed?.Invoke(this.AssociatedObject, args);
        if(this.DrawFixedCommand?.CanExecute(null)?? false)
        {
            this.DrawFixedCommand.Execute(new DrawedEventArgs()
            {
                Point1 = this.drawStartPosition,
                Point2 = this.drawEndPosition.Value,
            });
        }

    }

    private void MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
    {
       if (IsEnabled == false)
            return;

        // Outside a drag the canvas does not hold capture, so plain hovering leaves the preview
        // alone.
        if(this.AssociatedObject.IsMouseCaptured && this.adorner is not null)
        {
            this.currentPosition = e.GetPosition(this.AssociatedObject);
            adorner.CurrentPoint = this.currentPosition;
        }
    }
}

/// <summary>
/// Carries the two ends of a drawn line: Point1 is the press point and Point2 the release point,
/// both relative to the canvas.
/// </summary>
public class DrawedEventArgs : EventArgs
{
    public Point Point1 { get; set; }
    public Point Point2 { get; set; }
}
