/*
 * Speed gauge settings, saved and loaded as JSON with System.Text.Json. The speed and angle fields
 * set how SpeedMeterMixer maps a speed to a needle angle. The mapping is one straight line from
 * the minimum to the maximum, or two lines meeting at SwitchSpeed and SwitchAngle when both are
 * positive. Unit selects whether row speeds are compared in kilometres or converted to miles
 * first.
 */
using System.IO;
using System.Text.Json;

namespace BrivoVio.Library.Movie.Hud
{
    public class SpeedMeterOptions
    {
        public enum SpeedUnit
        {
            Km,
            Mile
        }
        public enum TextAlignment
        {
            Left,
            Center,
            Right
        }
        public enum GaugeProcessor
        {
            Rotate,
            Mask
        }

        public string Name { get; set; } = "";
        public SpeedUnit Unit { get; set; }
        public int MinimumSpeed { get; set; }
        public int MinimumAngle { get; set; }
        public int SwitchSpeed { get; set; }
        public int SwitchAngle { get; set; }
        public int MaximumSpeed { get; set; }
        public int MaximumAngle { get; set; }
        public double MeterTextRelativeHeight { get; set; }
        public double MeterTextRelativeX { get; set; }
        public double MeterTextRelativeY { get; set; }
        public TextAlignment MeterTextAlignment { get; set; }
        public double CarningAdjustment { get; set; }
        public GaugeProcessor Gauge { get; set; }

        /// <summary>
        /// Saved alongside the gauge settings; nothing in this class reads them.
        /// </summary>
        public int OriginalWidth { get; set; }
        public int OriginalHeight { get; set; }
        public bool IsEnabled { get; set; }
        public int MeterVersion { get; set; }
        public int ConfigVersion { get; set; }

        public string Serialize()
        {
            return JsonSerializer.Serialize(this);
        }

        public void Serialize(string path)
        {
            File.WriteAllBytes(path, JsonSerializer.SerializeToUtf8Bytes(this));
        }

        /// <summary>
        /// Throws if the file is missing, and returns null if the file holds the JSON literal null.
        /// </summary>
        public static SpeedMeterOptions Deserialize(string path)
        {
            return JsonSerializer.Deserialize<SpeedMeterOptions>(File.ReadAllText(path));
        }
    }
}
