/*
 * A list of GprmcRow that also carries the sample rate in Hz, a count of invalid records and the
 * source file name. Only the constructor that takes rows fills the LeftTop and RightBottom
 * corners; the other constructors leave them null.
 */
using Geodesy;
using BrivoVio.Library.Extension;
using System.Collections.Generic;
using System.Linq;

namespace BrivoVio.Library.Gps
{
    public class GprmcCollection : List<GprmcRow>
    {
        public GprmcCollection(int hz, int invalidDataCount, string fileName)
        {
            this.InvalidDataCount = invalidDataCount;
            this.Rate = hz;
            this.FileName = fileName;
        }

        public GprmcCollection(IEnumerable<GprmcRow> collection, int hz, int invalidDataCount, string fileName) : base(collection)
        {
            this.InvalidDataCount = invalidDataCount;
            this.Rate = hz;
            this.FileName = fileName;
            // The corners come from the rows passed in, and later Add calls do not refresh them.
            this.LeftTop = collection.Select(x => x.Position).GetLeftTop();
            this.RightBottom = collection.Select(x => x.Position).GetRightBottom();
        }

        public GprmcCollection(int capacity, int hz, int invalidDataCount, string fileName) : base(capacity)
        {
            this.InvalidDataCount = invalidDataCount;
            this.Rate = hz;
            this.FileName = fileName;
        }

        public string FileName { get; private set; }
        public int Rate { get; private set; }
        public int InvalidDataCount { get; private set; }
        public GlobalCoordinates? LeftTop { get; set; }
        public GlobalCoordinates? RightBottom { get; set; }
    }
}
