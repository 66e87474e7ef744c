using System;
using MessagePack;

namespace BrivoVio.Library.Movie
{
    [MessagePackObject, Serializable]
    public class SectorRecord
    {
        [Key("time")]
        public double Time { get; set; }

        [Key("lapNumber")]
        public int LapNumber { get; set; }

        [Key("sectorNumber")]
        public int SectorNumber { get; set; }
    }
}
