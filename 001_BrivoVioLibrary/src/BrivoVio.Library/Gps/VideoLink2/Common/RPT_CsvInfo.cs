namespace BrivoVio.Library.Gps.VideoLink2.Common;

/// <summary>
/// 周回記録行の列番号 (GPSAnalyze が書く並び)
/// </summary>
internal enum RPT_CsvInfo
{
    /// <summary>
    /// Values are column positions. Positions below 3 have no entry.
    /// </summary>
    LapNum = 3,
    Date = 4,
    Time = 5,
    LapTime = 6,
    LapDist = 7,
    Course = 8,
    dummyRowCounter = 9,
    fCounter = 10,
}
