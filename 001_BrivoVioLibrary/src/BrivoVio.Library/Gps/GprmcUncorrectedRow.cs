/*
 * Holds the fields of one GPRMC record before correction. A missing field stays null, and the
 * checksum result is kept as a flag. The constructor keeps the raw time text and also tries to
 * parse it.
 */
using Geodesy;
using BrivoVio.Library.Extension;
using System;
using System.Globalization;

namespace BrivoVio.Library.Gps
{
    public class GprmcUncorrectedRow
    {
        /// <summary>
        /// Fixed sentence name, the same for every instance.
        /// </summary>
        public string LogHeader { get; } = "GPRMC";

        /// <summary>
        /// 補正前のGPS情報
        /// </summary>
        public GprmcUncorrectedRow(string time, GpsPositionStatus positionStatus, GlobalCoordinates? position, float? speed, float? degreesTrue, float? magneticVariation, bool isChecksumValid)
        {
            this.Time = time;
            // The text must be exactly day, month, two-digit year, hours, minutes, seconds, a dot
            // and three fraction digits, and AssumeUniversal gives it a zero offset. Any other
            // shape, null included, leaves ParsedTime null instead of throwing, which
            // IsValidDateFormat reports.
            if (DateTimeOffset.TryParseExact(time, "ddMMyyHHmmss.fff", CultureInfo.InvariantCulture.DateTimeFormat, DateTimeStyles.AssumeUniversal, out DateTimeOffset proxy))
            {
                this.ParsedTime = proxy;
            }
            else
            {
                this.ParsedTime = null;
            }
            this.PositionStatus = positionStatus;
            this.Position = position;
            this.Speed = speed;
            this.DegreesTrue = degreesTrue;
            this.MagneticVariation = magneticVariation;
            this.IsChecksumValid = isChecksumValid;
        }


        /// <summary>
        /// 元データ時刻
        /// </summary>
        public string Time { get; private set; }
        /// <summary>
        /// 時刻
        /// </summary>
        public DateTimeOffset? ParsedTime { get; private set; }
        /// <summary>
        /// 測位ステータス
        /// </summary>
        public GpsPositionStatus PositionStatus { get; private set; }
        /// <summary>
        /// 座標
        /// </summary>
        public GlobalCoordinates? Position { get; private set; }
        /// <summary>
        /// 速度（ノット）
        /// </summary>
        public float? Speed { get; private set; }
        /// <summary>
        /// 方位（北基準）
        /// </summary>
        public float? DegreesTrue { get; private set; }
        /// <summary>
        /// 磁偏角
        /// </summary>
        public float? MagneticVariation { get; private set; }
        /// <summary>
        /// チェックサムが正常かどうか
        /// </summary>
        public bool IsChecksumValid { get; private set; }

        /// <summary>
        /// 日付としてマッピングできたかどうか
        /// </summary>
        public bool IsValidDateFormat { get { return this.ParsedTime.HasValue; } }

    }
}
