/*
 * Lists the kinds of HUD element; Unspecified is fixed at 0 and is the default, and the others
 * number upward from 1.
 */
namespace BrivoVio.Library.Movie.Hud
{
    public enum HudCategory
    {
        Unspecified = 0,
        CourseMap,
        SectorTime,
        SpeedMeter,
        Accelerometer,
        CornerSpeed,
        LapTime,
        Trip,
        SpeedGraph,
        PiP,
        MirrorPiP,
        TitleImage,
        TitleText,
    }
}
