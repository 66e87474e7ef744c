using System;
using MessagePack;

namespace BrivoVio.Library.Movie
{
    [MessagePackObject, Serializable]
    public class PackableColor
    {
        public PackableColor() { }

        public PackableColor(byte r, byte g, byte b, byte a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        [Key(0)]
        public byte R { get; set; }
        [Key(1)]
        public byte G { get; set; }
        [Key(2)]
        public byte B { get; set; }
        [Key(3)]
        public byte A { get; set; }
    }
}
