/*
 * Draws four square Thumb handles centred on the corners of the adorned element and reports their
 * drags without resizing anything itself. The constructor creates the thumbs with diagonal resize
 * cursors and gives each one a template that renders a white, grey-edged rectangle. It also puts
 * them into a VisualCollection owned by the adorner, which VisualChildrenCount and GetVisualChild
 * expose to WPF so the thumbs render and take input. ArrangeOverride places each handle half
 * outside its corner. Every DragDelta from any handle becomes one ScaleChanged event carrying the
 * movement and the corner, and listeners decide how to apply it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace BrivoVio.Wpf.Behavior
{
    /// <summary>
    /// Data for one corner drag. Delta holds the Thumb's horizontal and vertical change since the
    /// last DragDelta. The sender is compared by reference with each corner field, so for these
    /// thumbs exactly one of the four flags is true.
    /// </summary>
    public class ScaleDragEventArgs : EventArgs
    {
        /// <summary>
        /// 增减量
        /// </summary>
        public Point Delta { get; set; }

        /// <summary>
        /// 是否正在拖动Thumb
        /// </summary>
        public bool IsTopLeft { get; set; }

        public bool IsTopRight { get; set; }
        public bool IsBottomRight { get; set; }
        public bool IsBottomLeft { get; set; }
    }

    /// <summary>
    /// 拡大用のAdorner
    /// </summary>
    public class ScaleableAdorner : Adorner
    {
        public delegate void DragEventHandler(object sender, ScaleDragEventArgs e);

        /// <summary>
        /// Raised once for each DragDelta of any handle; it is invoked with a null check, so having
        /// no subscriber is allowed.
        /// </summary>
        public event DragEventHandler ScaleChanged;

        /// <summary>
        /// コーナーフレームのthumb左上
        /// </summary>
        private readonly Thumb leftTop;

        /// <summary>
        /// コーナーフレームのthumb左下
        /// </summary>
        private readonly Thumb leftBottom;

        /// <summary>
        /// コーナーフレームのthumb右上
        /// </summary>
        private readonly Thumb rightTop;

        /// <summary>
        /// コーナーフレームのthumb右下
        /// </summary>
        private readonly Thumb rightBottom;

        /// <summary>
        /// コーナーフレームのthumbサークル
        /// </summary>
        private readonly Thumb[] draggableThumbs;

        /// <summary>
        /// 子要素のコレクション
        /// </summary>
        private readonly VisualCollection visualChildren;

        /// <summary>
        /// 折り返し枠の幅
        /// </summary>
        private double WrapThickness { get; } = 3;

        /// <summary>
        /// サークルサイズ
        /// </summary>
        private int DraggableRectangleSize { get; }

        /// <summary>
        /// size is the side length in pixels of each square handle; it is stored for
        /// ArrangeOverride, which centres handles using half of it.
        /// </summary>
        public ScaleableAdorner(UIElement adornedElement, int size)
            : base(adornedElement)
        {
            // サイズの設定
            DraggableRectangleSize = size;

            // Builds a square thumb; the lambda parameter e is the side length, used for both
            // Width and Height.
            var thumb = new Func<Cursor, int, Thumb>((cursor, e) => new() { Cursor = cursor, Width = e, Height = e });

            //四個角の大きさ
            leftTop = thumb(Cursors.SizeNWSE, size);
            // All four thumbs share one handler, which tells the corners apart only by which Thumb
            // instance is the sender.
            leftTop.DragDelta += CornerThumb_DragDelta;

            rightBottom = thumb(Cursors.SizeNWSE, size);
            rightBottom.DragDelta += CornerThumb_DragDelta;

            leftBottom = thumb(Cursors.SizeNESW, size);
            leftBottom.DragDelta += CornerThumb_DragDelta;

            rightTop = thumb(Cursors.SizeNESW, size);
            rightTop.DragDelta += CornerThumb_DragDelta;

            // Each thumb gets its own ControlTemplate whose visual tree is a single rectangle,
            // replacing the default Thumb look.
            draggableThumbs = new[] { leftTop, rightTop, rightBottom, leftBottom };
            foreach (var draggableThumb in draggableThumbs)
            {
                // コントロールテンプレートの実体をを指定する
                var toStyle = new ControlTemplate(typeof(Thumb))
                {
                    VisualTree = CreateDraggableRectangle()
                };

                // コントロールテンプレートを上書き
                draggableThumb.Template = toStyle;
            }

            // With the adorner as the collection's parent, the thumbs become its visual children;
            // without this collection and the two overrides at the end, they would neither draw
            // nor receive mouse input.
            var collection = new VisualCollection(this);
            collection.Add(leftTop);
            collection.Add(rightTop);
            collection.Add(rightBottom);
            collection.Add(leftBottom);

            visualChildren = collection;
        }

        /// <summary>
        /// 左上ハンドラをドラッグすると、敷き詰められた要素のサイズを変更できる
        /// </summary>
        private void CornerThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // 対処のオブジェクトを取得
            var selectedThumb = (Thumb)sender;
            if (selectedThumb == null)
            {
                return;
            }

            // 移動量
            var delta = new Point(e.HorizontalChange, e.VerticalChange);

            // イベント引数する
            var args = new ScaleDragEventArgs
            {
                Delta = delta,
                IsTopLeft = leftTop == selectedThumb,
                IsTopRight = rightTop == selectedThumb,
                IsBottomRight = rightBottom == selectedThumb,
                IsBottomLeft = leftBottom == selectedThumb,
            };

            // 更新イベントの発行
            ScaleChanged?.Invoke(this, args);
        }

        /// <summary>
        /// 枠を作る
        /// </summary>
        private static FrameworkElementFactory CreateDraggableRectangle()
        {
            // ①Styleに指定したい要素を取得
            var containerFactory = new FrameworkElementFactory(typeof(Rectangle));
            // Stretch.Fill makes the rectangle fill the thumb's fixed Width and Height; the
            // 3-pixel grey stroke is drawn over the white fill.
            containerFactory.SetValue(Shape.FillProperty, new SolidColorBrush(Colors.White));
            containerFactory.SetValue(Shape.StrokeThicknessProperty, 3d);
            containerFactory.SetValue(Shape.StrokeProperty, new SolidColorBrush(Color.FromArgb(255, 150, 150, 150)));
            containerFactory.SetValue(Shape.StretchProperty, Stretch.Fill);
            return containerFactory;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // Integer division: with size 25, the half is 12, so each handle spans from -12 to 13
            // around its corner, one pixel off centre.
            var halfRectangleSize = DraggableRectangleSize / 2;

            // 四隅
            leftTop.Arrange(new(
                -halfRectangleSize,
                -halfRectangleSize,
                DraggableRectangleSize,
                DraggableRectangleSize));

            // Right-hand handles start at Width minus half: for a 200-wide element and size 25,
            // they span X 188 to 213.
            rightTop.Arrange(new(
                finalSize.Width - halfRectangleSize,
                -halfRectangleSize,
                DraggableRectangleSize,
                DraggableRectangleSize));

            rightBottom.Arrange(new(
                finalSize.Width - halfRectangleSize,
                finalSize.Height - halfRectangleSize,
                DraggableRectangleSize,
                DraggableRectangleSize));

            leftBottom.Arrange(new(
                -halfRectangleSize,
                finalSize.Height - halfRectangleSize,
                DraggableRectangleSize,
                DraggableRectangleSize));

            // Takes exactly the size it is given, so the adorner matches the element's area, and
            // the handles stick out about half their size beyond it.
            return finalSize;
        }

        protected override int VisualChildrenCount => visualChildren.Count;

        protected override Visual GetVisualChild(int index) => visualChildren[index];
    }
}
