/*
 * One sector time for one lap, written as a MessagePack map under the string keys.
 */
using MessagePack;

namespace BrivoVio.Library.Movie
{
    [MessagePackObject]
    public class SectorRecord
    {
        [Key("lapNumber")]
        public int LapNumber { get; set; }

        [Key("sectorNumber")]
        public int SectorNumber { get; set; }

        [Key("time")]
        public double Time { get; set; }
    }
}
