/*
 * Splits a GPS track into laps and sector splits. Each pair of consecutive fixes is treated as a
 * line segment and tested against a course's start, finish and sector lines. The three
 * AnalysisLapData overloads share one state machine: wait for the start line; then, once a fix
 * with nonzero speed has been seen, check sector lines and the finish line; then either restart at
 * once when start and finish are the same line, or wait for the start line again.
 * getControlLineCrossDistance finds how far along a segment a line is hit. getControlLineCrossTime
 * turns that into an hhmmss.fff number, and getTimestring with convertDateTime turns two such
 * numbers into an elapsed-time string. Results accumulate in the public lists, and static helpers
 * convert NMEA coordinates, build a short line across the track and find the fix reached after a
 * given distance.
 */
namespace BrivoVio.Library.Gps.VideoLink2.Common;
using BrivoVio.Library.Course;
using BrivoVio.Library.Gps.VideoLink2.Data;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

/// <summary>
/// Instances carry results between calls. lapDataList is cleared at the start of the two
/// list-filling overloads, but sectorDataList and invalidSector are only ever appended to here, so
/// repeated analyses on one instance add to earlier rows. gpsTrajectoryNew is cleared by every
/// overload and is not filled anywhere in this class.
/// </summary>
class GPSAnalyze
{
    // 1節タイムに最大計算回数
    public const int MAX_SECTOR_DEF_COUNT = 10;
    // GPSデータファイルの1列目の最大数
    public const int MAX_SECTOR_COUNT = 11;
    /// <summary>
    /// String values for the two leading checkbox fields of a lap row; a new lap row starts with
    /// both set to false.
    /// </summary>
    public const string CONS_CHECKBOX_TRUE = @"true";
    public const string CONS_CHECKBOX_FALSE = @"false";

    // 回る方向を戻し時に傍で判定した回数記録表
    public List<string[]> gpsTrajectoryNew = new List<string[]>();
    // 周回記録表
    public List<string[]> lapDataList = new List<string[]>();
    /// <summary>
    /// One 44-entry row per finish crossing, laid out as four blocks of MAX_SECTOR_COUNT (11):
    /// split times at 0..10, segment counts at 11..21, distances in km at 22..32 and segment counts
    /// since maxSpeedIndex at 33..43. Sector j uses column j and the finish uses column n for n
    /// sector lines, so n + 33 must stay at or below 43, which fits at most 10 sector lines.
    /// </summary>
    public List<string[]> sectorDataList = new List<string[]>();
    /// <summary>
    /// 1-based sector numbers, as strings, for sector lines crossed while waiting for the start
    /// line; a sector crossed on several segments is added once per crossing.
    /// </summary>
    public List<string> invalidSector = new List<string>();

    /// <summary>
    /// Invariant culture used by the private time helpers so that "." stays the decimal separator
    /// when parsing and formatting.
    /// </summary>
    static CultureInfo Culture { get; } = CultureInfo.InvariantCulture;

    /// <summary>
    /// Runs the lap state machine over gprmcRows alone, appending one 11-field row to lapDataList
    /// and one 44-entry row to sectorDataList for each finish crossing. A missing course line,
    /// start line or finish line returns before any list is touched. Step i uses fixes i and i+1,
    /// so n rows give n-1 segments and fewer than two rows give no laps.
    /// </summary>
    public void AnalysisLapData(CourseComposite course, GprmcCollection gprmcRows)
    {
        //--------------変数宣言------------------

        if (course.CourseLine == null)
        {
            return;
        }
        if (course.CourseLine.StartLine == null)
        {
            return;
        }
        if (course.CourseLine.FinishLine == null)
        {
            return;
        }

        var courseSectorConfig = course.CourseSector;
        // Sector lines are flattened to longitude/latitude pairs and rebuilt as DPoints with
        // longitude as X and latitude as Y; a null CourseSector leaves the sector list empty, so
        // only the start and finish lines are tested.
        var courseSector = courseSectorConfig?.Lines.Select(x => new
        {
            gpsPointStartX = x.A.Longitude.Degrees,
            gpsPointStartY = x.A.Latitude.Degrees,
            gpsPointEndX = x.B.Longitude.Degrees,
            gpsPointEndY = x.B.Latitude.Degrees,
        }).ToList();
        var sectorConfig = new { sectorLineInfo = courseSector };
        gpsTrajectoryNew.Clear();
        bool isLap = false;
        // GPS base座標
        DPoint moveStartD = new DPoint();
        DPoint moveEndD = new DPoint();
        // GPS fincish座標
        DPoint finishStartD = new DPoint();
        DPoint finishEndD = new DPoint();
        // スタートラインを交点して計算する
        moveStartD = DPoint.FromGlobalCoordinates(course.CourseLine.StartLine.A);
        // Start and finish endpoints are converted once before the loop; after each finish
        // crossing they are compared to decide whether the finish also starts the next lap.
        moveEndD = DPoint.FromGlobalCoordinates(course.CourseLine.StartLine.B);
        finishStartD = DPoint.FromGlobalCoordinates(course.CourseLine.FinishLine.A);
        finishEndD = DPoint.FromGlobalCoordinates(course.CourseLine.FinishLine.B);

        List<DPoint> _sectorStart = new List<DPoint>();
        List<DPoint> _sectorEnd = new List<DPoint>();

        if (sectorConfig.sectorLineInfo != null)
        {
            for (int i = 0; i < sectorConfig.sectorLineInfo.Count; i++)
            {
                var points = sectorConfig.sectorLineInfo[i];
                DPoint _start = new DPoint(points.gpsPointStartX, points.gpsPointStartY);
                DPoint _end = new DPoint(points.gpsPointEndX, points.gpsPointEndY);

                _sectorStart.Add(_start);
                _sectorEnd.Add(_end);
            }
        }

        // ctrlLapCnt and maxSpeedIndex take the segment index where a lap began; maxSpeedIndex is
        // set only at line crossings, never when maxSpeed changes. startTime (whole lap) and
        // startTimeTemp (previous split) hold clock times as hhmmss.fff doubles, e.g. 123456.789
        // for 12:34:56.789.
        var ctrlLapCnt = 0;
        string tmpTime = "0";
        double startTime = 0;
        double startTimeTemp = 0.0;
        // maxSpeed is kept as a string and parsed on every step, so it must always hold an
        // invariant-culture number.
        string maxSpeed = "0";
        //GPSの2回目の計算を始めた位置を計算
        int maxSpeedIndex = 0;
        double inSectorTime = 0;
        double inSectorTime_temp = 0;
        // GPS周波数
        int gpsRate = 0;
        // 空の配列
        var displayData = new string[44];

        lapDataList.Clear();
        // gpsRate is fixes per second. One fix spans 1/gpsRate seconds, so Speed/(3600*gpsRate) is
        // the distance covered by one fix, in Speed's unit per hour; the 1.852 factor below turns
        // that into kilometres.
        gpsRate = gprmcRows.Rate;
        //周回時間の計算
        for (int i = 0; i + 1 < gprmcRows.Count; i++)
        {
            GprmcRow points = gprmcRows[i];
            GprmcRow nextPoints = gprmcRows[i + 1];
            GprmcRow line1 = gprmcRows[i];
            GprmcRow line2 = gprmcRows[i + 1];

            DPoint moveStartP = DPoint.FromGlobalCoordinates(line1.Position);
            DPoint moveEndP = DPoint.FromGlobalCoordinates(line2.Position);

            // 帰るルートは自動的に2回目の判定を始めた
            if (!isLap)
            {
                // While waiting, a segment that crosses the start line gives the crossing time and
                // the crossing fraction f from the same segment.
                if (GPSDrawData.isLineCrossCheck(moveStartD, moveEndD, moveStartP, moveEndP))
                {
                    double lineCrossTime = getControlLineCrossTime(moveStartD, moveEndD, points, gprmcRows.Rate, line1, line2);
                    double lineCrossDistance = getControlLineCrossDistance(moveStartD, moveEndD, line1, line2);

                    // The lap's distance starts at d*(1-f), where d is this fix's distance. With d
                    // = 0.01 and f = 0.25 it starts at 0.0075; the addition at the bottom of the
                    // loop then adds d for this same fix as well.
                    inSectorTime_temp = line1.Speed / (3600 * gpsRate) - line1.Speed / (3600 * gpsRate) * lineCrossDistance;
                    inSectorTime = inSectorTime_temp;
                    // Resetting maxSpeed to 0 keeps the sector and finish checks below from
                    // running on this same segment. They start on a later segment, once a fix with
                    // Speed above 0 has raised maxSpeed.
                    maxSpeed = "0";
                    // tmpTime keeps the crossing time as text, e.g. "123456.789", which is later
                    // sliced into "12:34:56" for the lap row.
                    tmpTime = lineCrossTime.ToString(@"000000.000", CultureInfo.InvariantCulture);
                    startTimeTemp = lineCrossTime;
                    startTime = lineCrossTime;
                    isLap = true;
                    ctrlLapCnt = i;
                    maxSpeedIndex = i;
                }
                else
                {
                    // A sector line crossed before the start line is only recorded in
                    // invalidSector and produces no split.
                    for (var j = 0; j < _sectorStart.Count; j++)
                    {
                        var _start = _sectorStart[j];
                        var _end = _sectorEnd[j];

                        if (GPSDrawData.isLineCrossCheck(_start, _end, moveStartP, moveEndP))
                        {
                            invalidSector.Add((j + 1).ToString() ?? "");
                        }
                    }
                }
            }


            //2回目の判定から次の周回間の区間も判定していく
            if (isLap && Double.Parse(maxSpeed, CultureInfo.InvariantCulture) > 0)
            {
                // Inside a lap, each sector line hit by the segment writes a split measured from
                // startTimeTemp, which then moves to this crossing so the next split starts here.
                // A sector crossed twice in one lap overwrites its column.
                for (var j = 0; j < _sectorStart.Count; j++)
                {
                    var _start = _sectorStart[j];
                    var _end = _sectorEnd[j];

                    if (GPSDrawData.isLineCrossCheck(_start, _end, moveStartP, moveEndP))
                    {
                        double sectorTime = getControlLineCrossTime(_start, _end, points, gpsRate, line1, line2);
                        string time_work = getTimestring(_start, _end, startTimeTemp, sectorTime);
                        startTimeTemp = sectorTime;
                        //１節タイム
                        displayData[j] = time_work;
                        displayData[j + MAX_SECTOR_COUNT] = (i - ctrlLapCnt).ToString() ?? "";
                        double controlDistance = getControlLineCrossDistance(_start, _end, line1, line2);
                        // Distance at the sector is inSectorTime plus the crossing fraction of
                        // this fix's distance, both scaled by 1.852 and rounded half away from
                        // zero to two places.
                        displayData[j + 22 + 0] = (Math.Round(inSectorTime * 1.852 + line1.Speed * 1.852 / (3600 * gpsRate) * controlDistance, 2, MidpointRounding.AwayFromZero)).ToString(@"0.00", CultureInfo.InvariantCulture);
                        //１節のGPS数
                        displayData[j + 33 + 0] = (i - maxSpeedIndex).ToString() ?? "";
                    }
                }

                // A finish crossing closes the lap row. Fields 0-1 are checkbox flags, 2 a fixed
                // placeholder name, 3 the lap number from the list count before adding (0000,
                // 0001, …), 4 the fix date and 5 the start clock time. Fields 6-8 are the lap
                // time, the maximum speed and the distance, 9 the start segment index and 10 the
                // finish segment index.
                if (GPSDrawData.isLineCrossCheck(finishStartD, finishEndD, moveStartP, moveEndP))
                {
                    var recordNo = lapDataList.Count;
                    string[] lapWk = new string[MAX_SECTOR_COUNT];

                    lapWk[0] = lapWk[1] = CONS_CHECKBOX_FALSE;// チェックボックス初期化

                    lapWk[2] = @"filename";// ファイル名（GPSデータファイル名セット）
                    lapWk[3] = recordNo.ToString(@"0000", CultureInfo.InvariantCulture);// 連番（00001,00002,00003・・・）

                    lapWk[4] = points.Date.ToString(@"yyyy/MM/dd", CultureInfo.InvariantCulture);// 日付（GPSデータ内の日付）
                    // tmpTime is normally set at the start crossing; the fix's own time is the
                    // fallback, so field 5 is not built from the literal "0".
                    if (tmpTime == "0")
                    {
                        tmpTime = points.Date.ToString(@"HHmmss.fff", CultureInfo.InvariantCulture);
                    }
                    // "123456.789" becomes "12:34:56"; a string shorter than six characters leaves
                    // field 5 null.
                    if (tmpTime.Length >= 6)
                    {
                        lapWk[5] = tmpTime.Substring(0, 2) + ":" + tmpTime.Substring(2, 2) + ":" + tmpTime.Substring(4, 2); // 開始時刻（GPSデータ内の時刻）
                    }

                    double lineCrossTime = getControlLineCrossTime(finishStartD, finishEndD, points, gprmcRows.Rate, line1, line2);
                    lapWk[6] = getTimestring(finishStartD, finishEndD, startTime, lineCrossTime);// ラップタイム（GPSデータから計算）
                    // The highest Speed of the lap is scaled by 1.852 and rounded to two places,
                    // e.g. 54.321 becomes "100.60".
                    lapWk[7] = Math.Round(Double.Parse(maxSpeed, CultureInfo.InvariantCulture) * 1.852, 2, MidpointRounding.AwayFromZero).ToString(@"0.00", CultureInfo.InvariantCulture);// 最高時速（GPSデータから計算）

                    double controlDistance = getControlLineCrossDistance(finishStartD, finishEndD, line1, line2);
                    lapWk[8] = Math.Round(inSectorTime_temp * 1.852 + line1.Speed * 1.852 / (3600 * gpsRate) * controlDistance, 2, MidpointRounding.AwayFromZero).ToString(@"0.00", CultureInfo.InvariantCulture);

                    lapWk[9] = maxSpeedIndex.ToString(CultureInfo.InvariantCulture); // 最高時速取得時のGPSの配列番号
                    lapWk[10] = i.ToString(CultureInfo.InvariantCulture); // 周回時の配列番号

                    lapDataList.Add(lapWk);

                    // The finish split is timed from startTimeTemp, which is the last sector
                    // crossing or, when no sector was crossed, the lap start.
                    double finishLineCrossTime = getControlLineCrossTime(finishStartD, finishEndD, points, gprmcRows.Rate, line1, line2);
                    string time_work1 = getTimestring(finishStartD, finishEndD, startTimeTemp, finishLineCrossTime);
                    startTimeTemp = finishLineCrossTime;

                    // The finish split goes into the column just after the last sector line, so
                    // its position depends on how many sector lines the course has.
                    displayData[_sectorStart.Count] = time_work1;

                    displayData[_sectorStart.Count + MAX_SECTOR_COUNT] = (i - ctrlLapCnt).ToString() ?? "";

                    double finishControlDistance = getControlLineCrossDistance(finishStartD, finishEndD, line1, line2);
                    displayData[_sectorStart.Count + 22] = Math.Round(inSectorTime * 1.852 + line1.Speed * 1.852 / (3600 * gpsRate) * finishControlDistance, 2, MidpointRounding.AwayFromZero).ToString(@"0.00", CultureInfo.InvariantCulture);
                    displayData[_sectorStart.Count + 33] = (i - maxSpeedIndex).ToString() ?? "";
                    // The filled row is stored and a fresh array is created, so the next lap does
                    // not write into the stored one.
                    sectorDataList.Add(displayData);
                    // 配列【displayData】を初期化
                    displayData = new string[44];

                    //２回目処理
                    if (moveStartD.isEquals(finishStartD) && moveEndD.isEquals(finishEndD))
                    {
                        // When the start and finish lines are equal, this finish crossing also
                        // starts the next lap on the same segment, carrying over the distance past
                        // the line; startTimeTemp already holds the finish time. tmpTime takes the
                        // fix's time here, not the interpolated crossing. Otherwise isLap goes
                        // false and the next lap waits for the start line again.
                        inSectorTime_temp = line1.Speed / (3600 * gpsRate) - line1.Speed / (3600 * gpsRate) * controlDistance;
                        inSectorTime = inSectorTime_temp;
                        maxSpeed = "0";

                        tmpTime = points.Date.ToString(@"HHmmss.fff", CultureInfo.InvariantCulture);
                        startTime = lineCrossTime;
                        isLap = true;
                        maxSpeedIndex = i;
                    }
                    else
                    {
                        //2回目が始めた前にラップ処理書く
                        isLap = false;
                    }

                }
            }

            // Runs on every segment, including those before the start line, adding one fix's
            // distance at fix i's speed; the value built up before the start line is replaced at
            // the next start crossing.
            inSectorTime_temp = inSectorTime_temp + (line1.Speed / (3600 * gpsRate));
            inSectorTime = inSectorTime + (line1.Speed / (3600 * gpsRate));
            // maxSpeed tracks the highest Speed of fix i since the last reset; the comparison uses
            // fix i, so the segment's end fix is counted on the next step.
            if (Double.Parse(maxSpeed, CultureInfo.InvariantCulture) < line1.Speed)
            {
                maxSpeed = points.Speed.ToString(CultureInfo.InvariantCulture);
            }
        }

        var checkBox = new List<string[]>();
        for (int i = 0; i < lapDataList.Count; i++)
        {
            var lapWait = lapDataList[i];
            checkBox.Add(new string[] { lapWait[0], lapWait[1] });
        }
        checkBox.Clear();
        for (int i = 0; i < lapDataList.Count; i++)
        {
            checkBox.Add(new string[] { CONS_CHECKBOX_TRUE, CONS_CHECKBOX_FALSE }); // チェックボックスを初期化;
        }
    }

    /// <summary>
    /// Same state machine as the GprmcCollection-only overload. Positions and the speeds used in
    /// comparisons come from gprmcRows, while clock times, dates and the text stored in maxSpeed
    /// come from the NMEA field arrays in list at the same index. The loop runs to list.Count, so
    /// gprmcRows needs at least as many rows, index-aligned with list. Afterwards both result lists
    /// are written as comma-separated lines to two text files in the current directory, replacing
    /// earlier contents.
    /// </summary>
    public void AnalysisLapData(CourseComposite course, IReadOnlyList<string[]> list, GprmcCollection gprmcRows)
    {
        //--------------変数宣言------------------

        if (course.CourseLine == null)
        {
            return;
        }
        if (course.CourseLine.StartLine == null)
        {
            return;
        }
        if (course.CourseLine.FinishLine == null)
        {
            return;
        }

        var courseSectorConfig = course.CourseSector;
        var courseSector = courseSectorConfig?.Lines.Select(x => new
        {
            gpsPointStartX = x.A.Longitude.Degrees,
            gpsPointStartY = x.A.Latitude.Degrees,
            gpsPointEndX = x.B.Longitude.Degrees,
            gpsPointEndY = x.B.Latitude.Degrees,
        }).ToList();
        var sectorConfig = new { sectorLineInfo = courseSector };
        gpsTrajectoryNew.Clear();
        bool isLap = false;
        // GPS base座標
        DPoint moveStartD = new DPoint();
        DPoint moveEndD = new DPoint();
        // GPS fincish座標
        DPoint finishStartD = new DPoint();
        DPoint finishEndD = new DPoint();
        // スタートラインを交点して計算する
        moveStartD = DPoint.FromGlobalCoordinates(course.CourseLine.StartLine.A);
        moveEndD = DPoint.FromGlobalCoordinates(course.CourseLine.StartLine.B);
        finishStartD = DPoint.FromGlobalCoordinates(course.CourseLine.FinishLine.A);
        finishEndD = DPoint.FromGlobalCoordinates(course.CourseLine.FinishLine.B);

        List<DPoint> _sectorStart = new List<DPoint>();
        List<DPoint> _sectorEnd = new List<DPoint>();

        if (sectorConfig.sectorLineInfo != null)
        {
            for (int i = 0; i < sectorConfig.sectorLineInfo.Count; i++)
            {
                var points = sectorConfig.sectorLineInfo[i];
                DPoint _start = new DPoint(points.gpsPointStartX, points.gpsPointStartY);
                DPoint _end = new DPoint(points.gpsPointEndX, points.gpsPointEndY);

                _sectorStart.Add(_start);
                _sectorEnd.Add(_end);
            }
        }

        var ctrlLapCnt = 0;
        string tmpTime = "0";
        double startTime = 0.0;
        double startTimeTemp = 0.0;
        string maxSpeed = "0";
        //GPSの2回目の計算を始めた位置を計算
        int maxSpeedIndex = 0;
        double inSectorTime = 0;
        double inSectorTime_temp = 0;
        // GPS周波数
        int gpsRate = 0;
        // GPSデータファイルの行
        var gpsFRow = list;
        // 空の配列
        var displayData = new string[44];

        lapDataList.Clear();
        gpsRate = gprmcRows.Rate;
        //周回時間の計算
        for (int i = 0; i + 1 < gpsFRow.Count; i++)
        {
            // points and nextPoints are RMC field arrays: field 1 is the time hhmmss.sss, field 7
            // the speed and field 9 the date ddmmyy.
            var points = gpsFRow[i];
            var nextPoints = gpsFRow[i + 1];
            var line1 = gprmcRows[i];
            var line2 = gprmcRows[i + 1];

            DPoint moveStartP = DPoint.FromGlobalCoordinates(line1.Position);
            DPoint moveEndP = DPoint.FromGlobalCoordinates(line2.Position);

            // 帰るルートは自動的に2回目の判定を始めた
            if (!isLap)
            {
                if (GPSDrawData.isLineCrossCheck(moveStartD, moveEndD, moveStartP, moveEndP))
                {
                    // The string-field overload of getControlLineCrossTime takes its base time
                    // from points[1], which needs exactly three fractional digits.
                    double lineCrossTime = getControlLineCrossTime(moveStartD, moveEndD, points, nextPoints, gprmcRows.Rate, line1, line2);
                    double lineCrossDistance = getControlLineCrossDistance(moveStartD, moveEndD, line1, line2);

                    inSectorTime_temp = line1.Speed / (3600 * gpsRate) - line1.Speed / (3600 * gpsRate) * lineCrossDistance;
                    inSectorTime = inSectorTime_temp;
                    maxSpeed = "0";
                    tmpTime = lineCrossTime.ToString(@"000000.000", CultureInfo.InvariantCulture);
                    startTimeTemp = lineCrossTime;
                    startTime = lineCrossTime;
                    isLap = true;
                    ctrlLapCnt = i;
                    maxSpeedIndex = i;
                }
                else
                {
                    for (var j = 0; j < _sectorStart.Count; j++)
                    {
                        var _start = _sectorStart[j];
                        var _end = _sectorEnd[j];

                        if (GPSDrawData.isLineCrossCheck(_start, _end, moveStartP, moveEndP))
                        {
                            invalidSector.Add((j + 1).ToString() ?? "");
                        }
                    }
                }
            }


            //2回目の判定から次の周回間の区間も判定していく
            if (isLap && Double.Parse(maxSpeed, CultureInfo.InvariantCulture) > 0)
            {
                for (var j = 0; j < _sectorStart.Count; j++)
                {
                    var _start = _sectorStart[j];
                    var _end = _sectorEnd[j];

                    if (GPSDrawData.isLineCrossCheck(_start, _end, moveStartP, moveEndP))
                    {
                        double sectorTime = getControlLineCrossTime(_start, _end, points, nextPoints, gpsRate, line1, line2);
                        string time_work = getTimestring(_start, _end, startTimeTemp, sectorTime);
                        startTimeTemp = sectorTime;
                        //１節タイム
                        displayData[j] = time_work;
                        displayData[j + MAX_SECTOR_COUNT] = (i - ctrlLapCnt).ToString() ?? "";
                        double controlDistance = getControlLineCrossDistance(_start, _end, line1, line2);
                        displayData[j + 22 + 0] = (Math.Round(inSectorTime * 1.852 + line1.Speed * 1.852 / (3600 * gpsRate) * controlDistance, 2, MidpointRounding.AwayFromZero)).ToString(@"0.00", CultureInfo.InvariantCulture);
                        //１節のGPS数
                        displayData[j + 33 + 0] = (i - maxSpeedIndex).ToString() ?? "";
                    }
                }

                if (GPSDrawData.isLineCrossCheck(finishStartD, finishEndD, moveStartP, moveEndP))
                {
                    var recordNo = lapDataList.Count;
                    string[] lapWk = new string[MAX_SECTOR_COUNT];

                    lapWk[0] = lapWk[1] = CONS_CHECKBOX_FALSE;// チェックボックス初期化;

                    lapWk[2] = @"filename";// ファイル名（GPSデータファイル名セット）
                    lapWk[3] = recordNo.ToString(@"0000", CultureInfo.InvariantCulture);// 連番（00001,00002,00003・・・）

                    // A ddmmyy date field becomes "20yy/mm/dd"; a shorter field leaves field 4
                    // null.
                    if (points[9].Length >= 6)
                    {
                        lapWk[4] = @"20" + points[9].Substring(4, 2) + "/" + points[9].Substring(2, 2) + "/" + points[9].Substring(0, 2);// 日付（GPSデータ内の日付）
                    }
                    if (tmpTime == "0")
                    {
                        // The fallback clock time is the raw field 1 text, sliced below into
                        // "hh:mm:ss" from its first six digits.
                        tmpTime = points[1];
                    }
                    if (tmpTime.Length >= 6)
                    {
                        lapWk[5] = tmpTime.Substring(0, 2) + ":" + tmpTime.Substring(2, 2) + ":" + tmpTime.Substring(4, 2); // 開始時刻（GPSデータ内の時刻）
                    }

                    // The finish time uses the string-field interpolation, so it is based on
                    // points[1] rather than the GprmcRow date.
                    double lineCrossTime = getControlLineCrossTime(finishStartD, finishEndD, points, nextPoints, gprmcRows.Rate, line1, line2);
                    lapWk[6] = getTimestring(finishStartD, finishEndD, startTime, lineCrossTime);// ラップタイム（GPSデータから計算）
                    lapWk[7] = Math.Round(Double.Parse(maxSpeed, CultureInfo.InvariantCulture) * 1.852, 2, MidpointRounding.AwayFromZero).ToString(@"0.00", CultureInfo.InvariantCulture);// 最高時速（GPSデータから計算）

                    double controlDistance = getControlLineCrossDistance(finishStartD, finishEndD, line1, line2);
                    lapWk[8] = Math.Round(inSectorTime_temp * 1.852 + line1.Speed * 1.852 / (3600 * gpsRate) * controlDistance, 2, MidpointRounding.AwayFromZero).ToString(@"0.00", CultureInfo.InvariantCulture);

                    lapWk[9] = maxSpeedIndex.ToString(CultureInfo.InvariantCulture); // 最高時速取得時のGPSの配列番号
                    lapWk[10] = i.ToString(CultureInfo.InvariantCulture); // 周回時の配列番号

                    lapDataList.Add(lapWk);

                    double finishLineCrossTime = getControlLineCrossTime(finishStartD, finishEndD, points, nextPoints, gprmcRows.Rate, line1, line2);
                    string time_work1 = getTimestring(finishStartD, finishEndD, startTimeTemp, finishLineCrossTime);
                    startTimeTemp = finishLineCrossTime;

                    displayData[_sectorStart.Count] = time_work1;

                    displayData[_sectorStart.Count + MAX_SECTOR_COUNT] = (i - ctrlLapCnt).ToString() ?? "";

                    double finishControlDistance = getControlLineCrossDistance(finishStartD, finishEndD, line1, line2);
                    displayData[_sectorStart.Count + 22] = Math.Round(inSectorTime * 1.852 + line1.Speed * 1.852 / (3600 * gpsRate) * finishControlDistance, 2, MidpointRounding.AwayFromZero).ToString(@"0.00", CultureInfo.InvariantCulture);
                    displayData[_sectorStart.Count + 33] = (i - maxSpeedIndex).ToString() ?? "";
                    sectorDataList.Add(displayData);
                    // 配列【displayData】を初期化
                    displayData = new string[44];

                    //２回目処理
                    if (moveStartD.isEquals(finishStartD) && moveEndD.isEquals(finishEndD))
                    {
                        inSectorTime_temp = line1.Speed / (3600 * gpsRate) - line1.Speed / (3600 * gpsRate) * controlDistance;
                        inSectorTime = inSectorTime_temp;
                        maxSpeed = "0";

                        tmpTime = points[1];
                        startTime = lineCrossTime;
                        isLap = true;
                        maxSpeedIndex = i;
                    }
                    else
                    {
                        //2回目が始めた前にラップ処理書く
                        isLap = false;
                    }

                }
            }

            inSectorTime_temp = inSectorTime_temp + (line1.Speed / (3600 * gpsRate));
            inSectorTime = inSectorTime + (line1.Speed / (3600 * gpsRate));
            if (Double.Parse(maxSpeed, CultureInfo.InvariantCulture) < line1.Speed)
            {
                // maxSpeed takes field 7 verbatim, so that field must parse as an
                // invariant-culture number on the next step; the comparison itself uses
                // line1.Speed.
                maxSpeed = points[7];
            }
        }

        var checkBox = new List<string[]>();
        for (int i = 0; i < lapDataList.Count; i++)
        {
            var lapWait = lapDataList[i];
            checkBox.Add(new string[] { lapWait[0], lapWait[1] });
        }

        // Both files are rebuilt from the full lists, so sectorDataList rows left by earlier calls
        // on this instance are written as well.
        var sb = new StringBuilder();
        foreach (var item in lapDataList)
        {
            sb.AppendJoin(',', item);
            sb.AppendLine();
        }
        File.WriteAllText(@"wpf_testdata_diff.txt", sb.ToString());

        sb.Clear();
        foreach (var item in sectorDataList)
        {
            sb.AppendJoin(',', item);
            sb.AppendLine();
        }
        File.WriteAllText(@"wpf_sectordata_diff.txt", sb.ToString());
        checkBox.Clear();
        for (int i = 0; i < lapDataList.Count; i++)
        {
            checkBox.Add(new string[] { CONS_CHECKBOX_TRUE, CONS_CHECKBOX_FALSE }); // チェックボックスを初期化;
        }
    }

    //ラップ記録処理
    public (string[] lapData, int preLoop) AnalysisLapData(Course.CourseControlLine controlLine, CourseSector courseSector, GprmcCollection gprmcRows)
    {
        //--------------変数宣言------------------

        if (controlLine.StartLine == null)
        {
            // A missing start or finish line gives (null, -1), the same result as a track that
            // never reaches the finish.
            return (null, -1);
        }
        if (controlLine.FinishLine == null)
        {
            return (null, -1);
        }

        // Single-lap variant that returns the 44-entry split row of the first lap reaching the
        // finish, together with the segment index where that lap started. It does not add to
        // lapDataList, sectorDataList or invalidSector, and sector crossings before the start line
        // are ignored.
        var _sectorConfig = courseSector?.Lines.Select(x => new
        {
            gpsPointStartX = x.A.Longitude.Degrees,
            gpsPointStartY = x.A.Latitude.Degrees,
            gpsPointEndX = x.B.Longitude.Degrees,
            gpsPointEndY = x.B.Latitude.Degrees,
        }).ToList();

        var sectorConfig = new { sectorLineInfo = _sectorConfig };
        gpsTrajectoryNew.Clear();
        bool isLap = false;
        // GPS base座標
        DPoint moveStartD = new DPoint();
        DPoint moveEndD = new DPoint();
        // GPS fincish座標
        DPoint finishStartD = new DPoint();
        DPoint finishEndD = new DPoint();
        // スタートラインを交点して計算する
        moveStartD = DPoint.FromGlobalCoordinates(controlLine.StartLine.A);
        moveEndD = DPoint.FromGlobalCoordinates(controlLine.StartLine.B);
        finishStartD = DPoint.FromGlobalCoordinates(controlLine.FinishLine.A);
        finishEndD = DPoint.FromGlobalCoordinates(controlLine.FinishLine.B);

        List<DPoint> _sectorStart = new List<DPoint>();
        List<DPoint> _sectorEnd = new List<DPoint>();

        if (sectorConfig.sectorLineInfo != null)
        {
            for (int i = 0; i < sectorConfig.sectorLineInfo.Count; i++)
            {
                var points = sectorConfig.sectorLineInfo[i];
                DPoint _start = new DPoint(points.gpsPointStartX, points.gpsPointStartY);
                DPoint _end = new DPoint(points.gpsPointEndX, points.gpsPointEndY);

                _sectorStart.Add(_start);
                _sectorEnd.Add(_end);
            }
        }


        string tmpTime = "0";
        double startTimeTemp = 0.0;
        string maxSpeed = "0";
        int maxSpeedIndex = 0;
        double inSectorTime = 0;
        double inSectorTime_temp = 0;
        // GPS周波数
        int gpsRate = 0;
        // 空の配列
        var displayData = new string[44];

        gpsRate = gprmcRows.Rate;
        //周回時間の計算
        for (int i = 0; i + 1 < gprmcRows.Count; i++)
        {
            GprmcRow points = gprmcRows[i];
            GprmcRow nextPoints = gprmcRows[i + 1];
            GprmcRow line1 = gprmcRows[i];
            GprmcRow line2 = gprmcRows[i + 1];

            DPoint moveStartP = DPoint.FromGlobalCoordinates(line1.Position);
            DPoint moveEndP = DPoint.FromGlobalCoordinates(line2.Position);

            // 帰るルートは自動的に2回目の判定を始めた
            if (!isLap && GPSDrawData.isLineCrossCheck(moveStartD, moveEndD, moveStartP, moveEndP))
            {
                double lineCrossTime = getControlLineCrossTime(moveStartD, moveEndD, points, gprmcRows.Rate, line1, line2);
                double lineCrossDistance = getControlLineCrossDistance(moveStartD, moveEndD, line1, line2);

                inSectorTime_temp = line1.Speed / (3600 * gpsRate) - line1.Speed / (3600 * gpsRate) * lineCrossDistance;
                inSectorTime = inSectorTime_temp;
                // As in the other overloads, resetting maxSpeed defers the sector and finish tests
                // to a later segment with nonzero speed.
                maxSpeed = "0";
                tmpTime = lineCrossTime.ToString(@"000000.000", CultureInfo.InvariantCulture);
                startTimeTemp = lineCrossTime;
                isLap = true;
                maxSpeedIndex = i;
            }

            if (isLap && Double.Parse(maxSpeed, CultureInfo.InvariantCulture) > 0)
            {
                for (var j = 0; j < _sectorStart.Count; j++)
                {
                    var _start = _sectorStart[j];
                    var _end = _sectorEnd[j];

                    if (GPSDrawData.isLineCrossCheck(_start, _end, moveStartP, moveEndP))
                    {
                        double sectorTime = getControlLineCrossTime(_start, _end, points, gpsRate, line1, line2);
                        string time_work = getTimestring(_start, _end, startTimeTemp, sectorTime);
                        startTimeTemp = sectorTime;
                        //１節タイム
                        displayData[j] = time_work;
                        // Unlike the other overloads, both count blocks here are relative to
                        // maxSpeedIndex, the segment where this lap started.
                        displayData[j + MAX_SECTOR_COUNT] = (i - maxSpeedIndex).ToString() ?? "";
                        double controlDistance = getControlLineCrossDistance(_start, _end, line1, line2);
                        displayData[j + 22 + 0] = (Math.Round(inSectorTime * 1.852 + line1.Speed * 1.852 / (3600 * gpsRate) * controlDistance, 2, MidpointRounding.AwayFromZero)).ToString(@"0.00", CultureInfo.InvariantCulture);
                        //１節のGPS数
                        displayData[j + 33 + 0] = (i - maxSpeedIndex).ToString() ?? "";
                    }
                }

                if (GPSDrawData.isLineCrossCheck(finishStartD, finishEndD, moveStartP, moveEndP))
                {
                    var recordNo = lapDataList.Count;

                    if (tmpTime == "0")
                    {
                        tmpTime = points.Date.ToString(@"HHmmss.fff", CultureInfo.InvariantCulture);
                    }
                    double lineCrossTime = getControlLineCrossTime(moveStartD, moveEndD, points, gprmcRows.Rate, line1, line2);
                    lineCrossTime = getControlLineCrossTime(finishStartD, finishEndD, points, gprmcRows.Rate, line1, line2);
                    string time_work1 = getTimestring(finishStartD, finishEndD, startTimeTemp, lineCrossTime);
                    startTimeTemp = lineCrossTime;

                    displayData[_sectorStart.Count] = time_work1;

                    displayData[_sectorStart.Count + MAX_SECTOR_COUNT] = (i - maxSpeedIndex).ToString() ?? "";

                    double controlDistance = getControlLineCrossDistance(finishStartD, finishEndD, line1, line2);
                    displayData[_sectorStart.Count + 22] = (Math.Round(inSectorTime * 1.852 + line1.Speed * 1.852 / (3600 * gpsRate) * controlDistance, 2, MidpointRounding.AwayFromZero)).ToString(@"0.00", CultureInfo.InvariantCulture);
                    displayData[_sectorStart.Count + 33] = (i - maxSpeedIndex).ToString() ?? "";

                    // Returns at the first finish crossing, so later laps in gprmcRows are not
                    // examined.
                    return (displayData, maxSpeedIndex);
                }
            }

            inSectorTime_temp = inSectorTime_temp + (line1.Speed / (3600 * gpsRate));
            inSectorTime = inSectorTime + (line1.Speed / (3600 * gpsRate));
            if (Double.Parse(maxSpeed, CultureInfo.InvariantCulture) < line1.Speed)
            {
                maxSpeed = points.Speed.ToString(CultureInfo.InvariantCulture);
            }
        }
        // Reached when the track ends before any finish crossing that follows a start crossing.
        return (null, -1);
    }

    /// <summary>
    /// Turns two hhmmss.fff doubles into an elapsed-time string. Each is scaled by 1000 and padded
    /// to nine digits, so 93012.5 becomes "093012500" and is read as 09:30:12.500. The start's time
    /// of day is then subtracted from the stop: start 123456.789 and stop 123601.234 give
    /// 0:01:04.445, printed as "1:04.445". A stop earlier than the start wraps to the previous
    /// day's clock time, which then shows an hour field.
    /// </summary>
    private string getTimestring(DPoint pCtrlStartD, DPoint pCtrlEndD, double dStartTime, double retDouble)
    {
        var x = (dStartTime * 1000).ToString("000000000", CultureInfo.InvariantCulture);
        var vStart = convertDateTime(x, "HHmmssfff");
        var vStopTime = convertDateTime((retDouble * 1000).ToString("000000000", CultureInfo.InvariantCulture), "HHmmssfff");
        var basedate = new TimeSpan(0, vStart.Hour, vStart.Minute, vStart.Second, vStart.Millisecond);
        var resultTime = vStopTime - basedate;
        return convertOutputTime(resultTime);
    }

    /// <summary>
    /// Interpolates when the segment from currentPre to next crosses the control line. The fraction
    /// f from getControlLineCrossDistance, times 1/gpsRate seconds and rounded to milliseconds, is
    /// added to currentPre's time of day. With 12:34:56.700, gpsRate 10 and f = 0.5, 50 ms are
    /// added and 123456.75 is returned. f = 0, the no-crossing value, gives currentPre's own time;
    /// gpsRate 0 throws on the decimal division.
    /// </summary>
    private double getControlLineCrossTime(DPoint pCtrlStartD, DPoint pCtrlEndD, GprmcRow prePoints, int gpsRate, GprmcRow currentPre, GprmcRow next)
    {
        // 区間の距離 1GPSデータあたりの距離 [km]
        decimal distance = (decimal)getControlLineCrossDistance(pCtrlStartD, pCtrlEndD, currentPre, next);
        // GPS周波数から逆数計算
        decimal GPS_TIME = 1 / (decimal)gpsRate;
        var fromMillisecond = TimeSpan.FromMilliseconds((double)(Math.Round(distance * GPS_TIME, 3) * 1000));
        var parse = DateTimeOffset.ParseExact(currentPre.Date.TimeOfDay.ToString(@"hhmmssfff", CultureInfo.InvariantCulture), "HHmmssfff", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal);
        var sectorTime = parse + fromMillisecond;
        // The hhmmss.fffffff format packs hours, minutes and seconds into the integer part of a
        // double, which is the form getTimestring reads back; three decimals are kept by
        // truncation, not rounding.
        return ToRoundDown(double.Parse(sectorTime.TimeOfDay.ToString(@"hhmmss\.fffffff", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture), 3);
    }
    //区間時間を求める
    private double getControlLineCrossTime(DPoint pCtrlStartD, DPoint pCtrlEndD, string[] prePoints, string[] points, int gpsRate, GprmcRow currentPre, GprmcRow next)
    {
        // 区間の距離 1GPSデータあたりの距離 [km]
        decimal distance = (decimal)getControlLineCrossDistance(pCtrlStartD, pCtrlEndD, currentPre, next);
        // GPS周波数から逆数計算
        decimal GPS_TIME = 1 / (decimal)gpsRate;
        // 1節タイム取得
        decimal gc = distance * GPS_TIME;
        // The seconds offset is passed as a time string: 0.05 becomes "000000.050", then
        // "000000050", which convertDateTime reads as 00:00:00.050.
        DateTime timecalc = convertDateTime(gc.ToString(@"000000.000", Culture).Replace(@".", @"", StringComparison.InvariantCulture), @"HHmmssfff");

        // Field 1 must be hhmmss with exactly three fractional digits, since the dot is removed
        // and the rest is parsed as HHmmssfff. The sum's TimeSpan prints as hh:mm:ss.fffffff, so
        // dropping the colons gives e.g. 123456.7500000, parsed and truncated to 123456.75.
        return ToRoundDown(double.Parse(((convertDateTime(prePoints[1].ToString(Culture).Replace(@".", @"", StringComparison.InvariantCulture), @"HHmmssfff") + timecalc.TimeOfDay).TimeOfDay).ToString().Replace(@":", @"", StringComparison.InvariantCulture), Culture), 3);
    }

    //時間をDateTimeに変換する
    private DateTime convertDateTime(string time, string format)
    {
        //時間格納用
        int iSec = 0;
        // Expects HHmmss followed by the fractional digits the format asks for, and carries one
        // overflow per field: seconds 60-99 become 0-39 plus a minute, and minutes of 60 or more
        // then carry into the hour. "105960500" gives seconds 0 with a carried minute, minutes 0
        // with a carried hour, and 11:00:00.500. The hour is not wrapped, so a carry past 23 makes
        // ParseExact throw.
        int iMin = 0;
        int iHour = 0;
        //秒
        iSec = int.Parse(time.Substring(4, 2), Culture);
        if (iSec > 59) //60秒以上なら繰り上げする
        {
            iSec = iSec - 60;
            iMin += 1;
        }
        //分
        iMin = iMin + int.Parse(time.Substring(2, 2), Culture);
        if (iMin > 59) //60分以上なら繰り上げする
        {
            iMin = iMin - 60;
            iHour += 1;
        }
        //時
        iHour = iHour + int.Parse(time.Substring(0, 2), Culture);
        //日付作成時取得
        return DateTime.ParseExact(string.Format(Culture, "{0:00}", iHour) + string.Format(Culture, "{0:00}", iMin) + string.Format(Culture, "{0:00}", iSec) + time.Substring(6), format, System.Globalization.DateTimeFormatInfo.InvariantInfo, System.Globalization.DateTimeStyles.None);
    }

    //intersection distance (0 to 1) if there is one, or 0.0 otherwise
    public static double getControlLineCrossDistance(DPoint pCtrlStart, DPoint pCtrlEnd, GprmcRow currentPre, GprmcRow next)
    {
        // Treats both segments as parametric lines: t is the position along the control line and s
        // the position along the fix segment, each between 0 and 1 when they intersect. Outside
        // that range it returns 0.0, the same value as a hit exactly at currentPre. Example:
        // segment (0,0)→(2,0) against line (1,-1)→(1,1) gives a denominator of -4, s = t = 0.5,
        // intersection (1,0), l1 = 2 and l2 = 1, so 0.5.
        DPoint pre = DPoint.FromGlobalCoordinates(currentPre.Position);
        DPoint now = DPoint.FromGlobalCoordinates(next.Position);

        double p0_x = pCtrlStart.X;
        double p0_y = pCtrlStart.Y;
        double p1_x = pCtrlEnd.X;
        double p1_y = pCtrlEnd.Y;
        double p2_x = pre.X;
        double p2_y = pre.Y;
        double p3_x = now.X;
        double p3_y = now.Y;

        double s1_x = p1_x - p0_x;
        double s1_y = p1_y - p0_y;
        double s2_x = p3_x - p2_x;
        double s2_y = p3_y - p2_y;

        double s = (-s1_y * (p0_x - p2_x) + s1_x * (p0_y - p2_y)) / (-s2_x * s1_y + s1_x * s2_y);
        double t = (s2_x * (p0_y - p2_y) - s2_y * (p0_x - p2_x)) / (-s2_x * s1_y + s1_x * s2_y);

        if (t < 0 || t > 1 || s < 0 || s > 1)
        {
            return 0.0; // No collision
        }

        // Collision detected
        double i_x = p0_x + (t * s1_x);
        double i_y = p0_y + (t * s1_y);

        double diff_x = Math.Abs(pre.X - now.X);
        double diff_y = Math.Abs(pre.Y - now.Y);

        double l1 = Math.Sqrt(Math.Pow(diff_x, 2.0) + Math.Pow(diff_y, 2.0));

        double diff_x2 = Math.Abs(pre.X - i_x);
        double diff_y2 = Math.Abs(pre.Y - i_y);

        double l2 = Math.Sqrt(Math.Pow(diff_x2, 2.0) + Math.Pow(diff_y2, 2.0));

        // The result is the distance from currentPre to the intersection divided by the segment
        // length, which equals s; it passes through decimal before being returned as a double.
        return double.Parse(((decimal)(l2 / l1)).ToString(Culture), Culture);
    }
    //少数n桁以下を切り捨て
    public static double ToRoundDown(double dValue, int iDigits)
    {
        // Truncates toward zero at iDigits decimals: 123456.7509 with 3 digits scales to
        // 123456750.9, floors to 123456750 and returns 123456.75, while -1.2345 with 2 digits uses
        // Ceiling and returns -1.23.
        double dCoef = Math.Pow(10, iDigits);

        return (dValue > 0) ? Math.Floor(dValue * dCoef) / dCoef :
                              Math.Ceiling(dValue * dCoef) / dCoef;
    }

    /// <summary>
    /// Decimal counterpart with the same truncation toward zero; the power of ten is computed as a
    /// double and then converted.
    /// </summary>
    public static decimal ToRoundDown(decimal dValue, int iDigits)
    {
        decimal dCoef = (decimal)Math.Pow(10, iDigits);

        return (dValue > 0) ? Math.Floor(dValue * dCoef) / dCoef :
                              Math.Ceiling(dValue * dCoef) / dCoef;
    }

    //NMEA形式を[度]形式にする
    public static DPoint convNMEAtoLatLong(string[] points, ref bool isWestLongitude, ref bool isSsouthLatitude)
    {
        // Reads RMC fields 3-6 (latitude ddmm.mmmm, N/S, longitude dddmm.mmmm, E/W). The two
        // digits before the dot are minutes, any digits before those are degrees, and the digits
        // after the dot are a fraction of a minute. Latitude 3540.1234 gives 35 + 40/60 +
        // 0.1234/60 ≈ 35.668723. Each value needs a dot and at least one degree digit, or parsing
        // throws.
        var longitude = points[5].Split('.');
        var latitude = points[3].Split('.');
        double lo1 = double.Parse(longitude[0].Substring(0, longitude[0].Length - 2), CultureInfo.InvariantCulture);
        double lo2 = double.Parse(longitude[0].Substring(longitude[0].Length - 2), CultureInfo.InvariantCulture) / 60;
        double lo3 = double.Parse("0." + longitude[1], CultureInfo.InvariantCulture) / 60;
        double la1 = double.Parse(latitude[0].Substring(0, latitude[0].Length - 2), CultureInfo.InvariantCulture);
        double la2 = double.Parse(latitude[0].Substring(latitude[0].Length - 2), CultureInfo.InvariantCulture) / 60;
        double la3 = double.Parse("0." + latitude[1], CultureInfo.InvariantCulture) / 60;

        var x = lo1 + lo2 + lo3;
        var y = la1 + la2 + la3;

        // Both flags are cleared first, so they describe only this row. A southern latitude is
        // stored as 90 - y and a western longitude as 180 - x rather than as a negative value, and
        // the flag says which transform was applied.
        isSsouthLatitude = false;
        isWestLongitude = false;

        if (points[4] == "S")
        {
            y = 90 - y;
            isSsouthLatitude = true;
        }

        if (points[6] == "W")
        {
            x = 180 - x;
            isWestLongitude = true;
        }

        return new DPoint(x, y);
    }

    //経過時間に整形
    private string convertOutputTime(DateTime dt)
    {
        // Prints H:m:ss.fff when there is an hour, e.g. 1:2:03.004, and m:ss.fff otherwise, e.g.
        // 1:04.445; minutes are not zero-padded in either form.
        if (dt.Hour > 0)
        {
            return dt.ToString(@"H':'m':'ss'.'fff", CultureInfo.InvariantCulture);
        }
        else
        {
            return dt.ToString(@"m':'ss'.'fff", CultureInfo.InvariantCulture);
        }
    }

    // 16m/s以上の動きに0.0002の線を描く
    public static GlobalCoordinateLine GetSectorLinePoints(int gpsTrajectoryIndex, GprmcCollection gprmcRows, double sectorLength = 0.0002)
    {
        // Builds a line through fix gpsTrajectoryIndex at right angles to the direction of travel
        // from the previous fix. It reaches sectorLength DPoint units to each side, so its total
        // length is twice sectorLength. Index 0 has no previous fix and is rejected.
        if (gpsTrajectoryIndex < 1)
        {
            throw new ArgumentOutOfRangeException(nameof(gpsTrajectoryIndex));
        }

        var moveObj = gprmcRows[gpsTrajectoryIndex];

        var vPre = DPoint.FromGlobalCoordinates(gprmcRows[gpsTrajectoryIndex - 1].Position);

        double lon1 = vPre.X;
        double lat1 = vPre.Y;

        var vNow = DPoint.FromGlobalCoordinates(moveObj.Position);

        double lon2 = vNow.X;
        double lat2 = vNow.Y;

        var dLon = lon2 - lon1;
        var dLat = lat2 - lat1;

        // Atan2(dLon, dLat) is the heading measured from the latitude axis toward longitude.
        // Adding and subtracting 90° gives the two perpendicular directions, with sin applied to
        // longitude and cos to latitude. Travelling due north gives heading 0, so the ends sit at
        // lon2 + 0.0002 and lon2 - 0.0002 on the same latitude.
        var radian_direct = Math.Atan2(dLon, dLat);

        double angle_direct = (90 + radian_direct * 180 / Math.PI) * Math.PI / 180;
        double angle_direct2 = -1 * (90 - radian_direct * 180 / Math.PI) * Math.PI / 180;

        double cosThetaSector = 0;
        double sinThetaSector = 0;

        sinThetaSector = Math.Sin(angle_direct);
        cosThetaSector = Math.Cos(angle_direct);

        double offsetLonSector1 = sectorLength * sinThetaSector;
        double offsetLatSector1 = sectorLength * cosThetaSector;

        double sectorLon1 = offsetLonSector1 + lon2;
        double sectorLat1 = offsetLatSector1 + lat2;

        sinThetaSector = Math.Sin(angle_direct2);
        cosThetaSector = Math.Cos(angle_direct2);

        double offsetLonSector2 = sectorLength * sinThetaSector;
        double offsetLatSector2 = sectorLength * cosThetaSector;

        double sectorLon2 = offsetLonSector2 + lon2;
        double sectorLat2 = offsetLatSector2 + lat2;

        return new GlobalCoordinateLine(new DPoint(sectorLon1, sectorLat1).ToGlobalCoordinates(), new DPoint(sectorLon2, sectorLat2).ToGlobalCoordinates());
    }

    /// <summary>
    /// Walks forward from startIndex, adding each fix's Speed/(3600*Rate), scaling the total by
    /// 1.852 and rounding to two places; it returns the first index where that total reaches
    /// distance. The fix at startIndex is included, and because of the rounding a total of 0.005556
    /// already counts as 0.01. If the rows end first, 0 is returned, the same as a hit at index 0.
    /// </summary>
    public static int GetGPSTrajectoryIndex(double distance, int startIndex, GprmcCollection gprmcRows)
    {
        int gpsTrajectoryIndex = 0;

        double movingDistance = 0;
        for (int sch = startIndex; sch < gprmcRows.Count; sch++)
        {
            GprmcRow tmpLC = gprmcRows[sch];
            movingDistance = movingDistance + (tmpLC.Speed / (3600 * gprmcRows.Rate));
            double distanceWork = Math.Round(movingDistance * 1.852, 2, MidpointRounding.AwayFromZero);
            if (distance <= distanceWork)
            {
                gpsTrajectoryIndex = sch;
                break;
            }
        }

        return gpsTrajectoryIndex;
    }
}
