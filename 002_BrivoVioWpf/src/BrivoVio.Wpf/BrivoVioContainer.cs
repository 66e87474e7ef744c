/*
 * Holds the state of two GPS tracks, "main" and "sub", each with up to two video paths, per-video
 * time gaps and a position offset, all exposed as reactive properties for binding. Opening a track
 * parses its text file on a worker thread, resets that side's gaps and offset, derives the video
 * paths from the file name and reruns lap analysis. For the main track only, a matching course is
 * searched among preset and user-defined data first, falling back to a suggestion dialog when the
 * match is ambiguous. Analysis shifts every fix by the offset, analyzes it against the current
 * course and wires each lap's output toggle. Course changes and reanalysis publish the selected
 * sector count through the event aggregator.
 */
using Livet.Messaging;
using BrivoVio.Library.Course;
using BrivoVio.Library.Extension;
using BrivoVio.Library.Gps;
using BrivoVio.Library.Record;
using BrivoVio.Wpf.Helper;
using Prism.Common;
using Prism.Dialogs;
using Prism.Events;
using Reactive.Bindings;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using BrivoVio.Wpf.ViewModels;
using BrivoVio.Wpf.Message;

namespace BrivoVio.Wpf;

public class BrivoVioContainer
{
    private readonly ICourseImporter _courseLoader;

    private readonly CourseFinder _courseFinder;

    private readonly IDialogService _dialogService;

    private readonly IEventAggregator _eventAggregator;

    /// <summary>
    /// Course
    /// </summary>
    public ReactivePropertySlim<CourseComposite> Course { get; set; }

    /// <summary>
    /// GPS
    /// </summary>
    public ReactivePropertySlim<GprmcCollection> GpsMain { get; set; }

    public ReactivePropertySlim<string> MainVideo1 { get; set; }

    public ReactivePropertySlim<TimeSpan> MainVideo1Gap { get; set; }

    public ReactivePropertySlim<string> MainVideo2 { get;set; }

    public ReactivePropertySlim<TimeSpan> MainVideo2Gap { get; set; }

    public ReactivePropertySlim<GprmcCollection> GpsSub { get; set; }

    public ReactivePropertySlim<string> SubVideo1 { get; set; }

    public ReactivePropertySlim<TimeSpan> SubVideo1Gap { get; set; }

    public ReactivePropertySlim<string> SubVideo2 { get; set; }

    public ReactivePropertySlim<TimeSpan> SubVideo2Gap { get; set; }

    public ReactivePropertySlim<IReadOnlyList<Lap>> GpsMainAnalyzed { get; }

    public ReactivePropertySlim<IReadOnlyList<Lap>> GpsSubAnalyzed { get; }

    private readonly CoordinateRenderingHelper _coordinateRenderingHelper;

    public ReactivePropertySlim<Point> GpsMainTransform { get; }

    public ReactivePropertySlim<Point> GpsSubTransform { get; }

    public ReactivePropertySlim<GprmcCollection> GpsSubTransformed { get; }

    public ReactivePropertySlim<GprmcCollection> GpsMainTransformed { get; }

    public InteractionMessenger MessageBoxMessenger { get; set; }
    public ReactivePropertySlim<bool> HasParadeLapMainGps { get; } = new(false);
    public ReactivePropertySlim<bool> HasParadeLapSubGps { get; } = new(false);

    public BrivoVioContainer(ICourseImporter courseLoader, CourseFinder courseFinder, IDialogService dialogService, IEventAggregator eventAggregator, CoordinateRenderingHelper coordinateRenderingHelper)
    {
        _courseLoader = courseLoader;
        _courseFinder = courseFinder;
        _dialogService = dialogService;
        _eventAggregator = eventAggregator;
        Course = new(new CourseComposite());
        // The same constructor arguments are used by the open and clear methods whenever a side is
        // reset to having no track.
        GpsMain = new(new GprmcCollection(-1, -1, string.Empty));
        MainVideo1 = new(string.Empty);
        MainVideo1Gap = new();
        MainVideo2 = new(string.Empty);
        MainVideo2Gap = new();
        GpsSub = new(new GprmcCollection(-1, -1, string.Empty));
        SubVideo1 = new(string.Empty);
        SubVideo1Gap = new();
        SubVideo2 = new(string.Empty);
        SubVideo2Gap = new();
        GpsMainTransform = new(new Point(0, 0));
        GpsSubTransform = new(new Point(0, 0));
        GpsSubTransformed = new(new GprmcCollection(-1, -1, string.Empty));
        GpsMainTransformed = new(new GprmcCollection(-1, -1, string.Empty));
        GpsMainAnalyzed = new([]);
        GpsSubAnalyzed = new([]);
        // Changing either parade-lap flag renumbers the laps of that side and may clear the first
        // lap's output mark.
        HasParadeLapMainGps.Subscribe(v => UpdateParadeLapMainState());
        HasParadeLapSubGps.Subscribe(v => UpdateParadeLapSubState());
        _coordinateRenderingHelper = coordinateRenderingHelper;
        MessageBoxMessenger = new InteractionMessenger();
    }

    public async Task<RequestAction> OpenVideo1(string path, Action<string>? progressUpdate)
    {
        GprmcCollection gpsData;
        try
        {
            // Running outside of the UI context.
            gpsData = await Task.Run(() => { return NmeaLoadBridge.GetParsedGpsData(path); })
                .ConfigureAwait(true); // The continuation will be run within UI context.
        }
        catch (GprmcLoadFailedException e)
        {
            // On a parse failure the user is warned and nothing is reset, so a previously loaded
            // main track, its videos and offset remain as they were.
            this.MessageBoxMessenger.Raise(new InformationMessage(
            Properties.Resources.Failed_to_Load__Please_select_correct_file_ + string.Format(CultureInfo.InvariantCulture, "\n({0})", e.Message)
            , Properties.Resources.LoadGPS, MessageBoxImage.Warning, "BasicMessage"));
            return RequestAction.None;
        }

        // Gaps and the offset are reset because they were tuned for the previous track and would
        // misalign the new one.
        this.MainVideo1Gap.Value = TimeSpan.Zero;
        this.MainVideo2Gap.Value = TimeSpan.Zero;
        this.MainVideo2.Value = string.Empty;
        this.GpsMainTransform.Value = new Point(0, 0);
        progressUpdate?.Invoke(Properties.Resources.Finding_match_course___);
        // If nearest course is found, this code will set course settings.
        var isCircuitFound = await this.SelectNearCoursesAsync(gpsData).ConfigureAwait(true);
        // The analysis run inside the course search still sees the previous GpsMain value, so the
        // explicit UpdateGpsMainAnalyzedData call below is what analyzes the new track.
        this.GpsMain.Value = gpsData;
        this.GpsMainTransformed.Value = new GprmcCollection(-1, -1, string.Empty);
        // Every ".txt" in the path is replaced, ignoring case; for example
        // "D:\run\VID_00012_0.TXT" becomes "D:\run\VID_00012_0.mp4".
        this.MainVideo1.Value = path.Replace(".txt", ".mp4", StringComparison.InvariantCultureIgnoreCase);
        this.MainVideo2.Value = FindSecondCamera(this.MainVideo1.Value);

        this.UpdateGpsMainAnalyzedData();

        if (isCircuitFound)
        {
            return RequestAction.None;
        }
        else
        {
            this.MessageBoxMessenger.Raise(new InformationMessage(
                Properties.Resources.No_circuit_found__Open__Course_Settings__to_set_control_line_
                , Properties.Resources.LoadGPS, MessageBoxImage.Warning, "BasicMessage"));
            // Returning ShowCourseEditDialog tells the caller to open course settings, since no
            // control line could be chosen automatically.
            return RequestAction.ShowCourseEditDialog;
        }
    }

    /// <summary>
    /// Mirrors OpenVideo1 for the sub track but skips the course search and progress reporting, so
    /// the sub track is analyzed against whatever course is currently set.
    /// </summary>
    public async Task<RequestAction> OpenVideo2(string path)
    {
        GprmcCollection gpsData;
        try
        {
            // Running outside of the UI context.
            gpsData = await Task.Run(() => { return BrivoVio.Library.Gps.NmeaLoadBridge.GetParsedGpsData(path); })
                .ConfigureAwait(true); // The continuation will be run within UI context.
        }
        catch (GprmcLoadFailedException e)
        {
            this.MessageBoxMessenger.Raise(new InformationMessage(
            Properties.Resources.Failed_to_Load__Please_select_correct_file_ + string.Format(CultureInfo.InvariantCulture, "\n({0})", e.Message)
            , Properties.Resources.LoadGPS, MessageBoxImage.Warning, "BasicMessage"));
            return RequestAction.None;
        }

        this.SubVideo1Gap.Value = TimeSpan.Zero;
        this.SubVideo2Gap.Value = TimeSpan.Zero;
        this.SubVideo2.Value = string.Empty;
        this.GpsSubTransform.Value = new Point(0, 0);
        this.GpsSub.Value = gpsData;
        this.GpsSubTransformed.Value = new GprmcCollection(-1, -1, string.Empty);
        this.SubVideo1.Value = path.Replace(".txt", ".mp4", StringComparison.InvariantCultureIgnoreCase);
        this.SubVideo2.Value = FindSecondCamera(this.SubVideo1.Value);

        this.UpdateSubAnalyzedData();

        return RequestAction.None;
    }

    /// <summary>
    /// Looks for the paired camera file next to the video: "VID_00012_0.mp4" maps to
    /// "VID_00012_1.mp4" and vice versa. Returns an empty string when the name does not end in _0
    /// or _1, does not match the pattern, or the pair file does not exist.
    /// </summary>
    private static string FindSecondCamera(string baseFile)
    {
        var fileName = Path.GetFileNameWithoutExtension(baseFile);
        if (fileName.EndsWith("_1", StringComparison.InvariantCulture) || fileName.EndsWith("_0", StringComparison.InvariantCulture))
        {
            Regex regex = new Regex(@"(?<common>VID_\d{5}_)(?<num>\d)\.(?<ext>\w+)");

            Match m = regex.Match(Path.GetFileName(baseFile));
            if (m.Success)
            {
                // The single camera digit is swapped, 0 to 1 and anything else to 0, while the
                // prefix and extension are kept.
                var nameTo = m.Groups["common"].Value + (m.Groups["num"].Value == "0" ? "1" : "0") + "." + m.Groups["ext"].Value;
                // GetDirectoryName returns null for a root path, in which case the bare file name
                // is probed.
                var fileTo = Path.Combine(Path.GetDirectoryName(baseFile) ?? "", nameTo);
                if (File.Exists(fileTo))
                {
                    return fileTo;
                }
            }
        }
        return string.Empty;
    }

    /// <summary>
    /// Find near courses from GPS data.
    /// </summary>
    /// <param name="gpsData"></param>
    /// <returns></returns>
    private async Task<bool> SelectNearCoursesAsync(GprmcCollection gpsData)
    {
        // Preset and user-defined courses are searched separately; presets come first in the
        // combined list, which the single-match checks below rely on only for the count.
        var presetCourses = await _courseLoader.LoadCourseSummariesAsync()
            .ConfigureAwait(true);

        var userCourses = await _courseLoader.LoadUserDefinedCoursePackagesAsync()
            .ConfigureAwait(true);
        var nearUserCourses = await _courseFinder.FindNearCoursesAsync(userCourses, gpsData)
            .ConfigureAwait(true);

        var nearPresetCourses = await _courseFinder.FindNearCoursesAsync(presetCourses, gpsData)
            .ConfigureAwait(true);

        var nearCourses = nearPresetCourses.Concat(nearUserCourses).ToList();

        // No find near courses.
        if (nearCourses.Count is 0)
        {
            // With no match, near lines are cleared and the current course is unset, which also
            // republishes a zero sector count and reanalyzes the main track.
            this.SetNearLinesData();
            this.SetCurrentCourseData(null, null, null);

            return false;
        }

        // Sector line is recommended using only existing data.
        var userDefinedSectorLines = await _courseLoader.LoadUserDefinedSectorLinesAsync()
            .ConfigureAwait(true);
        var userNearSectors = await _courseFinder.FindNearSectorLinesAsync(userDefinedSectorLines, gpsData)
            .ConfigureAwait(true);

        // One course package: Accept it right away.
        if (nearCourses.Count is 1
            && !string.IsNullOrEmpty(nearCourses[0].CountryCode)
            && userNearSectors.Count is 0)
        {
            var package = await _courseLoader.LoadCoursePackageAsync(nearCourses[0].Name, nearCourses[0].CountryCode)
                .ConfigureAwait(true);

            // Multiple sector lines must be selected manually.
            if (package.SectorLines.Count <= 1)
            {
                // ControlLines[0] requires the package to hold at least one control line; with
                // zero or one sector line, FirstOrDefault yields null or that single line.
                this.SetCurrentCourseData(package, package.ControlLines[0], package.SectorLines.FirstOrDefault());
                // userNearSectors is always empty on this path, so both near lists end up empty.
                this.SetNearLinesData(null, userNearSectors);

                return true;
            }
        }
        // One control line: Accept it right away.
        else if (nearCourses.Count is 1
            && string.IsNullOrEmpty(nearCourses[0].CountryCode)
            && userNearSectors.Count <= 1)
        {
            var line = await _courseLoader.LoadUserDefinedCourseControlLineAsync(nearCourses[0].Name)
                .ConfigureAwait(true);

            // The single near user sector, if there is one, becomes the current sector.
            this.SetCurrentCourseData(null, line, userNearSectors.FirstOrDefault());
            this.SetNearLinesData([line], userNearSectors);

            return true;
        }

        var courses = await _courseLoader.LoadCoursePackagesAsync(nearPresetCourses)
            .ConfigureAwait(true);

        var controlLines = await _courseLoader.LoadUserDefinedCourseControlLinesAsync(nearUserCourses)
            .ConfigureAwait(true);

        // Multiple courses: Show CoruceSuggestDialog to select.
        DialogParameters parameters = new DialogParameters
        {
            { "Courses", courses },
            { "UserDefinedControlLines", controlLines },
            { "UserDefinedSectorLines", userNearSectors },
        };

        IDialogResult? result = null;
        // ShowDialog is modal, so the callback has already stored the result when it returns; a
        // missing result or any button other than OK counts as cancel.
        _dialogService.ShowDialog("CourseSuggestDialog", parameters, args =>
        {
            result = args;
        });

        if (result is null || result.Result is not ButtonResult.OK)
        {
            // On cancel the current course stays as it was, but the near lines are still stored
            // for later selection.
            this.SetNearLinesData(controlLines, userNearSectors);
            return false;
        }

        this.SetCurrentCourseData(
            result.Parameters.GetValue<CoursePackage>("CoursePackage"),
            result.Parameters.GetValue<CourseControlLine>("CourseControlLine"),
            result.Parameters.GetValue<CourseSector>("CourseSector"));

        this.SetNearLinesData(controlLines, userNearSectors);
        return true;
    }

    /// <summary>
    /// Course.Value is mutated in place rather than reassigned, so Course itself raises no change;
    /// the sector event and main reanalysis are triggered explicitly instead.
    /// </summary>
    private void SetCurrentCourseData(CoursePackage? package, CourseControlLine? controlLine, CourseSector? sector)
    {
        this.Course.Value.SelectedCoursePreset = package;
        this.Course.Value.CourseLine = controlLine;
        this.Course.Value.CourseSector = sector;

        this.RequestSectorCountUpdate();

        this.UpdateGpsMainAnalyzedData();
    }

    private void SetNearLinesData(IReadOnlyList<CourseControlLine>? controlLines = null, IReadOnlyList<CourseSector>? sectorLines = null)
    {
        // Null arguments are stored as empty lists, so readers never see null.
        this.Course.Value.NearUserDefinedControlLines = controlLines ?? [];

        this.Course.Value.NearUserDefinedSectorLines = sectorLines ?? [];
    }

    public void UpdateGpsMainAnalyzedData()
    {
        this.UpdateAnalyzedData(this.GpsMainAnalyzed, this.GpsMain.Value, this.GpsMainTransform.Value, this.GpsMainTransformed);

        this.RequestSectorCountUpdate();
        this.UpdateParadeLapMainState();
    }

    /// <summary>
    /// This overload passes a path to the analyzer and analyzes the raw main track, ignoring the
    /// offset and leaving GpsMainTransformed untouched.
    /// </summary>
    public void UpdateGpsMainAnalyzedData(string path)
    {
        this.GpsMainAnalyzed.Value = BrivoVio.Library.Gps.GpsAnalyzeBridge.Analyze(this.Course.Value, this.GpsMain.Value, path);

        this.RequestSectorCountUpdate();
        this.UpdateParadeLapMainState();
    }

    public void UpdateSubAnalyzedData()
    {
        this.UpdateAnalyzedData(this.GpsSubAnalyzed, this.GpsSub.Value, this.GpsSubTransform.Value, this.GpsSubTransformed);

        this.RequestSectorCountUpdate();
        this.UpdateParadeLapSubState();
    }

    public void UpdateAnalyzedData(ReactivePropertySlim<IReadOnlyList<Lap>> analyzedVariable,
        GprmcCollection rows, Point lineTransform, ReactivePropertySlim<GprmcCollection> transformedRows)
    {
        // With a zero offset or an empty track the transformed value is the very same collection
        // instance as the input.
        if ((lineTransform.X is 0 && lineTransform.Y is 0) || rows.Count <= 0)
        {
            transformedRows.Value = rows;
        }
        else
        {
            // Each fix is projected to a point, shifted, and projected back; for example, offset
            // (3, -2) moves point (100, 50) to (103, 48). Rate, invalid count and file name are
            // copied over.
            transformedRows.Value = new (rows.Select(x =>
            {
                var p = _coordinateRenderingHelper.ConvertGlobalCoordinateToPoint(x.Position);

                var coord = _coordinateRenderingHelper.ConvertPointToGlobalCoordinate(new(
                    p.X + lineTransform.X,
                    p.Y + lineTransform.Y));

                return x.Clone(coord);
            }), rows.Rate, rows.InvalidDataCount, rows.FileName);
        }

        // Laps are computed from the shifted track, so the offset affects where the control line
        // is crossed.
        analyzedVariable.Value = BrivoVio.Library.Gps.GpsAnalyzeBridge.Analyze(this.Course.Value, transformedRows.Value);

        // Each lap gets its own command; the list is read at execution time, so the toggle acts on
        // the current lap list.
        foreach (var lap in analyzedVariable.Value)
        {
            ReactiveCommand<Lap> outputChangeCommand = new();
            outputChangeCommand.Subscribe(lap =>
            {
                // Toggling copies a lap's IsOutput to every later lap, and switching it on clears
                // every earlier lap. With four laps, enabling index 1 gives false, true, true,
                // true; disabling index 1 clears laps 2 and 3 and leaves lap 0 as it was.
                var index = analyzedVariable.Value.IndexOf(lap);

                for (int i = index + 1; i < analyzedVariable.Value.Count; i++)
                {
                    analyzedVariable.Value[i].IsOutput = lap.IsOutput;
                }

                if (lap.IsOutput)
                {
                    for (int i = index - 1; i >= 0; i--)
                    {
                        analyzedVariable.Value[i].IsOutput = !lap.IsOutput;
                    }
                }
            });

            lap.OutputChangedCommand = outputChangeCommand;
        }
    }

    private void RequestSectorCountUpdate()
    {
        // With no sector selected the published count is 0.
        var sector = Course.Value.CourseSector?.IncludeSectorCount ?? 0;

        _eventAggregator.GetEvent<PubSubEvent<LapDataBindingUpdateEvent>>().Publish(new(sector));
    }

    private void UpdateParadeLapMainState()
    {
        UpdateParadeLapState(this.GpsMainAnalyzed.Value, this.HasParadeLapMainGps.Value);
    }

    private void UpdateParadeLapSubState()
    {
        UpdateParadeLapState(this.GpsSubAnalyzed.Value, this.HasParadeLapSubGps.Value);
    }

    /// <summary>
    /// Only the first lap can be a parade lap. Nothing happens on an empty list or when the flag
    /// already matches; otherwise laps are renumbered from 0 when the first is a parade lap, or
    /// from 1 when it is not.
    /// </summary>
    private static void UpdateParadeLapState(IReadOnlyList<Lap> laps, bool value)
    {
        var paradeLap = laps.FirstOrDefault();
        if (paradeLap != null && paradeLap.IsParadeLap != value)
        {
            // Marking a parade lap clears its output flag; unmarking leaves its output flag
            // unchanged.
            paradeLap.IsOutput &= !value;
            paradeLap.IsParadeLap = value;

            // Paradelap = true => Others 0, false => Others 1
            var lapNo = !value ? 1 : 0;
            foreach (var lap in laps)
            {
                lap.LapNumber = lapNo++;
            }
        }
    }

    /// <summary>
    /// With no lap marked for output every non-parade lap is exported; otherwise only the marked
    /// laps are, in list order.
    /// </summary>
    public List<Lap> GetExportTargetMainLaps()
    {
        if (!this.GpsMainAnalyzed.Value.Any(x => x.IsOutput))
        {
            return this.GpsMainAnalyzed.Value.Where(x => !x.IsParadeLap).ToList();
        }

        return this.GpsMainAnalyzed.Value.Where(x => x.IsOutput).ToList();
    }

    /// <summary>
    /// Same selection rule as GetExportTargetMainLaps, applied to the sub track.
    /// </summary>
    public List<Lap> GetExportTargetSubLaps()
    {
        if (!this.GpsSubAnalyzed.Value.Any(x => x.IsOutput))
        {
            return this.GpsSubAnalyzed.Value.Where(x => !x.IsParadeLap).ToList();
        }

        return this.GpsSubAnalyzed.Value.Where(x => x.IsOutput).ToList();
    }

    /// <summary>
    /// Resets the main track, its videos and offset; the gaps, the course and the parade-lap flag
    /// keep their values.
    /// </summary>
    public void ClearVideo1()
    {
        this.GpsMain.Value = new GprmcCollection(-1, -1, string.Empty);
        this.GpsMainTransformed.Value = new GprmcCollection(-1, -1, string.Empty);
        this.GpsMainAnalyzed.Value = [];
        this.MainVideo1.Value = string.Empty;
        this.MainVideo2.Value = string.Empty;
        this.GpsMainTransform.Value = new Point(0, 0);
    }

    /// <summary>
    /// Resets the sub track, its videos and offset; the gaps and the parade-lap flag keep their
    /// values.
    /// </summary>
    public void ClearVideo2()
    {
        this.GpsSub.Value = new GprmcCollection(-1, -1, string.Empty);
        this.GpsSubTransformed.Value = new GprmcCollection(-1, -1, string.Empty);
        this.GpsSubAnalyzed.Value = [];
        this.SubVideo1.Value = string.Empty;
        this.SubVideo2.Value = string.Empty;
        this.GpsSubTransform.Value = new Point(0, 0);
    }
}
