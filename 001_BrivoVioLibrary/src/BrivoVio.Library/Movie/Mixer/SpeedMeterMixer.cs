/*
 * Turns GPS rows into gauge data. Each AddRow call appends one rounded speed in the gauge's unit
 * and one needle angle. When the GPS rate is below the gauge frame rate, it also appends angles
 * interpolated toward the next row's angle, so angles advance at the gauge rate while speeds stay
 * at one per row.
 */
using BrivoVio.Library.Gps;
using BrivoVio.Library.Movie.Hud;
using System;

namespace BrivoVio.Library.Movie.Mixer
{
    public class SpeedMeterMixer
    {
        private readonly MovieMixerOptions _options;
        public SpeedMeterMixer(MovieMixerOptions options)
        {
            _options = options;
        }

        public void AddRow(GprmcRow row, GprmcRow nextRow, MovieParamsContainer container, SpeedMeterOptions speedMeterOptions)
        {
            if (row == null) { throw new ArgumentNullException(nameof(row)); }
            if (nextRow == null) { throw new ArgumentNullException(nameof(nextRow)); }
            if (container == null) { throw new ArgumentNullException(nameof(container)); }
            if (speedMeterOptions == null) { throw new ArgumentNullException(nameof(speedMeterOptions)); }

            if (speedMeterOptions.Unit == SpeedMeterOptions.SpeedUnit.Km)
            {
                container.Speeds.Add((int)Math.Round(row.SpeedKm));
            }
            else
            {
                // Divides by 1.609344 kilometres per mile, so 64.4 km/h is stored as 40.
                container.Speeds.Add((int)Math.Round(row.SpeedKm / 1.609344));
            }

            container.SpeedAngles.Add(CalcSpeedAngle(row, speedMeterOptions));

            // For example, GPS rate 10 and gauge rate 30 give fillCount 2. A line from x 0 to x 3
            // then adds angles at x 1 and 2, one third and two thirds of the way to the next row's
            // angle.
            if (container.GpsRate < _options.SpeedMeterFps)
            {
                var nextAngle = CalcSpeedAngle(nextRow, speedMeterOptions);
                var fillCount = (_options.SpeedMeterFps - container.GpsRate) / container.GpsRate;
                var xVals = new[] { 0d, fillCount + 1 };
                // ^1 is the angle just appended for this row, so the interpolation starts from it.
                var yVals = new double[] { container.SpeedAngles[^1], nextAngle };
                var spline = MathNet.Numerics.Interpolation.LinearSpline.InterpolateSorted(xVals, yVals);
                for (int j = 1; j <= fillCount; j++)
                {
                    container.SpeedAngles.Add((float)spline.Interpolate(j));
                }
            }
        }

        /// <summary>
        /// Maps speed to angle along straight lines, with no clamping, so speeds past MaximumSpeed
        /// pass MaximumAngle. Without a switch point, min −120°, max 120° and max speed 240 put
        /// speed 120 at 240 × 0.5 − 120 = 0°. With switch speed 100 at 0° and max speed 300, speed
        /// 50 gives 120 × 0.5 − 120 = −60°. Speed 200 gives 120 × (100/200) + 0 = 60°.
        /// </summary>
        private float CalcSpeedAngle(GprmcRow row, SpeedMeterOptions meterOptions)
        {
            var calibSpeed = meterOptions.Unit == SpeedMeterOptions.SpeedUnit.Mile ? row.SpeedKm / 1.609344f : row.SpeedKm;
            float rate;
            if (meterOptions.SwitchAngle <= 0 || meterOptions.SwitchSpeed <= 0)
            {
                rate = calibSpeed / meterOptions.MaximumSpeed;
                return (Math.Abs(meterOptions.MinimumAngle) + Math.Abs(meterOptions.MaximumAngle)) * rate + Math.Min(meterOptions.MaximumAngle, meterOptions.MinimumAngle);
            }

            // A speed equal to SwitchSpeed falls into the upper segment, which gives exactly
            // SwitchAngle at that point.
            if (meterOptions.SwitchSpeed > calibSpeed)
            {
                rate = calibSpeed / meterOptions.SwitchSpeed;
                return (Math.Abs(meterOptions.MinimumAngle) + Math.Abs(meterOptions.SwitchAngle)) * rate + Math.Min(meterOptions.SwitchAngle, meterOptions.MinimumAngle);
            }

            var rate1 = (calibSpeed - meterOptions.SwitchSpeed) / (meterOptions.MaximumSpeed - meterOptions.SwitchSpeed);
            return (Math.Abs(meterOptions.MaximumAngle) - Math.Abs(meterOptions.SwitchAngle)) * rate1 + meterOptions.SwitchAngle;
        }
    }
}
