using System;
using MessagePack;

namespace BrivoVio.Library.Movie
{
    [MessagePackObject, Serializable]
    public class LapFrame
    {
        public enum HudState
        {
            Hidden,
            TotalCountVisible,
            BestLapCountVisible,
            ThisLapCountVisible,
            TotalCountAndTimeVisible,
            BestLapCountAndTimeVisible,
            ThisLapCountAndTimeVisible,
            BestLapCountAndTimeAndDiffVisible,
            ThisLapCountAndTimeAndDiffVisible,
        }

        [Key("index")]
        public int Index { get; set; }

        [Key("number")]
        public int Number { get; set; }

        [Key("state")]
        public HudState State { get; set; }
    }
}
