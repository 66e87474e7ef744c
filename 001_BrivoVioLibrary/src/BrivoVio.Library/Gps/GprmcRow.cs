/*
 * Holds one parsed GPS fix: time, position, speed in knots, heading Angle and magnetic variation,
 * all set once in the constructor. SpeedKm is recomputed on each read, so 10 kn reads as 18.52
 * km/h.
 */
using Geodesy;
using BrivoVio.Library.Extension;
using System;

namespace BrivoVio.Library.Gps
{
    /// <summary>
    /// 1回分のGPSデータ
    /// </summary>
    public class GprmcRow
    {
        public GprmcRow(DateTimeOffset date, GlobalCoordinates position, float speed, Angle angle, Angle magneticVariation)
        {
            this.Date = date;
            this.Position = position;
            this.Speed = speed;
            this.Angle = angle;
            this.MagneticVariation = magneticVariation;
        }

        /// <summary>
        /// 日時
        /// </summary>
        public DateTimeOffset Date { get; private set; }
        /// <summary>
        /// 座標
        /// </summary>
        public GlobalCoordinates Position { get; private set; }
        /// <summary>
        /// 速度（kts：ノット）
        /// </summary>
        public float Speed { get; private set; }

        /// <summary>
        /// 速度（KM/h）
        /// </summary>
        public float SpeedKm { get { return this.Speed * 1.852f; } }
        /// <summary>
        /// The G-force code reads Angle.Degrees as the heading of the fix.
        /// </summary>
        public Angle Angle { get; private set; }
        /// <summary>
        /// 磁偏角
        /// </summary>
        public Angle MagneticVariation { get; private set; }

        public GprmcRow Clone()
        {
            return this.Clone(Position);
        }

        /// <summary>
        /// Builds a new row with every value passed through unchanged except the position; Clone()
        /// passes the current position.
        /// </summary>
        public GprmcRow Clone(GlobalCoordinates newPosition)
        {
            return new GprmcRow(this.Date, newPosition, this.Speed, this.Angle, this.MagneticVariation);
        }
    }
}
