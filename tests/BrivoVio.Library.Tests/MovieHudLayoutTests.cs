/*
 * Tests the HUD layout types and their files. A layout turns editor pixels into fractions of the
 * frame and back into pixels at any output size, resizes to a new source aspect and checks that it
 * stays inside the frame. Layout sets round-trip through Newtonsoft JSON with a binder that writes
 * short type names, and accelerometer options round-trip through their own file. The margin
 * adjuster is checked against video and GPS lengths.
 */
using System.Collections.ObjectModel;
using BrivoVio.Library.Movie;
using BrivoVio.Library.Movie.FFmpeg;
using BrivoVio.Library.Movie.Hud;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace BrivoVio.Library.Tests;

public class MovieHudLayoutTests
{
    [Fact]
    public void Hud_layouts_give_pixel_sizes_follow_a_new_source_aspect_and_check_their_area()
    {
        // 256x144 at (128, 72) in a 1280x720 editor
        var layout = new CommonHudLayout(1280, 720, 128, 72, 256, 144) { Category = HudCategory.TitleImage };
        // 128 / 1280 and 72 / 720 give 0.1; the right and bottom edges are (128 + 256) / 1280 and
        // (72 + 144) / 720, 0.3.
        Assert.Equal(new[] { 0.1, 0.1, 0.3, 0.3 }, new[] { layout.Left, layout.Top, layout.Right, layout.Bottom }.Select(x => Math.Round(x, 9)));
        // At 1920x1080 the 0.2-wide, 0.2-high layout is 384x216 px.
        Assert.Equal((384, 216), (Math.Round(layout.GetWidthPx(1920), 6), Math.Round(layout.GetHeightPx(1080), 6)));
        Assert.True(layout.IsInValidArea());

        // a 400x100 image keeps the layout's width and takes its height from the image: 64 px
        layout.ChangeSourceSize(1280, 720, 400, 100);
        Assert.Equal((400, 100), (layout.OriginalWidth, layout.OriginalHeight));
        Assert.Equal((256, 64), (Math.Round(layout.GetWidthPx(1280), 6), Math.Round(layout.GetHeightPx(720), 6)));

        // Any edge outside 0–1 makes the area invalid, on the right or at the top.
        layout.Right = 1.01;
        Assert.False(layout.IsInValidArea());
        layout.Right = 1;
        layout.Top = -0.01;
        Assert.False(layout.IsInValidArea());

        // meter kinds: text position and circle diameters from their options, in pixels of the layout's width
        var left = new SpeedMeterHudLayout(1280, 720, 0, 0, 200, 100, new SpeedMeterOptions { MeterTextAlignment = SpeedMeterOptions.TextAlignment.Left }, "meter");
        var centre = new SpeedMeterHudLayout(1280, 720, 0, 0, 200, 100, new SpeedMeterOptions { MeterTextAlignment = SpeedMeterOptions.TextAlignment.Center }, "meter");
        // For left alignment the text's x is 0.3 of the 200 px layout width, 60; centre alignment
        // returns −1. The y is 0.7 of the 100 px height, 70.
        Assert.Equal((60, -1, 70), (left.GetTextPositionX(0.3, 1280), centre.GetTextPositionX(0.3, 1280), left.GetTextPositionY(0.7, 720)));
        var accelerometer = new AccelerometerHudLayout(1280, 720, 0, 0, 200, 200, new AccelerometerOptions { Diameter = 0.05f, TrajectoryDiameter = 0.045f, TrajectoryMinDiameter = 0.02f }, "g");
        // The diameters are fractions of the 200 px layout width: 0.05, 0.045 and 0.02 give 10, 9
        // and 4 px.
        Assert.Equal((10, 9, 4), (accelerometer.GetDiameterPx(1280), accelerometer.GetTrajectoryDiameterPx(1280), accelerometer.GetTrajectoryDiameterMinPx(1280)));
    }

    /// <summary>The binder of the app's LayoutConfigHelper: short type names, HUD types only.</summary>
    private sealed class LayoutBinder : ISerializationBinder
    {
        /// <summary>
        /// Only these types can be read back; their short names must be unique for the lookup
        /// below.
        /// </summary>
        private static readonly Type[] Known =
        {
            typeof(HudPersistentContainer), typeof(CommonHudLayout), typeof(AccelerometerHudLayout), typeof(SpeedMeterHudLayout),
            typeof(ReadOnlyCollection<CommonHudLayout>), typeof(OverlayHudLayout), typeof(TextHudLayout),
        };

        /// <summary>
        /// Single throws for a type name not in the list.
        /// </summary>
        public Type BindToType(string assemblyName, string typeName) => Known.Single(x => x.Name == typeName);

        /// <summary>
        /// Writes no assembly name, only the short type name.
        /// </summary>
        public void BindToName(Type serializedType, out string assemblyName, out string typeName) => (assemblyName, typeName) = (null, serializedType.Name);
    }

    [Fact]
    public void HudPersistentContainer_comes_back_from_the_app_layout_file_with_each_kind()
    {
        var layouts = new List<CommonHudLayout>
        {
            new SpeedMeterHudLayout(1280, 720, 1000, 440, 240, 240, new SpeedMeterOptions { Name = "Racing", Unit = SpeedMeterOptions.SpeedUnit.Mile, MaximumSpeed = 180 }, "/meters/Racing") { Category = HudCategory.SpeedMeter },
            new AccelerometerHudLayout(1280, 720, 40, 440, 200, 200, new AccelerometerOptions { Name = "Default(4G)", MaxValue = 4, PointCircleColor = new(230, 0, 18) }, "/g/Default") { Category = HudCategory.Accelerometer },
            new TextHudLayout(1280, 720, 320, 0, 640, 80) { Category = HudCategory.TitleText, Text = "Brivo Cup", Length = TimeSpan.FromSeconds(5) },
            new OverlayHudLayout(1280, 720, 900, 20, 360, 200) { Category = HudCategory.MirrorPiP, SpecificPath = "/videos/rear.mp4", VideoSeekTime = TimeSpan.FromSeconds(12) },
            new CommonHudLayout(1280, 720, 0, 0, 320, 320) { Category = HudCategory.CourseMap },
        };
        var stored = new HudPersistentContainer { IsReverseMainVideo = true, HudLayouts = layouts.AsReadOnly(), TitleText = "Brivo Cup", TitleImagePath = "/title.png" };
        // TypeNameHandling.Auto writes a type name only where the runtime type differs from the
        // declared one, so each layout subclass in the list keeps its kind on the way back.
        var settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto, SerializationBinder = new LayoutBinder() };

        var json = JsonConvert.SerializeObject(stored, Formatting.Indented, settings);
        var loaded = JsonConvert.DeserializeObject<HudPersistentContainer>(json, settings);

        Assert.Equal((true, "Brivo Cup", "/title.png"), (loaded.IsReverseMainVideo, loaded.TitleText, loaded.TitleImagePath));
        var back = loaded.HudLayouts.ToList();
        // Each layout comes back as its own subclass, in order, with the same category, edges and
        // path.
        Assert.Equal(layouts.Select(x => (x.GetType(), x.Category, x.Left, x.Top, x.Right, x.Bottom, x.SpecificPath)),
            back.Select(x => (x.GetType(), x.Category, x.Left, x.Top, x.Right, x.Bottom, x.SpecificPath)));
        var meter = (SpeedMeterHudLayout)back[0];
        Assert.Equal(("Racing", SpeedMeterOptions.SpeedUnit.Mile, 180, "/meters/Racing"), (meter.MeterOptions.Name, meter.MeterOptions.Unit, meter.MeterOptions.MaximumSpeed, meter.MeterDirectory));
        var g = (AccelerometerHudLayout)back[1];
        Assert.Equal(("Default(4G)", 4f, (byte)230), (g.MeterOptions.Name, g.MeterOptions.MaxValue, g.MeterOptions.PointCircleColor.R));
        Assert.Equal(("Brivo Cup", TimeSpan.FromSeconds(5)), (((TextHudLayout)back[2]).Text, ((TextHudLayout)back[2]).Length));
        Assert.Equal(TimeSpan.FromSeconds(12), ((OverlayHudLayout)back[3]).VideoSeekTime);
    }

    [Fact]
    public void Accelerometer_options_file_reads_back_what_it_holds()
    {
        using var temp = new TempFolder();
        // what AccelerometerOptions writes comes back
        var path = Path.Combine(temp.Path, "accelerometer.json");
        new AccelerometerOptions
        {
            Name = "Default(4G)", Diameter = 0.05f, TrajectoryDiameter = 0.045f, TrajectoryMinDiameter = 0.02f, MaxValue = 4,
            PointCircleColor = new(230, 0, 18), TrajectoryCircleColor = new(230, 76, 18), TrajectoryCircleEndColor = new(246, 171, 0),
        }.Serialize(path);

        var g = AccelerometerOptions.Deserialize(path);

        Assert.Equal(("Default(4G)", 0.05f, 0.045f, 0.02f, 4f), (g.Name, g.Diameter, g.TrajectoryDiameter, g.TrajectoryMinDiameter, g.MaxValue));
        // Colours are compared channel by channel as RGB.
        Assert.Equal(new[] { (230, 0, 18), (230, 76, 18), (246, 171, 0) },
            new[] { g.PointCircleColor, g.TrajectoryCircleColor, g.TrajectoryCircleEndColor }.Select(x => ((int)x.R, (int)x.G, (int)x.B)));
    }

    [Fact]
    public void MarginAdjuster_keeps_the_margins_within_the_video_and_takes_the_smaller_of_two()
    {
        static MarginAdjusterOptions Video(double startLine, double gps, double duration) => new()
        {
            StartLineVideoTime = TimeSpan.FromSeconds(startLine), GpsDuration = TimeSpan.FromSeconds(gps), VideoDuration = TimeSpan.FromSeconds(duration),
        };
        static (double, double) Seconds((TimeSpan Before, TimeSpan After) margin) => (margin.Before.TotalSeconds, margin.After.TotalSeconds);
        // The margins asked for: 5 s before and 3 s after.
        var adjuster = new MarginAdjuster(5, 3);

        // With the start line at 60 s and the laps ending at 140 s of a 200 s video, both margins
        // fit in full.
        Assert.Equal((5, 3), Seconds(adjuster.CalcMargin(Video(60, 80, 200))));
        // the start line 2 s into the video; the laps end 1 s before the video does
        Assert.Equal((2, 3), Seconds(adjuster.CalcMargin(Video(2, 80, 200))));
        // The laps end at 60 + 80 = 140 s of a 141 s video, so only 1 s is left after them.
        Assert.Equal((5, 1), Seconds(adjuster.CalcMargin(Video(60, 80, 141))));
        // With two videos, each margin is the smaller of the two: 2 s before from the first, 1 s
        // after from the second.
        Assert.Equal((2, 1), Seconds(adjuster.CalcMargin(Video(2, 80, 200), Video(60, 80, 141))));
    }
}
