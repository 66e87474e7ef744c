using System.Collections.Generic;

using BrivoVio.Library.Record;

namespace BrivoVio.Wpf.ViewModels;

/// <summary>
/// グループが設定されたラップ
/// </summary>
public class GroupingLap
{
    /// <summary>
    /// Arguments are stored without checks, so null values and any gpsIndex pass through as given.
    /// </summary>
    public GroupingLap(string group, Lap lap, int gpsIndex, IReadOnlyList<Sector> sectors)
    {
        Group = group;
        Lap = lap;
        GpsIndex = gpsIndex;
        // The list reference is kept rather than copied.
        Sectors = sectors;
    }

    /// <summary>
    /// グループ名
    /// </summary>
    public string Group { get; set; }

    /// <summary>
    /// ラップのレコード
    /// </summary>
    public Lap Lap { get; set; }

    /// <summary>
    /// ラップがどのセンサからとられたか。メインの場合0，サブの場合1。
    /// </summary>
    public int GpsIndex { get; set; }

    /// <summary>
    /// セクターのタイム配列
    /// </summary>
    public IReadOnlyList<Sector> Sectors { get; set; }
}
