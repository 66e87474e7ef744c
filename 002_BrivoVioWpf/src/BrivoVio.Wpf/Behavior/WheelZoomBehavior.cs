/*
 * Zooms the attached element with the mouse wheel and keeps the point under the pointer in place.
 * Each wheel step adds e.Delta times Multiply to Scale, so with the default 0.001 a delta of 120
 * adds 0.12. A step is refused when it would zoom out while AttachScrollViewer has nothing to
 * scroll, or would bring Scale to zero or below. In BindingByBehavior mode the same amount is also
 * added to the element's LayoutTransform; in Manual mode only Scale changes, for a binding to
 * apply. It then scrolls the viewer so the content point stays under the pointer, and always marks
 * the wheel event handled so the viewer does not scroll on its own.
 */
using Microsoft.Xaml.Behaviors;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace BrivoVio.Wpf.Behavior
{
    /// <summary>
    /// Selects whether the behavior writes the element's ScaleTransform itself or only updates
    /// Scale, leaving the view to apply it.
    /// </summary>
    public enum ZoomScaleBindingMode
    {
        BindingByBehavior,
        Manual
    }

    public class WheelZoomBehavior : Behavior<FrameworkElement>
    {
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.Register(
            nameof(IsEnabled),
            typeof(bool),
            typeof(WheelZoomBehavior),
            new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// The scale change per wheel delta unit; the step is additive, so with this default one
        /// step of 120 always changes the scale by 0.12 whatever the current scale is.
        /// </summary>
        public static readonly DependencyProperty MultiplyProperty = DependencyProperty.Register(
            nameof(Multiply),
            typeof(double),
            typeof(WheelZoomBehavior),
            new FrameworkPropertyMetadata(0.001, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty AttachScrollViewerProperty = DependencyProperty.Register(
            nameof(AttachScrollViewer),
            typeof(ScrollViewer),
            typeof(WheelZoomBehavior),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Starts at 1 and binds two-way by default, so a bound view model sees every zoom step.
        /// </summary>
        public static readonly DependencyProperty ScaleProperty = DependencyProperty.Register(
            nameof(Scale),
            typeof(double),
            typeof(WheelZoomBehavior),
            new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty BindingModeProperty = DependencyProperty.Register(
            nameof(BindingMode),
            typeof(ZoomScaleBindingMode),
            typeof(WheelZoomBehavior),
            new FrameworkPropertyMetadata(ZoomScaleBindingMode.BindingByBehavior, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// 動作フラグ
        /// </summary>
        public bool IsEnabled
        {
            get => (bool)GetValue(IsEnabledProperty);
            set => SetValue(IsEnabledProperty, value);
        }

        /// <summary>
        /// スケール変化量
        /// </summary>
        public double Multiply
        {
            get => (double)GetValue(MultiplyProperty);
            set => SetValue(MultiplyProperty, value);
        }

        /// <summary>
        /// スクロールビューワの設定
        /// </summary>
        public ScrollViewer AttachScrollViewer
        {
            get => (ScrollViewer)GetValue(AttachScrollViewerProperty);
            set => SetValue(AttachScrollViewerProperty, value);
        }

        /// <summary>
        /// スケール
        /// </summary>
        public double Scale
        {
            get => (double)GetValue(ScaleProperty); set => SetValue(ScaleProperty, value);
        }

        /// <summary>
        /// バインディングモード
        /// </summary>
        public ZoomScaleBindingMode BindingMode
        {
            get => (ZoomScaleBindingMode)GetValue(BindingModeProperty); set => SetValue(BindingModeProperty, value);
        }

        /// <summary>
        /// アタッチされた時
        /// </summary>
        protected override void OnAttached()
        {
            AssociatedObject.MouseWheel += MouseWheel;
        }

        /// <summary>
        /// デタッチされた時
        /// </summary>
        protected override void OnDetaching()
        {
            AssociatedObject.MouseWheel -= MouseWheel;
        }

        /// <summary>
        /// マウスホイールの値に連動して倍率を上げる
        /// </summary>
        private void MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // ホイールのスピンでスケールを変化させる
            var scrollDelta = e.Delta * Multiply;

            // スケール用の値を用意する
            if (AttachScrollViewer.ScrollableHeight <= 0 && AttachScrollViewer.ScrollableWidth <= 0 && scrollDelta < 0)
            {
                // これ以上縮小しない
                e.Handled = true;
                // Zoom-out stops once the content fits the viewer in both directions, leaving
                // nothing to scroll; zoom-in is still allowed.
                return;
            }
            else if (Scale + scrollDelta <= 0)
            {
                // Keeps Scale positive: at Scale 0.1, a step of -0.12 would give -0.02, so the
                // step is dropped.
                e.Handled = true;
                return;
            }
            else
            {
                Scale += scrollDelta;
            }

            // This cast requires LayoutTransform to be a ScaleTransform, otherwise it throws; the
            // transform gets the same additive step, so it stays equal to Scale only if both
            // started equal.
            if (BindingMode == ZoomScaleBindingMode.BindingByBehavior)
            {
                // 内部で変更する場合は
                var scaleTransform = (ScaleTransform)AssociatedObject.LayoutTransform;
                scaleTransform.ScaleX += scrollDelta;
                scaleTransform.ScaleY += scrollDelta;
            }

            // マウスの場所を係数として取得
            var mousePosition = e.GetPosition(AssociatedObject);
            // The pointer position becomes a fraction of the element's Width and Height, not its
            // ActualWidth and ActualHeight, so both must be set: at (50, 30) on a 200 by 100
            // element the factor is (0.25, 0.3).
            var mousePositionFactor = new Point(mousePosition.X / AssociatedObject.Width, mousePosition.Y / AssociatedObject.Height);

            // スクロール後の場所を計算する
            var scrolledPosition = new Point(AssociatedObject.Width * Scale * mousePositionFactor.X, AssociatedObject.Height * Scale * mousePositionFactor.Y);
            // scrolledPosition is where that content point lies after zooming: Scale 1.12 gives
            // (56, 33.6). Subtracting the pointer's position in the viewer, say (40, 20), gives
            // offsets 16 and 13.6, which bring that point back under the pointer.
            var scrollViewerMousePosition = e.GetPosition(AttachScrollViewer);
            AttachScrollViewer.ScrollToVerticalOffset(scrolledPosition.Y - scrollViewerMousePosition.Y);
            AttachScrollViewer.ScrollToHorizontalOffset(scrolledPosition.X - scrollViewerMousePosition.X);

            // harndledsフラグを処理済みにすることで、標準の処理を止める（これによってマウス中ボタンによる標準のスクロールが停止する）
            e.Handled = true;
        }
    }
}
