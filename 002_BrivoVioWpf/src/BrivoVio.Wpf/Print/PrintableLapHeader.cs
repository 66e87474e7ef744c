/*
 * Holds the header data for one printed lap page: course name, record and print dates, page
 * position and a grayscale flag. Dates are formatted with the current culture, and page numbers
 * change only by building a copy.
 */
using System;
using System.Globalization;

namespace BrivoVio.Wpf.Print
{
    public class PrintableLapHeader
    {
        public string CourseName { get; }
        public DateTimeOffset RecordDate { get; }
        public DateTime PrintDate { get; set; }

        public int PageIndex { get; }
        public int PageCount { get; }

        public bool IsGrayscale { get; set; }

        /// <summary>
        /// PageIndex is zero-based, so index 0 displays as page 1.
        /// </summary>
        public int PageIndexPlus1 => this.PageIndex + 1;

        public string RecordDateDisplayValue => this.RecordDate.ToString("d", CultureInfo.CurrentCulture);
        public string PrintDateDisplayValue => this.PrintDate.ToString("g", CultureInfo.CurrentCulture);


        public PrintableLapHeader(string targetName, DateTimeOffset recordDate, DateTime printDate, int pageIndex, int pageCount, bool isGrayscale)
        {
            this.CourseName = targetName;
            this.PrintDate = printDate;
            this.RecordDate = recordDate;
            this.PageIndex = pageIndex;
            this.PageCount = pageCount;
            this.IsGrayscale = isGrayscale;
        }


        /// <summary>
        /// The page values are read-only, so a new header copies every other field.
        /// </summary>
        public PrintableLapHeader UpdatePageIndexCount(int pageIndex, int pageCount)
            => new PrintableLapHeader(this.CourseName, this.RecordDate, this.PrintDate, pageIndex, pageCount, this.IsGrayscale);
    }
}
