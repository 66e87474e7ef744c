/*
 * An integer rectangle, stored as origin plus size, that MessagePack serializes under the integer
 * keys 0 to 3.
 */
using MessagePack;
using System;

namespace BrivoVio.Library.Movie;

[MessagePackObject(false)]
public class PackableRect {
    public PackableRect() {
    }

    public PackableRect(int x, int y, int width, int height) {
        X = x;
        Y = y;
        Width = width;
        Height = height;
    }
    [Key(0)]
    public int X { get; set; }
    [Key(1)]
    public int Y { get; set; }
    [Key(2)]
    public int Width { get; set; }
    [Key(3)]
    public int Height { get; set; }


    /// <summary>
    /// Normalises two corners into origin and size: (10,20) and (4,30) give X 4, Y 20, Width 6 and
    /// Height 10.
    /// </summary>
    private static PackableRect FromPoint(int x, int y, int x2, int y2) {
        return new PackableRect {
            X = Math.Min(x, x2),
            Y = Math.Min(y, y2),
            Width = Math.Abs(x2 - x),
            Height = Math.Abs(y2 - y),
        };
    }
}
