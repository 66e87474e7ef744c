/*
 * Turns motion between consecutive GPRMC rows into a point inside a square G-force display that is
 * containerSize units wide. The speed change over one sample interval gives the Y component. The
 * heading change together with the current speed gives a centripetal X component. Both are in
 * multiples of standard gravity. The two-row GetAccuracyAccelerationPoint scales them, bends the
 * point onto a circle with GetArkPointFrom2d and offsets it from the center, and the collection
 * overload calls it for neighbouring pairs to smooth isolated readings.
 */
using Geodesy;
using BrivoVio.Library.Extension;
using BrivoVio.Library.Movie;
using BrivoVio.Library.Gps.VideoLink2;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrivoVio.Library.Gps
{
    /// <summary>
    /// The true flag makes every reference to this class a compile error, which directs callers to
    /// GPSGraphGSensorCtrlCompatible.
    /// </summary>
    [Obsolete($"正しい結果を返さないため、{nameof(GPSGraphGSensorCtrlCompatible)}を利用してください。", true)]
    public static class GForceCalculator
    {
        /// <summary>
        /// Static list shared by every caller; GetAccuracyAccelerationPointDummy appends each raw
        /// (gX, gY) pair to it, one entry per call.
        /// </summary>
        private static List<(double X, double Y)> tempPoint = new List<(double X, double Y)>();

        public const double StandardGravity = 9.80665d;

        /// <summary>
        /// Speeds are in km/h, so dividing the drop by 3.6 gives m/s, and multiplying by gpsRate
        /// divides by the sample interval. The result is before minus after, so slowing down is
        /// positive: 36 to 0 km/h at 10 Hz gives 10 m/s × 10 = 100 m/s², about 10.2 G.
        /// </summary>
        private static double GetVerticalAcceleration(float beforeSpeed, float afterSpeed, int gpsRate)
        {
            // 速度
            double speed = (beforeSpeed - afterSpeed) / 3.6d;

            // 前項と今回の差分から現在の加速度を算出
            double a = speed * gpsRate;

            return a / StandardGravity;

        }
        /// <summary>
        /// Dividing the distance covered per sample (speed / gpsRate) by the turn in radians gives
        /// a radius r, and v² / r is the centripetal acceleration. Zero speed returns 0, and a zero
        /// turn also gives 0 because r becomes infinite.
        /// </summary>
        private static double GetHorizontalAcceleration(double beforeDegress, double afterDegress, float afterSspeed, int gpsRate)
        {
            var degress = afterDegress - beforeDegress;
            // A difference beyond ±180 means the headings straddle north; shifting both by 180,
            // wrapping above 360, moves that seam away, so 350 and 10 become 170 and 190 and
            // subtract to -20 instead of -340.
            if (degress > 180 || degress < -180)
            {
                beforeDegress += 180;
                if (beforeDegress > 360)
                {
                    beforeDegress -= 360;
                }
                afterDegress += 180;
                if (afterDegress > 360)
                {
                    afterDegress -= 360;
                }
                degress = beforeDegress - afterDegress;
            }
            degress *= -1;

            // 速度
            double speed = afterSspeed / 3.6d;
            double distance = 0;
            if (speed != 0)
            {
                // 距離
                double length = 2 * Math.PI * degress / 360;
                // Example: 36 km/h (10 m/s), a 9° turn after the sign flip and 10 Hz give 0.157
                // rad, r = 10 / 0.157 / 10 ≈ 6.37 m, and a = 100 / 6.37 ≈ 15.7 m/s² ≈ 1.6 G. A
                // negative turn makes r, and so the result, negative.
                distance = (speed / length) / gpsRate;
            }

            // 前項と今回の差分から現在の加速度を算出
            if (distance != 0)
            {
                double a = (speed * speed) / distance;
                return a / StandardGravity;
            }
            return 0;

        }

        /// <summary>
        /// Keeps the direction of (x, y) but sets its length to the larger absolute component, so a
        /// point on a square's edge moves onto the inscribed circle. For example, (3, 4) becomes
        /// (2.4, 3.2), or (2.4, -3.2) with reverseY. The origin is returned directly.
        /// </summary>
        public static (double X, double Y) GetArkPointFrom2d(double x, double y, bool reverseY)
        {
            if (x == 0 && y == 0)
            {
                return (0, 0);
            }

            var corner = Math.Atan2(y, x);

            // どちらか大きい方を直径にし、比率を算出
            var r = Math.Max(Math.Abs(x), Math.Abs(y));
            var xProxy = r * Math.Cos(corner);
            var yProxy = r * Math.Sin(corner);

            return (xProxy, reverseY ? -yProxy : yProxy);
        }


        /// <summary>
        /// Uses the same scaling as the two-row overload, but takes ready G values. With size 200,
        /// maxValue 2, gX 1 and gY 0.5, the center is 100, the proxies are (50, 25), the circle
        /// point is (44.72, 22.36) and the result is (144.72, 77.64).
        /// </summary>
        public static (double X, double Y) GetAccuracyAccelerationPointDummy(float gX, float gY, int containerSize, double maxValue, int gpsRate)
        {
            // Integer division, so an odd size such as 101 puts the center at 50.
            var center = new { X = containerSize / 2, Y = containerSize / 2 };
            var currentAcceleration = new { X = gX, Y = gY };
            tempPoint.Add((currentAcceleration.X, currentAcceleration.Y));

            // 加速度から枠に対しての座標算出
            var overlayXproxy = (currentAcceleration.X / maxValue) * center.X;
            var overlayYproxy = (currentAcceleration.Y / maxValue) * center.Y;

            // 三角関数で正確な加速度座標を算出
            var point = GetArkPointFrom2d(overlayXproxy, overlayYproxy, true);
            var overlayX = point.X;
            var overlayY = point.Y;

            return (center.X + overlayX, center.Y + overlayY);
        }

        /// <summary>
        /// Returns (0, 0), not the center, when index is 0 or less, because there is no previous
        /// row. That check runs before the null check, so a null collection with such an index does
        /// not throw. index must be below Count, or the list indexer throws.
        /// </summary>
        public static (double X, double Y) GetAccuracyAccelerationPoint(GprmcCollection gprmcRows, int index, int containerSize, double maxValue, int gpsRate)
        {
            if (index <= 0)
            {
                return (0, 0);
            }

            if (gprmcRows == null)
            {
                throw new ArgumentNullException(nameof(gprmcRows));
            }

            // GPSがおかしい場合対応

            var accuratel = GetAccuracyAccelerationPoint(gprmcRows[index - 1], gprmcRows[index], containerSize, maxValue, gpsRate);
            // Smoothing needs two rows before index and one after it, so with Count 5 only index 2
            // and 3 qualify.
            if (index - 2 >= 0 && gprmcRows.Count > index + 1)
            {
                var prevAuratel = GetAccuracyAccelerationPoint(gprmcRows[index - 2], gprmcRows[index - 1], containerSize, maxValue, gpsRate);
                var nextAuratel = GetAccuracyAccelerationPoint(gprmcRows[index], gprmcRows[index + 1], containerSize, maxValue, gpsRate);
                var center = new { X = containerSize / 2, Y = containerSize / 2 };

                // 現在と過去も中央値ほぼ中央値の場合は不正値
                if (accuratel.X <= center.X + 1 || accuratel.X >= center.X - 1)
                {
                    if (accuratel.Y <= center.Y + 1 || accuratel.Y <= center.Y - 1)
                    {
                        // 過去と未来も中央値ほぼ中央値じゃない場合は不正値
                        if (prevAuratel.X < center.X - 1 || prevAuratel.X > center.X + 1)
                        {
                            if (prevAuratel.Y < center.Y - 1 || prevAuratel.Y > center.Y + 1)
                            {
                                if (nextAuratel.X < center.X - 1 || nextAuratel.X > center.X + 1)
                                {
                                    if (nextAuratel.Y < center.Y - 1 || nextAuratel.Y > center.Y + 1)
                                    {
                                        // 前後の差から未来を補完
                                        return ((prevAuratel.X + nextAuratel.X) / 2, (prevAuratel.Y + nextAuratel.Y) / 2);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return accuratel;
        }


        /// <summary>
        /// Each G value is divided by maxValue and multiplied by half the size, so maxValue G
        /// reaches the container edge. GetArkPointFrom2d then pulls diagonal points back onto the
        /// circle.
        /// </summary>
        public static (double X, double Y) GetAccuracyAccelerationPoint(GprmcRow beforeRow, GprmcRow currentRow, int containerSize, double maxValue, int gpsRate)
        {
            if (beforeRow == null)
            {
                throw new ArgumentNullException(nameof(beforeRow));
            }

            if (currentRow == null)
            {
                throw new ArgumentNullException(nameof(currentRow));
            }

            var center = new { X = containerSize / 2, Y = containerSize / 2 };
            var currentAcceleration = new { X = GetHorizontalAcceleration(beforeRow.Angle.Degrees, currentRow.Angle.Degrees, currentRow.SpeedKm, gpsRate), Y = GetVerticalAcceleration(beforeRow.SpeedKm, currentRow.SpeedKm, gpsRate) };

            // 加速度から枠に対しての座標算出
            var overlayXproxy = (currentAcceleration.X / maxValue) * center.X;
            var overlayYproxy = (currentAcceleration.Y / maxValue) * center.Y;

            // 三角関数で正確な加速度座標を算出
            var point = GetArkPointFrom2d(overlayXproxy, overlayYproxy, true);
            var overlayX = point.X;
            var overlayY = point.Y;

            return (center.X + overlayX, center.Y + overlayY);
        }

        /// <summary>
        /// Integer variant that reads Speed in knots and converts it to m/s with 1.852 × 1000 /
        /// 3600. Each component is rescaled so that maxValue G becomes 4, clamped to ±4, divided by
        /// 4 and multiplied by the full containerSize before the center is added, and the results
        /// are truncated to int.
        /// </summary>
        public static PackablePoint GetAccelerationPoint(GprmcRow beforeRow, GprmcRow currentRow, int containerSize, double maxValue, int gpsRate)
        {
            if (beforeRow == null)
            {
                throw new ArgumentNullException(nameof(beforeRow));
            }

            if (currentRow == null)
            {
                throw new ArgumentNullException(nameof(currentRow));
            }

            var center = new { X = containerSize / 2, Y = containerSize / 2 };

            double speed = currentRow.Speed;
            double beforeSpeed = beforeRow.Speed;

            // Current minus previous speed: 10 to 20 kn at 1 Hz gives 5.14 m/s², about 0.525 G,
            // and with maxValue 2 the next step doubles it to about 1.05.
            var aY = (speed - beforeSpeed) * 1.852 * 1000 / 3600 * gpsRate / StandardGravity;
            if (4.0d != maxValue)
            {
                aY = aY * (4.0d / maxValue);
            }
            var gForceFrameValue = 4.0d;
            if (aY > 4.0d)
            {
                aY = 4.0d;
            }
            else if (aY < -4.0d)
            {
                aY = -4.0d;
            }
            var overlayY = (int)((aY / gForceFrameValue) * containerSize + center.Y);

            var degress = currentRow.Angle.Degrees;
            var beforeDegress = beforeRow.Angle.Degrees;

            var degress2 = degress - beforeDegress;
            if (degress2 > 180 || degress2 < -180)
            {
                degress += 180;
                if (degress > 360)
                {
                    degress -= 360;
                }
                beforeDegress += 180;
                if (beforeDegress > 360)
                {
                    beforeDegress -= 360;
                }
                degress2 = degress - beforeDegress;
            }
            degress2 = degress2 * -1;

            // 速度
            double speed2 = speed * 1.852 * 1000 / 3600;
            double distance = 0;
            if (speed2 != 0)
            {
                // 距離
                double length = 2 * Math.PI * degress2 / 360;
                // Turn radius from the distance per sample and the turn in radians; zero speed
                // leaves it 0, which skips the division below.
                distance = (speed2 / length) / gpsRate;
            }

            // 前項と今回の差分から現在の加速度を算出
            double aX = 0;
            var gForceFrameValue2 = 4.0d;
            if (aX < 0)
            {
                gForceFrameValue2 = -4.0d;
            }
            if (distance != 0)
            {
                aX = (speed2 * speed2) / distance / StandardGravity;
            }

            if (4.0d != maxValue)
            {
                aX = aX * (4.0d / maxValue);
            }
            if (aX > 4.0d)
            {
                aX = 4.0d;
            }
            else if (aX < -4.0d)
            {
                aX = -4.0d;
            }
            var overlayX = (int)((aX / gForceFrameValue2) * containerSize + center.X);


            // 円周上に座標値が乗っているが、表示したい部分は正方形であるためので三角関数で補正
            double overalayYPowProxy = 0;
            // overlayX is an int, so zero is tested exactly before dividing by it, and the other
            // branch casts to double so that Y / X keeps its fraction.
            if (overlayX == 0)
            {
                overalayYPowProxy = Math.Cos(Math.Atan(overlayY / 1));
            }
            else
            {
                overalayYPowProxy = Math.Cos(Math.Atan((double)overlayY / overlayX));
            }

            // Both axes are multiplied by cos(atan(Y / X)), a factor in (0, 1]. The ratio uses the
            // provisional values, which already include the center offset, so X = Y gives about
            // 0.707.
            overlayX = (int)((aX / gForceFrameValue2) * containerSize * overalayYPowProxy + center.X);
            overlayY = (int)((aY / gForceFrameValue) * containerSize * overalayYPowProxy + center.Y);

            if (overlayX > 250)
            {
                overlayX += 1;
            }

            return new PackablePoint()
            {
                X = overlayX,
                Y = overlayY
            };
        }
    }
}
