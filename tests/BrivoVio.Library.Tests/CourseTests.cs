/*
 * Exercises the course library on a fresh temporary folder. Helpers write preset control, course
 * and sector files and user JSON lines in the text layouts the repository reads. The tests then
 * load them through CourseCompatibleRepository, pick those near a track with CourseFinder, save
 * lines with CourseExporter, install zipped updates with CourseUpdater and render PNG maps with
 * CourseBitmapRendererSkia. Each test makes its own TempFolder and options, so no files or state
 * pass between tests; the static Corners and PitLane arrays are read-only inputs. Numbers are
 * written in round-trip form, so reloaded coordinates can be compared for exact equality.
 */
using System.Globalization;
using System.IO.Compression;
using BrivoVio.Library.Coordinate;
using BrivoVio.Library.Course;
using BrivoVio.Library.Course.Patch;
using BrivoVio.Library.Gps;
using Geodesy;
using SkiaSharp;

namespace BrivoVio.Library.Tests;

public class CourseTests
{
    // ---- data in the forms the repository reads ----

    private static readonly GlobalCoordinates[] Corners =
        new[] { (0, 0), (200, 0), (200, 200), (0, 200), (0, 0) }.Select(p => SquareCircuit.ToCoordinates(p.Item1, p.Item2)).ToArray();

    /// <summary>A pit lane south of the track: the second group of the course file.</summary>
    private static readonly GlobalCoordinates[] PitLane = { SquareCircuit.ToCoordinates(50, -20), SquareCircuit.ToCoordinates(150, -20) };

    /// <summary>
    /// "R" with the invariant culture writes a double whose text parses back to the identical value
    /// and never uses a comma decimal separator, which is what lets AssertSameLine compare reloaded
    /// points exactly.
    /// </summary>
    private static string F(double value) => value.ToString("R", CultureInfo.InvariantCulture);

    /// <summary>
    /// Longitude comes before latitude, each on its own line; the .ctl, .crs and .sct builders
    /// below all use this order for every point.
    /// </summary>
    private static string LonLat(GlobalCoordinates c) => F(c.Longitude.Degrees) + "\n" + F(c.Latitude.Degrees);

    /// <summary>
    /// One comment line, the course name, then the two points of a single line (four numbers); the
    /// load test expects this one line to come back as both the start and the finish line of the
    /// preset entry.
    /// </summary>
    private static string Ctl(GlobalCoordinateLine line) => "# control line\nSquare\n" + LonLat(line.A) + "\n" + LonLat(line.B) + "\n";

    /// <summary>
    /// "!1" follows the header, then every group opens with "SP" and lists its points;
    /// WriteSquarePreset passes the track and the pit lane, which load back as two coordinate
    /// groups in that order.
    /// </summary>
    private static string Crs(params GlobalCoordinates[][] groups)
        => "# course\n!1\n" + string.Concat(groups.Select(g => "SP\n" + string.Concat(g.Select(c => LonLat(c) + "\n"))));

    /// <summary>
    /// After the SPS_ATHLETE header, each sector line adds two points, A then B, with no separator
    /// between lines.
    /// </summary>
    private static string Sct(CourseSector sector)
        => "SPS_ATHLETE\n" + string.Concat(sector.Lines.Select(l => LonLat(l.A) + "\n" + LonLat(l.B) + "\n"));

    // Newtonsoft form of the lines as saved by the app: {"Latitude":{"Degrees":..},"Longitude":{"Degrees":..}}.
    private static string Json(GlobalCoordinates c) => $"{{\"Latitude\":{{\"Degrees\":{F(c.Latitude.Degrees)}}},\"Longitude\":{{\"Degrees\":{F(c.Longitude.Degrees)}}}}}";

    /// <summary>
    /// A line is an object holding its two ends as A and B, each in the nested Degrees form above.
    /// </summary>
    private static string Json(GlobalCoordinateLine l) => $"{{\"A\":{Json(l.A)},\"B\":{Json(l.B)}}}";

    /// <summary>
    /// The name is inserted without JSON escaping, so the names used here are plain words; IsPreset
    /// is written so the load test can show whether the stored flag is kept.
    /// </summary>
    private static string Json(CourseControlLine c, bool isPreset = false)
        => $"{{\"Name\":\"{c.Name}\",\"IsPreset\":{(isPreset ? "true" : "false")},\"StartLine\":{Json(c.StartLine)},\"FinishLine\":{Json(c.FinishLine)}}}";

    /// <summary>
    /// Sector JSON carries only the name and the array of lines, with no preset flag.
    /// </summary>
    private static string Json(CourseSector s) => $"{{\"Name\":\"{s.Name}\",\"Lines\":[{string.Join(",", s.Lines.Select(Json))}]}}";

    private static void Write(string folder, string file, string text)
    {
        // Creating the whole folder chain first lets callers write straight into nested country
        // and course folders.
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, file), text);
    }

    /// <summary>
    /// Preset files go under "preset" and custom and user files under "custom" in the temp folder,
    /// so they are deleted together with it.
    /// </summary>
    private static CourseCompatibleRepositoryOptions Options(TempFolder temp) => new()
    {
        CompatiblePath = Path.Combine(temp.Path, "preset"),
        CustomPath = Path.Combine(temp.Path, "custom"),
    };

    /// <summary>Preset course JPN/Square: control line, course (track and pit lane) and, if asked, sector lines.</summary>
    private static void WriteSquarePreset(CourseCompatibleRepositoryOptions o, bool withSectors = true)
    {
        // The country folder and the cl_ prefix place the file; the load test shows the course
        // name "Square" is taken from the file name after the prefix.
        Write(Path.Combine(o.CompatiblePath, "control", "JPN"), "cl_Square.ctl", Ctl(SquareCircuit.LineAcross(100)));
        Write(Path.Combine(o.CompatiblePath, "course", "JPN"), "cd_Square.crs", Crs(Corners, PitLane));
        // Leaving the sector file out lets the update test see Square.sct arrive as a new file
        // rather than an overwrite.
        if (withSectors) Write(Path.Combine(o.CompatiblePath, "sector", "JPN"), "Square.sct", Sct(SquareCircuit.Sectors()));
    }

    /// <summary>
    /// Only the latitude moves, and one degree puts the shifted shape far outside the square's
    /// bounds, which the finder and summary tests rely on.
    /// </summary>
    private static GlobalCoordinates North(GlobalCoordinates c, double degrees) => new(c.Latitude.Degrees + degrees, c.Longitude.Degrees);

    private static GlobalCoordinateLine North(GlobalCoordinateLine l, double degrees) => new(North(l.A, degrees), North(l.B, degrees));

    private static void AssertSameLine(GlobalCoordinateLine expected, GlobalCoordinateLine actual)
    {
        // Exact equality of both ends; it holds only because the files carry round-trip numbers.
        Assert.Equal(expected.A, actual.A);
        Assert.Equal(expected.B, actual.B);
    }

    private static void AssertSameLines(CourseSector expected, CourseSector actual)
    {
        // The counts are compared first, so the loop cannot index past the end of the actual list.
        Assert.Equal(expected.Lines.Count, actual.Lines.Count);
        for (var i = 0; i < expected.Lines.Count; i++) AssertSameLine(expected.Lines[i], actual.Lines[i]);
    }

    // ---- course database ----

    [Fact]
    public async Task Repository_loads_courses_and_user_lines_as_the_app_selects_them()
    {
        // The setup has three parts: a preset Square (JPN), a preset Far (USA) with only a control
        // file, and "Mine" user lines. The custom per-course lines Short and Two sit under
        // custom/Control and custom/Sector in JPN/Square.
        using var temp = new TempFolder();
        var o = Options(temp);
        WriteSquarePreset(o);
        Write(Path.Combine(o.CompatiblePath, "control", "USA"), "cl_Far.ctl", Ctl(North(SquareCircuit.LineAcross(100), 1)));
        var mine = SquareCircuit.ControlLine("Mine");
        Write(o.UserDefinedControlLineFolder(), "Mine.json", Json(mine));
        Write(o.UserDefinedSectorLineFolder(), "Mine.json", Json(SquareCircuit.Sectors("Mine")));
        Write(Path.Combine(o.CustomPath, "Control", "JPN", "Square"), "Short.json", Json(SquareCircuit.ControlLine("Short"), isPreset: true));
        Write(Path.Combine(o.CustomPath, "Sector", "JPN", "Square"), "Two.json", Json(SquareCircuit.Sectors("Two")));
        ICourseImporter repo = new CourseCompatibleRepository(o);

        // The summaries are sorted by name because the test does not rely on the order the
        // repository returns.
        var summaries = (await repo.LoadCourseSummariesAsync()).OrderBy(x => x.Name).ToList();
        // Far is listed although it has no course file, so a control file alone is enough for a
        // summary.
        Assert.Equal(new[] { ("Far", "USA"), ("Square", "JPN") }, summaries.Select(x => (x.Name, x.CountryCode)));
        Assert.True(repo.IsCoursePackageExists("Square", "JPN"));
        // The existence check depends on the country: Square only exists under JPN.
        Assert.False(repo.IsCoursePackageExists("Square", "USA"));

        var package = await repo.LoadCoursePackageAsync("Square", "JPN");
        // The .ctl line loads as "Official" and is preset. Short was stored with IsPreset true but
        // loads as false, so the flag depends on which folder the line comes from, not on the
        // JSON.
        Assert.Equal(new[] { ("Official", true), ("Short", false) }, package.ControlLines.Select(x => (x.Name, x.IsPreset)));
        AssertSameLine(SquareCircuit.LineAcross(100), package.ControlLines[0].StartLine);
        AssertSameLine(SquareCircuit.LineAcross(100), package.ControlLines[0].FinishLine);
        // Two coordinate groups, track then pit lane, as written by Crs.
        Assert.Equal(new[] { Corners, PitLane }, package.Coordinates.Select(g => g.ToArray()));
        Assert.Equal(new[] { ("Official", true), ("Two", false) }, package.SectorLines.Select(x => (x.Name, x.IsPreset)));
        AssertSameLines(SquareCircuit.Sectors(), package.SectorLines[0]);

        // The call returns one package per summary, in the order the summaries are given.
        var packages = await repo.LoadCoursePackagesAsync(summaries);
        Assert.Equal(new[] { "Far", "Square" }, packages.Select(x => x.Name));

        var userSummaries = await repo.LoadUserDefinedCoursePackagesAsync();
        var userSummary = Assert.Single(userSummaries);
        // User-defined control lines are listed as course summaries with an empty country code.
        Assert.Equal(("Mine", ""), (userSummary.Name, userSummary.CountryCode));
        // The summary rectangle of a user line runs from the start line's A to its B.
        Assert.Equal((mine.StartLine.A, mine.StartLine.B), (userSummary.CoordsRect.Location, userSummary.CoordsRect.BottomRight));
        AssertSameLine(mine.FinishLine, Assert.Single(await repo.LoadUserDefinedCourseControlLinesAsync(userSummaries)).FinishLine);
        // The "Mine" sector file loads with the same lines as the circuit's sectors, since only
        // the name differs.
        AssertSameLines(SquareCircuit.Sectors(), Assert.Single(await repo.LoadUserDefinedSectorLinesAsync()));
    }

    [Fact]
    public async Task Course_summaries_span_all_course_groups_or_else_the_control_line()
    {
        using var temp = new TempFolder();
        var o = Options(temp);
        WriteSquarePreset(o);
        var far = North(SquareCircuit.LineAcross(100), 1);
        Write(Path.Combine(o.CompatiblePath, "control", "USA"), "cl_Far.ctl", Ctl(far));

        var summaries = (await new CourseCompatibleRepository(o).LoadCourseSummariesAsync()).ToDictionary(x => x.Name);

        // The rectangle covers every course group: the track spans 0 to 200 and the pit lane lies
        // at -20, so the corners are (0, -20) and (200, 200).
        Assert.Equal(SquareCircuit.ToCoordinates(0, -20), summaries["Square"].CoordsRect.Location);
        Assert.Equal(SquareCircuit.ToCoordinates(200, 200), summaries["Square"].CoordsRect.BottomRight);
        // Far has no course file, so its rectangle falls back to the control line's two ends.
        Assert.Equal((far.A, far.B), (summaries["Far"].CoordsRect.Location, summaries["Far"].CoordsRect.BottomRight));
    }

    [Fact]
    public async Task User_defined_lines_are_listed_from_the_configured_control_folder()
    {
        using var temp = new TempFolder();
        var o = Options(temp);
        // The exporter and the repository both take the folder name from the same options object,
        // so the line can only be found if both use the renamed folder.
        o.ControlLineFolderName = "Lines";
        await new CourseExporter(o).SaveUserDefinedControlLineAsync(SquareCircuit.ControlLine("Mine"));

        var repo = new CourseCompatibleRepository(o);
        var summary = Assert.Single(await repo.LoadUserDefinedCoursePackagesAsync());

        Assert.Equal("Mine", summary.Name);
        Assert.Equal("Mine", (await repo.LoadUserDefinedCourseControlLineAsync(summary.Name)).Name);
    }

    [Fact]
    public async Task Missing_user_folders_give_empty_lists_and_broken_files_are_skipped()
    {
        using var temp = new TempFolder();
        var o = Options(temp);
        var repo = new CourseCompatibleRepository(o);

        // The user folders do not exist yet, and the calls give empty lists rather than throwing.
        Assert.Empty(await repo.LoadUserDefinedCoursePackagesAsync());
        Assert.Empty(await repo.LoadUserDefinedSectorLinesAsync());

        Write(o.UserDefinedControlLineFolder(), "Good.json", Json(SquareCircuit.ControlLine("Good")));
        // The broken files sit next to the good ones in each folder; only the good ones should be
        // listed.
        Write(o.UserDefinedControlLineFolder(), "Broken.json", "{ not json");
        Write(o.UserDefinedSectorLineFolder(), "Good.json", Json(SquareCircuit.Sectors("Good")));
        Write(o.UserDefinedSectorLineFolder(), "Broken.json", "[1, 2");

        Assert.Equal("Good", Assert.Single(await repo.LoadUserDefinedCoursePackagesAsync()).Name);
        Assert.Equal("Good", Assert.Single(await repo.LoadUserDefinedSectorLinesAsync()).Name);
    }

    [Fact]
    public async Task LoadCoursePackage_needs_a_country()
    {
        using var temp = new TempFolder();
        var o = Options(temp);
        WriteSquarePreset(o);

        // A blank country gives ArgumentOutOfRangeException instead of a search for the course.
        await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => new CourseCompatibleRepository(o).LoadCoursePackageAsync("Square", " "));
    }

    // ---- courses and sector lines near a track ----

    [Fact]
    public async Task Finder_finds_the_course_and_sector_lines_the_track_runs_in()
    {
        // These rows run a little over one lap of the circuit.
        var rows = SquareCircuit.LoadRows(45);
        // The rectangle reaches 10 beyond the track on every side, so every sample lies inside it.
        var square = new CoursePackageSummary { Name = "Square", CoordsRect = new CoordsRect(SquareCircuit.ToCoordinates(-10, -10), SquareCircuit.ToCoordinates(210, 210)) };
        var far = new CoursePackageSummary { Name = "Far", CoordsRect = new CoordsRect(North(square.CoordsRect.Location, 1), North(square.CoordsRect.BottomRight, 1)) };
        var sectors = SquareCircuit.Sectors();
        // The same sector lines moved a degree north, where the track never runs.
        var farSectors = new CourseSector { Name = "Far", Lines = sectors.Lines.Select(l => North(l, 1)).ToList() };
        var finder = new CourseFinder();

        // Assert.Same shows the finder returns the instances it was given, not copies.
        Assert.Same(square, Assert.Single(await finder.FindNearCoursesAsync(new[] { far, square }, rows)));
        Assert.Same(sectors, Assert.Single(await finder.FindNearSectorLinesAsync(new[] { farSectors, sectors }, rows)));
    }

    [Fact]
    public void Finder_tests_the_track_between_samples_not_only_the_samples()
    {
        var rows = SquareCircuit.LoadRows(45);
        var line = SquareCircuit.LineAcross(100);
        // A control line is an area without width: no sample lies on it, but the track crosses it.
        var crossed = new CoursePackageSummary { Name = "Line", CoordsRect = new CoordsRect(line.A, line.B) };
        // The infield lies within the track's bounds, but the track never enters it.
        var infield = new CoursePackageSummary { Name = "Infield", CoordsRect = new CoordsRect(SquareCircuit.ToCoordinates(50, 50), SquareCircuit.ToCoordinates(150, 150)) };

        // The zero-width rectangle of the line must be reported, and only segments between samples
        // can reach it. The infield must be rejected, though the track's overall bounds would
        // contain it.
        var found = new CourseFinder(collisionLimit: 5).FindNearCourses(new[] { crossed, infield }, rows);

        Assert.Same(crossed, Assert.Single(found));
    }

    // ---- saving lines ----

    [Fact]
    public async Task Exporter_saves_lines_that_load_back_with_the_same_coordinates()
    {
        using var temp = new TempFolder();
        var o = Options(temp);
        WriteSquarePreset(o);
        var repo = new CourseCompatibleRepository(o);
        ICourseExporter exporter = new CourseExporter(o);
        var course = await repo.LoadCoursePackageAsync("Square", "JPN");
        var control = SquareCircuit.ControlLine("Mine");
        // Moving the finish line to 120 makes start and finish differ, so a swapped or duplicated
        // line would fail the reload checks.
        control.FinishLine = SquareCircuit.LineAcross(120);
        var sector = SquareCircuit.Sectors("Mine");

        // Lines saved against a course are stored with that course, not as user-defined lines, as
        // the next two assertions show.
        await exporter.SaveCourseControlLineAsync(course, control);
        await exporter.SaveSectorLineAsync(course, sector);

        Assert.True(exporter.IsControlLineExists(course, "Mine") && exporter.IsSectorLineExists(course, "Mine"));
        Assert.False(exporter.IsUserDefinedControlLineExists("Mine") || exporter.IsUserDefinedSectorLineExists("Mine"));

        await exporter.SaveUserDefinedControlLineAsync(control);
        await exporter.SaveUserDefinedSectorLineAsync(sector);

        Assert.True(exporter.IsUserDefinedControlLineExists("Mine") && exporter.IsUserDefinedSectorLineExists("Mine"));
        // The saved file uses the nested {"Degrees": ...} form, the same one the Json helpers
        // write.
        Assert.Contains("\"Latitude\":{\"Degrees\":", File.ReadAllText(o.UserDefinedControlLinePath("Mine")), StringComparison.Ordinal);

        var reloaded = await repo.LoadCoursePackageAsync("Square", "JPN");
        // Index 1 is used because index 0 is the preset "Official" line from the .ctl file.
        AssertSameLine(control.StartLine, reloaded.ControlLines[1].StartLine);
        AssertSameLine(control.FinishLine, reloaded.ControlLines[1].FinishLine);
        AssertSameLines(sector, reloaded.SectorLines[1]);
        var userLine = await repo.LoadUserDefinedCourseControlLineAsync("Mine");
        AssertSameLine(control.StartLine, userLine.StartLine);
        AssertSameLine(control.FinishLine, userLine.FinishLine);
        AssertSameLines(sector, Assert.Single(await repo.LoadUserDefinedSectorLinesAsync()));
    }

    // ---- course update packages ----

    private static string Zip(string folder, params (string Name, string Text)[] entries)
    {
        // Each entry name is stored exactly as given, including a leading slash or any folder
        // levels.
        var path = Path.Combine(folder, "update.zip");
        using var zip = ZipFile.Open(path, ZipArchiveMode.Create);
        foreach (var (name, text) in entries)
        {
            // Each writer is disposed before the next CreateEntry, since ZipArchive in Create mode
            // allows only one entry stream to be open at a time.
            using var writer = new StreamWriter(zip.CreateEntry(name).Open());
            writer.Write(text);
        }
        return path;
    }

    [Fact]
    public async Task Update_package_is_analyzed_extracted_and_installed()
    {
        using var temp = new TempFolder();
        var o = Options(temp);
        // Without a sector file, Square.sct is new in the package, while cl_Square.ctl and
        // cd_Square.crs already exist.
        WriteSquarePreset(o, withSectors: false);
        var repo = new CourseCompatibleRepository(o);
        var updater = new CourseUpdater(repo, o);
        // The empty course file and the cl_New control file check that an update can clear a
        // course's coordinates and can add a course that is not there yet.
        var zip = Zip(temp.Path,
            ("JPN/cl_Square.ctl", Ctl(SquareCircuit.LineAcross(120))),
            ("JPN/Square.sct", Sct(SquareCircuit.Sectors())),
            ("JPN/cd_Square.crs", ""),
            ("JPN/cl_New.ctl", Ctl(SquareCircuit.LineAcross(300))));

        var patches = updater.AnalyzeOfflinePackage(zip);

        // The file type follows the cl_/cd_ prefix or the .sct extension, and the name drops the
        // prefix and the extension. The last flag is true only where the file already exists.
        Assert.Equal(new[]
        {
            ("JPN/cl_Square.ctl", "Square", FileType.ControlLine, true),
            ("JPN/Square.sct", "Square", FileType.Sector, false),
            ("JPN/cd_Square.crs", "Square", FileType.Course, true),
            ("JPN/cl_New.ctl", "New", FileType.ControlLine, false),
        }, patches.Select(p => (p.Path, p.Name, p.FileType, p.IsOverrwrite)));

        var extracted = Directory.CreateDirectory(Path.Combine(temp.Path, "extracted")).FullName;
        updater.ExtractPatches(patches, extracted);

        // All four files are counted as installed.
        Assert.Equal(4, CourseUpdater.InstallPatches(extracted, o));
        var square = await repo.LoadCoursePackageAsync("Square", "JPN");
        // There is still a single control line, with the new finish at 120, so the update replaced
        // the preset file instead of adding one.
        AssertSameLine(SquareCircuit.LineAcross(120), Assert.Single(square.ControlLines).FinishLine);
        // The empty .crs leaves a course with no coordinate groups.
        Assert.Empty(square.Coordinates);
        AssertSameLines(SquareCircuit.Sectors(), Assert.Single(square.SectorLines));
        Assert.True(repo.IsCoursePackageExists("New", "JPN"));
    }

    [Fact]
    public void AnalyzeOfflinePackage_takes_only_course_files_in_a_country_folder()
    {
        using var temp = new TempFolder();
        var o = Options(temp);
        var zip = Zip(temp.Path,
            ("JPN/cl_Ok.ctl", "x"), ("usa/cd_Low.crs", "x"),
            ("cl_Root.ctl", "x"), ("JP/cl_Short.ctl", "x"), ("JPN/sub/cl_Deep.ctl", "x"), ("JPN/readme.txt", "x"));

        var patches = new CourseUpdater(new CourseCompatibleRepository(o), o).AnalyzeOfflinePackage(zip);

        // Only files directly inside a three-letter country folder with a course prefix are kept.
        // Root, two-letter, nested and .txt entries are dropped, and "usa" comes back as "USA".
        Assert.Equal(new[] { ("JPN", "Ok"), ("USA", "Low") }, patches.Select(p => (p.CountryName, p.Name)));
    }

    [Fact]
    public void ExtractPatches_refuses_an_entry_that_leads_out_of_the_folder()
    {
        using var temp = new TempFolder();
        var o = Options(temp);
        // The leading slash makes the entry name an absolute path.
        var zip = Zip(temp.Path, ("/ev/cl_Evil.ctl", "x"));
        var updater = new CourseUpdater(new CourseCompatibleRepository(o), o);
        var patches = updater.AnalyzeOfflinePackage(zip);
        var extracted = Directory.CreateDirectory(Path.Combine(temp.Path, "extracted")).FullName;

        // Extraction throws instead of writing the entry. The next two checks show nothing was
        // written at the root path, with the country upper-cased, and nothing inside the target
        // folder.
        Assert.Throws<InvalidDataException>(() => updater.ExtractPatches(patches, extracted));
        Assert.False(File.Exists("/EV/cl_Evil.ctl"));
        Assert.Empty(Directory.EnumerateFileSystemEntries(extracted));
    }

    [Fact]
    public void InstallPatches_counts_only_course_files_in_country_folders()
    {
        using var temp = new TempFolder();
        var o = Options(temp);
        var source = Path.Combine(temp.Path, "source");
        // Neither the root-level log nor the readme inside JPN counts; only cl_A.ctl is installed,
        // so the count is 1.
        Write(source, "error.log", "x");
        Write(Path.Combine(source, "JPN"), "readme.txt", "x");
        Write(Path.Combine(source, "JPN"), "cl_A.ctl", Ctl(SquareCircuit.LineAcross(100)));

        Assert.Equal(1, CourseUpdater.InstallPatches(source, o));
        Assert.True(new CourseCompatibleRepository(o).IsCoursePackageExists("A", "JPN"));
        // The readme stays in the source folder.
        Assert.True(File.Exists(Path.Combine(source, "JPN", "readme.txt")));
    }

    // ---- map images ----

    private static CoursePackage SquareCourse() => new() { Name = "Square", CountryCode = "JPN", Coordinates = { Corners.ToList() } };

    /// <summary>Checks a square outline with its near edges at the one-pixel margin and far edges at the given pixels.</summary>
    private static (int Width, int Height) AssertSquareOutline(string path, int farX, int farY)
    {
        // Decode returns null for a file it cannot read, which is checked on the next line.
        using var bitmap = SKBitmap.Decode(path);
        Assert.NotNull(bitmap);
        // A pixel counts as drawn when its alpha is above zero, so the background has to be
        // transparent.
        bool Drawn(int x, int y) => bitmap.GetPixel(x, y).Alpha > 0;
        var (midX, midY) = (farX / 2, farY / 2);
        // The outline touches the one-pixel margin at x = 1 and y = 1 and the far edges at farX
        // and farY, each checked at the middle of the opposite axis.
        Assert.True(Drawn(1, midY) && Drawn(farX, midY) && Drawn(midX, 1) && Drawn(midX, farY));
        // The centre is empty, so the shape is drawn as an outline, not filled.
        Assert.False(Drawn(midX, midY));
        // When the bitmap is wider than the shape, a point 10 pixels past the far edge must be
        // empty, so the shape is not stretched to the full width.
        if (bitmap.Width > farX + 10) Assert.False(Drawn(farX + 10, midY));
        return (bitmap.Width, bitmap.Height);
    }

    [Fact]
    public void GenerateMapImage_draws_the_course_at_the_asked_size()
    {
        using var temp = new TempFolder();
        var path = Path.Combine(temp.Path, "course.png");
        var renderer = new CourseBitmapRendererSkia();

        // A height of -1 is taken from the shape's aspect: width 200 gives height 199.
        renderer.GenerateMapImage(SquareCourse(), 200, -1, CourseMapDisplayOptions.Simple, path);

        // The square is about as high as wide on the Mercator map at latitude 35 (0.5 % less).
        Assert.Equal((200, 199), AssertSquareOutline(path, 198, 197));

        // With the width at -1 and the height at 100, the width comes out at 100 for this
        // near-square shape.
        renderer.GenerateMapImage(SquareCourse(), -1, 100, CourseMapDisplayOptions.Simple, path);
        Assert.Equal(100, SKBitmap.DecodeBounds(path).Width);
    }

    [Fact]
    public void GenerateMapImage_draws_the_track_at_the_asked_size()
    {
        using var temp = new TempFolder();
        var rows = SquareCircuit.LoadRows(45);
        var path = Path.Combine(temp.Path, "track.png");
        var renderer = new CourseBitmapRendererSkia();

        renderer.GenerateMapImage(rows, 300, 150, CourseMapDisplayOptions.Simple, path);

        // At 300 by 150 the square fits the 150 height (far edges at 149 and 148) and leaves the
        // rest of the width empty.
        Assert.Equal((300, 150), AssertSquareOutline(path, 149, 148));
        // Leaving both sizes at -1 throws ArgumentOutOfRangeException.
        Assert.Throws<ArgumentOutOfRangeException>(() => renderer.GenerateMapImage(rows, -1, -1, CourseMapDisplayOptions.Simple, path));
    }

    [Fact]
    public void GenerateMapImage_over_a_larger_earlier_file_leaves_only_the_new_image()
    {
        using var temp = new TempFolder();
        var rows = SquareCircuit.LoadRows(45);
        var renderer = new CourseBitmapRendererSkia();
        string Path_(string name) => Path.Combine(temp.Path, name);

        renderer.GenerateMapImage(SquareCourse(), 400, -1, CourseMapDisplayOptions.Simple, Path_("course.png"));
        renderer.GenerateMapImage(SquareCourse(), 100, -1, CourseMapDisplayOptions.Simple, Path_("course.png"));
        renderer.GenerateMapImage(SquareCourse(), 100, -1, CourseMapDisplayOptions.Simple, Path_("course-fresh.png"));
        renderer.GenerateMapImage(rows, 400, -1, CourseMapDisplayOptions.Simple, Path_("track.png"));
        renderer.GenerateMapImage(rows, 100, -1, CourseMapDisplayOptions.Simple, Path_("track.png"));
        renderer.GenerateMapImage(rows, 100, -1, CourseMapDisplayOptions.Simple, Path_("track-fresh.png"));

        // A small image written over a larger earlier file must match a freshly written file byte
        // for byte, so no bytes of the longer earlier file may remain.
        Assert.Equal(File.ReadAllBytes(Path_("course-fresh.png")), File.ReadAllBytes(Path_("course.png")));
        Assert.Equal(File.ReadAllBytes(Path_("track-fresh.png")), File.ReadAllBytes(Path_("track.png")));
    }
}
