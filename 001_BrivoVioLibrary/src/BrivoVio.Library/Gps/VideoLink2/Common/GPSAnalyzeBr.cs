/*
 * Walks a list of GPRMC fixes two at a time and finds where each step crosses a course's start
 * line, sector lines and finish line, treating longitude as X and latitude as Y. Each crossing
 * time is interpolated inside the step from the part of the step before the line and the sample
 * rate, and is kept as an HHMMSS.fff number; differences between these numbers become lap and
 * split strings. A lap opens at a start crossing and collects split times, sample counts and
 * distances per sector in a buffer. It closes at a finish crossing, which writes a row of report
 * cells. When the start and finish lines share both endpoints, the finish crossing also opens the
 * next lap; otherwise the loop waits for the start line again.
 */
using Geodesy;
using BrivoVio.Library.Course;
using BrivoVio.Library.Gps.VideoLink2.Data;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace BrivoVio.Library.Gps.VideoLink2.Common;

internal class GPSAnalyzeBr
{
    /// <summary>
    /// Every parse and format that uses Culture is invariant, so '.' is the decimal separator
    /// whatever the thread culture.
    /// </summary>
    private static CultureInfo Culture { get; } = CultureInfo.InvariantCulture;

    /// <summary>
    /// This evaluates to 10. The eleventh buffer slot holds the finish split, which is written at
    /// index pSecStart.Count.
    /// </summary>
    public const int MAX_SECTOR_DEF_COUNT = MAX_SECTOR_COUNT - 1;

    public const int MAX_SECTOR_COUNT = 11;             // セクター数上限値=11ヶ所

    public const string CONS_CHECKBOX_TRUE = "true";    // チェックボックスの初期化用文字列True
    public const string CONS_CHECKBOX_FALSE = "false";  // チェックボックスの初期化用文字列False

    // コースラインの解析データ取得用
    public static void AnalysisLapData(CourseComposite course, GprmcCollection gprmcRows)
    {
        //CourseLine解析
        if (course.CourseLine == null)
        {
            // The start and finish lines are required before any row is read. Sectors are optional
            // and may be null.
            throw new ArgumentException("CourseLine is null.");
        }

        if (course.CourseLine.StartLine == null)
        {
            throw new ArgumentException("StartLine is null.");
        }

        if (course.CourseLine.FinishLine == null)
        {
            throw new ArgumentException("FinishLine is null.");
        }

        // rideIn is true from a start crossing until the finish crossing that ends the lap. While
        // it is false, only the start line can change state.
        bool rideIn = false;                // 走行区間情報
        DPoint pCtrlStart = new();          // スタートライン左(終点データ）
        DPoint pCtrlEnd = new();            // スタートライン右(終点データ）
        // pStart and pEnd hold the finish line's endpoints. At each finish they are compared with
        // the start line.
        DPoint pStart = new();              // ゴールライン左(起点データ）
        DPoint pEnd = new();                // ゴールライン右(起点データ）

        // A.X=Longitude
        // A.Y=Latitude
        pCtrlStart = new(course.CourseLine.StartLine.A.Longitude.Degrees, course.CourseLine.StartLine.A.Latitude.Degrees);
        pCtrlEnd = new(course.CourseLine.StartLine.B.Longitude.Degrees, course.CourseLine.StartLine.B.Latitude.Degrees);
        pStart = new(course.CourseLine.FinishLine.A.Longitude.Degrees, course.CourseLine.FinishLine.A.Latitude.Degrees);
        pEnd = new(course.CourseLine.FinishLine.B.Longitude.Degrees, course.CourseLine.FinishLine.B.Latitude.Degrees);

        // セクター開始位置を格納する変数
        List<DPoint> pSecStart = [];
        List<DPoint> pSecEnd = [];

        // A null sector set leaves both lists empty, so sector tests are skipped and the finish
        // split lands in slot 0.
        if (course.CourseSector != null)
        {
            for (int fCounter = 0; fCounter < course.CourseSector.Lines.Count; fCounter++)
            {
                var line = course.CourseSector.Lines[fCounter];

                DPoint pSecStartT = new DPoint(line.A.Longitude.Degrees, line.A.Latitude.Degrees);    //セクター開始、左用
                DPoint pSecEndT = new DPoint(line.B.Longitude.Degrees, line.B.Latitude.Degrees);      //セクター開始、右用

                // pSecStart[i] and pSecEnd[i] stay paired by index, and i also chooses the
                // sector's slot in bufArr.
                pSecStart.Add(pSecStartT);
                pSecEnd.Add(pSecEndT);
            }
        }

        //ラップタイム算出
        List<string> sectTime = [];
        List<string[]> sectransInfo = [];
        int dummyRowCounter = 0;
        // "0" means no start time has been captured yet; at a finish, the row's clock time is used
        // in its place.
        string outTime = "0";
        // condTimer holds the lap's start crossing time. crossTimer holds the latest start, sector
        // or finish crossing. Both are HHMMSS.fff numbers.
        double condTimer = 0;
        double crossTimer = 0;
        // This is the highest speed since the lap began, stored as invariant text and parsed back
        // on each use. Its value "0" also gates the sector and finish tests.
        string maxSpeed = "0";
        // gpsCnt and startLoc hold the row index of the lap's start step. The sample counts in
        // bufArr are measured from them.
        int gpsCnt = 0;
        // Each step adds Speed / (3600 × gpsRate). The 1.852 factor is applied only when a
        // distance is written out.
        double courseDistance = 0;
        double courseTotalDistance = 0;

        int disable = 0;
        int startLoc = 0;
        List<string[]> tmpCellData = [];

        // Samples per second: a crossing at fraction f of a step lies f / gpsRate seconds after
        // the earlier row.
        int gpsRate = gprmcRows.Rate;

        // The 44 slots form four blocks of 11: split time at i, samples since gpsCnt at i+11,
        // distance at i+22, and samples since startLoc at i+33.
        const int cslen = MAX_SECTOR_COUNT * 4;
        string[] bufArr = new string[cslen];

        // Each pass examines the step from row fCounter to fCounter+1. With fewer than two rows
        // the loop never runs.
        for (var fCounter = 0; fCounter + 1 < gprmcRows.Count; fCounter++)
        {
            GprmcRow lastGprmcRow = gprmcRows[fCounter];
            GprmcRow currentGprmcRow = gprmcRows[fCounter + 1];

            GlobalCoordinates lastGlobalCoordinates = lastGprmcRow.Position;
            GlobalCoordinates currentGlobalCoordinates = currentGprmcRow.Position;

            //交差前の最後の点pi
            DPoint lastDPoint = new DPoint(lastGlobalCoordinates.Longitude.Degrees, lastGlobalCoordinates.Latitude.Degrees);
            //交差ラインを超えたデータの最初の点pi+1
            DPoint currentDPoint = new DPoint(currentGlobalCoordinates.Longitude.Degrees, currentGlobalCoordinates.Latitude.Degrees);

            if (rideIn == false)
            {
                // スタート
                if (GPSDrawData.isLineCrossCheck(pCtrlStart, pCtrlEnd, lastDPoint, currentDPoint))
                {
                    //ライン通過時間
                    double passedtimer = getControlLineCrossTime(
                        pCtrlStart,
                        pCtrlEnd,
                        lastGprmcRow,
                        currentGprmcRow,
                        gpsRate);

                    //通過ライン～点迄の距離割合を計算
                    double dist = getControlLineCrossDistance(
                        pCtrlStart,
                        pCtrlEnd,
                        lastGprmcRow,
                        currentGprmcRow);

                    //計算距離
                    courseDistance = lastGprmcRow.Speed / (3600 * gpsRate) - lastGprmcRow.Speed / (3600 * gpsRate) * dist;
                    // courseDistance is the part of this step after the start line. With Speed 36,
                    // gpsRate 10 and dist 0.25 it is 36/36000 × 0.75 = 0.00075.
                    courseTotalDistance = courseDistance;

                    // Resetting to "0" stops the sector and finish tests from firing on the step
                    // that crossed the start. The update at the end of the loop raises it again
                    // once a positive speed is seen.
                    maxSpeed = "0";
                    // The HHMMSS.fff text lets its first six characters fill the HH:mm:ss Time
                    // cell.
                    outTime = passedtimer.ToString("000000.000", Culture);
                    condTimer = passedtimer;
                    crossTimer = passedtimer;

                    rideIn = true;
                    startLoc = fCounter;
                    gpsCnt = fCounter;
                }
                else
                {
                    // Sector crossings before any start are recorded only as 1-based sector
                    // numbers in sectTime.
                    for (var i = 0; i < pSecStart.Count; i++)
                    {
                        var m1 = pSecStart[i];
                        var m2 = pSecEnd[i];
                        if (GPSDrawData.isLineCrossCheck(m1, m2, lastDPoint, currentDPoint))
                        {
                            sectTime.Add((i + 1).ToString() ?? "");
                        }
                    }
                }
            }

            // Sector and finish tests run only during a lap, and only after a positive speed has
            // been recorded since the start.
            if (rideIn &&
                double.Parse(maxSpeed, Culture) > 0)//スタート
            {
                for (var i = 0; i < pSecStart.Count; i++)
                {
                    var m1 = pSecStart[i];
                    var m2 = pSecEnd[i];

                    bool b00 = GPSDrawData.isLineCrossCheck(
                        m1,
                        m2,
                        lastDPoint,
                        currentDPoint);
                    if (b00)
                    {
                        double passedtimer = getControlLineCrossTime(
                            m1,
                            m2,
                            lastGprmcRow,
                            currentGprmcRow,
                            gpsRate);
                        // The split is the time since the previous crossing. crossTimer then moves
                        // here, so the next split starts from this crossing.
                        string timeStringBuffer = getTimestring(crossTimer, passedtimer);

                        crossTimer = passedtimer;
                        bufArr[i] = timeStringBuffer;
                        // startLoc differs from gpsCnt only after a lap opened at a shared
                        // start/finish line, because only startLoc is moved there.
                        bufArr[i + MAX_SECTOR_COUNT] = (fCounter - gpsCnt).ToString() ?? "";

                        double dist = getControlLineCrossDistance(m1, m2, lastGprmcRow, currentGprmcRow);
                        // This is the lap distance so far plus the fraction dist of this step,
                        // times 1.852, rounded half away from zero to two decimals.
                        bufArr[i + 22] = Math.Round(
                            courseTotalDistance * 1.852 +
                            lastGprmcRow.Speed * 1.852 / (3600 * gpsRate) * dist
                            , 2, MidpointRounding.AwayFromZero).ToString("0.00", Culture);
                        bufArr[i + 33] = (fCounter - startLoc).ToString() ?? "";
                    }
                }

                if (GPSDrawData.isLineCrossCheck(
                    pStart,
                    pEnd,
                    lastDPoint,
                    currentDPoint))
                {
                    // The lap number is the count of rows already stored, so the first lap is
                    // 0000.
                    dummyRowCounter = tmpCellData.Count;
                    string[] curRow = new string[MAX_SECTOR_COUNT];

                    // The first two cells start as "false" and the third holds a placeholder name.
                    // The remaining cells are placed by RPT_CsvInfo positions.
                    curRow[0] = curRow[1] = CONS_CHECKBOX_FALSE;
                    curRow[2] = "Temporary DUMMY NAME";
                    curRow[(int)RPT_CsvInfo.LapNum] = dummyRowCounter.ToString("0000");

                    curRow[(int)RPT_CsvInfo.Date] = lastGprmcRow.Date.ToLocalTime().ToString("yyyy/MM/dd", CultureInfo.InvariantCulture);
                    if (outTime == "0")
                    {
                        outTime = lastGprmcRow.Date.ToLocalTime().ToString("HHmmss\\.ffff", CultureInfo.InvariantCulture);
                    }
                    // The Time cell is filled only from strings of at least six characters, split
                    // from the leading HHMMSS digits.
                    if (outTime.Length >= 6) //6=HHmmss
                    {
                        curRow[(int)RPT_CsvInfo.Time] = outTime.Substring(0, 2) + ":" + outTime.Substring(2, 2) + ":" + outTime.Substring(4, 2);
                    }

                    //ラップタイム
                    double passedtimer = getControlLineCrossTime(
                        pStart,
                        pEnd,
                        lastGprmcRow,
                        currentGprmcRow,
                        gpsRate);
                    // Lap time is the finish crossing minus condTimer, the lap's start crossing.
                    curRow[(int)RPT_CsvInfo.LapTime] = getTimestring(
                        condTimer,
                        passedtimer);

                    // This cell takes the highest speed recorded since the lap start, times 1.852,
                    // rounded to two decimals.
                    curRow[(int)RPT_CsvInfo.LapDist] = Math.Round(double.Parse(maxSpeed, Culture) * 1.852, 2, MidpointRounding.AwayFromZero).ToString("0.00", Culture);
                    //通過ライン～点迄の距離割合を計算
                    double dist = getControlLineCrossDistance(
                        pStart,
                        pEnd,
                        lastGprmcRow,
                        currentGprmcRow);
                    curRow[(int)RPT_CsvInfo.Course] = Math.Round(
                        courseDistance * 1.852 +
                        lastGprmcRow.Speed * 1.852 / (3600 * gpsRate) * dist
                        , 2, MidpointRounding.AwayFromZero).ToString("0.00", Culture);

                    // The row indexes of the lap's start and finish steps are stored so the lap
                    // can be found in gprmcRows.
                    curRow[(int)RPT_CsvInfo.dummyRowCounter] = startLoc.ToString(Culture);
                    curRow[(int)RPT_CsvInfo.fCounter] = fCounter.ToString(Culture);

                    tmpCellData.Add(curRow);

                    //ゴールしたデータ書き込み
                    double goalTimer = getControlLineCrossTime(
                        pStart,
                        pEnd,
                        lastGprmcRow,
                        currentGprmcRow,
                        gpsRate);

                    string timeStringBuffer = getTimestring(
                        crossTimer,
                        goalTimer);

                    crossTimer = goalTimer;
                    // The finish split goes in the slot right after the last sector, using the
                    // same four-block layout.
                    bufArr[pSecStart.Count] = timeStringBuffer;
                    bufArr[pSecStart.Count + MAX_SECTOR_COUNT] = (fCounter - gpsCnt).ToString() ?? "";

                    double dist2 = getControlLineCrossDistance(
                        pStart,
                        pEnd,
                        lastGprmcRow,
                        currentGprmcRow);

                    bufArr[pSecStart.Count + 22] = Math.Round(
                        courseTotalDistance * 1.852 +
                        lastGprmcRow.Speed * 1.852 / (3600 * gpsRate) * dist2
                        , 2, MidpointRounding.AwayFromZero).ToString("0.00", Culture);
                    bufArr[pSecStart.Count + 33] = (fCounter - startLoc).ToString() ?? "";

                    // A copy is stored and a fresh buffer started, so slots the next lap leaves
                    // unset stay null instead of holding this lap's values.
                    string[] bufArr1 = [.. bufArr];
                    sectransInfo.Add(bufArr1);
                    bufArr = new string[cslen];

                    // A shared start/finish line reopens a lap at once, with the same distance,
                    // speed and timer resets as a start crossing. Otherwise rideIn drops.
                    if (pCtrlStart.isEquals(pStart) &&
                        pCtrlEnd.isEquals(pEnd)
                    )
                    {
                        // コントロールラインとスタートラインがおなじとき
                        courseDistance =
                             lastGprmcRow.Speed / (
                             3600 * gpsRate) -
                             lastGprmcRow.Speed / (
                             3600 * gpsRate) * dist;
                        courseTotalDistance = courseDistance;
                        maxSpeed = "0";
                        outTime = lastGprmcRow.Date.ToLocalTime().ToString("HHmmss\\.ffff", CultureInfo.InvariantCulture);
                        condTimer = passedtimer; //ラップタイム
                        startLoc = fCounter;     //スタート行番号
                    }
                    else
                    {
                        // セクターフラグを落とす
                        rideIn = false;
                    }
                }
            }
            // Every step, whether or not a lap is running, adds to both totals and may raise
            // maxSpeed.
            courseTotalDistance += lastGprmcRow.Speed / (3600 * gpsRate);
            courseDistance += lastGprmcRow.Speed / (3600 * gpsRate);
            if (double.Parse(maxSpeed, Culture) < lastGprmcRow.Speed)
            {
                maxSpeed = lastGprmcRow.Speed.ToString(Culture);
            }
        }

        var tmpCellData2 = new ArrayList();
        for (var i = 0; i < tmpCellData.Count; i++)
        {
            var row = tmpCellData[i];
            tmpCellData2.Add(new string[] {
                row[0], row[1]
            });
        }
    }

    public ArrayList gpsTrajectoryNew = new();

    private static String getTimestring(double dStartTime, double retDouble)
    {
        // Both inputs are HHMMSS.fff numbers. Multiplying by 1000 and formatting to nine digits
        // gives HHmmssfff, so 123456.15 becomes "123456150".
        DateTime ret_time1 = convertDateTime((dStartTime * 1000).ToString("000000000", Culture), "HHmmssfff");
        DateTime ret_time2 = convertDateTime((retDouble * 1000).ToString("000000000", Culture), "HHmmssfff");

        TimeSpan timeSpan1 = new TimeSpan(0, ret_time1.Hour, ret_time1.Minute, ret_time1.Second, ret_time1.Millisecond);

        // Subtracting the start time of day leaves the elapsed time. For example, 123456.150 to
        // 123558.400 gives 0:01:02.250, printed as "1:02.250".
        DateTime resultTime = ret_time2 - timeSpan1;
        return convertOutputTime(resultTime);
    }

    /// <summary>
    /// コントロールライン通過時間割合を返す
    /// </summary>
    /// <param name="pCtrlStartD">通過ラインスタート位置</param>
    /// <param name="pCtrlEndD">通過ライン終了位置</param>
    /// <param name="prePoints">通過ライン交差前の座標</param>
    /// <param name="points">通過ライン交差後の座標</param>
    /// <param name="gpsRate">GPS速度</param>
    /// <returns>通過ライン通過時刻</returns>
    private static double getControlLineCrossTime(
        DPoint pCtrlStartD,
        DPoint pCtrlEndD,
        GprmcRow prePoints,
        GprmcRow points,
        int gpsRate)
    {
        // d1 is the fraction of the step before the line. Fraction 0.5 at gpsRate 10 adds 0.5 ×
        // 0.1 = 0.05 s to the earlier row's time.
        decimal d1 = (decimal)getControlLineCrossDistance(pCtrlStartD, pCtrlEndD, prePoints, points);
        decimal dstt = decimal.One / gpsRate;
        TimeSpan timeSpan = TimeSpan.FromSeconds((double)(d1 * dstt));
        // The local time of day is formatted as hhmmss.ffff, parsed as a number and truncated to
        // three decimals. For example, 12:34:56.1000 plus 0.05 s gives 123456.15.
        return ToRoundDown(double.Parse((prePoints.Date + timeSpan).LocalDateTime.TimeOfDay.ToString("hhmmss\\.ffff", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture), 3);
    }

    private static DateTime convertDateTime(string time, string format)
    {
        // At most one minute is carried out of seconds above 59, and one hour out of minutes above
        // 59, so "006075000" becomes "010115000". Hours above 23 are not carried, so ParseExact
        // rejects them.
        int iMin = 0;
        int iHour = 0;
        int iSec = int.Parse(time[4..6], Culture);
        if (iSec > 59)
        {
            iSec -= 60;
            iMin++;
        }
        iMin += int.Parse(time[2..4], Culture);
        if (iMin > 59)
        {
            iMin -= 60;
            iHour++;
        }
        iHour += int.Parse(time[0..2], Culture);

        string convertedTimeString = string.Format(Culture, "{0:00}", iHour) + string.Format(Culture, "{0:00}", iMin) + string.Format(Culture, "{0:00}", iSec) + time[6..];

        return DateTime.ParseExact(convertedTimeString, format, Culture, DateTimeStyles.None);
    }

    /// <summary>
    /// 通過ラインとGPSライン座標の交差距割合を返す
    /// </summary>
    /// <param name="pCtrlStart">通過ラインスタート位置</param>
    /// <param name="pCtrlEnd">通過ライン終了位置</param>
    /// <param name="prePoints">通過ライン交差前の座標</param>
    /// <param name="points">通過ライン交差後の座標</param>
    /// <returns></returns>
    public static double getControlLineCrossDistance(
        DPoint pCtrlStart,
        DPoint pCtrlEnd,
        GprmcRow prePoints,
        GprmcRow points)
    {
        GlobalCoordinates lastPosition = prePoints.Position;
        GlobalCoordinates nowPosition = points.Position;

        // This solves the control line P + t1·r against the step Q + t2·s in the
        // longitude/latitude plane. vxy is the cross product of the two direction vectors.
        double cPx1 = pCtrlStart.X;
        double cPy1 = pCtrlStart.Y;
        double pCPvx = pCtrlEnd.X - cPx1;
        double pCPvy = pCtrlEnd.Y - cPy1;
        double plLong = lastPosition.Longitude.Degrees;
        double plLat = lastPosition.Latitude.Degrees;
        double pllPvx = nowPosition.Longitude.Degrees - plLong;
        double pllPvy = nowPosition.Latitude.Degrees - plLat;
        double vxy = pllPvx * pCPvy - pCPvx * pllPvy;
        double CPxy = plLong - cPx1;
        double CPyx = plLat - cPy1;

        double t1 = (pllPvx * CPyx - pllPvy * CPxy) / vxy;
        double t2 = (pCPvx * CPyx - pCPvy * CPxy) / vxy;

        // The method returns 0 when the intersection lies outside either segment, including
        // parallel lines whose parameters become infinite.
        if (t1 < 0 || t1 > 1 || t2 < 0 || t2 > 1)
        {
            return 0;
        }

        // The intersection point is found by walking t1 along the control line.
        double outx = cPx1 + pCPvx * t1;
        double outy = cPy1 + pCPvy * t1;

        // The result is the plane distance from the earlier fix to the intersection over the step
        // length, both in degrees. A crossing a quarter of the way along gives 0.25.
        double x = Math.Abs(lastPosition.Longitude.Degrees - nowPosition.Longitude.Degrees);
        double y = Math.Abs(lastPosition.Latitude.Degrees - nowPosition.Latitude.Degrees);
        double d = Math.Sqrt(Math.Pow(x, 2) + Math.Pow(y, 2));

        double rx = Math.Abs(lastPosition.Longitude.Degrees - outx);
        double ry = Math.Abs(lastPosition.Latitude.Degrees - outy);
        double rd = Math.Sqrt(Math.Pow(rx, 2) + Math.Pow(ry, 2));

        decimal ret = (decimal)(rd / d);
        return double.Parse(ret.ToString(Culture), Culture);
    }

    public static double ToRoundDown(double dValue, int iDigits)
    {
        // Truncates toward zero: 123456.1579 with 3 digits gives 123456.157, and -1.2345 gives
        // -1.234.
        double dCoef = Math.Pow(10, iDigits);

        return dValue > 0 ? Math.Floor(dValue * dCoef) / dCoef :
                            Math.Ceiling(dValue * dCoef) / dCoef;
    }
    #region GPS解析データ取得用メソッド
    public ArrayList lapDataList = new();
    public ArrayList sectorDataList = new();
    public ArrayList invalidSector = new();

    /// <summary>
    /// GPSログの1行(Gprmc)を分析して表示用の座標形式に変換する.
    /// </summary>
    /// <param name="points">Gprmc電文リスト</param>
    /// <param name="isWestLongitude"></param>
    /// <param name="isSsouthLatitude"></param>
    /// <returns></returns>
    public static DPoint convNMEAtoLatLong(string[] points, ref bool isWestLongitude, ref bool isSsouthLatitude)
    {
        // Fields 3 to 6 follow the RMC layout: latitude ddmm.mmmm, N/S, longitude dddmm.mmmm, E/W.
        // Each value needs a dot, or reading part [1] throws.
        string[] longitude = points[5].Split('.');
        string[] latitude = points[3].Split('.');
        // Degrees are the integer digits before the last two, and minutes are the last two plus
        // the fraction. "3539.1234" gives 35 + 39/60 + 0.1234/60 ≈ 35.652057.
        double lo1 = double.Parse((longitude[0][..(longitude[0].Length - 2)]), Culture);
        double lo2 = double.Parse((longitude[0][(longitude[0].Length - 2)..]), Culture) / 60;
        double lo3 = double.Parse("0." + longitude[1], Culture) / 60;
        double la2; double la3; double lon; double lat;
        double la1 = double.Parse((latitude[0][..(latitude[0].Length - 2)]), Culture);

        la2 = double.Parse((latitude[0][(latitude[0].Length - 2)..]), Culture) / 60;
        la3 = double.Parse("0." + latitude[1], Culture) / 60;
        lon = lo1 + lo2 + lo3;
        lat = la1 + la2 + la3;

        // Both flags are cleared on every call and set only for an S or W letter.
        isSsouthLatitude = false;
        isWestLongitude = false;

        if (points[4] == "S")
        {
            // South latitudes become 90 − lat and west longitudes 180 − lon; the ref flags tell
            // the caller which transform was applied.
            lat = 90 - lat;
            isSsouthLatitude = true;
        }
        if (points[6] == "W")
        {
            lon = 180 - lon;
            isWestLongitude = true;
        }

        return new DPoint(lon, lat);
    }
    #endregion //GPS解析データ取得用メソッド

    /// <summary>
    /// ラップタイムを閲覧用に変換
    /// （例）hhmmddでstrにはmmssddが渡ってくるので00:mm:ss.dd形式で返す
    /// </summary>
    /// <param name="dt"></param>
    /// <returns></returns>
    private static String convertOutputTime(DateTime dt)
    {
        // Hours appear only when non-zero, and minutes have no leading zero, so 62.25 s prints as
        // "1:02.250".
        return (dt.Hour > 0) ? dt.ToString("H':'m':'ss'.'fff", Culture) : dt.ToString("m':'ss'.'fff", Culture);
    }
}
