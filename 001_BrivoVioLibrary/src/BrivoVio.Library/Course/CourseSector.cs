/*
 * Named group of coordinate lines with optional localized names and a preset flag.
 * IncludeSectorCount treats n lines as splitting the course into n+1 areas, for example 3 lines
 * give 4, and zero lines give 0.
 */
namespace BrivoVio.Library.Course;

using BrivoVio.Library.Gps;
using System.Collections.Generic;
using System.Linq;


/// <summary>
/// 制御線を格納するクラス
/// </summary>
public class CourseSector
{
    public Dictionary<string, string>? LocalizedNames { get; set; }

    public bool IsPreset { get; set; }

    /// <summary>
    /// 場所を含む区域数を取得プロパティ
    /// </summary>
    public int IncludeSectorCount => this.Lines.Count != 0 ? this.Lines.Count + 1 : 0;

    /// <summary>
    /// Copies the name dictionary and each line through its own DeepCopy, so edits to the copy's
    /// collections do not reach the original.
    /// </summary>
    public CourseSector DeepCopy() => new CourseSector { Name = Name, LocalizedNames = this.LocalizedNames?.ToDictionary(x => x.Key, v => v.Value), Lines = this.Lines.Select(x => x.DeepCopy()).ToList(), IsPreset = this.IsPreset };
    public string Name { get; set; } = "";
    public List<GlobalCoordinateLine> Lines { get; set; } = new List<GlobalCoordinateLine>();
}
