/*
 * Converts GPS rows into pixel points for a circular acceleration HUD and appends them, in call
 * order, to container.Accelerometers. The callable AddRow takes a raw (X, Y) pair for a row from
 * GetLineAccelerateValue, which comes in through the static using. It maps that pair into the HUD
 * circle with MathExtension.GetCirclePlot and rounds it. When AccelerometerFps exceeds
 * container.GpsRate, it also interpolates toward the next row's pair and appends the in-between
 * points. The other AddRow overload is obsolete as an error, so calls to it do not compile; it and
 * GetAccelerationPoint derive pixels from the speed and heading change between two rows.
 */
using MathNet.Numerics.Interpolation;
using BrivoVio.Library.Extension;
using BrivoVio.Library.Gps;
using BrivoVio.Library.Gps.VideoLink2;
using System;
using static BrivoVio.Library.Gps.VideoLink2.GPSGraphGSensorCtrlCompatible;

namespace BrivoVio.Library.Movie.Mixer
{
    public class AccelerometerMixer
    {
        /// <summary>
        /// Supplies AccelerometerFps, the output rate that decides whether each row adds
        /// interpolated points and how many.
        /// </summary>
        private readonly MovieMixerOptions _options;

        public AccelerometerMixer(MovieMixerOptions options)
        {
            _options = options;
        }

        /// <summary>
        /// コレクションを追加
        /// </summary>
        /// <param name="rows">行コレクション</param>
        /// <param name="index">追加対象の行のインデックス</param>
        /// <param name="container">格納先のコレクション</param>
        public void AddRow(GprmcCollection rows, int index, MovieParamsContainer container, int hudSize, double maxValue)
        {
            // Only rows and container are checked; index goes unchecked to GetLineAccelerateValue,
            // which is also called with index + 1 when interpolation runs.
            if (rows == null)
            {
                throw new ArgumentNullException(nameof(rows));
            }

            if (container == null)
            {
                throw new ArgumentNullException(nameof(container));
            }

            // 対象の行の値を取得
            (double X, double Y) lineAccelerateValue = GetLineAccelerateValue(rows, index, rows.Rate);
            (double X, double Y) point = MathExtension.GetCirclePlot(lineAccelerateValue.X, lineAccelerateValue.Y, hudSize, maxValue);
            // Math.Round without a MidpointRounding argument rounds halves to even, so 2.5 becomes
            // 2 and 3.5 becomes 4.
            container.Accelerometers.Add(new PackablePoint((int)Math.Round(point.X), (int)Math.Round(point.Y)));

            // 目標フレームレートとGPSの記録フレームレートに差異がある場合、線形補間する

            // フレーム無し
            if (container.GpsRate >= _options.AccelerometerFps)
            {
                // When the GPS rate already meets or exceeds the target, each row yields exactly
                // one point and the output keeps the GPS rate.
                return;
            }

            // 次の行の値を取得し、補間する
            (double X, double Y) nextLineAccelerateValue = GetLineAccelerateValue(rows, index + 1, rows.Rate);

            // 増分を配列に追加
            // 指定FPS - GPS記録FPSの値"だけ"増加する（すでに追加されてるため）
            var shouldAddLength = (double)(_options.AccelerometerFps - container.GpsRate) / container.GpsRate;
            // With two knots the spline is a straight line from this row at 0 to the next row at
            // shouldAddLength + 1. Example: AccelerometerFps 30 and GpsRate 10 give 2.0, a line
            // from 0 to 3, and points at 1 and 2, so each row yields three points. With 25 and 10
            // the value is 1.5, the line spans 0 to 2.5, and only the point at 1 (40% of the way)
            // is added.
            var x = LinearSpline.InterpolateSorted(new[] { 0, shouldAddLength + 1 }, new[] { lineAccelerateValue.X, nextLineAccelerateValue.X });
            var y = LinearSpline.InterpolateSorted(new[] { 0, shouldAddLength + 1 }, new[] { lineAccelerateValue.Y, nextLineAccelerateValue.Y });
            // The loop runs floor(shouldAddLength) times and starts at 1 because the row's own
            // point was already appended.
            for (var i = 1; i <= shouldAddLength; i++)
            {
                (double X, double Y) increasedValue = MathExtension.GetCirclePlot(x.Interpolate(i), y.Interpolate(i), hudSize, maxValue);
                // Each interpolated pair goes through the same circle mapping and rounding as the
                // row's own value, so all points share one scale.
                container.Accelerometers.Add(new PackablePoint((int)Math.Round(increasedValue.X), (int)Math.Round(increasedValue.Y)));
            }
        }

        /// <summary>
        /// 座標計算に不具合があるため使用を許可しない。
        /// </summary>
        [Obsolete("正しい結果を返しません。", true)]
        public void AddRow(GprmcRow row, GprmcRow beforeRow, GprmcRow nextRow, MovieParamsContainer container, int hudSize, double maxValue, int gpsRate)
        {
            if (row == null)
            {
                throw new ArgumentNullException(nameof(row));
            }

            if (beforeRow == null)
            {
                throw new ArgumentNullException(nameof(beforeRow));
            }

            if (nextRow == null)
            {
                throw new ArgumentNullException(nameof(nextRow));
            }

            if (container == null)
            {
                throw new ArgumentNullException(nameof(container));
            }

            // 対象の行の値を取得
            PackablePoint accelerationPoint = GetAccelerationPoint(beforeRow, row, hudSize, maxValue, gpsRate);
            container.Accelerometers.Add(accelerationPoint);

            // 目標フレームレートとGPSの記録フレームレートに差異がある場合、線形補間する
            // フレーム無し
            if (container.GpsRate >= _options.AccelerometerFps)
            {
                return;
            }

            // 次の行の値を取得し、補間する
            PackablePoint nextAccelerationPoint = GetAccelerationPoint(row, nextRow, hudSize, maxValue, gpsRate);
            // This ratio uses integer division, so 25 and 10 give 1, and the interpolation runs
            // between two already-mapped pixel points rather than raw values.
            int shouldAddLength = (_options.AccelerometerFps - container.GpsRate) / container.GpsRate;
            var x = LinearSpline.InterpolateSorted(new double[] { 0, shouldAddLength + 1 }, new[] { (double)accelerationPoint.X, nextAccelerationPoint.X });
            var y = LinearSpline.InterpolateSorted(new double[] { 0, shouldAddLength + 1 }, new[] { (double)accelerationPoint.Y, nextAccelerationPoint.Y });
            for (var i = 1; i <= shouldAddLength; i++)
            {
                container.Accelerometers.Add(new PackablePoint((int)Math.Round(x.Interpolate(i)), (int)Math.Round(y.Interpolate(i))));
            }
        }

        /// <summary>
        /// Returns a HUD pixel point from two consecutive rows. Y comes from the change in Speed,
        /// and X comes from the heading change combined with the current speed. Both are scaled so
        /// that maxValue g reaches the clamp of 4, offset from containerSize / 2, then multiplied
        /// toward the centre by a cosine factor.
        /// </summary>
        private PackablePoint GetAccelerationPoint(GprmcRow beforeRow, GprmcRow currentRow, int containerSize, double maxValue, int gpsRate)
        {
            if (beforeRow == null)
            {
                throw new ArgumentNullException(nameof(beforeRow));
            }

            if (currentRow == null)
            {
                throw new ArgumentNullException(nameof(currentRow));
            }

            #region Accelerate
            var mdlX = containerSize / 2; // 100
            var mdlY = containerSize / 2; // 100;
            var rangeX = containerSize; // 100;

            double speed = currentRow.Speed;
            double prevSpeed = beforeRow.Speed;
            // Speed is treated as knots: 1.852 and 1000/3600 turn it into m/s, gpsRate makes the
            // per-row change per second, and 9.80665 expresses it in g. Example: a rise of 1 knot
            // between rows at 10 Hz gives 0.514 × 10 / 9.80665 ≈ 0.52 g.
            double accY = (speed - prevSpeed) * 1.852 * 1000 / 3600 * gpsRate / 9.80665;

            if (4 != maxValue)
            {
                // Rescales so that maxValue g maps to 4; with maxValue 2, 0.52 g becomes 1.05.
                accY *= 4 / maxValue;
            }

            double adjY = 4;
            if (accY > 4)
            {
                accY = 4;
            }
            else if (accY < -4)
            {
                accY = -4;
            }
            // With containerSize 200 the centre is 100 and the range is 200, so accY 1.05 gives
            // 1.05 / 4 × 200 + 100 = 152.5, which the int cast truncates to 152.
            var resY = (int)((accY / adjY * rangeX) + mdlY);
            #endregion Accelerate

            #region Angle
            double angle0 = currentRow.Angle.Degrees;
            double tmpAngle0 = beforeRow.Angle.Degrees;

            double angDis = angle0 - tmpAngle0;
            // Example: a previous heading of 350 and a current heading of 10 give -340. After both
            // are shifted by 180 they become 170 and 190, the difference becomes 20, and the sign
            // flip below turns it into -20.
            if (angDis > 180 || angDis < -180)
            {
                // おそらくここで回転方向が不定になるので修正が必要です
                angle0 += 180;
                if (angle0 > 360) { angle0 -= 360; }

                tmpAngle0 += 180;
                if (tmpAngle0 > 360) { tmpAngle0 -= 360; }
                // 回転方向を取りなおす
                angDis = angle0 - tmpAngle0;
            }
            angDis *= -1;

            double spd_buf = speed * 1.852 * 1000 / 3600;
            double rad = 0;
            // rad is the current speed divided by the heading change per second in radians, i.e. v
            // / ω in metres. A zero angDis gives infinity rather than an exception, and v² divided
            // by infinity below then yields 0.
            if (spd_buf != 0) { rad = spd_buf / ((2 * Math.PI) * angDis / 360) / gpsRate; }
            double radius = 0;
            double adjX = 4;
            if (radius < 0) { adjX = -4; }

            if (rad != 0)
            {
                // radius ends up holding v² / rad / 9.80665, the lateral acceleration in g.
                // Example: 20 knots (10.29 m/s) and a 2° heading increase per row at 10 Hz give
                // rad ≈ -29.5 m and about -0.37 g.
                radius = spd_buf * spd_buf / rad / 9.80665;
            }

            if (4 != maxValue)
            {
                radius *= 4 / maxValue;
            }

            if (radius > 4)
            {
                radius = 4;
            }
            else if (radius < -4)
            {
                radius = -4;
            }
            // X uses the same maxValue scaling, ±4 clamp and centre offset as Y.
            var resX = (int)((radius / adjX * rangeX) + mdlX);


            /// X、Yの値を補正
            /// XY座標表示なのでHUDの枠ギリギリの小さい数値が大きい値となるため細かい値への調整
            double thita;
            // thita is the cosine of the angle of the first-pass point (resX, resY) measured from
            // pixel 0,0, and both offsets from the centre are multiplied by it. Example: resX 100
            // and resY 152 give atan(1.52) ≈ 56.7° and a factor of about 0.55, so the Y offset of
            // 52.5 shrinks to about 28.8 and resY becomes 128. When resX is 0, resY alone replaces
            // the ratio, so no division by zero occurs.
            if (resX == 0)
            {
                thita = Math.Cos(Math.Atan(resY / 1));
            }
            else
            {
                thita = Math.Cos(Math.Atan((double)resY / resX));
            }

            resX = (int)((radius / adjX * rangeX * thita) + mdlX);
            resY = (int)((accY / adjY * rangeX * thita) + mdlY);
            #endregion Angle

            #region Hotfix
            // X values above 250 are moved one further pixel to the right.
            if (resX > 250)
            {
                resX++;
            }
            #endregion

            return new PackablePoint
            {
                X = resX,
                Y = resY
            };
        }
    }
}
