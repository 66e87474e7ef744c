/*
 * Places a HUD element by four edges stored as fractions of the parent frame, with width and
 * height derived from the edges and converted to pixels on demand. Each setter ignores an
 * unchanged value; otherwise it raises PropertyChanged, and the edge setters also announce Width
 * or Height so bindings to the derived sizes refresh. ChangeSourceSize keeps the top, left and
 * right edges and moves the bottom so the box matches a source's aspect ratio. Width and Height
 * carry Newtonsoft.Json's JsonIgnore, since they follow from the edges.
 */
using Newtonsoft.Json;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BrivoVio.Library.Movie.Hud
{
    public class CommonHudLayout : INotifyPropertyChanged
    {
        private double _left;
        private double _right;
        private double _top;
        private double _bottom;
        private int _originalHeight;
        private int _originalWidth;
        private HudCategory _category;
        private HudAspectRatio _aspectRatio;
        private string _specificPath = string.Empty;


        public CommonHudLayout() { }
        /// <summary>
        /// Converts a pixel rectangle to fractions. For example, parent 1920×1080, point (480, 270)
        /// and size 960×540 give Left 0.25, Top 0.25, Right 0.75 and Bottom 0.75. A zero parent
        /// dimension yields infinity or NaN rather than an exception, because the division is in
        /// double.
        /// </summary>
        public CommonHudLayout(int parentWidth, int parentHeight, int pointX, int pointY, int width, int height)
        {
            Top = (double)pointY / parentHeight;
            Left = (double)pointX / parentWidth;
            Bottom = ((double)pointY + height) / parentHeight;
            Right = ((double)pointX + width) / parentWidth;
        }

        private void RaisePropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Used to announce Width and Height, which have no setter of their own to raise the event.
        /// </summary>
        private void RaiseOtherPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        public double Left
        {
            get => _left;
            set
            {
                // The comparison is exact, so any different double, however close, stores and
                // raises both events.
                if (value == _left) { return; }
                _left = value;
                RaisePropertyChanged(nameof(Left));
                RaiseOtherPropertyChanged(nameof(Width));
            }
        }

        public double Right
        {
            get => _right;
            set
            {
                if (value == _right) { return; }
                _right = value;
                RaisePropertyChanged(nameof(Right));
                RaiseOtherPropertyChanged(nameof(Width));
            }
        }

        public double Top
        {
            get => _top;
            set
            {
                if (value == _top) { return; }
                _top = value;
                RaisePropertyChanged(nameof(Top));
                RaiseOtherPropertyChanged(nameof(Height));
            }
        }

        public double Bottom
        {
            get => _bottom;
            set
            {
                if (value == _bottom) { return; }
                _bottom = value;
                RaisePropertyChanged(nameof(Bottom));
                RaiseOtherPropertyChanged(nameof(Height));
            }
        }

        /// <summary>
        /// Nothing orders the edges, so Height or Width is negative when Bottom is above Top or
        /// Right is left of Left.
        /// </summary>
        [JsonIgnore]
        public double Height => Bottom - Top;
        [JsonIgnore]
        public double Width => Right - Left;
        public int OriginalHeight
        {
            get => _originalHeight;
            set
            {
                if (value == _originalHeight) { return; }
                _originalHeight = value;
                RaisePropertyChanged(nameof(OriginalHeight));
            }
        }

        public int OriginalWidth
        {
            get => _originalWidth;
            set
            {
                if (value == _originalWidth) { return; }
                _originalWidth = value;
                RaisePropertyChanged(nameof(OriginalWidth));
            }
        }

        public HudCategory Category
        {
            get => _category;
            set
            {
                if (value == _category) { return; }
                _category = value;
                RaisePropertyChanged(nameof(Category));
            }
        }

        /// <summary>
        /// For example, Height 0.5 with a 1080 px parent gives 540 px. The result is not rounded.
        /// </summary>
        public double GetHeightPx(double parentHeight)
        {
            return parentHeight * Height;
        }

        public double GetWidthPx(double parentWidth)
        {
            return parentWidth * Width;
        }

        public string SpecificPath
        {
            get => _specificPath;
            set
            {
                if (value == _specificPath) { return; }
                _specificPath = value;
                RaisePropertyChanged(nameof(SpecificPath));
            }
        }

        public HudAspectRatio StretchAspectRatio
        {
            get => _aspectRatio;
            set
            {
                if (value == _aspectRatio) { return; }
                _aspectRatio = value;
                RaisePropertyChanged(nameof(StretchAspectRatio));
            }
        }


        /// <summary>
        /// Example: parent 1920×1080, layout Width 0.25 (480 px), source 640×480. The ratio is
        /// 0.75, so the height is 360 px and the new height is 360/1080 ≈ 0.333; Bottom becomes Top
        /// + 0.333. A zero source width gives an infinite or NaN ratio.
        /// </summary>
        public void ChangeSourceSize(int parentWidth, int parentHeight, int width, int height)
        {
            double aspectRatio = (double)height / width;
            double widthPx = GetWidthPx(parentWidth);
            double heightPx = aspectRatio * widthPx;

            // Each assignment raises its own notification, and the Bottom assignment also raises
            // Height.
            OriginalHeight = height;
            OriginalWidth = width;
            double newHeight = heightPx / parentHeight;
            Bottom = Top + newHeight;
        }

        /// <summary>
        /// True only when all four edges lie in 0..1 inclusive. The edges are not compared with
        /// each other, and a NaN edge fails both bounds and makes the result false.
        /// </summary>
        public bool IsInValidArea()
        {
            static bool isValid(double value)
            {
                return value >= 0d && value <= 1d;
            }

            return isValid(_left) && isValid(_right) && isValid(_top) && isValid(_bottom);
        }
    }
}
