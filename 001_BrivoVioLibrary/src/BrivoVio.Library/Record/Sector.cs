/*
 * Stores one sector's number, time, distance and relative end index, and also offers the time as
 * display text.
 */
using System;
using System.Globalization;

namespace BrivoVio.Library.Record
{
    public class Sector
    {
        public Sector(int sectorNumber, TimeSpan time, double distance, int relativeEndIndex)
        {
            this.SectorNumber = sectorNumber;
            this.Time = time;
            this.Distance = distance;
            this.RelativeEndIndex = relativeEndIndex;
        }

        public int SectorNumber { get; private set; }

        public TimeSpan Time { get; private set; }

        /// <summary>
        /// Uses the same switch as a lap's time text: below one hour it shows "mm:ss.fff", so 45.2
        /// s gives "00:45.200"; otherwise hours are added.
        /// </summary>
        public string FormattedTime 
            => this.Time.ToString(
                this.Time.TotalHours < 1 ? @"mm\:ss\.fff" : @"h\:mm\:ss\.fff", 
                CultureInfo.InvariantCulture);

        public double Distance { get; private set; }

        public bool IsBestRecord { get; set; }

        public int RelativeEndIndex { get; set; }
    }
}
