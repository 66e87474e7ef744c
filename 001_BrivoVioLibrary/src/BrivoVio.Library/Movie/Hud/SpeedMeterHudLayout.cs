/*
 * Layout for a speed gauge. Like AccelerometerHudLayout, it keeps the meter folder in
 * SpecificPath. It converts the relative text position from SpeedMeterOptions into pixels within
 * this element's box.
 */
using System;

namespace BrivoVio.Library.Movie.Hud
{
    public class SpeedMeterHudLayout : CommonHudLayout
    {
        private SpeedMeterHudLayout()
        {
            MeterOptions = new SpeedMeterOptions();
        }

        public SpeedMeterHudLayout(SpeedMeterOptions meterOptions, string meterFolderPath)
        {
            MeterOptions = meterOptions;
            MeterDirectory = meterFolderPath;
        }

        public SpeedMeterHudLayout(int parentWidth, int parentHeight, int pointX, int pointY, int width, int height, SpeedMeterOptions meterOptions, string meterDirectory) : base(parentWidth, parentHeight, pointX, pointY, width, height)
        {
            MeterOptions = meterOptions;
            MeterDirectory = meterDirectory;
        }
        public SpeedMeterOptions MeterOptions { get; set; }
        public string MeterDirectory
        {
            get => SpecificPath;
            set => SpecificPath = value;
        }

        /// <summary>
        /// Returns -1 instead of a position when the text is centred, so callers must test for that
        /// value. Otherwise, for example, 0.1 with layout Width 0.25 in 1920 px gives round(0.1 ×
        /// 480) = 48.
        /// </summary>
        public int GetTextPositionX(double meterTextRelativeX, int videoWidth)
        {
            if (MeterOptions.MeterTextAlignment != SpeedMeterOptions.TextAlignment.Center)
            {
                return (int)Math.Round(meterTextRelativeX * GetWidthPx(videoWidth));
            }
            return -1;
        }

        /// <summary>
        /// Unlike X, Y is computed for every alignment, scaled by the element's pixel height within
        /// the given video height.
        /// </summary>
        public int GetTextPositionY(double meterTextRelativeY, int videoHeight)
        {
            return (int)Math.Round(meterTextRelativeY * GetHeightPx(videoHeight));
        }
    }
}
