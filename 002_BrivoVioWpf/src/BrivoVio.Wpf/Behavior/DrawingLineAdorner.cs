/*
 * Draws one straight line from StartPoint to CurrentPoint over the adorned element, using a pen
 * fixed at construction. Both points are dependency properties registered with AffectsRender, so
 * setting either one makes WPF call OnRender again. That is how the line follows CurrentPoint
 * during a drag.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace BrivoVio.Wpf.Behavior;
public class DrawingLineAdorner : Adorner
{
    public static readonly DependencyProperty CurrentPointProperty = DependencyProperty.Register(
        nameof(CurrentPoint),
        typeof(Point),
        typeof(DrawingLineAdorner),
        new FrameworkPropertyMetadata(default(Point), FrameworkPropertyMetadataOptions.AffectsRender));
        
    public Point CurrentPoint
    {
        get => (Point)GetValue(CurrentPointProperty);
        set => SetValue(CurrentPointProperty, value);
    }

    public static readonly DependencyProperty StartPointProperty = DependencyProperty.Register(
        nameof(StartPoint),
        typeof(Point),
        typeof(DrawingLineAdorner),
        new FrameworkPropertyMetadata(default(Point), FrameworkPropertyMetadataOptions.AffectsRender)); 

    public Point StartPoint
    {
        get => (Point)GetValue(StartPointProperty);
        set => SetValue(StartPointProperty, value);
    }

    /// <summary>
    /// Built once from the constructor's thickness and brush, so later changes to the caller's
    /// settings do not reach an existing adorner.
    /// </summary>
    private Pen Pen { get; set; }

    public DrawingLineAdorner(UIElement adornedElement, int thickness, Brush brush) : base(adornedElement)
    {
        this.Pen = new Pen
        {
            Thickness = thickness,
            Brush = brush,
        };
    }


    protected override void OnRender(DrawingContext drawingContext)
    {
        base.OnRender(drawingContext);
        // The points are in the adorned element's coordinates; while both are still at their
        // default (0,0), the line has zero length.
        drawingContext.DrawLine(this.Pen, this.StartPoint, this.CurrentPoint);
    }
}
