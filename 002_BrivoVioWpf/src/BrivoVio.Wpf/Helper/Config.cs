/*
 * Holds the user settings that ConfigService persists as JSON: integer timing and threshold
 * values, video encoding and layout flags, and two per-video height rates. Newtonsoft fills a
 * loaded instance through this constructor, so any property missing from the file keeps the
 * default set here.
 */
using System.Windows.Controls;

namespace BrivoVio.Wpf.Helper;

public class Config
{
    public Config()
    {
        // New instances carry the current BuildVersion; ConfigService runs migration only when a
        // loaded Version differs from it.
        Version = BuildVersion;
        CornerSpeedThreshold = 40;
        CornerSpeedSeconds = 5;
        SectorTimeSeconds = 5;
        LapTimeSeconds = 5;
        LapBeforeMarginSeconds = 2;
        LapAfterMarginSeconds = 2;
        IsHardwareEncode = true;
        Video1HeightRate = 1.0;
        Video2HeightRate = 1.0;
    }

    public static int BuildVersion => 1;
    public int Version { get; set; }
    public int CornerSpeedThreshold { get; set; }
    public int CornerSpeedSeconds { get; set; }
    public int LapTimeSeconds { get; set; }
    public int SectorTimeSeconds { get; set; }
    public int LapBeforeMarginSeconds { get; set; }
    public int LapAfterMarginSeconds { get; set; }
    public bool IsAdvancedVideoConfigExpanded { get; set; }
    public bool IsHardwareEncode { get; set; }
    public bool IsVerticalSplit { get; set; }
    public CustomFontSize FontSize { get; set; }
    public double Video1HeightRate { get; set; }
    public double Video2HeightRate { get; set; }
    public bool IsStackVertical { get; set; }
}
