/*
 * Shows two round handles over an adorned element, one at each end of a diagonal of its box, and
 * reports how far each was dragged. Each handle is a Thumb templated as a semi-transparent white
 * ellipse, sized at DefaultEllipseSize times a scale. Dragging does not reposition a handle. When
 * a drag completes, its total horizontal and vertical change is raised as a PointEventArgs through
 * LeftDragCompleted or RightDragCompleted. ArrangeOverride chooses the diagonal, following a
 * Path's line direction when the adorned element is a Path.
 */
namespace BrivoVio.Wpf.Behavior;

public class DraggableAdorner: System.Windows.Documents.Adorner
{
    /// <summary>
    /// Base handle diameter; with a scale of 1.5 each handle is 30 by 30.
    /// </summary>
    private static int DefaultEllipseSize { get; } = 20;

    private readonly System.Windows.Controls.Primitives.Thumb leftMoveEllipse;
    private readonly System.Windows.Controls.Primitives.Thumb rightMoveEllipse;
    /// <summary>
    /// The handles live in this collection so that VisualChildrenCount and GetVisualChild expose
    /// them as the adorner's visual children, which they need in order to render and take mouse
    /// input.
    /// </summary>
    private readonly System.Windows.Media.VisualCollection visualChildren;

    public delegate void DragEventHandler(object sender, PointEventArgs e);
    public event DragEventHandler? LeftDragCompleted;
    public event DragEventHandler? RightDragCompleted;
    
    public DraggableAdorner(System.Windows.UIElement adornedElement, double scale) : base(adornedElement)
    {
         // Builds a handle with a cross cursor, its width and height scaled from the base size.
         System.Windows.Controls.Primitives.Thumb newThumb(double e)
         {
             return new System.Windows.Controls.Primitives.Thumb()
             {
                 Cursor = System.Windows.Input.Cursors.Cross,
                 Width = DefaultEllipseSize * e,
                 Height = DefaultEllipseSize * e,
             };
         }

         // A factory gives each template its own Ellipse. Stretch.Fill makes the circle fill
         // whatever size the thumb has, so resizing the thumb resizes the circle.
         System.Windows.FrameworkElementFactory newEllipse()
         {
             var e = new System.Windows.FrameworkElementFactory(typeof(System.Windows.Shapes.Ellipse));
             e.SetValue(System.Windows.Shapes.Ellipse.FillProperty, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(150, 255, 255, 255)));
             e.SetValue(System.Windows.Shapes.Ellipse.StrokeThicknessProperty, 2.0);
             e.SetValue(System.Windows.Shapes.Ellipse.StrokeProperty, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(200, 255, 255, 255)));
             e.SetValue(System.Windows.Shapes.Ellipse.StretchProperty, System.Windows.Media.Stretch.Fill);
             return e;
         }

        this.leftMoveEllipse = newThumb(scale);
        this.leftMoveEllipse.DragDelta += LeftDragDelta;
        this.leftMoveEllipse.DragCompleted += LeftDragCompletedEvent;
        this.leftMoveEllipse.Template = new System.Windows.Controls.ControlTemplate(typeof(System.Windows.Controls.Primitives.Thumb))
        {
            VisualTree = newEllipse(),
        };

        this.rightMoveEllipse = newThumb(scale);
        this.rightMoveEllipse.DragDelta += RightDragDelta;
        this.rightMoveEllipse.DragCompleted += RightDragCompletedEvent;
        this.rightMoveEllipse.Template = new System.Windows.Controls.ControlTemplate(typeof(System.Windows.Controls.Primitives.Thumb))
        {
            VisualTree = newEllipse(),
        };

        this.visualChildren = new System.Windows.Media.VisualCollection(this)
        {
            this.leftMoveEllipse,
            this.rightMoveEllipse
        };
    }

    private void LeftDragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
    {
    }
    private void RightDragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
    {

    }
    private void LeftDragCompletedEvent(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
    {
        // HorizontalChange and VerticalChange hold the total offset of the whole finished drag,
        // and the adorner, not the thumb, is passed as sender.
        this.LeftDragCompleted?.Invoke(this, new PointEventArgs(new System.Windows.Point(e.HorizontalChange, e.VerticalChange)));
    }
    private void RightDragCompletedEvent(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
    {
        this.RightDragCompleted?.Invoke(this, new PointEventArgs(new System.Windows.Point(e.HorizontalChange, e.VerticalChange)));
    }

    /// <summary>
    /// Both handles are kept the same size, and ArrangeOverride reads these widths, so the handles
    /// stay centred on their corners.
    /// </summary>
    public void UpdateEllipseScale(double scale)
    {
        this.leftMoveEllipse.Width = DefaultEllipseSize * scale;
        this.leftMoveEllipse.Height = DefaultEllipseSize * scale;
        this.rightMoveEllipse.Width = this.leftMoveEllipse.Width;
        this.rightMoveEllipse.Height = this.leftMoveEllipse.Height;
    }

    
    protected override System.Windows.Size ArrangeOverride(System.Windows.Size finalSize)
    {
        // When the adorned element is not a FrameworkElement, the handles are not arranged and no
        // size is claimed.
        if (this.AdornedElement is not System.Windows.FrameworkElement adorned)
            return new System.Windows.Size();

        // Each handle is shifted by half its size so its centre sits on a corner. For a 20-wide
        // handle on a 100 by 40 element, the corner rects are (-10,-10,20,20) and (90,30,20,20).
        var erw = this.leftMoveEllipse.Width;
        var erh = this.leftMoveEllipse.Height;
        var erw2 = erw / 2;
        var erh2 = erh / 2;



        bool isTopLeftToBottomRight = true;

        if (this.AdornedElement is System.Windows.Shapes.Path path)
        {
            // This requires the Path's Data to be a GeometryGroup whose first child is a
            // PathGeometry, with its first figure ending in a LineSegment; any other shape makes
            // these casts throw.
            var figure = ((System.Windows.Media.PathGeometry)((System.Windows.Media.GeometryGroup)path.Data).Children[0]).Figures[0];
            var startPoint = figure.StartPoint;
            var endPoint = ((System.Windows.Media.LineSegment)figure.Segments.Last()).Point;

            // True when the line runs down-right or up-left. For example, a start at (0,10) and an
            // end at (50,0) give false, so the handles go to the bottom-left and top-right; equal
            // Y values count as true.
            if (startPoint.X < endPoint.X)
            {
                isTopLeftToBottomRight = endPoint.Y >= startPoint.Y;
            }
            else
            {
                isTopLeftToBottomRight = startPoint.Y >= endPoint.Y;
            }
        }


        if (isTopLeftToBottomRight)
        {
            this.leftMoveEllipse.Arrange(new System.Windows.Rect(-erw2 , -erh2, erw, erh));
            this.rightMoveEllipse.Arrange(new System.Windows.Rect(adorned.ActualWidth - erw2, adorned.ActualHeight - erh2, erw, erh));
        }
        else
        {
            // Mirrored layout: the left handle goes at bottom-left and the right one at top-right.
            this.leftMoveEllipse.Arrange(new System.Windows.Rect(-erw2 , adorned.ActualHeight - erh2, erw, erh));
            this.rightMoveEllipse.Arrange(new System.Windows.Rect(adorned.ActualWidth-erw2, -erh2, erw, erh));
        }
        return finalSize;
    }

    protected override int VisualChildrenCount => this.visualChildren.Count;

    protected override System.Windows.Media.Visual GetVisualChild(int index)
    {
        return this.visualChildren[index];
    }
}

/// <summary>
/// Holds an offset rather than a position in this code; Point can only be set through the
/// constructor.
/// </summary>
public class PointEventArgs : EventArgs
{
    public System.Windows.Point Point { get; private set; }

    public PointEventArgs(System.Windows.Point point)
    {
        this.Point = point;
    }
}
