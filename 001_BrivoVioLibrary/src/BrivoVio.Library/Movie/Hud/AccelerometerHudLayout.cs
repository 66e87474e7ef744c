/*
 * Layout for an accelerometer gauge. Its options give diameters as fractions of the element's
 * width, and the Get...Px methods turn these into rounded pixel sizes for a given parent width.
 * The meter directory lives in the base class's SpecificPath, so setting it raises that property's
 * change notification.
 */
using System;

namespace BrivoVio.Library.Movie.Hud
{
    public class AccelerometerHudLayout : CommonHudLayout
    {
        private AccelerometerHudLayout()
        {
            MeterOptions = new AccelerometerOptions();
        }

        public AccelerometerHudLayout(AccelerometerOptions meterOptions, string meterFolderPath)
        {
            MeterOptions = meterOptions;
            MeterDirectory = meterFolderPath;
        }

        public AccelerometerHudLayout(int parentWidth, int parentHeight, int pointX, int pointY, int width, int height, AccelerometerOptions meterOptions, string meterDirectory) : base(parentWidth, parentHeight, pointX, pointY, width, height)
        {
            MeterOptions = meterOptions;
            MeterDirectory = meterDirectory;
        }
        public double MaxValue { get; set; }

        public AccelerometerOptions MeterOptions { get; set; }

        public string MeterDirectory
        {
            get => SpecificPath;
            set => SpecificPath = value;
        }

        /// <summary>
        /// For example, Diameter 0.5 with layout Width 0.2 in a 1920 px parent gives 0.5 × 384 =
        /// 192 px. Math.Round rounds halves to even, so 2.5 becomes 2.
        /// </summary>
        public int GetDiameterPx(int parentSize)
        {
            return (int)Math.Round(MeterOptions.Diameter * GetWidthPx(parentSize));
        }
        public int GetTrajectoryDiameterPx(int parentSize)
        {
            return (int)Math.Round(MeterOptions.TrajectoryDiameter * GetWidthPx(parentSize));
        }
        public int GetTrajectoryDiameterMinPx(int parentSize)
        {
            return (int)Math.Round(MeterOptions.TrajectoryMinDiameter * GetWidthPx(parentSize));
        }
    }
}
