/*
 * Converts GPS rows into G-sensor values. GPSGraphDrawData places a point on a 449-by-449 pixel
 * plot, and the point's offset from the plot centre is then rescaled. GetLineAccelerateValues
 * builds its own drawer for a whole row list, while GetLineAccelerateValue reuses one static
 * drawer set up by the static constructor and changes only its gpsRate per call. Both paths use
 * the same geometry: length 168, display offset 141 and drawer centre 84.
 */
using System.Drawing;
using BrivoVio.Library.Gps.VideoLink2.Common;

namespace BrivoVio.Library.Gps.VideoLink2
{
    // Already migrated to BrivoVio.Library.Gps.VideoLink2.Common.GPSGraphDrawData
    using GSensorDrawer = BrivoVio.Library.Gps.VideoLink2.Common.GPSGraphDrawData;
    // Regarding designer issue, you must make binary compatible
    public static class GPSGraphGSensorCtrlCompatible
    {
        /// <summary>
        /// Shared by every GetLineAccelerateValue call; the rate written to it stays in place for
        /// the next caller.
        /// </summary>
        private static readonly BrivoVio.Library.Gps.VideoLink2.Common.GPSGraphDrawData sharedDrawer;

        public static System.Collections.Generic.List<(double X, double Y)> GetLineAccelerateValues(System.Collections.Generic.IList<GprmcRow> rows, int rate)
        {
            if (rows is null)
            {
                return new System.Collections.Generic.List<(double X, double Y)>();
            }

            var gSensorSize = new { Width = 450, Height = 450 };

            var gSensorMaxPointX = gSensorSize.Width - 1;
            var gSensorMaxPointY = gSensorSize.Height - 1;

            var centerX = gSensorSize.Width / 2;
            var centerY = gSensorSize.Height / 2;

            var gSensorLength = 0;
            if (gSensorMaxPointX > gSensorMaxPointY)
            {
                gSensorLength = gSensorMaxPointY;
            }
            else
            {
                gSensorLength = gSensorMaxPointX;
            }

            // 449 / 8 is 56 in integer division, so the plot length is 168.
            gSensorLength = gSensorLength / 8 * 3;

            var gSensorSizeChangeTMP = new GSensorDrawer()
            {
                gpsRate = rate,
                GSensorLength = gSensorLength
            };

            // With centre 225 and length 168, both offsets are (141, 141) and the drawer centre is
            // (84, 84).
            gSensorSizeChangeTMP.GSensorDispPosOfs = new Point(centerX - gSensorSizeChangeTMP.GSensorLength / 2, centerY - gSensorSizeChangeTMP.GSensorLength / 2);
            gSensorSizeChangeTMP.GSensorDispPos = new Point(centerX - gSensorSizeChangeTMP.GSensorLength / 2, centerY - gSensorSizeChangeTMP.GSensorLength / 2);
            gSensorSizeChangeTMP.GSensorCenter = new Point(gSensorSizeChangeTMP.GSensorLength / 2, gSensorSizeChangeTMP.GSensorLength / 2);

            var values = new System.Collections.Generic.List<(double X, double Y)>(rows.Count);

            for (var i = 0; i < rows.Count; i++)
            {
                // computes the point with legacy-compatible GPSGraphDrawData helper
                Point RollP = gSensorSizeChangeTMP.createGSensorPoint2(rows, i, gSensorMaxPointX, gSensorMaxPointY, 0);

                // An X of 0 from the helper is treated as no point and stored as (0, 0), keeping
                // one output entry per row.
                if (RollP.X == 0)
                {
                    values.Add((0d, 0d));
                    continue;
                }

                // The offset from centre is divided by the length, multiplied by 4 and rounded in
                // decimal to two places away from zero; a point at X 309 gives 84 / 168 * 4 = 2.0.
                double x = (double)System.Math.Round((decimal)(RollP.X - centerX) / (decimal)gSensorSizeChangeTMP.GSensorLength * 4.0M, 2, System.MidpointRounding.AwayFromZero);
                double y = (double)System.Math.Round((decimal)(RollP.Y - centerY) / (decimal)gSensorSizeChangeTMP.GSensorLength * 4.0M, 2, System.MidpointRounding.AwayFromZero);
                values.Add((x, y));
            }

            return values;
        }

        public static (double X, double Y) GetLineAccelerateValue(System.Collections.Generic.IList<GprmcRow> rows, int index, int rate)
        {
            if (rows is null)
            {
                return (0d, 0d);
            }

            // Match UI fixed size used in GPSAnalyzeAnimationForm1:
            // CmGSensor = (449, 449)
            int maxX = 449;
            int maxY = 225;

            int centerX = 225;
            int centerY = 225;

            // Set on the shared drawer before each point so the helper uses this call's rate.
            sharedDrawer.gpsRate = rate;

            // calculate the UI-ready pixel point via legacy shared helper
            Point P = sharedDrawer.createGSensorPoint2(rows, index, maxX, maxX, 0);
            if (P.X == 0)
            {
                return (0d, 0d);
            }

            double xVal = (double)System.Math.Round((decimal)(P.X - centerX) / (decimal)sharedDrawer.GSensorLength * 4.0M, 2, System.MidpointRounding.AwayFromZero);
            double yVal = (double)System.Math.Round((decimal)(P.Y - centerY) / (decimal)sharedDrawer.GSensorLength * 4.0M, 2, System.MidpointRounding.AwayFromZero);
            return (xVal, yVal);
        }
        /// <summary>
        /// Runs once before first use and gives the shared drawer the same geometry
        /// GetLineAccelerateValues computes per call: 449 / 8 * 3 = 168.
        /// </summary>
        static GPSGraphGSensorCtrlCompatible()
        {
            sharedDrawer = new BrivoVio.Library.Gps.VideoLink2.Common.GPSGraphDrawData();
            int maxX = 449;
            int maxY = 225;

            int centerX = 225;
            int centerY = 225;

            int gSensorLength = 0;
            gSensorLength = maxX / 8 * 3;

            sharedDrawer.GSensorLength = gSensorLength;
            sharedDrawer.GSensorDispPosOfs = new Point(centerX - sharedDrawer.GSensorLength / 2, centerY - sharedDrawer.GSensorLength / 2);
            sharedDrawer.GSensorDispPos = new Point(centerX - sharedDrawer.GSensorLength / 2, centerY - sharedDrawer.GSensorLength / 2);
            sharedDrawer.GSensorCenter = new Point(sharedDrawer.GSensorLength / 2, sharedDrawer.GSensorLength / 2);
        }
    }
}
