/*
 * Tests whether two line segments in the X/Y plane intersect. Used with longitude as X and
 * latitude as Y, it detects a GPS step crossing a course line.
 */
using BrivoVio.Library.Gps.VideoLink2.Data;

namespace BrivoVio.Library.Gps.VideoLink2.Common;

internal static class GPSDrawData
{
    public static bool isLineCrossCheck(DPoint BaseStart, DPoint BaseEnd, DPoint TargetStart, DPoint TargetEnd)
    {
        // 交点が線分上に無い場合を『交差していない』とすることを考慮に入れる。
        bool isCross = false;
        // Calc
        double cPx1 = BaseStart.X;
        double cPy1 = BaseStart.Y;
        double pCPvx = BaseEnd.X - cPx1;
        double pCPvy = BaseEnd.Y - cPy1;
        double plLong = TargetStart.X;
        double plLat = TargetStart.Y;
        double pllPvx = TargetEnd.X - plLong;
        double pllPvy = TargetEnd.Y - plLat;
        double vxy = pllPvx * pCPvy - pCPvx * pllPvy;
        double CPxy = plLong - cPx1;
        double CPyx = plLat - cPy1;

        // t1 and t2 are the intersection parameters along the base and target segments. Both must
        // lie in [0, 1], with endpoints counting as a crossing.
        double t1 = (pllPvx * CPyx - pllPvy * CPxy) / vxy;
        double t2 = (pCPvx * CPyx - pCPvy * CPxy) / vxy;
        // Parallel or collinear segments make vxy zero, giving infinite or NaN parameters; these
        // fail this test, so no crossing is reported.
        if (t1 >= 0 && t1 <= 1 && t2 >= 0 && t2 <= 1)
        {
            isCross = true;
        }
        return isCross;
    }
}
