using System;
using MessagePack;

namespace BrivoVio.Library.Movie
{
    [MessagePackObject, Serializable]
    public class GraphPoint
    {
        public GraphPoint() { }

        public GraphPoint(int index, PackablePoint currentPoint, PackablePoint bestPoint)
        {
            GraphImageIndex = index;
            CurrentLinePoint = currentPoint;
            BestLinePoint = bestPoint;
        }

        [Key("graphImageIndex")]
        public int GraphImageIndex { get; set; }
        [Key("currentLinePoint")]
        public PackablePoint CurrentLinePoint { get; set; }
        [Key("bestLinePoint")]
        public PackablePoint BestLinePoint { get; set; }
    }
}
