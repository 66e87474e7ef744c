using System;
using MessagePack;

namespace BrivoVio.Library.Movie
{
    [MessagePackObject, Serializable]
    public class PackableRect2d
    {
        public PackableRect2d() { }

        public PackableRect2d(double x, double y, double width, double height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        [Key(0)]
        public double X { get; set; }
        [Key(1)]
        public double Y { get; set; }
        [Key(2)]
        public double Width { get; set; }
        [Key(3)]
        public double Height { get; set; }
    }
}
