/*
 * An integer X/Y point that MessagePack stores under the keys 0 and 1.
 */
using MessagePack;

namespace BrivoVio.Library.Movie;
[MessagePackObject(false)]
public class PackablePoint {
    public PackablePoint() {
    }
    public PackablePoint(int x, int y) {
        X = x;
        Y = y;
    }

    [Key(0)]
    public int X { get; set; }

    [Key(1)]
    public int Y { get; set; }
}
