/*
 * Puts a DraggableAdorner over a Path so its two end handles can be dragged, and forwards each
 * finished drag to LeftDragCompletedCommand or RightDragCompletedCommand. The adorner is created
 * once at attach and kept; IsEnabled adds it to or removes it from the path's adorner layer. The
 * offset from a completed drag is divided by Scale before being passed on, which turns it into the
 * path's unscaled units. GuiScale changes resize the handles, while the initial handle size comes
 * from Scale.
 */
using System.Windows;
using System.Windows.Documents;
using Microsoft.Xaml.Behaviors;

namespace BrivoVio.Wpf.Behavior;

public class DraggableLineBehavior: Microsoft.Xaml.Behaviors.Behavior<System.Windows.Shapes.Path>
{
    /// <summary>
    /// The adorner is created in OnAttached and reused across enable and disable toggles rather
    /// than rebuilt.
    /// </summary>
    private DraggableAdorner? adorner;

    public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register(
        nameof(Stroke),
        typeof(System.Windows.Media.Brush),
        typeof(DraggableLineBehavior),
        new FrameworkPropertyMetadata(default(System.Windows.Media.Brush), FrameworkPropertyMetadataOptions.AffectsRender));

    public System.Windows.Media.Brush? Stroke
    {
        get => (System.Windows.Media.Brush)GetValue(StrokeProperty);
        set => SetValue(StrokeProperty, value);
    }

    /// <summary>
    /// Its change callback shows or hides the handles by adding or removing the adorner.
    /// </summary>
    public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.Register(
        nameof(IsEnabled),
        typeof(bool),
        typeof(DraggableLineBehavior),
        new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender, EnabledFlagChanged));

    public bool IsEnabled
    {
        get => (bool)GetValue(IsEnabledProperty);
        set => SetValue(IsEnabledProperty, value);
    }

    private static void EnabledFlagChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not DraggableLineBehavior self)
            return;

        self.UpdateAdornerState((bool)e.NewValue);
    }


    public static readonly DependencyProperty ThicknessProperty = DependencyProperty.Register(
        nameof(Thickness),
        typeof(int),
        typeof(DraggableLineBehavior),
        new FrameworkPropertyMetadata(2, FrameworkPropertyMetadataOptions.AffectsRender));

    public int Thickness
    {
        get => (int)GetValue(ThicknessProperty);
        set => SetValue(ThicknessProperty, value);
    }

    /// <summary>
    /// Receives the unscaled drag offset as a Point. It is called with Execute directly, without a
    /// CanExecute check.
    /// </summary>
    public static readonly DependencyProperty LeftDragCompletedCommandProperty = DependencyProperty.Register(
        nameof(LeftDragCompletedCommand),
        typeof(System.Windows.Input.ICommand),
        typeof(DraggableLineBehavior),
        new FrameworkPropertyMetadata(default(System.Windows.Input.ICommand), FrameworkPropertyMetadataOptions.AffectsRender));

    public System.Windows.Input.ICommand? LeftDragCompletedCommand
    {
        get => (System.Windows.Input.ICommand)GetValue(LeftDragCompletedCommandProperty);
        set => SetValue(LeftDragCompletedCommandProperty, value);
    }

    public static readonly DependencyProperty RightDragCompletedCommandProperty = DependencyProperty.Register(
        nameof(RightDragCompletedCommand),
        typeof(System.Windows.Input.ICommand),
        typeof(DraggableLineBehavior),
        new FrameworkPropertyMetadata(default(System.Windows.Input.ICommand), FrameworkPropertyMetadataOptions.AffectsRender));

    public System.Windows.Input.ICommand? RightDragCompletedCommand
    {
        get => (System.Windows.Input.ICommand)GetValue(RightDragCompletedCommandProperty);
        set => SetValue(RightDragCompletedCommandProperty, value);
    }


    /// <summary>
    /// Divides completed drag offsets and sets the handle size at attach. It has no change
    /// callback; it is read again only when a drag completes.
    /// </summary>
    public static readonly DependencyProperty ScaleProperty = DependencyProperty.Register(
        nameof(Scale),
        typeof(double),
        typeof(DraggableLineBehavior),
        new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsRender));


    public double Scale
    {
        get => (double)GetValue(ScaleProperty);
        set => SetValue(ScaleProperty, value);
    }

    /// <summary>
    /// Default 1.0; the change callback resizes both handles of an existing adorner.
    /// </summary>
    public static readonly DependencyProperty GuiScaleProperty = DependencyProperty.Register(
        nameof(GuiScale),
        typeof(double),
        typeof(DraggableLineBehavior),
        new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsRender, ScaleUpdated));

    public double GuiScale
    {
        get => (double)GetValue(GuiScaleProperty);
        set => SetValue(GuiScaleProperty, value);

    }

    /// <summary>
    /// The static callback routes the change to the instance method.
    /// </summary>
    private static void ScaleUpdated(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not DraggableLineBehavior me)
            return;

        me.ScaleUpdated();
    }

    private void ScaleUpdated()
    {
        this.adorner?.UpdateEllipseScale(this.GuiScale);
    }

    protected override void OnAttached()
    {
        // If the path is not yet under an adorner layer, UpdateAdornerState does nothing, and the
        // handles appear only after a later change of IsEnabled.
        this.adorner = new DraggableAdorner(this.AssociatedObject, Scale);
        this.UpdateAdornerState(this.IsEnabled);
        this.adorner.LeftDragCompleted += this.Adorner_LeftDragCompleted;
        this.adorner.RightDragCompleted += this.Adorner_RightDragCompleted;
    }

     private void Adorner_LeftDragCompleted(object sender, PointEventArgs e)
     {
         //? 並行の場合はしごはスケール前の描画なのでスケールで実スケールの移動を計算する
         var stdScale = 1 / this.Scale;
         var v = e.Point;
         v.X *= stdScale;
         v.Y *= stdScale;
         this.LeftDragCompletedCommand?.Execute(v);
     }
     /// <summary>
     /// Same conversion as the left handle, sent to the right-handle command.
     /// </summary>
     private void Adorner_RightDragCompleted(object sender, PointEventArgs e)
     {
         //? 並行の場合はしごはスケール前の描画なのでスケールで実スケールの移動を計算する
         var stdScale = 1 / this.Scale;
         var v = e.Point;
         v.X *= stdScale;
         v.Y *= stdScale;
         this.RightDragCompletedCommand?.Execute(v);
     }


    protected override void OnDetaching()
    {
        // The adorner comes off the layer before its events are unhooked.
        var adornerLayer = AdornerLayer.GetAdornerLayer(this.AssociatedObject);
        adornerLayer.Remove(this.adorner);
        if (this.adorner is not null)
        {
            this.adorner.LeftDragCompleted -= this.Adorner_LeftDragCompleted;
            this.adorner.RightDragCompleted -= this.Adorner_RightDragCompleted;
        }

    }

    /// <summary>
    /// Quietly does nothing when no element is attached or no adorner layer is found above the
    /// path.
    /// </summary>
    private void UpdateAdornerState(bool newValue)
    {
        if (this.AssociatedObject is null)
            return;
        var adornerLayer = AdornerLayer.GetAdornerLayer(this.AssociatedObject);
        if (adornerLayer is null)
            return;

        if (newValue)
        {
            adornerLayer.Add(this.adorner);
        }
        else
        {
            adornerLayer.Remove(this.adorner);
        }
    }
}
