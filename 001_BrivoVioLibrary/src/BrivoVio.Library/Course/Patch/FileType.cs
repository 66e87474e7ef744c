namespace BrivoVio.Library.Course.Patch;

/// <summary>
/// Members are 0, 1 and 2 in declaration order, so reordering them changes their numeric values.
/// </summary>
public enum FileType
{
    ControlLine,
    Course,
    Sector,
}
