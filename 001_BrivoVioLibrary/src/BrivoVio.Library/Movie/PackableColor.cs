/*
 * An RGBA color whose four bytes MessagePack stores under the integer keys 0 to 3.
 */
using MessagePack;

namespace BrivoVio.Library.Movie;
[MessagePackObject(false)]
public class PackableColor {
    public PackableColor() {
    }

    /// <summary>
    /// Alpha defaults to 255.
    /// </summary>
    public PackableColor(byte r, byte g, byte b) : this(r, g, b, 255) {
    }

    public PackableColor(byte r, byte g, byte b, byte a) {
        R = r;
        G = g;
        B = b;
        A = a;
    }

    /// <summary>
    /// Unpacks from the lowest byte up: R, G, B, then A in the top byte, so 255 gives R 255 and G,
    /// B and A 0.
    /// </summary>
    public PackableColor(int color) {
        R = (byte)(color & 255);
        G = (byte)((color >> 8) & 255);
        B = (byte)((color >> 16) & 255);
        A = (byte)((color >> 24) & 255);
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
