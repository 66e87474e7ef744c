/*
 * Accelerometer gauge settings, saved as JSON with System.Text.Json. Serialize returns a string or
 * writes UTF-8 bytes to a file, and Deserialize reads a file back. The diameters are fractions
 * that AccelerometerHudLayout multiplies by its pixel width.
 */
using System.IO;
using System.Text.Json;

namespace BrivoVio.Library.Movie.Hud
{
    public class AccelerometerOptions
    {
        public string Name { get; set; } = "";
        public float Diameter { get; set; }
        public PackableColor PointCircleColor { get; set; } = new PackableColor();
        public float TrajectoryDiameter { get; set; }
        public float TrajectoryMinDiameter { get; set; }
        public PackableColor TrajectoryCircleColor { get; set; } = new PackableColor();
        public PackableColor TrajectoryCircleEndColor { get; set; } = new PackableColor();
        public float MaxValue { get; set; }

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
        public static AccelerometerOptions Deserialize(string path)
        {
            return JsonSerializer.Deserialize<AccelerometerOptions>(File.ReadAllText(path));
        }
    }
}
