/*
 * Turns raw comma-split NMEA rows into GprmcRow objects and holds the degree conversions that
 * NmeaReader also calls. Convert parses date, position, speed, course and magnetic variation for
 * each row. It chooses between degree-minute fields and decimal-degree fields the same way
 * NmeaReader does.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Geodesy;
using BrivoVio.Library.Gps;
using Serilog;

namespace BrivoVio.Library.Gps.VideoLink2
{
    public static class NmeaResultToGprmcRowConverter
    {
        /// <summary>
        /// An iterator: the null check and all parsing run only when the result is enumerated, and
        /// the first row that fails ends enumeration with its exception after a warning naming its
        /// 1-based index.
        /// </summary>
        public static IEnumerable<GprmcRow> Convert(IEnumerable<string[]> list)
        {
            if (list == null) throw new ArgumentNullException(nameof(list));

            int index = 0;

            foreach (string[] item in list)
            {
                ++index;

                GprmcRow r = null;

                try
                {
                    // Field 9 gives ddMMyy and field 1 gives HHmmss.fff; both are read as UTC.
                    System.DateTimeOffset dateTime = System.DateTimeOffset.ParseExact(item[9] + item[1], @"ddMMyyHHmmss.fff", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal);

                    GlobalCoordinates coordinates;

                    // GpmrcHANDLES IN ofline reader has this problems
                    if (string.IsNullOrWhiteSpace(item[13]) || string.IsNullOrWhiteSpace(item[14]) || string.IsNullOrWhiteSpace(item[15]) || string.IsNullOrWhiteSpace(item[16]))
                    {
                        // legacy code for degree conversion
                        coordinates = new GlobalCoordinates(new Angle(GprmcLatitudeToDegrees(item[3], item[4])), new Angle(GprmcLongitudeToDegrees(item[5], item[6])));
                    }
                    else
                    {
                        // Decimal-degree branch: latitude comes from field 16 with its letter in
                        // 15, and longitude from 14 with its letter in 13.
                        coordinates = new GlobalCoordinates(new Angle(ToDegress(item[16], item[15])), new Angle(ToDegress(item[14], item[13])));
                    }

                    // Blank speed and course become 0; magnetic variation defaults to 0 only when
                    // empty.
                    float speed = float.Parse(string.IsNullOrWhiteSpace(item[7]) ? "0" : item[7], CultureInfo.InvariantCulture);
                    Angle angle = new Angle(float.Parse(string.IsNullOrWhiteSpace(item[8]) ? "0" : item[8], CultureInfo.InvariantCulture));
                    float magneticVariation = string.IsNullOrEmpty(item[10]) ? 0 : float.Parse(item[10], CultureInfo.InvariantCulture);

                    r = new GprmcRow(dateTime, coordinates, speed, angle, magneticVariation);
                }
                catch (Exception e)
                {
                    Log.Warning($"GPS row skipped. parse failed. Row index: { index} Exception: { e.ToString()}");
                    throw;
                }

                if (r != null) yield return r;
            }
        }

        /// <summary>
        /// Reads ddmm.mmmm: the last two integer digits are minutes, the rest are degrees, and the
        /// fraction is minutes too, so "3540.1234" with N gives 35 + 40/60 + 0.1234/60 ≈ 35.668724.
        /// Any flag but "N" negates, and a value with no '.' throws.
        /// </summary>
        internal static double GprmcLatitudeToDegrees(string gprmcLatitude, string flag)
        {
            string[] latitudeArray = gprmcLatitude.Split('.');//2572.00874
            double latitudeDegrees = double.Parse(latitudeArray[0].Substring(0, latitudeArray[0].Length - 2), System.Globalization.CultureInfo.InvariantCulture);//25

            double latitudeTemp = double.Parse(latitudeArray[0].Substring(latitudeArray[0].Length - 2), System.Globalization.CultureInfo.InvariantCulture) / 60.0;//	72.00874

            double pointTemp = double.Parse("0." + latitudeArray[1], System.Globalization.CultureInfo.InvariantCulture) / 60.0;

            double resultTemp = latitudeDegrees + latitudeTemp + pointTemp;
            if (flag != "N")
                return resultTemp * -1.0;
            return resultTemp;
        }

        /// <summary>
        /// Same as the latitude form with three degree digits; "13930.5" with E gives 139 + 0.5 +
        /// 0.008333 ≈ 139.508333, and any flag but "E" negates.
        /// </summary>
        internal static double GprmcLongitudeToDegrees(string gprmcLongitude, string flag)
        {
            string[] longitudeArray = gprmcLongitude.Split('.');//13552.02478

            double longitudeDegrees = double.Parse(longitudeArray[0].Substring(0, longitudeArray[0].Length - 2), System.Globalization.CultureInfo.InvariantCulture);

            double longitudeTemp = double.Parse(longitudeArray[0].Substring(longitudeArray[0].Length - 2), System.Globalization.CultureInfo.InvariantCulture) / 60.0;

            double pointTemp = double.Parse("0." + longitudeArray[1], System.Globalization.CultureInfo.InvariantCulture) / 60.0;

            double resultTemp = longitudeDegrees + longitudeTemp + pointTemp;
            if (flag != "E")
                return resultTemp * -1.0;
            return resultTemp;
        }

        /// <summary>
        /// The value is already in degrees; W or S only negates positive values, so "-33.5" and
        /// "33.5" with S both give -33.5, and any other letter leaves the sign as parsed.
        /// </summary>
        internal static double ToDegress(string value, string flag)
        {
            var result = double.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
            if (flag == "W" && result > 0)
                result *= -1;
            else if (flag == "S" && result > 0)
                result *= -1;

            return result;
        }
    }
}
