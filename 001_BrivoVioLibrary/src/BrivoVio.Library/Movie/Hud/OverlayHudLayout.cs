/*
 * Layout that adds StartTime, VideoSeekTime and Length to the base class's fractional position.
 * Its protected constructor leaves all edges at zero.
 */
using System;

namespace BrivoVio.Library.Movie.Hud
{
    public class OverlayHudLayout : CommonHudLayout
    {
        protected OverlayHudLayout() { }
        public OverlayHudLayout(int parentWidth, int parentHeight, int pointX, int pointY, int width, int height)
            : base(parentWidth, parentHeight, pointX, pointY, width, height)
        {
        }

        public TimeSpan StartTime { get; set; }
        public TimeSpan VideoSeekTime { get; set; }
        public TimeSpan Length { get; set; }
    }
}
