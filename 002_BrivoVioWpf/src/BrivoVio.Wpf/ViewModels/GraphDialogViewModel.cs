using BrivoVio.Library;
using BrivoVio.Library.Gps;
using BrivoVio.Library.Gps.VideoLink2;
using BrivoVio.Library.Record;
using Prism.Dialogs;
using Prism.Mvvm;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using BrivoVio.Wpf.Helper;
using BrivoVio.Wpf.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows;
using BrivoVio.Library.Common;
using System.Runtime.CompilerServices;
using BrivoVio.Library.Course;
using Geodesy;
using BrivoVio.Library.Extension;
using System.Globalization;

namespace BrivoVio.Wpf.ViewModels;

public class GraphDialogViewModel : BindableBase, IDialogAware, IDisposable
{
    /// <summary>
    /// X axis choice for the speed graph: trip distance in metres, or seconds elapsed since the
    /// first row of the lap.
    /// </summary>
    public enum PlotUnit
    {
        Distance,
        Time
    }

    public string Title => Properties.Resources.Chart;

    public DialogCloseListener RequestClose { get; }
    
    /// <summary>
    /// Set once in the constructor to the constant -1; nothing in this class changes it afterwards.
    /// </summary>
    public ReadOnlyReactivePropertySlim<int> SpeedGraphStepValue { get; }
    /// <summary>
    /// One point list per shown line. X is trip or seconds. Y is the absolute gap between the row's
    /// speed and GraphMaxSpeed, so faster rows get smaller Y values: with GraphMaxSpeed 150, a row
    /// at 120 km/h plots at 30.
    /// </summary>
    public ReactivePropertySlim<IReadOnlyList<IReadOnlyList<System.Windows.Point>>> SpeedPlotData { get; } = new ReactivePropertySlim<IReadOnlyList<IReadOnlyList<System.Windows.Point>>>(Array.Empty<IReadOnlyList<System.Windows.Point>>());
    /// <summary>
    /// One point list per line that has a real lap, taken from GetLineAccelerateValues for that
    /// lap's rows.
    /// </summary>
    public ReactivePropertySlim<IReadOnlyList<IReadOnlyList<System.Windows.Point>>> AccelerometerData { get; } = new ReactivePropertySlim<IReadOnlyList<IReadOnlyList<System.Windows.Point>>>(Array.Empty<IReadOnlyList<System.Windows.Point>>());
    public ReactivePropertySlim<IList<Model.GraphRowCache>> Line1Rows { get; set; } = new ReactivePropertySlim<IList<Model.GraphRowCache>>(Array.Empty<Model.GraphRowCache>());
    public ReactivePropertySlim<IList<Model.GraphRowCache>> Line2Rows { get; set; } = new ReactivePropertySlim<IList<Model.GraphRowCache>>(Array.Empty<Model.GraphRowCache>());
    /// <summary>
    /// Point of the current row on the speed graph, as (trip or seconds, speed). It is (-1, -1)
    /// while the index is negative.
    /// </summary>
    public ReadOnlyReactivePropertySlim<System.Windows.Point> LineGraphPlayingLocation1 { get; }
    public ReadOnlyReactivePropertySlim<System.Windows.Point> LineGraphPlayingLocation2 { get; }
    /// <summary>
    /// Projected map position of the current row shifted by the line's correction offset, together
    /// with its heading in degrees; PointAngle.NaN while no row is selected.
    /// </summary>
    public ReadOnlyReactivePropertySlim<PointAngle> MapPlayingLocation1 { get; }
    public ReadOnlyReactivePropertySlim<PointAngle> MapPlayingLocation2 { get; }
    public ReadOnlyReactivePropertySlim<System.Windows.Point> AccelerationPlayingLocation1 { get; }
    public ReadOnlyReactivePropertySlim<System.Windows.Point> AccelerationPlayingLocation2 { get; }
    /// <summary>
    /// Speed in km/h of the current row, or -1 when the index is negative.
    /// </summary>
    public ReadOnlyReactivePropertySlim<float> Line1Speed { get; }
    public ReadOnlyReactivePropertySlim<float> Line2Speed { get; }
    /// <summary>
    /// Trip in metres of the current row, or -1 when the index is negative.
    /// </summary>
    public ReadOnlyReactivePropertySlim<double> Line1Distance { get; }
    public ReadOnlyReactivePropertySlim<double> Line2Distance { get; }
    /// <summary>
    /// Replaced only when the selected course preset has at least one coordinate; otherwise it
    /// keeps its previous value.
    /// </summary>
    public ReactivePropertySlim<Geometry> CourseGeometry { get; private set; } = new ReactivePropertySlim<Geometry>();
    public ReactivePropertySlim<Rect> CoursePathRect { get; private set; } = new ReactivePropertySlim<Rect>(new Rect());
    /// <summary>
    /// Union of both laps' projected bounding boxes. Every RenderableGeometry built here gets this
    /// as its shared frame, so it must be set before trajectories and special lines are created.
    /// </summary>
    public ReactivePropertySlim<Rect> TrajectoryPathRect { get; private set; } = new ReactivePropertySlim<Rect>(new Rect());
    public ReactivePropertySlim<Rect> LastCollisionRect { get; private set; } = new ReactivePropertySlim<Rect>(new Rect());
    /// <summary>
    /// Trajectory segments of both lines. UpdatePositionCorrection tells them apart only by stroke
    /// color.
    /// </summary>
    public ReactivePropertySlim<IReadOnlyList<RenderableGeometry>> Trajectories { get; set; } = new ReactivePropertySlim<IReadOnlyList<RenderableGeometry>>(Array.Empty<RenderableGeometry>());
    /// <summary>
    /// Start, finish or shared control line plus the sector lines of the current course.
    /// </summary>
    public ReactivePropertySlim<IReadOnlyList<RenderableGeometry>> SpecialLines { get; set; } = new ReactivePropertySlim<IReadOnlyList<RenderableGeometry>>(Array.Empty<RenderableGeometry>());
    public ReactivePropertySlim<BrivoVioContainer?> BrivoVioContainer { get; }
    
    /// <summary>
    /// Top of the speed axis, always a multiple of 50: a fastest row of 123 km/h gives 150.
    /// </summary>
    public ReactivePropertySlim<int> GraphMaxSpeed { get; } = new ReactivePropertySlim<int>(100);
    public IList<Color> LineColors { get; } = new[] { Colors.Red, Color.FromRgb(0, 184, 25) };
    public ReactivePropertySlim<double> MeterLegend { get; } = new ReactivePropertySlim<double>(0);
    /// <summary>
    /// Kept between 0.1 and 20 by the map zoom commands.
    /// </summary>
    public ReactivePropertySlim<double> MapScale { get; set; } = new ReactivePropertySlim<double>(1);
    /// <summary>
    /// Kept between 1 and 20 in steps of 0.75 by the graph zoom commands.
    /// </summary>
    public ReactivePropertySlim<double> GraphScale { get; set; } = new ReactivePropertySlim<double>(1);
    /// <summary>
    /// Kept between 2 and 4.5 in steps of 0.5 by the accelerometer zoom commands.
    /// </summary>
    public ReactivePropertySlim<double> AccelerometerMaxValue { get; set; } = new ReactivePropertySlim<double>(2);

    /// <summary>
    /// Laps of the main stream followed by the sub stream, each tagged with a video group label and
    /// its GpsIndex.
    /// </summary>
    public ReactivePropertySlim<IReadOnlyList<GroupingLap>> Line1Laps { get; } = new ReactivePropertySlim<IReadOnlyList<GroupingLap>>(Array.Empty<GroupingLap>());
    /// <summary>
    /// View over the same laps, grouped by GroupingLap.Group for the lap picker.
    /// </summary>
    public ReactivePropertySlim<ListCollectionView> Line1GroupingLaps { get; } = new ReactivePropertySlim<ListCollectionView>(
        new ListCollectionView(Array.Empty<GroupingLap>()));
    public ReactivePropertySlim<IReadOnlyList<GroupingLap>> Line2Laps { get; } = new ReactivePropertySlim<IReadOnlyList<GroupingLap>>(Array.Empty<GroupingLap>());
    public ReactivePropertySlim<ListCollectionView> Line2GroupingLaps { get; } = new ReactivePropertySlim<ListCollectionView>(
        new ListCollectionView(Array.Empty<GroupingLap>()));
    /// <summary>
    /// Index into Line1Rows, or -1 for none. ReactivePropertyMode.None makes every assignment
    /// notify, even with an unchanged value, so derived properties re-read rows that UpdateLap
    /// replaced behind the same index.
    /// </summary>
    public ReactivePropertySlim<int> Line1CurrentIndex { get; } = new ReactivePropertySlim<int>(-1, ReactivePropertyMode.None);
    public ReactivePropertySlim<int> Line2CurrentIndex { get; } = new ReactivePropertySlim<int>(-1, ReactivePropertyMode.None);
    public ReactivePropertySlim<int> Line2Rate { get; } = new ReactivePropertySlim<int>(-1, ReactivePropertyMode.None);
    public ReactivePropertySlim<int> LineDiffIndex { get; } = new ReactivePropertySlim<int>(0);
    /// <summary>
    /// Accelerations of up to 15 rows just before the hovered row. Hovering row 40 gives rows 25 to
    /// 39; row 5 gives rows 0 to 14.
    /// </summary>
    public ReactivePropertySlim<IEnumerable<System.Windows.Point>> AccelerationTracePlayingLocation1 { get; } = new ReactivePropertySlim<IEnumerable<System.Windows.Point>>(Array.Empty<System.Windows.Point>());
    public ReactivePropertySlim<IEnumerable<System.Windows.Point>> AccelerationTracePlayingLocation2 { get; } = new ReactivePropertySlim<IEnumerable<System.Windows.Point>>(Array.Empty<System.Windows.Point>());
    /// <summary>
    /// Each change rebuilds everything through UpdateLap without resetting the playing index.
    /// </summary>
    public ReactivePropertySlim<GroupingLap?> SelectedLap1 { get; } = new ReactivePropertySlim<GroupingLap?>();
    public ReactivePropertySlim<GroupingLap?> SelectedLap2 { get; } = new ReactivePropertySlim<GroupingLap?>();
    /// <summary>
    /// The Value is a sector number. A number of 2 or more starts at the end of the preceding
    /// sector, Sectors[n - 2].RelativeEndIndex; anything lower starts at row 0.
    /// </summary>
    public ReactivePropertySlim<KeyValuePair<string, int>> SelectedStartSector { get; } = new ReactivePropertySlim<KeyValuePair<string, int>>();
    public ReactivePropertySlim<PlotUnit> AxisUnit { get; } = new ReactivePropertySlim<PlotUnit>(PlotUnit.Distance);
    /// <summary>
    /// Multiplier on the rows advanced per timer tick.
    /// </summary>
    public ReactivePropertySlim<double> PlaySpeed { get; } = new ReactivePropertySlim<double>(1);
    public ReactiveCommand MapZoomInCommand { get; } = new();
    public ReactiveCommand MapZoomOutCommand { get; } = new();
    public ReactiveCommand GraphZoomInCommand { get; } = new();
    public ReactiveCommand GraphZoomOutCommand { get; } = new();
    public ReactiveCommand AccelerometerZoomInCommand { get; } = new();
    public ReactiveCommand AccelerometerZoomOutCommand { get; } = new();
    public ReactiveCommand<double> GraphClickCommand { get; } = new();
    /// <summary>
    /// The parameter is in the same projected coordinates as GraphRowCache.ProjectionCoordinate.
    /// </summary>
    public ReactiveCommand<System.Windows.Point> MapClickCommand { get; } = new();
    public ReactiveCommand<System.Windows.Point> MapHoverCommand { get; } = new();
    public ReactiveCommand PlayCommand { get; } = new();
    public ReadOnlyReactivePropertySlim<string> XAxisUnitText { get; }
    public ReadOnlyReactivePropertySlim<string> PlayButtonLabel { get; private set; }
    public ReadOnlyReactivePropertySlim<bool> IsAvailableLine2PositionCorrection { get; }
    /// <summary>
    /// Start-sector choices, rebuilt on each dialog open from the first export-target main lap.
    /// </summary>
    public ReactiveCollection<KeyValuePair<string, int>> SuggestSectors { get; }
    public ReactiveCommand OpenPositionCorrectionCommand { get; } = new();
    public ReactivePropertySlim<bool> IsOpenPositionCorrection { get; } = new ReactivePropertySlim<bool>();
    /// <summary>
    /// Accepts "Up", "Down", "Left" or "Right"; any other string leaves the offset unchanged.
    /// </summary>
    public ReactiveCommand<string> Line1PositionCorrectionCommand { get; } = new();
    public ReactiveCommand<string> Line2PositionCorrectionCommand { get; } = new();
    public ReactivePropertySlim<System.Windows.Point> Line1Transform { get; } = new ReactivePropertySlim<System.Windows.Point>(new System.Windows.Point(0.0, 0.0));
    public ReactivePropertySlim<System.Windows.Point> Line2Transform { get; } = new ReactivePropertySlim<System.Windows.Point>(new System.Windows.Point(0.0, 0.0));

    /// <summary>
    /// Ticks every 200 ms while playback runs; PlayCommand starts and stops it.
    /// </summary>
    private readonly ReactiveTimer timer;
    private readonly CoordinateRenderingHelper _renderingHelper;
    /// <summary>
    /// Fractional rows carried between ticks, so a non-integer rows-per-tick value still adds up
    /// over time. It is cleared on play toggle and on lap wrap.
    /// </summary>
    private double timerTickRemainder1 = 0;
    private double timerTickRemainder2 = 0;
    /// <summary>
    /// Holds the timer, its tick subscription and the derived read-only properties, so one Dispose
    /// releases them together.
    /// </summary>
    private CompositeDisposable Disposable { get; } = [];

    /// <summary>
    /// Wires commands and derived properties. BrivoVioContainer stays null until OnDialogOpened, so
    /// each handler that can run earlier must avoid it.
    /// </summary>
    public GraphDialogViewModel(CoordinateRenderingHelper renderingHelper)
    {
        _renderingHelper = renderingHelper;

        timer = new ReactiveTimer(TimeSpan.FromMilliseconds(200));
        Disposable.Add(timer);
        // Ticks come from the timer's thread and are moved to the UI dispatcher, because TimerTick
        // sets properties the view binds to.
        timer.ObserveOnUIDispatcher().Subscribe(_ => TimerTick()).AddTo(Disposable);
        // Passing true pushes the timer's current state at once: ■ while running, ▶ while stopped.
        PlayButtonLabel = timer.ObserveProperty(x => x.IsEnabled, true)
            .Select(x => x ? "■" : "▶")
            .ToReadOnlyReactivePropertySlim("▶");
        Disposable.Add(PlayButtonLabel);
        BrivoVioContainer = new ReactivePropertySlim<BrivoVioContainer?>();
        // ReactivePropertySlim replays its current null value on subscribe. UpdateLap then returns
        // early, because GetGpsCollection and GetGpsRowRange return null before they touch the
        // container.
        SelectedLap1.Subscribe(_ => UpdateLap());
        SelectedLap2.Subscribe(_ => UpdateLap());
        GraphClickCommand.Subscribe(v =>
        {
            timer?.Stop();
            if (AxisUnit.Value == PlotUnit.Distance)
            {
                var max = Line2Rows.Value.Count is 0
                    ? Line1Rows.Value[^1].Trip
                    : Math.Max(Line1Rows.Value[^1].Trip, Line2Rows.Value[^1].Trip);
                var distance = v * max;
                int index = NearestBinarySearch(Line1Rows.Value, x => distance.CompareTo(x.Trip));
                if (index >= 0)
                {
                    Line1CurrentIndex.Value = index;
                }
            }
            else
            {
                // Time mode maps the fraction linearly onto row positions: 501 rows at fraction
                // 0.3 gives row 150.
                int index = (int)Math.Round((Line1Rows.Value.Count - 1) * v);
                if (index >= 0)
                {
                    Line1CurrentIndex.Value = index;
                }
            }
            UpdateDependencyLineIndex();
        });
        MapClickCommand.Subscribe(v =>
        {
            timer?.Stop();
            var index = FindNearIndex(Line1Rows.Value, v, 15);

            if (index != null)
            {
                Line1CurrentIndex.Value = index.Value;
            }
            UpdateDependencyLineIndex();
        });
        // Hover neither stops playback nor moves the index; it only fills the two short
        // acceleration traces.
        MapHoverCommand.Subscribe(v =>
        {
            var index = FindNearIndex(Line1Rows.Value, v, 15);
            if (index != null)
            {
                AccelerationTracePlayingLocation1.Value = Line1Rows.Value.ToList().
                    GetRange(Math.Max(index.Value - 15, 0), 15).Select(x => x.Acceleration).
                    ToList();
                if (Line2Rows?.Value is not null && Line2Rows.Value.Count > index.Value)
                {
                    AccelerationTracePlayingLocation2.Value = Line2Rows.Value.ToList().
                        GetRange(Math.Max(index.Value - 15, 0), 15).Select(x => x.Acceleration).
                        ToList();
                }
                else
                {
                    AccelerationTracePlayingLocation2.Value = Array.Empty<System.Windows.Point>();
                }
            }
        });
        MapZoomInCommand.Subscribe(_ =>
        {
            // Steps by 0.1 below 2 and by 2 from 2 up, capped at 20: 1.9 becomes 2.0, then 4.0.
            MapScale.Value = Math.Min(20, MapScale.Value + (MapScale.Value >= 2 ? 2 : 0.1));
        });
        MapZoomOutCommand.Subscribe(_ =>
        {
            // Steps by 2 from 4 up and by 0.1 below, with a floor of 0.1: 4 becomes 2, then 1.9.
            MapScale.Value = Math.Max(0.1, MapScale.Value - (MapScale.Value >= 4 ? 2 : 0.1));
        });
        GraphZoomInCommand.Subscribe(_ =>
        {
            GraphScale.Value = Math.Min(20, GraphScale.Value + 0.75);
        });
        GraphZoomOutCommand.Subscribe(_ =>
        {
            GraphScale.Value = Math.Max(1, GraphScale.Value - 0.75);
        });
        AccelerometerZoomInCommand.Subscribe(_ =>
        {
            AccelerometerMaxValue.Value = Math.Min(4.5, AccelerometerMaxValue.Value + 0.5);
        });
        AccelerometerZoomOutCommand.Subscribe(_ =>
        {
            AccelerometerMaxValue.Value = Math.Max(2, AccelerometerMaxValue.Value - 0.5);
        });
        // Toggles the timer. Clearing the remainders makes each run start on whole rows.
        PlayCommand.Subscribe(_ =>
        {
            timerTickRemainder1 = 0;
            timerTickRemainder2 = 0;
            if (timer?.IsEnabled ?? false)
            {
                timer?.Stop();
            }
            else
            {
                timer?.Start();
            }
        });
        // Yields a NaN point while no row is selected.
        AccelerationPlayingLocation1 = Line1CurrentIndex.Select(i =>
            i >= 0 ? Line1Rows.Value[i].Acceleration : new System.Windows.Point(double.NaN, double.NaN))
            .ToReadOnlyReactivePropertySlim(new(double.NaN, double.NaN))
            .AddTo(Disposable);
        AccelerationPlayingLocation2 = Line2CurrentIndex.Select(i =>
            i >= 0 ? Line2Rows.Value[i].Acceleration : new System.Windows.Point(double.NaN, double.NaN))
            .ToReadOnlyReactivePropertySlim(new(double.NaN, double.NaN))
            .AddTo(Disposable);
        // CombineLatest re-emits when only the correction offset changes, so the marker follows a
        // position correction without an index change.
        MapPlayingLocation1 = Line1CurrentIndex.CombineLatest(Line1Transform).Select(pair =>
        {
            var (i, transform) = pair;
            if (i >= 0)
            {
                var r = Line1Rows.Value[i];
                var pt = _renderingHelper.ConvertGlobalCoordinateToPoint(r.Row.Position);
                return new PointAngle(new(pt.X + transform.X, pt.Y + transform.Y), r.Row.Angle.Degrees);
            }
            return PointAngle.NaN;
        }).ToReadOnlyReactivePropertySlim(PointAngle.NaN)
            .AddTo(Disposable);
        MapPlayingLocation2 = Line2CurrentIndex.CombineLatest(Line2Transform).Select(pair =>
        {
            var (i, transform) = pair;
            if (i >= 0)
            {
                var r = Line2Rows.Value[i];
                var pt = _renderingHelper.ConvertGlobalCoordinateToPoint(r.Row.Position);
                return new PointAngle(new(pt.X + transform.X, pt.Y + transform.Y), r.Row.Angle.Degrees);
            }
            return PointAngle.NaN;
        }).ToReadOnlyReactivePropertySlim(PointAngle.NaN)
            .AddTo(Disposable);
        LineGraphPlayingLocation1 = Line1CurrentIndex.Select(i => i < 0 ? new System.Windows.Point(-1, -1) : new(AxisUnit.Value == PlotUnit.Distance ? Line1Rows.Value[i].Trip : Line1Rows.Value[i].Time.TotalSeconds, Line1Rows.Value[i].Row.SpeedKm))
            .ToReadOnlyReactivePropertySlim(new(-1, -1))
            .AddTo(Disposable);
        LineGraphPlayingLocation2 = Line2CurrentIndex.Select(i => i < 0 ? new System.Windows.Point(-1, -1) : new(AxisUnit.Value == PlotUnit.Distance ? Line2Rows.Value[i].Trip : Line2Rows.Value[i].Time.TotalSeconds, Line2Rows.Value[i].Row.SpeedKm))
            .ToReadOnlyReactivePropertySlim(new(-1, -1))
            .AddTo(Disposable);
        Line1Speed = Line1CurrentIndex.Select(i => i >= 0 ? Line1Rows.Value[i].Row.SpeedKm : -1)
            .ToReadOnlyReactivePropertySlim(-1)
            .AddTo(Disposable);
        Line2Speed = Line2CurrentIndex.Select(i => i >= 0 ? Line2Rows.Value[i].Row.SpeedKm : -1)
            .ToReadOnlyReactivePropertySlim(-1)
            .AddTo(Disposable);
        Line1Distance = Line1CurrentIndex.Select(i => i >= 0 ? Line1Rows.Value[i].Trip : -1)
            .ToReadOnlyReactivePropertySlim(-1)
            .AddTo(Disposable);
        Line2Distance = Line2CurrentIndex.Select(i => i >= 0 ? Line2Rows.Value[i].Trip : -1)
            .ToReadOnlyReactivePropertySlim(-1)
            .AddTo(Disposable);

        // Observable.Return emits -1 once, so this property never changes.
        SpeedGraphStepValue = Observable.Return(-1).ToReadOnlyReactivePropertySlim(-1);
        // Switching the unit rebuilds the plots, because every cached X value depends on it.
        AxisUnit.Subscribe(_ => UpdateLap());
        XAxisUnitText = AxisUnit.Select(x => x == PlotUnit.Time ? "[sec]" : "[m]")
            .ToReadOnlyReactivePropertySlim("[m]");
        SuggestSectors = new ReactiveCollection<KeyValuePair<string, int>>();
        SelectedStartSector.Subscribe(_ => UpdateLap(true));
        IsAvailableLine2PositionCorrection = SelectedLap2.Select(x => x is not null && x.Lap is not null)
            .ToReadOnlyReactivePropertySlim(false);

        OpenPositionCorrectionCommand.Subscribe(_ =>
        {
            IsOpenPositionCorrection.Value = !IsOpenPositionCorrection.Value;
        });
        Line1PositionCorrectionCommand.Subscribe(Line1PositionCorrection).AddTo(Disposable);
        Line2PositionCorrectionCommand.Subscribe(Line2PositionCorrection).AddTo(Disposable);
        // Either offset change re-applies both offsets to the existing trajectory segments without
        // rebuilding them.
        Line1Transform.Subscribe(_ => UpdatePositionCorrection());
        Line2Transform.Subscribe(_ => UpdatePositionCorrection());
    }

    /// <summary>
    /// Closing is never blocked.
    /// </summary>
    public bool CanCloseDialog()
    {
        return true;
    }

    /// <summary>
    /// Only stops playback; releasing resources is left to Dispose.
    /// </summary>
    public void OnDialogClosed()
    {
        if (timer.IsEnabled)
        {
            timer.Stop();
        }
    }

    /// <summary>
    /// Expects the container under the key "BrivoVioContainer" in the dialog parameters.
    /// </summary>
    public void OnDialogOpened(IDialogParameters parameters)
    {
        BrivoVioContainer.Value = parameters.GetValue<BrivoVioContainer?>(nameof(BrivoVioContainer));
        var main = BrivoVioContainer.Value.GpsMainAnalyzed.Value.Select(x => new GroupingLap(Properties.Resources.Video + "1", x, 0, x.Sectors));
        var sub = BrivoVioContainer.Value.GpsSubAnalyzed.Value.Select(x => new GroupingLap(Properties.Resources.Video + "2", x, 1, x.Sectors));
        var union = main.Union(sub).ToList();
        Line1Laps.Value = union;
        Line1GroupingLaps.Value = new ListCollectionView(union);
        Line1GroupingLaps.Value.GroupDescriptions.Add(new PropertyGroupDescription(nameof(GroupingLap.Group)));
        // Prefers the first main-stream lap marked IsOutput, else the first lap of all.
        SelectedLap1.Value = Line1Laps.Value.FirstOrDefault(x => x.GpsIndex is 0 && x.Lap?.IsOutput == true) ?? Line1Laps.Value[0];
        var line2 = main.Union(sub).ToList();
        line2.Insert(0, new(Properties.Resources.None, null, -1, Array.Empty<Sector>()));
        Line2Laps.Value = line2;
        Line2GroupingLaps.Value = new ListCollectionView(line2);
        Line2GroupingLaps.Value.GroupDescriptions.Add(new PropertyGroupDescription(nameof(GroupingLap.Group)));
        // Replaced by a read-only wrapper over the same list, keeping the order TimerTick relies
        // on when it calls IndexOf.
        Line2Laps.Value = line2.AsReadOnly();
        SelectedLap2.Value = Line2Laps.Value.FirstOrDefault(x => x.GpsIndex is 1 && x.Lap?.IsOutput == true);

        var mainLaps = BrivoVioContainer.Value.GetExportTargetMainLaps();
        SuggestSectors.Clear();

        if (mainLaps.Count >= 1 && mainLaps[0].Sectors.Count >= 1)
        {
            // Each entry's value is the sector's SectorNumber, which UpdateLap turns into a start
            // row.
            SuggestSectors.AddRangeOnScheduler(mainLaps[0].Sectors.Select(x => new KeyValuePair<string, int>(string.Format(CultureInfo.InvariantCulture, Properties.Resources.Sector_1_, -1, x.SectorNumber), x.SectorNumber)));
        }
        else
        {
            // Fallback entry with value -1, which counts as below 2, so playback starts at row 0.
            SuggestSectors.Add(new(string.Format(CultureInfo.InvariantCulture, Properties.Resources.Sector_1_, 0, 1), -1));
        }
    }

    private void UpdateLap(bool isResetCurrentIndex = false)
    {
        var lap1 = SelectedLap1.Value;
        var gpsCollection1 = GetGpsCollection(lap1);
        var rows1 = GetGpsRowRange(lap1);
        var lap2 = SelectedLap2.Value;
        var rows2 = GetGpsRowRange(lap2);
        var gpsCollection2 = GetGpsCollection(lap2);
        if (rows1 is null) return;
        if (gpsCollection1 is null) return;

        if (lap1?.Lap == null) return;
        Line1Rows.Value = rows1.Select(x => new Model.GraphRowCache(x)).ToList();
        if (rows2 is not null && gpsCollection2 is not null)
        {
            Line2Rows.Value = rows2.Select(x => new Model.GraphRowCache(x)).ToList();
            Line2Rate.Value = gpsCollection2.Rate;
        }
        else
        {
            Line2Rows.Value = new List<Model.GraphRowCache>(0);
            Line2CurrentIndex.Value = -1;
        }

        LineDiffIndex.Value = CalcDiffIndex(lap1, lap2);
        GenerateGraphPlot(lap1, rows1, lap2, rows2);
        GenerateAccelerometerPlot(lap1, rows1, lap2, rows2);
        GenerateCourse();
        GenerateTrajectory(rows1, gpsCollection1.Rate, rows2, gpsCollection2?.Rate);
        GenerateSpecialLine();

        int startLine = SelectedStartSector.Value.Value >= 2 ? lap1.Sectors[SelectedStartSector.Value.Value - 2].RelativeEndIndex : 0;

        // Without a reset, the old index is clamped into the new lap: 900 with a 700-row lap
        // becomes 699, and -1 stays -1.
        Line1CurrentIndex.Value = isResetCurrentIndex ? startLine : Math.Min(Line1CurrentIndex.Value, Line1Rows.Value.Count - 1);
        if (rows2 is not null)
        {
            UpdateDependencyLineIndex();
        }
        MeterLegend.Value = _renderingHelper.GetScaleFactor(rows1[0].Position);
    }

    /// <summary>
    /// Builds the speed lines and fills Trip and Time in the caches. When lap2 is null, gpsRate2
    /// takes the sub stream's rate, but it is used only when rows2 is present.
    /// </summary>
    private void GenerateGraphPlot(GroupingLap lap1, IList<GprmcRow> rows1, GroupingLap? lap2, IList<GprmcRow>? rows2)
    {
        var gpsRate1 = lap1.GpsIndex == 0 ? BrivoVioContainer.Value.GpsMain.Value.Rate : BrivoVioContainer.Value.GpsSub.Value.Rate;
        var gpsRate2 = lap2?.GpsIndex == 0 ? BrivoVioContainer.Value.GpsMain.Value.Rate : BrivoVioContainer.Value.GpsSub.Value.Rate;
        var lines = new List<IReadOnlyList<System.Windows.Point>>();
        var max1 = rows1.Max(x => x.SpeedKm);
        var max2 = rows2?.Max(x => x.SpeedKm);
        int maxSpeed;
        // generateLine reads maxSpeed, which is assigned below before the first call.
        IReadOnlyList<System.Windows.Point> generateLine(IList<Model.GraphRowCache> caches)
        {
            var line = new List<System.Windows.Point>();
            foreach (var cache in caches)
            {
                // 50km/h 刻みで大きくなるように
                line.Add(new(AxisUnit.Value == PlotUnit.Distance ? cache.Trip : cache.Time.TotalSeconds, Math.Abs(cache.Row.SpeedKm - maxSpeed)));
            }
            return line;
        }

        // Both lines share one axis top: the faster line's peak rounded up to a multiple of 50, so
        // 123 km/h gives ceil(2.46) * 50 = 150.
        maxSpeed = max2 is null ? (int)Math.Ceiling(max1 / 50) * 50 : (int)Math.Ceiling(Math.Max(max1, max2.Value) / 50) * 50;
        // Trip and Time must be in the caches before generateLine reads them.
        SetCache(rows1, Line1Rows.Value, gpsRate1);
        if (rows2 is not null)
        {
            SetCache(rows2, Line2Rows.Value, gpsRate2);
        }
        lines.Add(generateLine(Line1Rows.Value));
        if (rows2 is not null)
        {
            lines.Add(generateLine(Line2Rows.Value));
        }
        GraphMaxSpeed.Value = maxSpeed;
        SpeedPlotData.Value = lines.AsReadOnly();
    }

    /// <summary>
    /// Integrates speed into distance. km/h divided by 3.6 is m/s, and dividing by the rate gives
    /// metres per row: 72 km/h at rate 10 adds 2 m per row. Each row's trip covers only the rows
    /// before it. Time is measured from the first row's date. The cache must have one entry per
    /// row, at the same positions.
    /// </summary>
    private void SetCache(IList<GprmcRow> rows, IList<Model.GraphRowCache> cache, int rate)
    {
        // 1行目は0
        var trip = 0.0;
        var date = rows[0].Date;
        for (var i = 0; i < rows.Count; i++)
        {
            var row = rows[i];
            // キャッシュに積む
            cache[i].Trip = trip;
            cache[i].Time = row.Date - date;
            trip += row.SpeedKm / 3.6 / rate;
        }
    }

    /// <summary>
    /// Writes each acceleration point into the row cache at the same position, so the result must
    /// not have more points than the lap has rows.
    /// </summary>
    private void GenerateAccelerometerPlot(GroupingLap lap1, IList<GprmcRow> rows1, GroupingLap? lap2, IList<GprmcRow>? rows2)
    {
        var gpsRate1 = lap1.GpsIndex == 0 ? BrivoVioContainer.Value.GpsMain.Value.Rate : BrivoVioContainer.Value.GpsSub.Value.Rate;
        var lines = new List<IReadOnlyList<System.Windows.Point>>();

        if (lap1.Lap is not null)
        {
            var list = new List<System.Windows.Point>();
            var acceleration = GPSGraphGSensorCtrlCompatible.GetLineAccelerateValues(rows1, gpsRate1);
            for (var i = 0; i < acceleration.Count; i++)
            {
                var pt = new System.Windows.Point(acceleration[i].X, acceleration[i].Y);
                list.Add(pt);
                Line1Rows.Value[i].Acceleration = pt;
            }
            lines.Add(list);
        }
        if (lap2?.Lap is not null && rows2 is not null)
        {
            var list = new List<System.Windows.Point>();
            var gpsRate2 = lap2.GpsIndex == 0 ? BrivoVioContainer.Value.GpsMain.Value.Rate : BrivoVioContainer.Value.GpsSub.Value.Rate;
            var acceleration = GPSGraphGSensorCtrlCompatible.GetLineAccelerateValues(rows2, gpsRate2);
            for (var i = 0; i < acceleration.Count; i++)
            {
                var pt = new System.Windows.Point(acceleration[i].X, acceleration[i].Y);
                list.Add(pt);
                Line2Rows.Value[i].Acceleration = pt;
            }
            lines.Add(list);
        }
        AccelerometerData.Value = lines.AsReadOnly();
    }

    /// <summary>
    /// Takes the lap's rows from the transformed stream chosen by GpsIndex. The count is the lap
    /// length, clamped to one less than the rows after StartIndex. With start 100 and end 199, 1000
    /// rows give 100 rows, and 150 rows give min(49, 100) = 49.
    /// </summary>
    private List<GprmcRow>? GetGpsRowRange(GroupingLap? groupingLap)
    {
        if (groupingLap?.Lap is null) return null;
        var startLine = SelectedStartSector.Value.Value >= 2 ?
            groupingLap.Sectors[SelectedStartSector.Value.Value - 2].RelativeEndIndex : 0;
        var rows = groupingLap.GpsIndex == 0 ? BrivoVioContainer.Value.GpsMainTransformed.Value : BrivoVioContainer.Value.GpsSubTransformed.Value;
        return rows.GetRange(groupingLap.Lap.StartIndex, Math.Min(rows.Count - groupingLap.Lap.StartIndex - 1, groupingLap.Lap.EndIndex - groupingLap.Lap.StartIndex + 1));
    }
    private int CalcDiffIndex(GroupingLap baseLap, GroupingLap? diffLap)
    {
        if (diffLap is null || diffLap.GpsIndex < 0) return 0;
        var startLine1 = SelectedStartSector.Value.Value >= 2 ?
            baseLap.Sectors[SelectedStartSector.Value.Value - 2].RelativeEndIndex : 0;
        var startLine2 = SelectedStartSector.Value.Value >= 2 ?
            diffLap.Sectors[SelectedStartSector.Value.Value - 2].RelativeEndIndex : 0;
        return startLine2 - startLine1;
    }

    /// <summary>
    /// Chooses the same transformed stream as GetGpsRowRange; callers use it for its Rate.
    /// </summary>
    private GprmcCollection? GetGpsCollection(GroupingLap? groupingLap)
    {
        if (groupingLap?.Lap is null) return null;
        return groupingLap.GpsIndex == 0 ? BrivoVioContainer.Value.GpsMainTransformed.Value : BrivoVioContainer.Value.GpsSubTransformed.Value;
    }

    /// <summary>
    /// First sets the shared frame from the projected corners of both laps. It then turns each lap
    /// into segments, solid or dashed per IsSolidLine, carrying the line's current offset. Last, it
    /// projects every cached row for map hit-testing, without the correction offset.
    /// </summary>
    private void GenerateTrajectory(IList<GprmcRow> rows1, int rows1GpsRate, IList<GprmcRow>? rows2, int? rows2GpsRate)
    {
        var zeroCollection = new System.Windows.Media.DoubleCollection();
        var dotCollection = new System.Windows.Media.DoubleCollection() { 3,1 }; // Start with a dash of length 3, followed by a gap of length 1
        // Frozen so one instance can be shared by every segment and cannot be changed afterwards.
        zeroCollection.Freeze();
        dotCollection.Freeze();
        var list = new List<RenderableGeometry>();
        var topLeft = _renderingHelper.ConvertGlobalCoordinateToPoint(rows1.Select(x => x.Position).GetLeftTop());
        var rightBottom = _renderingHelper.ConvertGlobalCoordinateToPoint(rows1.Select(x => x.Position).GetRightBottom());
        if (rows2 is not null)
        {
            var topLeft2 = _renderingHelper.ConvertGlobalCoordinateToPoint(rows2.Select(x => x.Position).GetLeftTop());
            var rightBottom2 = _renderingHelper.ConvertGlobalCoordinateToPoint(rows2.Select(x => x.Position).GetRightBottom());
            topLeft = new(Math.Min(topLeft.X, topLeft2.X), Math.Min(topLeft.Y, topLeft2.Y));
            rightBottom = new(Math.Max(rightBottom.X, rightBottom2.X), Math.Max(rightBottom.Y, rightBottom2.Y));
        }
        TrajectoryPathRect.Value = new Rect(topLeft, rightBottom);

        void AddGeometries(IEnumerable<(Geometry Geometry, bool IsSolidLine, Rect BoundingBox)> geometries, Color color, System.Windows.Point transform)
        {
            foreach (var geometry in geometries)
            {
                var g = new RenderableGeometry(geometry.Geometry, TrajectoryPathRect.Value, geometry.BoundingBox, color, geometry.IsSolidLine ? zeroCollection : dotCollection);
                g.CustomTransform.Value = transform;
                list.Add(g);
            }
        }

        var line1 = _renderingHelper.ConvertTrajectoryToGeometryWithSpeed(rows1, rows1GpsRate, rows1GpsRate);
        AddGeometries(line1, LineColors[0], Line1Transform.Value);
        if (rows2 is not null && rows2GpsRate is not null)
        {
            var line2 = _renderingHelper.ConvertTrajectoryToGeometryWithSpeed(rows2, rows2GpsRate.Value, rows2GpsRate.Value);
            AddGeometries(line2, LineColors[1], Line2Transform.Value);
        }
        Trajectories.Value = list.AsReadOnly();
        foreach (var rr in Line1Rows.Value)
        {
            rr.ProjectionCoordinate = _renderingHelper.ConvertGlobalCoordinateToPoint(rr.Row.Position);
        }
        foreach (var rr in Line2Rows.Value)
        {
            rr.ProjectionCoordinate = _renderingHelper.ConvertGlobalCoordinateToPoint(rr.Row.Position);
        }
    }
    /// <summary>
    /// Draws the selected course preset and its rectangle; if there is no preset or it has no
    /// coordinates, the old geometry stays.
    /// </summary>
    private void GenerateCourse()
    {
        var container = BrivoVioContainer.Value.Course.Value;
        if (container.SelectedCoursePreset is not null && container.SelectedCoursePreset.Coordinates.Count >= 1)
        {
            var gg = _renderingHelper.ConvertGlobalCoordinatesToStroke(container.SelectedCoursePreset.Coordinates);
            CourseGeometry.Value = gg.GeometryGroup;
            CoursePathRect.Value = gg.Rect;
        }
    }

    /// <summary>
    /// Rebuilt on every UpdateLap; sector lines are added only when the course has a sector
    /// definition.
    /// </summary>
    private void GenerateSpecialLine()
    {
        var container = BrivoVioContainer.Value.Course.Value;
        var lines = new List<RenderableGeometry>();

        lines.AddRange(GetControlLines(container.CourseLine));

        if (container.CourseSector is not null)
        {
            lines.AddRange(container.CourseSector.Lines.Select((coordinate, index) =>
            {
                return GenerateControllableGeometryLine(LineCategory.SectorLine, coordinate.A, coordinate.B);
            }));
        }

        SpecialLines.Value = lines;
    }
    /// <summary>
    /// Returns nothing unless both start and finish lines exist. When IsLineEqual is set, one
    /// shared control line is drawn from the finish line's ends; otherwise start and finish are
    /// drawn separately.
    /// </summary>
    private IList<RenderableGeometry> GetControlLines(CourseControlLine? line)
    {
        if (line is null || line.StartLine is null || line.FinishLine is null)
        {
            return Array.Empty<RenderableGeometry>();
        }

        if (line.IsLineEqual)
        {
            return new List<RenderableGeometry>() { GenerateControllableGeometryLine(LineCategory.ControlLine, line.FinishLine.A, line.FinishLine.B) };
        }
        else
        {
            return new List<RenderableGeometry>() {
                GenerateControllableGeometryLine(LineCategory.StartLine, line.StartLine.A, line.StartLine.B),
                GenerateControllableGeometryLine(LineCategory.FinishLine, line.FinishLine.A, line.FinishLine.B)
            };
        }
    }
    /// <summary>
    /// Projects both coordinates into map space before building the line.
    /// </summary>
    private RenderableGeometry GenerateControllableGeometryLine(LineCategory category, GlobalCoordinates globalCoordinatesA, GlobalCoordinates globalCoordinatesB)
    {
        var pointA = _renderingHelper.ConvertGlobalCoordinateToPoint(globalCoordinatesA);
        var pointB = _renderingHelper.ConvertGlobalCoordinateToPoint(globalCoordinatesB);
        return GenerateControllableGeometryLine(category, pointA, pointB);
    }
    /// <summary>
    /// Colors the line by category, and draws it relative to its own bounding box's top-left
    /// corner, with that box passed along to place it. A at (10, 40) and B at (30, 20) give box
    /// (10, 20, 20, 20) and a figure from (0, 20) to (20, 0).
    /// </summary>
    private RenderableGeometry GenerateControllableGeometryLine(LineCategory category, System.Windows.Point pointA, System.Windows.Point pointB)
    {
        Color color = category switch
        {
            LineCategory.ControlLine => Color.FromArgb(255, 0, 255, 255),
            LineCategory.StartLine => Color.FromArgb(255, 0, 0, 255),
            LineCategory.FinishLine => Color.FromArgb(255, 0, 255, 0),
            LineCategory.SectorLine => Color.FromArgb(200, 246, 205, 77),
            _ => Color.FromArgb(255, 255, 255, 255)
        };
        var boundingBox = new Rect(
            Math.Min(pointA.X, pointB.X), // Left
            Math.Min(pointA.Y, pointB.Y), // Top
            Math.Abs(Math.Max(pointA.X, pointB.X) - Math.Min(pointA.X, pointB.X)), // Width
            Math.Abs(Math.Max(pointA.Y, pointB.Y) - Math.Min(pointA.Y, pointB.Y)) // Height
        );
        var pathFigures = new List<PathFigure>()
        {
            new (
                pointA - (Vector)boundingBox.Location,
                new[] { new LineSegment(pointB - (Vector)boundingBox.Location, true) },
                false
            )
        };
        var gg = new GeometryCollection()
        {
            new PathGeometry(pathFigures)
        };
        var item = new GeometryGroup() { Children = gg, FillRule = FillRule.EvenOdd };
        item.Freeze();
        return new RenderableGeometry(item, TrajectoryPathRect.Value, boundingBox, color);
    }

    private void UpdateDependencyLineIndex()
    {
        if (Line2Rows.Value.Count >= 1 && Line1CurrentIndex.Value >= 0)
        {
            var line1Near = Line1Rows.Value[Line1CurrentIndex.Value];
            var line2Last = Line2Rows.Value[^1].Time;
            var range = line1Near.Time - line2Last;
            if (range.TotalMilliseconds > 200)
            {
                range = line1Near.Time - line2Last;
                double k = range.TotalSeconds * Line2Rate.Value;

                int index = (int)Math.Round(Line2Rows.Value.Count - 1 + LineDiffIndex.Value + k);
                Line2CurrentIndex.Value = Math.Min(index, Line2Rows.Value.Count - 1);
            }
            else
            {
                int index = NearestBinarySearch(Line2Rows.Value, x => line1Near.Time.CompareTo(x.Time));
                if (index >= 0)
                {
                    if (index + LineDiffIndex.Value < 0)
                    {
                        Line2CurrentIndex.Value = 0;
                    }
                    else
                    {
                        Line2CurrentIndex.Value = Math.Min(index + LineDiffIndex.Value, Line2Rows.Value.Count - 1);
                    }
                }
            }
        }
    }

    private void TimerTick()
    {
        var line1FramesPerTick = GetGpsCollection(SelectedLap1.Value)?.Rate * PlaySpeed.Value * timer?.Interval.TotalSeconds;
        var line2FramesPerTick = GetGpsCollection(SelectedLap2.Value)?.Rate * PlaySpeed.Value * timer?.Interval.TotalSeconds;

        if (!line1FramesPerTick.HasValue)
        {
            return;
        }
        if (Line1CurrentIndex.Value + line1FramesPerTick > Line1Rows.Value.Count - 1)
        {
            if (!line2FramesPerTick.HasValue || line2FramesPerTick + Line2CurrentIndex.Value > Line2Rows.Value.Count - 1)
            {
                timerTickRemainder1 = 0;
                timerTickRemainder2 = 0;
                Line1CurrentIndex.Value = 0;
                Line2CurrentIndex.Value = Math.Min(Line2CurrentIndex.Value, 0);
                var line1Index = Line1Laps.Value.IndexOf(SelectedLap1.Value);
                var line2Index = Line2Laps.Value.IndexOf(SelectedLap2.Value);
                if (line1Index < Line1Laps.Value.Count - 1)
                {
                    SelectedLap1.Value = Line1Laps.Value[line1Index + 1];
                    if (line2Index < Line2Laps.Value.Count - 1)
                    {
                        if (line2Index >= 0 && Line2Laps.Value[line2Index].Lap is not null)
                        {
                            SelectedLap2.Value = Line2Laps.Value[line2Index + 1];
                        }
                    }
                    else
                    {
                        SelectedLap2.Value = Line2Laps.Value.First(x => x.Lap is null);
                    }
                }
                else
                {
                    timer?.Stop();
                }
                return;
            }
        }
        // The whole part of the remainder is applied and the fraction kept: at 1.5 rows per tick
        // the steps go 1, 2, 1, 2.
        timerTickRemainder1 += line1FramesPerTick.Value;
        Line1CurrentIndex.Value = Math.Min((int)timerTickRemainder1 + Line1CurrentIndex.Value, Line1Rows.Value.Count - 1);
        timerTickRemainder1 -= (int)timerTickRemainder1;
        if (!line2FramesPerTick.HasValue)
        {
            return;
        }
        timerTickRemainder2 += line2FramesPerTick.Value;
        Line2CurrentIndex.Value = Math.Min((int)timerTickRemainder2 + Line2CurrentIndex.Value, Line2Rows.Value.Count - 1);
        timerTickRemainder2 -= (int)timerTickRemainder2;
    }

    private void Line1PositionCorrection(string direction) => LinePositionCorrection(0, direction);
    private void Line2PositionCorrection(string direction) => LinePositionCorrection(1, direction);
    private void LinePositionCorrection(int index, string direction)
    {
        var r = index is 0 ? Line1Transform : Line2Transform;
        var moveDistance = 0.2;
        switch (direction)
        {
            case "Up":
                r.Value = new System.Windows.Point(r.Value.X, r.Value.Y - moveDistance);
                break;
            case "Down":
                r.Value = new System.Windows.Point(r.Value.X, r.Value.Y + moveDistance);
                break;
            case "Left":
                r.Value = new System.Windows.Point(r.Value.X - moveDistance, r.Value.Y);
                break;
            case "Right":
                r.Value = new System.Windows.Point(r.Value.X + moveDistance, r.Value.Y);
                break;
        }
    }

    /// <summary>
    /// Iterates a copy of the list. A segment whose color matches neither line color, and every
    /// special line, is left untouched.
    /// </summary>
    private void UpdatePositionCorrection()
    {
        foreach (var rg in new List<RenderableGeometry>(Trajectories.Value))
        {
            if (rg.StrokeColor.Value == LineColors[0])
            {
                rg.CustomTransform.Value = Line1Transform.Value;
            }
            else if (rg.StrokeColor.Value == LineColors[1])
            {
                rg.CustomTransform.Value = Line2Transform.Value;
            }
        }
    }

    /// <summary>
    /// The list must be sorted ascending by the compared key, and compare must return exactly -1, 0
    /// or 1, as double and TimeSpan CompareTo do here. It returns an exact match, otherwise the
    /// last element below the target, or -1 when the target is below all: trips [0, 2, 4, 6] give 2
    /// for target 5 and 3 for target 7.
    /// </summary>
    int NearestBinarySearch<T>(IList<T> array, Func<T, int> compare)
    {
        int min = 0;
        int max = array.Count - 1; // 最大値の位置

        while (min <= max)
        {
            int half = min + (max - min) / 2;

            switch (compare(array[half]))
            {
                case 1:
                    // 探索値のほうが大きければ、後半を再探索
                    min = half + 1;
                    break;
                case -1:
                    // 探索値のほうが小さければ、前半を再探索
                    max = half - 1;
                    break;
                case 0:
                    // 探索値が中央の値と同じならば返却する
                    return half;
            }
        }

        return max;
    }

    /// <summary>
    /// Scans rows in order, jumping ahead six rows at a time while outside a box of ten times the
    /// thickness on each side (±150 for 15). Inside ±thickness it measures Manhattan distance, and
    /// it stops at the first hit farther than the best so far. So the first approach along the lap
    /// wins even if the lap passes closer later. It returns null when no row falls inside
    /// ±thickness.
    /// </summary>
    private int? FindNearIndex(IList<Model.GraphRowCache>? rows, System.Windows.Point point, double thickness)
    {
        if (rows is null)
        {
            return null;
        }
        var hitTestRect = new Rect(
            point.X - (thickness * 10), // Left
            point.Y - (thickness * 10), // Top
            (thickness * 10) * 2, // Width
            (thickness * 10) * 2 // Height
        );
        var hitRect = new Rect(
            point.X - (thickness), // Left
            point.Y - (thickness), // Top
            (thickness) * 2, // Width
            (thickness) * 2 // Height
        );
        var count = rows.Count;
        double? nearestDistance = null;
        int? near = null;
        for (var i = 0; i < count; i++)
        {
            if (IsHit(hitTestRect, rows[i].ProjectionCoordinate))
            {
                if (IsHit(hitRect, rows[i].ProjectionCoordinate))
                {
                    var r = Math.Abs(rows[i].ProjectionCoordinate.X - point.X) + Math.Abs(rows[i].ProjectionCoordinate.Y - point.Y);
                    if (nearestDistance is not null)
                    {
                        if (nearestDistance < r)
                            return near;
                    }
                    nearestDistance = r;
                    near = i;
                }
            }
            else
            {
                i += 5;
            }
        }
        if (nearestDistance is not null && near is not null)
        {
            return near;
        }
        return null;
    }
    /// <summary>
    /// Edges count as inside.
    /// </summary>
    bool IsHit(Rect rect, System.Windows.Point point)
    {
        return (point.X >= rect.Left && point.X <= rect.Right) && (point.Y >= rect.Top && point.Y <= rect.Bottom);
    }

    // To detect redundant calls
    private bool disposedValue;

    /// <summary>
    /// A second call does nothing. Disposing the composite releases the timer, its tick
    /// subscription and the derived properties added to it.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!disposedValue)
        {
            if (disposing)
            {
                Disposable.Dispose();
            }

            disposedValue = true;
        }
    }

    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }
}
