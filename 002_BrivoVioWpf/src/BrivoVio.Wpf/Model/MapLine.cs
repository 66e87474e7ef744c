/*
 * Declares LineCategory with five values; Neutral comes first and is its default.
 */
namespace BrivoVio.Wpf.Model;

/// <summary>
/// 線分の種別
/// </summary>
public enum LineCategory
{
    Neutral,
    ControlLine,
    StartLine,
    FinishLine,
    SectorLine,
}
