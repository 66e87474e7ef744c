/*
 * Holds state shared across the movie layout: two video paths with their start times, GPS rows,
 * course, title and HUD layouts. IsReverseMainVideo swaps which video counts as main and which as
 * sub. The Main and Sub properties read and write the Video1 and Video2 fields through that flag.
 * GetPersistentContainer takes the layout-related parts out as a HudPersistentContainer.
 */
using BrivoVio.Library.Course;
using BrivoVio.Library.Gps;
using BrivoVio.Library.Movie.Hud;
using Reactive.Bindings;

namespace BrivoVio.Wpf.Model;

public class MovieLayoutSharedModel
{
    public TimeSpan Video1StartTime { get; set; }
    public TimeSpan Video2StartTime { get; set; }
    public bool IsReverseMainVideo { get; set; }
    public List<CommonHudLayout> HudLayouts { get; } = [];
    public string Video1Path { get; set; } = string.Empty;
    public string Video2Path { get; set; } = string.Empty;
    public TimeSpan Video1Duration { get; set; } = TimeSpan.Zero;
    public GprmcCollection? Rows { get; set; }
    public string TitleImagePath { get; set; } = string.Empty;
    public string TitleText { get; set; } = string.Empty;
    public CoursePackage? CoursePackage { get; set; }
    public ReactiveCommand<HudPersistentContainer> RequestLoadPersistentContainer { get; } = new ReactiveCommand<HudPersistentContainer>();

    public string MainVideoPath => IsReverseMainVideo ? Video2Path : Video1Path;
    public string SubVideoPath => IsReverseMainVideo ? Video1Path : Video2Path;

    public TimeSpan MainVideoStartTime
    {
        get => IsReverseMainVideo ? Video2StartTime : Video1StartTime;
        // The write goes to whichever field is main at that moment. If the flag flips afterwards,
        // the same value is read back as the sub start time.
        set
        {
            if (IsReverseMainVideo)
            {
                Video2StartTime = value;
            }
            else
            {
                Video1StartTime = value;
            }
        }
    }

    public TimeSpan SubVideoStartTime
    {
        get => IsReverseMainVideo ? Video1StartTime : Video2StartTime;
        set
        {
            if (IsReverseMainVideo)
            {
                Video1StartTime = value;
            }
            else
            {
                Video2StartTime = value;
            }
        }
    }

    public HudPersistentContainer GetPersistentContainer()
    {
        // HudLayouts is handed over as a read-only wrapper around the live list, so later edits to
        // the list show through the container.
        return new HudPersistentContainer()
        {
            HudLayouts = HudLayouts.AsReadOnly(),
            TitleText = TitleText,
            TitleImagePath = TitleImagePath,
            IsReverseMainVideo = IsReverseMainVideo,
        };
    }
}
