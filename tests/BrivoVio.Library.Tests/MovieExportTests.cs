/*
 * Tests the library's movie export on a synthetic square circuit whose rows and analysed laps are
 * built once and shared by every test. Helpers fill the mixer options, the per-video options, the
 * HUD layouts and the meter dials. Most tests drive MovieMixer through GeneratePreScaledParts,
 * then ExportMovieParams or ExportFilters, then GetEncoderArguments. They check the deserialised
 * HUD container, the filter script file and the ffmpeg argument string, and one test runs real
 * ffmpeg and ffprobe on generated clips. The last two tests feed hand-made rows straight to
 * SpeedMeterMixer and CornerSpeedMixer.
 */
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using BrivoVio.Library.Common;
using BrivoVio.Library.Course;
using BrivoVio.Library.Gps;
using BrivoVio.Library.Movie;
using BrivoVio.Library.Movie.FFmpeg;
using BrivoVio.Library.Movie.Hud;
using BrivoVio.Library.Movie.Mixer;
using BrivoVio.Library.Record;
using SkiaSharp;

namespace BrivoVio.Library.Tests;

/// <summary>
/// The library half of the app's movie export: options filled as MovieExportDialogViewModel fills them for the square
/// circuit (three laps of 40 s, 400 rows each, sectors of 10, 10 and 20 s), HUD data, filter script and ffmpeg arguments.
/// </summary>
public class MovieExportTests
{
    /// <summary>
    /// The output frame size is also the editor size every layout is built with, so layout
    /// rectangles given in these pixels come back unchanged in the container, such as the meter
    /// rectangle (240, 100, 80, 80).
    /// </summary>
    private const int Width = 320, Height = 180;
    /// <summary>
    /// At the circuit's 10 Hz rows, the 2 s margin before is 20 rows and the 1 s margin after is 10
    /// rows, which is where the -20 and +10 in the assertions come from.
    /// </summary>
    private static readonly TimeSpan Before = TimeSpan.FromSeconds(2), After = TimeSpan.FromSeconds(1);
    /// <summary>
    /// Lazy keeps the row loading and lap analysis to a single run shared by all tests; the default
    /// Lazy mode also makes the first access thread-safe.
    /// </summary>
    private static readonly Lazy<(GprmcCollection Rows, List<Lap> Laps)> Circuit = new(() =>
    {
        var rows = SquareCircuit.LoadRows(130);
        var course = new CourseComposite { CourseLine = SquareCircuit.ControlLine(), CourseSector = SquareCircuit.Sectors() };
        return (rows, GpsAnalyzeBridge.Analyze(course, rows));
    });
    private static GprmcCollection Rows => Circuit.Value.Rows;
    private static List<Lap> Laps => Circuit.Value.Laps;

    /// <summary>
    /// AccelerometerFps is twice the GPS rate (20 at 10 Hz), so the container holds two
    /// accelerometer entries per row; the output path falls back to out.mkv in the temp folder.
    /// </summary>
    private static MovieMixerOptions Options(string temp, MovieMixerVideoOptions video1, string output = null) => new()
    {
        FilterProcessor = FilterProcessor.CPU,
        BeforeMargin = Before,
        AfterMargin = After,
        TempFolderPath = temp,
        FilterPath = Path.Combine(temp, "filter.txt"),
        Fps = 30,
        SpeedMeterFps = 30,
        AccelerometerFps = Rows.Rate * 2,
        OutputFilePath = output ?? Path.Combine(temp, "out.mkv"),
        VideoWidth = Width,
        VideoHeight = Height,
        Video1 = video1,
        LapTimeDisplaySecond = 3,
        CornerSpeedThreshold = 10,
        CornerSpeedDisplayLength = TimeSpan.FromSeconds(3),
        SectorDisplayLength = TimeSpan.FromSeconds(2),
    };

    /// <summary>
    /// ContentLength spans the exported laps in rows divided by the rate: two consecutive 400-row
    /// laps at 10 Hz give 800 / 10 = 80 s. The meter options come from the first speed-meter
    /// layout, or defaults when there is none.
    /// </summary>
    private static MovieMixerVideoOptions Video(string temp, int number, IReadOnlyList<Lap> export, List<CommonHudLayout> layouts, string videoPath = "", double startLineSeconds = 3)
    {
        var video = new MovieMixerVideoOptions
        {
            ContainerPath = Path.Combine(temp, $"video{number}-container.bin"),
            MapImagePath = Path.Combine(temp, $"m{number}.png"),
            StartLineTime = TimeSpan.FromSeconds(startLineSeconds),
            ContentLength = TimeSpan.FromSeconds((double)(export.Max(x => x.EndIndex) - export.Min(x => x.StartIndex)) / Rows.Rate),
            EditorLayouts = layouts,
            ExportLaps = export,
            Rows = Rows,
            VideoPath = videoPath,
            SpeedMeterOptions = layouts.OfType<SpeedMeterHudLayout>().FirstOrDefault()?.MeterOptions ?? new SpeedMeterOptions(),
            BestLap = Laps.First(x => x.IsBestRecord),
            FirstLap = Laps[0],
            TotalLap = Laps.Count,
        };
        // The sector test shows that -1, like 1, gives a zero SectorOffset, so the export starts
        // at the lap start.
        video.SetSectorNumberOffset(-1);
        return video;
    }

    /// <summary>
    /// The helper is pointed at the ffmpeg executable by name, as the command the encoder arguments
    /// are built for.
    /// </summary>
    private static MovieMixer Mixer(MovieMixerOptions options) => new(options, new MediaFileHelper(new MediaFileHelperOption { EnginePath = "ffmpeg" }));

    /// <summary>A HUD folder as the app ships them: digit images (20x40) in Text/, Text/Normal/ and Text/Bold/.</summary>
    private static string HudFolder(string temp)
    {
        // Each subfolder gets one all-white 20x40 digit image; MovieMedia.Png creates the missing
        // folders. The lap assertions later find this digit scaled to 3x6.
        var folder = Path.Combine(temp, "hud");
        foreach (var sub in new[] { "Text", "Text/Normal", "Text/Bold" })
        {
            MovieMedia.Png(Path.Combine(folder, sub, "0.png"), 20, 40, SKColors.White, SKColors.White);
        }
        return folder;
    }

    /// <summary>
    /// The title sits at (96, 0) and is 128x32 in the 320x180 frame. Its Length becomes the
    /// overlay's enable window in the script, 'lte(t,5)' for 5 s.
    /// </summary>
    private static TextHudLayout Title(string text, double seconds) => new(Width, Height, 96, 0, 128, 32)
    {
        Category = HudCategory.TitleText,
        Text = text,
        Length = TimeSpan.FromSeconds(seconds),
    };

    /// <summary>
    /// Without a switch speed the needle rises linearly over 270 degrees: 72 of 180 km/h gives 0.4
    /// × 270 − 135 = −27. With one, the first part reaches 45 degrees at the switch speed: 50 of
    /// 100 gives −135 + 0.5 × 180 = −45. The rest spans 45 to 135: 200 km/h gives 45 + 0.5 × 90 =
    /// 90.
    /// </summary>
    private static SpeedMeterOptions Meter(SpeedMeterOptions.SpeedUnit unit, int maximumSpeed, int switchSpeed = 0) => new()
    {
        Unit = unit,
        MinimumAngle = -135,
        MaximumAngle = 135,
        MaximumSpeed = maximumSpeed,
        SwitchSpeed = switchSpeed,
        SwitchAngle = switchSpeed > 0 ? 45 : 0,
        MeterTextRelativeHeight = 0.25,
    };

    [Fact]
    public void ExportMovieParams_writes_the_hud_data_of_the_exported_laps()
    {
        // The using disposes the temp folder and the files the export wrote into it.
        using var temp = new TempFolder();
        var hud = HudFolder(temp.Path);
        // One layout for each HUD category the container carries, with the title last so
        // layouts[^1] finds it.
        var layouts = new List<CommonHudLayout>
        {
            new SpeedMeterHudLayout(Width, Height, 240, 100, 80, 80, Meter(SpeedMeterOptions.SpeedUnit.Km, 180), Path.Combine(hud, "meter")) { Category = HudCategory.SpeedMeter },
            new AccelerometerHudLayout(Width, Height, 0, 100, 64, 64, new AccelerometerOptions { Diameter = 0.1f, MaxValue = 2 }, hud) { Category = HudCategory.Accelerometer },
            new CommonHudLayout(Width, Height, 0, 0, 128, 72) { Category = HudCategory.LapTime, SpecificPath = hud },
            new CommonHudLayout(Width, Height, 0, 72, 64, 28) { Category = HudCategory.CornerSpeed, SpecificPath = hud },
            new CommonHudLayout(Width, Height, 96, 140, 128, 40) { Category = HudCategory.SpeedGraph },
            new CommonHudLayout(Width, Height, 240, 0, 80, 80) { Category = HudCategory.CourseMap },
            new CommonHudLayout(Width, Height, 128, 100, 96, 36) { Category = HudCategory.SectorTime, SpecificPath = hud },
            new CommonHudLayout(Width, Height, 128, 40, 48, 16) { Category = HudCategory.Trip, SpecificPath = hud },
            Title("Brivo Cup", 5),
        };
        // Laps 2 and 3 are exported, so lap 1 supplies the rows before the first margin.
        var options = Options(temp.Path, Video(temp.Path, 1, Laps.Skip(1).ToList(), layouts));
        var mixer = Mixer(options);

        // Pre-scaling runs first for video index 0. It renders the title text to a picture and
        // stores its path in the layout's SpecificPath, which the next assertion decodes.
        mixer.GeneratePreScaledParts(0, temp.Path);
        mixer.ExportMovieParams(0);
        var container = MovieParamsContainer.Deserialize(options.Video1.ContainerPath);

        // the title text drawn as wide as its layout
        Assert.Equal(128, SKBitmap.Decode(layouts[^1].SpecificPath).Width);

        // rows from 2 s before lap 2 to 1 s after lap 3: 72 km/h; the meter at 40 % of 270 degrees from -135
        var first = Laps[1].StartIndex - 20;
        // The row count is inclusive, from 20 rows before lap 2 to 10 rows after lap 3.
        var rows = Laps[2].EndIndex + 10 - first + 1;
        Assert.Equal((10, 30), (container.GpsRate, container.MovieFps));
        Assert.Equal(Enumerable.Repeat(72, rows), container.Speeds);
        // Three angles per row, because the 30 fps meter runs over 10 Hz rows.
        Assert.Equal(3 * rows, container.SpeedAngles.Count);
        Assert.All(container.SpeedAngles, x => Assert.Equal(-27, x, 3));
        Assert.Equal(2 * rows, container.Accelerometers.Count);
        // The first accelerometer point is the centre of the 64x64 layout.
        Assert.Equal((32, 32), (container.Accelerometers[0].X, container.Accelerometers[0].Y));
        var meter = container.MeterParams.SpeedMeterRect;
        Assert.Equal((240, 100, 80, 80), (meter.X, meter.Y, meter.Width, meter.Height));

        // laps 2 and 3 start 2 s and 42 s into the clip; the lap indicator counts through them
        var lap = container.LapParams;
        // Lap start times are in milliseconds from the clip start: lap 2 at 2 s (the margin), lap
        // 3 at 42 s, and the end of lap 3 at 82 s.
        Assert.Equal(new[] { 2.0, 42.0, 82.0 }, lap.LapStartTimes.Select(x => Math.Round(x / 1000, 1)));
        // The clip starts 38 s after lap 1 began: lap 2 starts at 40 s, less the 2 s margin.
        Assert.Equal(38, lap.MovieStartTime / 1000, 1);
        (int, LapFrame.HudState) Frame(int row) => (lap.LapFrames[row - first].Number, lap.LapFrames[row - first].State);
        Assert.Equal(rows, lap.LapFrames.Count);
        // Before lap 2 the indicator shows lap 1 with no time. After 0.5 s of lap 3 it still shows
        // the lap difference, which lasts LapTimeDisplaySecond (3 s). At 5 s it counts up again,
        // and past the last lap the number is 4 and the state Finished.
        Assert.Equal(new[] { (1, LapFrame.HudState.None), (2, LapFrame.HudState.Countup), (3, LapFrame.HudState.ShowLapDiff), (3, LapFrame.HudState.Countup), (4, LapFrame.HudState.Finished) },
            new[] { Frame(first), Frame(Laps[1].StartIndex), Frame(Laps[2].StartIndex + 5), Frame(Laps[2].StartIndex + 50), Frame(first + rows - 1) });
        Assert.Equal(6, lap.LapTextHeight);
        // The lap text height is 6 px, and the 20x40 digit is scaled to that height at the same
        // aspect: 20 / 40 × 6 = 3.
        Assert.Equal((3, 6), Size(Path.Combine(lap.LapTimeFolderPath, "0.png")));

        // sectors of 10, 10 and 20 s in both laps, each shown from its end
        var sector = container.SectorParams;
        Assert.Equal(new[] { 10.0, 10, 20, 10, 10, 20 }, sector.SectorRecords.Select(x => Math.Round(x.Time, 1)));
        Assert.Equal(new[] { 2, 2, 2, 3, 3, 3 }, sector.SectorRecords.Select(x => x.LapNumber));
        // The window starts one row before the end of lap 2's first sector (100 rows in). That row
        // has no sector shown (−1), and sector record 0 appears from its end onward.
        Assert.Equal(new[] { -1, 0, 0 }, sector.SectorRenderingIndexes.Skip(Laps[1].StartIndex + 100 - first - 1).Take(3));
        Assert.Equal(new[] { 10.0, 10, 20 }, sector.SectorBestTimes.Select(x => Math.Round(x, 1)));

        // no corner at constant speed; 2 m a row of trip from each lap start
        Assert.All(container.CornerSpeedParams.CornerRenderingIndexes, x => Assert.Equal(-1, x));
        Assert.Equal(rows, container.TripParams.Trips.Count);
        // The first row lies in the margin before lap 2 and has no trip (−1).
        Assert.Equal((-1, 402), (container.TripParams.Trips[0], container.TripParams.Trips[Laps[1].StartIndex + 200 - first]));

        // a graph image a lap and a point a row across it, plotted in opaque colours; the map at 30 fps, three plots a row
        Assert.Equal(new byte[] { 255, 255 }, new[] { container.GraphParams.CurrentLinePlotColor.A, container.MapParams.CurrentPlotColor.A });
        // One graph image per exported lap, each drawn at the graph layout's 128x40.
        Assert.Equal(2, container.GraphParams.Images.Count);
        Assert.All(container.GraphParams.Images, x => Assert.Equal((128, 40), Size(x)));
        // One point per row: 20 margin rows before, 401 for each of the two laps, and 10 after.
        Assert.Equal(20 + 2 * 401 + 10, container.GraphParams.Points.Count);
        // Across lap 2 the current-line point moves from x 0 at its first row to x 128, the
        // graph's width, 400 rows later.
        Assert.Equal((0, 128), (container.GraphParams.Points[20].CurrentLinePoint.X, container.GraphParams.Points[20 + 400].CurrentLinePoint.X));
        Assert.Equal((80, 80), Size(container.MapParams.MapImagePath));
        // Three map plots per row at 30 fps over 10 Hz: 60 for the 20 margin rows, 2 × 401 × 3 for
        // the laps and 30 for the 10 rows after.
        Assert.Equal(60 + 2 * 401 * 3 + 30, container.MapParams.MapPlots.Count);
        // lap 2 starts at the control line, half way along the square's bottom side
        Assert.Equal((40, 79), (container.MapParams.MapPlots[60].X, container.MapParams.MapPlots[60].Y));
        // Deletes the graph image files listed in the container.
        container.GraphParams.Images.ForEach(File.Delete);
    }

    [Fact]
    public void ExportFilters_and_GetEncoderArguments_give_ffmpeg_a_script_and_command_it_runs()
    {
        using var temp = new TempFolder();
        // A 46 s main clip, long enough for the 3 s start line plus the 43 s exported, and a 5 s
        // clip for the mirrored picture-in-picture.
        var clip = MovieMedia.Clip(temp.Path, "main.mp4", 46);
        var pip = MovieMedia.Clip(temp.Path, "pip.mp4", 5);
        var layouts = new List<CommonHudLayout>
        {
            Title("Brivo Cup", 5),
            new OverlayHudLayout(Width, Height, 200, 100, 100, 60) { Category = HudCategory.MirrorPiP, SpecificPath = pip, VideoSeekTime = TimeSpan.FromSeconds(4) },
        };
        var options = Options(temp.Path, Video(temp.Path, 1, new[] { Laps[1] }, layouts, clip));
        var mixer = Mixer(options);
        mixer.GeneratePreScaledParts(0, temp.Path);

        mixer.ExportFilters();
        var arguments = mixer.GetEncoderArguments(new EncodeProfile("test", new(), Width, Height, "matroska", "mpeg4", 30, "aac", "", "", new[] { "-q:v 10" }));

        // seek to 2 s before the start line (3 s), run the lap (40 s) and the margins (2 s and 1 s)
        Assert.Contains($"-ss 1 -t 43 -i \"{clip}\" -f lavfi -t 43 -i \"nullsrc=s=320x180:r=30\" -loop 1 -i \"{layouts[0].SpecificPath}\" -ss 2 -i \"{pip}\" ", arguments);
        // With a file output the command ends in −y, so ffmpeg overwrites the file.
        Assert.EndsWith($"-t 43  -map \"[video-output]\" -map \"[audio-output]\" -y \"{options.OutputFilePath}\"", arguments);
        var script = File.ReadAllText(options.FilterPath);
        // The plugin's parameter is the container path in Base64, with the '=' padding written as
        // '*'; the test reverses that before decoding.
        var hudData = Regex.Match(script, @"frei0r=brivovio:([^\[]+)").Groups[1].Value.Replace('*', '=');
        Assert.Equal(options.Video1.ContainerPath, Encoding.UTF8.GetString(Convert.FromBase64String(hudData)));
        Assert.Contains("[2_0__next]overlay=96:0:enable='lte(t,5)'[", script);
        // The PiP is scaled to 96x58 with its borders filled, then mirrored and overlaid at its
        // layout position (200, 100).
        Assert.Contains("scale=96:58,fillborders=", script);
        Assert.Contains("hflip[3_v_0__next]", script);
        Assert.Contains("[3_v_0__next]overlay=200:100[video-output]", script);
        Assert.Contains("[0_a_0__next]anull[audio-output]", script);

        // ffmpeg runs them as they are, with the HUD plugin (frei0r "brivovio", not installed here) swapped for null
        var runnable = Path.Combine(temp.Path, "runnable.txt");
        // The null filter stands in for each plugin instance, so the rest of the script runs
        // unchanged.
        File.WriteAllText(runnable, Regex.Replace(script, @"frei0r=brivovio:[^\[]+", "null"));
        // Splits the argument string like a shell would for this case: a quoted run stays one
        // argument with its quotes trimmed, everything else splits on whitespace.
        var args = Regex.Matches(arguments, "\"[^\"]*\"|\\S+").Select(x => x.Value.Trim('"')).ToList();
        args[args.IndexOf(options.FilterPath)] = runnable;
        // Reads the major version from ffmpeg's banner, with or without a leading 'n'.
        if (Regex.IsMatch(MovieMedia.Run("ffmpeg", "-version"), @"^ffmpeg version n?[1-6]\."))
        {
            args[args.IndexOf("-/filter_complex")] = "-filter_complex_script"; // ffmpeg before 7 reads a script so
        }
        // −v error keeps ffmpeg quiet, so only a failure prints anything; MovieMedia.Run fails the
        // test on a non-zero exit.
        MovieMedia.Run("ffmpeg", args.Prepend("error").Prepend("-v").ToArray());
        var probe = MovieMedia.Run("ffprobe", "-v", "error", "-select_streams", "v:0", "-show_entries", "stream=width,height:format=duration", "-of", "default=nw=1", options.OutputFilePath);
        Assert.StartsWith("width=320\nheight=180\n", probe);
        // The probed duration must round to 43 s, the length the arguments asked for.
        Assert.Equal(43, double.Parse(Regex.Match(probe, @"duration=(\S+)").Groups[1].Value, CultureInfo.InvariantCulture), 0);
    }

    [Fact]
    public void ExportFilters_stacks_two_videos_and_pads_audio_to_the_longer_for_the_piped_preview()
    {
        using var temp = new TempFolder();
        // video 1 exports lap 2 (40 s), video 2 laps 2 and 3 (80 s); both with 2 s and 1 s margins
        var options = Options(temp.Path, Video(temp.Path, 1, new[] { Laps[1] }, new List<CommonHudLayout>(), "/videos/one.mp4"), output: "pipe");
        // Video 2's start line is 10 s in, so its seek is 10 − 2 = 8 s; its two laps plus margins
        // run 83 s against video 1's 43 s.
        options.Video2 = Video(temp.Path, 2, Laps.Skip(1).ToList(), new List<CommonHudLayout>(), "/videos/two.mp4", startLineSeconds: 10);
        options.IsVerticalStack = true;
        var mixer = Mixer(options);

        mixer.ExportFilters();
        var preview = new EncodeProfile("preview", new(), 1024, 576, "mpegts", "libopenh264", 15, "aac", "", "", new[] { "-b:v 20000k", "-profile:v main" });
        var arguments = mixer.GetEncoderArguments(preview);

        var script = File.ReadAllText(options.FilterPath);
        Assert.Contains("[__concat-baseScript][__concat-addScript]vstack[video-output]", script);
        Assert.Contains("[0:a:0]anull[0_a_0__next]", script);
        // Audio comes from the first input only and is padded to the longer video, 83 s, so it
        // lasts as long as the stacked picture.
        Assert.Contains("[0_a_0__next]apad=whole_dur='83'[audio-output]", script);
        Assert.Equal(new[] { options.Video1.ContainerPath, options.Video2.ContainerPath },
            Regex.Matches(script, @"frei0r=brivovio:([^\[]+)").Select(x => Encoding.UTF8.GetString(Convert.FromBase64String(x.Groups[1].Value.Replace('*', '=')))));
        // The second video's input (index 2, after video 1's clip and null source) is scaled to
        // the output size and rate before stacking.
        Assert.Contains("[2:v:0]scale=320:180,fps=30[2_v_0__next]", script);

        Assert.StartsWith("-ss 1 -t 43 -i \"/videos/one.mp4\" -f lavfi -t 43 -i \"nullsrc=s=320x180:r=30\" -ss 8 -t 83 -i \"/videos/two.mp4\" -f lavfi -t 83 -i ", arguments);
        Assert.Contains("-f mpegts -c:v libopenh264 -c:a aac -b:v 20000k -profile:v main -/filter_complex ", arguments);
        // The command ends in '−' for standard output, with the 83 s length of the longer video.
        Assert.EndsWith("-t 83  -map \"[video-output]\" -map \"[audio-output]\" - ", arguments);
        Assert.DoesNotContain("-y", arguments);
    }

    [Fact]
    public void Starting_at_sector_3_moves_the_seek_the_hud_rows_and_the_lap_times_by_the_first_two_sectors()
    {
        using var temp = new TempFolder();
        var layouts = new List<CommonHudLayout>
        {
            new SpeedMeterHudLayout(Width, Height, 240, 100, 80, 80, Meter(SpeedMeterOptions.SpeedUnit.Km, 180), temp.Path) { Category = HudCategory.SpeedMeter },
            new CommonHudLayout(Width, Height, 0, 0, 128, 72) { Category = HudCategory.LapTime, SpecificPath = HudFolder(temp.Path) },
            new CommonHudLayout(Width, Height, 96, 140, 128, 40) { Category = HudCategory.SpeedGraph },
        };
        var options = Options(temp.Path, Video(temp.Path, 1, new[] { Laps[1] }, layouts, "/videos/one.mp4"));
        var video = options.Video1;
        // Sectors of 10, 10 and 20 s: starting at sector 2 skips 10 s, at sector 3 skips 20 s, and
        // −1 and 1 both skip none. The loop ends with sector 3, which the export below uses.
        foreach (var (sector, seconds) in new[] { (-1, 0.0), (1, 0), (2, 10), (3, 20) })
        {
            video.SetSectorNumberOffset(sector);
            Assert.Equal(seconds, video.SectorOffset.TotalSeconds, 1);
        }
        var mixer = Mixer(options);

        mixer.ExportFilters();
        mixer.ExportMovieParams(0);
        var arguments = mixer.GetEncoderArguments(new EncodeProfile("test", new(), Width, Height, "mp4", "libx264", 30, "aac", "", "", Array.Empty<string>()));
        var container = MovieParamsContainer.Deserialize(video.ContainerPath);

        // the clip starts 2 s before sector 3 (3 s + 20 s into the video) and runs its 20 s and the margins
        var input = Regex.Match(arguments, @"^-ss (\S+) -t (\S+) -i ");
        // The seek is 2 s before sector 3: 3 s start line + 20 s − 2 s = 21 s.
        Assert.Equal(21, double.Parse(input.Groups[1].Value, CultureInfo.InvariantCulture), 1);
        // The length is sector 3's 20 s plus the 2 s and 1 s margins, 23 s.
        Assert.Equal(23, double.Parse(input.Groups[2].Value, CultureInfo.InvariantCulture), 1);
        // HUD rows from 2 s before sector 3 to 1 s after the lap; the lap started 18 s before the clip
        Assert.Equal(20 + 201 + 10, container.Speeds.Count);
        Assert.Equal((2, LapFrame.HudState.Countup), (container.LapParams.LapFrames[20].Number, container.LapParams.LapFrames[20].State));
        // Lap 2 began 20 s before sector 3, which is 18 s before the clip start (−20 + 2); lap 3
        // starts 22 s in.
        Assert.Equal(new[] { -18.0, 22.0 }, container.LapParams.LapStartTimes.Select(x => Math.Round(x / 1000, 1)));
        // 40 s to lap 2, plus 20 s to sector 3, less the 2 s margin.
        Assert.Equal(58, container.LapParams.MovieStartTime / 1000, 1);
        Assert.Equal(20 + 201 + 10, container.GraphParams.Points.Count);
        container.GraphParams.Images.ForEach(File.Delete);
    }

    [Fact]
    public void MovieMixer_rejects_a_missing_video_laps_or_video_index_and_wants_filters_before_arguments()
    {
        using var temp = new TempFolder();
        // A one-space title; its old SpecificPath should be cleared once pre-scaling finds nothing
        // to draw.
        var title = Title(" ", 5);
        title.SpecificPath = "old.png";
        var options = Options(temp.Path, Video(temp.Path, 1, new[] { Laps[1] }, new List<CommonHudLayout> { title }, "/videos/one.mp4"));
        // No video path and, after the next line, no laps, which the constructor rejects.
        var noLaps = Options(temp.Path, Video(temp.Path, 1, new[] { Laps[1] }, new List<CommonHudLayout>()));
        noLaps.Video1.ExportLaps = new List<Lap>();
        var mixer = Mixer(options);
        var profile = new EncodeProfile("test", new(), Width, Height, "mp4", "libx264", 30, "aac", "", "", Array.Empty<string>());

        Assert.Throws<ArgumentNullException>(() => Mixer(null));
        Assert.Throws<ArgumentNullException>(() => Mixer(Options(temp.Path, null)));
        Assert.Throws<ArgumentOutOfRangeException>(() => Mixer(noLaps));
        // Only Video1 is set, so index 1 is out of range for ExportMovieParams, as is index 2 for
        // pre-scaling.
        Assert.Throws<ArgumentOutOfRangeException>(() => mixer.ExportMovieParams(1));
        Assert.Throws<ArgumentOutOfRangeException>(() => mixer.GeneratePreScaledParts(2, temp.Path));
        // Asking for arguments before ExportFilters throws.
        Assert.Throws<InvalidOperationException>(() => mixer.GetEncoderArguments(profile));

        // a blank title text has no picture, so the script overlays none
        mixer.GeneratePreScaledParts(0, temp.Path);
        mixer.ExportFilters();
        Assert.Equal("", title.SpecificPath);
        // No looped picture input appears, because the blank title has no image.
        Assert.DoesNotContain("loop", mixer.GetEncoderArguments(profile));
        Assert.Throws<ArgumentNullException>(() => mixer.GetEncoderArguments(null));
    }

    [Fact]
    public void SpeedMeterMixer_shows_and_calibrates_in_the_meter_unit_and_fills_frames_between_rows()
    {
        // With the meter rate equal to the 10 Hz rows, each row gives one angle.
        var options = new MovieMixerOptions { SpeedMeterFps = 10 };
        List<float> angles = null;
        List<int> Mix(SpeedMeterOptions meter, params double[] kmh)
        {
            // Speeds are given in km/h and stored in knots (÷ 1.852). An index past the end reuses
            // the last speed, so the final row's next row equals it.
            GprmcRow Row(int i) => new(SquareCircuit.Start, SquareCircuit.ToCoordinates(0, 0), (float)(kmh[Math.Min(i, kmh.Length - 1)] / 1.852), 90, 0);
            var container = new MovieParamsContainer { GpsRate = 10 };
            for (var i = 0; i < kmh.Length; i++)
            {
                // Each row is added with its successor, which the mixer uses to fill in frames
                // between rows.
                new SpeedMeterMixer(options).AddRow(Row(i), Row(i + 1), container, meter);
            }
            angles = container.SpeedAngles;
            return container.Speeds;
        }

        // km/h on a dial from -135 to 135 degrees, 45 degrees at 100 km/h, 135 at 300 km/h
        Assert.Equal(new[] { 50, 200 }, Mix(Meter(SpeedMeterOptions.SpeedUnit.Km, 300, switchSpeed: 100), 50, 200));
        Assert.Equal(new[] { -45.0, 90.0 }, angles.Select(x => Math.Round(x, 2)));
        // 100 km/h is 62.14 mph: on a 120 mph dial 51.8 % of 270 degrees from -135
        Assert.Equal(new[] { 62 }, Mix(Meter(SpeedMeterOptions.SpeedUnit.Mile, 120), 100));
        Assert.Equal(100 / 1.609344 / 120 * 270 - 135, angles.Single(), 2);
        // 30 fps from 10 Hz rows: two frames between rows on the way to the next row's angle
        options.SpeedMeterFps = 30;
        Mix(Meter(SpeedMeterOptions.SpeedUnit.Km, 180), 72, 90);
        // At 30 fps each row gives three angles moving toward the next row's angle: 72 km/h (−27)
        // to 90 km/h (0) in steps of 9. The last row's successor is itself, so it stays at 0.
        Assert.Equal(new[] { -27.0, -18, -9, 0, 0, 0 }, angles.Select(x => Math.Round(x, 2)));
    }

    [Fact]
    public void CornerSpeedMixer_keeps_a_dip_deeper_than_the_threshold_and_shows_it_for_the_display_length()
    {
        // knots: 60 for 20 rows, down by 3 a row to 30 (row 29), back up to 60 (row 39), then a 2-knot dip at row 46
        var knots = Enumerable.Repeat(60.0, 20).Concat(Enumerable.Range(1, 10).Select(i => 60.0 - 3 * i)).Concat(Enumerable.Range(1, 10).Select(i => 30.0 + 3 * i))
            .Concat(Enumerable.Repeat(60.0, 20)).ToArray();
        // This dip is only 2 knots (about 3.7 km/h), below the 10 km/h threshold, so it must not
        // make a corner.
        knots[45] = knots[47] = 59;
        knots[46] = 58;
        // Rows 0.1 s apart at a 10 Hz rate.
        var rows = new GprmcCollection(knots.Select((x, i) => new GprmcRow(SquareCircuit.Start.AddSeconds(i / 10.0), SquareCircuit.ToCoordinates(0, 0), (float)x, 0, 0)), 10, 0, "dip");
        var options = new MovieMixerOptions { CornerSpeedThreshold = 10, CornerSpeedDisplayLength = TimeSpan.FromSeconds(2) };
        var container = new MovieParamsContainer();

        new CornerSpeedMixer(options, new MovieMixerVideoOptions { Rows = rows }).AddCornerSpeedData(0, rows.Count - 1, container);

        // 111 km/h down to 55 km/h, found when the 5-row average turns up (row 30), shown for 2 s
        var corner = Assert.Single(container.CornerSpeedParams.CornerSpeeds);
        // 60 and 30 knots are 111.12 and 55.56 km/h, recorded as 111 and 55.
        Assert.Equal((111, 55, 30), (corner.MaxSpeed, corner.MinSpeed, corner.MinSpeedIndex));
        // Rows 0–29 show nothing, then the corner shows for 21 rows (2 s at 10 Hz, rows 30 to 50
        // inclusive), then nothing for the last 9 of the 60 rows.
        var shown = Enumerable.Repeat(-1, 30).Concat(Enumerable.Repeat(0, 21)).Concat(Enumerable.Repeat(-1, 9));
        Assert.Equal(shown, container.CornerSpeedParams.CornerRenderingIndexes);
    }

    private static (int, int) Size(string path)
    {
        // The bitmap is disposed once its size is read.
        using var bitmap = SKBitmap.Decode(path);
        return (bitmap.Width, bitmap.Height);
    }
}
