/*
 * Pans a ScrollViewer by dragging the attached element with the left mouse button. A press
 * captures the mouse and records the pointer position relative to AttachScrollViewer, along with
 * the viewer's offsets at that moment. Each move while captured sets the offsets to those recorded
 * offsets plus Multiply times the distance the pointer has travelled back. Releasing the button
 * ends the drag and restores the cursor. Each handler returns at once while IsEnabled is false.
 */
using Microsoft.Xaml.Behaviors;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BrivoVio.Wpf.Behavior
{
    /// <summary>
    /// 右ボタンドラッグでスクロール可能な状態にする
    /// </summary>
    public class DragScrollBehavior : Behavior<FrameworkElement>
    {
        /// <summary>
        /// Defaults to true, so dragging works unless a binding or setter turns it off.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.Register(
            nameof(IsEnabled),
            typeof(bool),
            typeof(DragScrollBehavior),
            new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Defaults to 1, so the content follows the pointer one to one; with 2, a 10-unit drag
        /// scrolls 20 units.
        /// </summary>
        public static readonly DependencyProperty MultiplyProperty = DependencyProperty.Register(
            nameof(Multiply),
            typeof(double),
            typeof(DragScrollBehavior),
            new FrameworkPropertyMetadata(1d, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Defaults to null, but every handler reads it without a null check, so it must be set
        /// before the first press while enabled; it is also the frame for all pointer positions.
        /// </summary>
        public static readonly DependencyProperty AttachScrollViewerProperty = DependencyProperty.Register(
            nameof(AttachScrollViewer),
            typeof(ScrollViewer),
            typeof(DragScrollBehavior),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// ドラッグ中
        /// </summary>
        private Point dragStartPosition;

        /// <summary>
        /// Each move is computed from these press-time offsets rather than from the previous move,
        /// so rounding in one step does not carry into the next.
        /// </summary>
        private double dragStartHorizontalOffset;
        private double dragStartVerticalOffset;

        /// <summary>
        /// 動作フラグ
        /// </summary>
        public bool IsEnabled
        {
            get { return (bool)GetValue(IsEnabledProperty); }
            set { SetValue(IsEnabledProperty, value); }
        }

        /// <summary>
        /// スケール
        /// </summary>
        public double Multiply
        {
            get { return (double)GetValue(MultiplyProperty); }
            set { SetValue(MultiplyProperty, value); }
        }

        /// <summary>
        /// アタッチするスクロールビューワを指定
        /// </summary>
        public ScrollViewer AttachScrollViewer
        {
            get { return (ScrollViewer)GetValue(AttachScrollViewerProperty); }
            set { SetValue(AttachScrollViewerProperty, value); }
        }

        /// <summary>
        /// アタッチされた時
        /// </summary>
        protected override void OnAttached()
        {
            AssociatedObject.MouseLeftButtonDown += LeftButtonDown;
            AssociatedObject.MouseLeftButtonUp += LeftButtonUp;
            AssociatedObject.MouseMove += MouseMove;
        }

        /// <summary>
        /// デタッチされた時
        /// </summary>
        protected override void OnDetaching()
        {
            AssociatedObject.MouseLeftButtonDown -= LeftButtonDown;
            AssociatedObject.MouseLeftButtonUp -= LeftButtonUp;
            AssociatedObject.MouseMove -= MouseMove;
        }

        /// <summary>
        /// カーソル位置を取得する
        /// </summary>
        private void LeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!IsEnabled)
            {
                return;
            }

            // Capture keeps MouseMove arriving after the pointer leaves the element, and
            // IsMouseCaptured is the only flag MouseMove uses to tell that a drag is in progress.
            AssociatedObject.CaptureMouse();
            // ForceCursor makes the ScrollAll cursor win over any cursor set by elements under the
            // pointer for the length of the drag.
            AttachScrollViewer.ForceCursor = true;
            AttachScrollViewer.Cursor = Cursors.ScrollAll;
            // Measured against the viewer rather than the element, so the reference point does not
            // shift as the content scrolls beneath the pointer.
            dragStartPosition = e.GetPosition(AttachScrollViewer);

            dragStartHorizontalOffset = AttachScrollViewer.HorizontalOffset;
            dragStartVerticalOffset = AttachScrollViewer.VerticalOffset;
        }

        /// <summary>
        /// ドラック終了時
        /// </summary>
        private void LeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!IsEnabled)
            {
                return;
            }

            // After capture is released, IsMouseCaptured turns false and later moves stop
            // scrolling; setting Cursor to null returns the viewer to its inherited cursor.
            AssociatedObject.ReleaseMouseCapture();
            AttachScrollViewer.ForceCursor = false;
            AttachScrollViewer.Cursor = null;
        }

        /// <summary>
        /// マウスムーブの検出
        /// </summary>
        private void MouseMove(object sender, MouseEventArgs e)
        {
            if (!IsEnabled)
            {
                return;
            }

            if (AssociatedObject.IsMouseCaptured)
            {
                // Start minus current, so content moves with the pointer: start X 100, pointer now
                // 60, deltaX 40; with Multiply 1 and start offset 200, the horizontal offset
                // becomes 240.
                var deltaX = dragStartPosition.X - e.GetPosition(AttachScrollViewer).X;
                var deltaY = dragStartPosition.Y - e.GetPosition(AttachScrollViewer).Y;
                AttachScrollViewer.ScrollToHorizontalOffset(Multiply * deltaX + dragStartHorizontalOffset);
                AttachScrollViewer.ScrollToVerticalOffset(Multiply * deltaY + dragStartVerticalOffset);
            }
        }
    }
}
