/*
 * Builds three JavaScript array literals for one lap and writes them to ae.txt. The first two hold
 * speed text in km/h and a dial angle derived from it, sampled at a fractional row step. The third
 * holds a G-sensor point per row, computed from that row and the one before it. Both loops start
 * at lap.StartIndex and stop at the end of rows or at the first row dated after lap.FinishDate.
 * GetGSensorPoint repeats the calculation in AccelerometerMixer.GetAccelerationPoint with a fixed
 * centre of 100 and range of 100, and doubles the values instead of scaling them by a maximum.
 */
using BrivoVio.Library.Gps;
using BrivoVio.Library.Record;
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace BrivoVio.Library.Movie
{
    /// <summary>
    /// After Effects用計器データパーサー。
    /// </summary>
    public static class ToAeParser
    {
        // JavaScriptでTextData作る場合、ファイルが大きくブラウザがタイムアウトする
        // C#で文字列を作りJSに転記する
        public static void Parse(GprmcCollection rows, Lap lap)
        {
            if (lap == null)
            {
                throw new ArgumentNullException(nameof(lap));
            }
            if (rows == null)
            {
                throw new ArgumentNullException(nameof(rows));
            }

            // Division and multiplication bind left to right, so this is (1 / 2) × Rate; at Rate
            // 10 the step is 5, and rows are read at the truncated double index.
            double gpsHzInv = 1d / 2 * rows.Rate;
            const int mdlHalf = 138;
            const int maxspeed_track = 300;
            const int mdlAngle = -138;

            StringBuilder angleList = new StringBuilder();
            StringBuilder speedList = new StringBuilder();

            // speed, angle
            for (double i = lap.StartIndex; i < rows.Count; i += gpsHzInv)
            {
                GprmcRow row = rows[(int)i];
                if (lap.FinishDate < row.Date)
                {
                    break;
                }
                // Format "0" rounds to a whole number, and InvariantCulture keeps the digits
                // culture-neutral; the trailing comma after the last element is valid in a
                // JavaScript array literal.
                speedList.Append(row.SpeedKm.ToString("0", CultureInfo.InvariantCulture) + ",");
                float range = row.SpeedKm / maxspeed_track;
                // Maps 0 to 300 km/h linearly onto -138 to 138 as range × 276 - 138, so 150 km/h
                // gives 0; speeds above 300 are not clamped and go past 138.
                float angle = (Math.Abs(mdlHalf) + Math.Abs(mdlAngle)) * range + Math.Min(mdlAngle, mdlHalf);
                angleList.Append(angle.ToString("0.###", CultureInfo.InvariantCulture) + ",");
            }

            // GSensor
            StringBuilder text = new StringBuilder();
            for (double i = lap.StartIndex; i < rows.Count; i++)
            {
                GprmcRow row = rows[(int)i];
                if (lap.FinishDate < row.Date)
                {
                    break;
                }
                // Rows 0 and 1 are skipped, which keeps rows[i - 1] in range; when StartIndex is 2
                // or more, this check never fires.
                if (i <= 1)
                {
                    continue;
                }

                (double Item1, double Item2) gSensorPoint = GetGSensorPoint(row, rows[(int)(i - 1)], rows.Rate);
                text.Append($"[{gSensorPoint.Item1},{gSensorPoint.Item2}],");
            }

            string data = $@"
var angleArray = [{angleList}];

var textArray = [{speedList}];

var gSensorArray = [{text}];
";
            // The relative path resolves against the current working directory, and WriteAllText
            // replaces any existing file.
            File.WriteAllText("ae.txt", data);
        }

        private static (double X, double Y) GetGSensorPoint(GprmcRow gpsData, GprmcRow prevGpsData, int gpsRate)
        {
            #region Accelerate

            // FixDirection is 0, so both accelerations are doubled before the ±4 clamp, matching
            // maxValue 2 in AccelerometerMixer; with a centre and range of 100, a clamped value
            // lands at pixel 0 or 200.
            int FixDirection = 0;
            int mdlX = 100;
            int mdlY = 100;
            double RangeX = 100;
            double adjY = 4;

            double Speed = gpsData.Speed;
            double PrevSpeed = prevGpsData.Speed;
            // Speed is read as knots, converted to m/s, made per second by gpsRate and divided by
            // 9.80665 to give g.
            double accY = (Speed - PrevSpeed) * 1.852 * 1000 / 3600 * gpsRate / 9.80665;
            if (FixDirection == 0)
            {
                accY = accY * 2;
            }
            if (accY > 4)
            {
                accY = 4;
            }
            else if (accY < -4)
            {
                accY = -4;
            }
            int resY = (int)((accY / adjY * RangeX) + mdlY);

            #endregion Accelerate

            #region Angle

            double Angle = gpsData.Angle.Degrees;
            double PrevAngle = prevGpsData.Angle.Degrees;

            double angDis = Angle - PrevAngle;
            if ((angDis > 180) || (angDis < -180)) // 回転方向が不定になるので補正
            {
                Angle += 180;
                if (Angle > 360)
                {
                    Angle -= 360;
                }
                PrevAngle += 180;
                if (PrevAngle > 360)
                {
                    PrevAngle -= 360;
                }
                angDis = Angle - PrevAngle;
            }
            angDis = -1 * angDis;

            double speedBuf = Speed * 1.852 * 1000 / 3600;
            double radius = 0;
            if (speedBuf != 0)
            {
                // radius here is the turn radius v / ω in metres, and accX below is v² / radius /
                // 9.80665; a zero heading change makes radius infinite and accX 0.
                radius = speedBuf / ((2 * Math.PI) * angDis / 360) / gpsRate;
            }
            double accX = 0;
            double adjX = 4;
            if (accX < 0)
            {
                adjX = -4;
            }

            if (radius != 0)
            {
                accX = speedBuf * speedBuf / radius / 9.80665;
            }
            if (FixDirection == 0)
            {
                accX = accX * 2;
            }
            if (accX > 4)
            {
                accX = 4;
            }
            else if (accX < -4)
            {
                accX = -4;
            }
            int resX = (int)((accX / adjX * RangeX) + mdlX);

            // speedBuf is reused to hold the cosine factor, taken from the first-pass pixel point,
            // that pulls both offsets toward the centre.
            if (resX == 0)
            {
                double rad = Math.Atan(resY / 1);
                speedBuf = Math.Cos(rad);
            }
            else
            {
                double rad = Math.Atan((double)resY / resX);
                speedBuf = Math.Cos(rad);
            }

            resX = (int)((accX / adjX * RangeX * speedBuf) + mdlX);
            resY = (int)((accY / adjY * RangeX * speedBuf) + mdlY);

            #endregion Angle

            #region Hotfix

            if (resX > 250)
            {
                resX++;
            }

            #endregion

            return (resX, resY);
        }
    }
}
