/*
 * Overlay layout that also carries its text, empty by default; the constructors only forward to
 * OverlayHudLayout.
 */
namespace BrivoVio.Library.Movie.Hud
{
    public class TextHudLayout : OverlayHudLayout
    {
        public string Text { get; set; } = string.Empty;
        protected TextHudLayout() { }
        public TextHudLayout(int parentWidth, int parentHeight, int pointX, int pointY, int width, int height) : base(parentWidth, parentHeight, pointX, pointY, width, height)
        {
        }
    }
}
