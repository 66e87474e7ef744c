/*
 * A MessagePack-serializable rectangle with double-precision values; the integer Key attributes
 * make MessagePack-CSharp write it as an array ordered X, Y, Width, Height.
 */
using MessagePack;
using System;

namespace BrivoVio.Library.Movie
{
    [MessagePackObject]
    public class PackableRect2d
    {
        [Key(0)]
        public double X { get; set; }

        [Key(1)]
        public double Y { get; set; }

        [Key(2)]
        public double Width { get; set; }

        [Key(3)]
        public double Height { get; set; }

        public PackableRect2d()
        {
        }

        public PackableRect2d(double x, double y, double width, double height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        /// <summary>
        /// Builds the rectangle from two opposite corners given in any order: (10, 5) and (4, 8)
        /// give X 4, Y 5, Width 6, Height 3.
        /// </summary>
        private static PackableRect2d FromPoint(double x, double y, double x2, double y2)
        {
            return new PackableRect2d
            {
                X = Math.Min(x, x2),
                Y = Math.Min(y, y2),
                Height = Math.Abs(y2 - y),
                Width = Math.Abs(x2 - x)
            };
        }

        /// <summary>
        /// Grows the rectangle by thickness on each side, but the left and top edges stop at 0
        /// while Width and Height still grow by twice the thickness, e.g. X 2 with thickness 5
        /// gives X 0 and Width + 10.
        /// </summary>
        public PackableRect2d Outline(double thickness)
        {
            return new PackableRect2d(Math.Max(0, X - thickness), Math.Max(0, Y - thickness), Width + (thickness * 2), Height + (thickness * 2));
        }
    }
}
