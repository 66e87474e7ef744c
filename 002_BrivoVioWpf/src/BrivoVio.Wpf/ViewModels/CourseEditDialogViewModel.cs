/*
 * Runs the course-settings dialog over a map canvas, where the user places start, finish or shared
 * control lines and up to ten numbered sector lines over a course outline and GPS trajectories.
 * OnDialogOpened renders the course, lays out the trajectories, turns the inherited lines into
 * editable canvas lines and snapshots them. Drawing, loading, resetting and trip-based sector
 * editing all rewrite ControlLines and SectorLines. ApplyAndClose converts them back to global
 * coordinates and may ask a further dialog whether the changes should be saved. Canvas points and
 * global coordinates are converted only through the shared rendering helper, and lines are built
 * against DrawableCourseRect, so the course bounds must be set before any line exists.
 */
using BrivoVio.Library.Course;
using BrivoVio.Library.Extension;
using BrivoVio.Library.Gps;
using BrivoVio.Library.Record;
using BrivoVio.Wpf.Behavior;
using BrivoVio.Wpf.Helper;
using BrivoVio.Wpf.Message;
using BrivoVio.Wpf.Model;
using BrivoVio.Wpf.Properties;
using Geodesy;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using Livet.Messaging;
using Prism.Dialogs;
using Prism.Events;
using Prism.Mvvm;
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive;
using System.Windows.Media;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Input;
using System.Collections.Generic;
using System.Globalization;

namespace BrivoVio.Wpf.ViewModels;

/// <summary>
/// Dialog view model holding the editable course lines, the map scale and the two trajectory
/// offsets; it is disposed when the dialog closes.
/// </summary>
public class CourseEditDialogViewModel : BindableBase, IDialogAware, IDisposable, IScalable
{
    public string Title => Resources.CourseSettings;
    public DialogCloseListener RequestClose { get; }

    /// <summary>
    /// Course shown on the map; null means an unknown course, which switches on trajectory display
    /// and makes the trajectory bounds the canvas bounds.
    /// </summary>
    public ReactivePropertySlim<CoursePackage?> CoursePackage { get; set; } = new();
    /// <summary>
    /// True when there is no course or the course has no coordinates, so only the GPS trajectory
    /// can outline the track.
    /// </summary>
    public ReactivePropertySlim<bool> IsVisibleTrajectory { get; } = new(false);
    public ReactivePropertySlim<Geometry?> CourseGeometry { get; private set; } = new();
    /// <summary>
    /// Canvas-space bounds of whatever defines the track: the course outline, or the GPS
    /// trajectories when the course has no coordinates.
    /// </summary>
    public ReactivePropertySlim<Rect> CoursePathRect { get; private set; } = new ReactivePropertySlim<Rect>(new Rect(0, 0, 0, 0));
    /// <summary>
    /// Editable sector lines in canvas space, named "1", "2", … in order; OpenTripSectorSetting
    /// finds a line by matching this name to a sector number.
    /// </summary>
    public ReactiveCollection<ControllableGeometryLine> SectorLines { get; private set; } = [];
    /// <summary>
    /// Editable control lines: either one ControlLine used as both start and finish, or a StartLine
    /// and FinishLine pair, each of which may be missing.
    /// </summary>
    public ReactivePropertySlim<List<ControllableGeometryLine>?> ControlLines { get; set; } = new();
    /// <summary>
    /// GPS rows of the main trajectory, kept by SetGps so OpenTripSectorSetting can analyse the
    /// first lap; while null that command does nothing.
    /// </summary>
    public GprmcCollection? MainGprmcRows { get; private set; }
    private CompositeDisposable Disposable {get;} = new();
    public ReactivePropertySlim<List<RenderableGeometry>?> MainTrajectories { get; set; } = new();
    public ReactivePropertySlim<List<RenderableGeometry>?> SubTrajectories { get; set; } = new();
    public ReactivePropertySlim<List<RenderableGeometry>?> TrajectoryStopMarks { get; set; } = new();
    public ReactivePropertySlim<List<RenderableGeometry>?> TrajectoryMarks { get; set; } = new();

    /// <summary>
    /// Lines being edited for the caller; ApplyToInheritControlLine and ApplyToInheritSector
    /// overwrite them, and they are returned when the dialog closes.
    /// </summary>
    public CourseControlLine? InheritControlLine { get; set; }
    public CourseSector? InheritSector { get; set; }
    /// <summary>
    /// Snapshots taken with DeepCopy when the dialog opens, compared in ApplyAndClose to decide
    /// whether anything changed.
    /// </summary>
    public CourseControlLine? InitialControlLine { get; set; }
    public CourseSector? InitialSector { get; set; }

    public ReactiveCommand SaveAndCloseCommand { get; set; }
    public ReactiveCollection<SectorMeter> SectorMeterValues { get; private set; }
    public ReadOnlyReactivePropertySlim<bool> IsUnknownCourse { get; }
    public ReadOnlyReactivePropertySlim<bool> IsControlLineEditEnabled { get; set; }
    public ReactivePropertySlim<bool> IsControlLineDrawing {get; set;} = new(false);
    public ReactivePropertySlim<bool> IsStartLineDrawing { get; set; } = new(false);
    public ReactivePropertySlim<bool> IsFinishLineDrawing { get; set; } = new(false);
    public ReactiveCommand ControlLineSaveCommand { get; set; } = new();
    public ReactiveCommand ControlLineLoadCommand { get; set; } = new();
    public ReactiveCommand SectorLineSaveCommand { get; set; } = new();
    public ReactiveCommand SectorLineLoadCommand { get; set; } = new();
    public ReactiveCommand TripSectorSettingCommand { get; set; } = new();
    public ReactiveCommand SectorClearCommand { get; set; } = new();

    public ReadOnlyReactivePropertySlim<bool> IsSectorLineEditEnabled { get; set; }
    public ReactivePropertySlim<bool> IsSectorLineDrawing {get; set;} = new(false);
    public ReadOnlyReactivePropertySlim<bool> IsDragMoveEnabled {get ;set;}
    public ReadOnlyReactivePropertySlim<Cursor> CanvasMouseCursor {get; set;}
    public ReadOnlyReactivePropertySlim<double> GuiScale {get; set;}
    public ReadOnlyReactivePropertySlim<double> TrajectoryThickness {get; set;}
    public ReadOnlyReactivePropertySlim<double> ScaledThickness {get; set;}
    public ReactivePropertySlim<double> MapScale {get; set;} = new(1);
    public ReactiveCommand MapZoomInCommand { get; } = new();
    public ReactiveCommand MapZoomOutCommand { get; } = new();
    public ReactiveCommand<DrawedEventArgs> ControlLineDrawCommand { get; set; }
    public ReactiveCommand<DrawedEventArgs> SectorLineDrawCommand { get; set; }
    public InteractionMessenger MessageBoxMessenger {get; set;}
    public double DrawablePaddingSize { get; private set; } = 20;
    public ReadOnlyReactivePropertySlim<Rect> DrawableCourseRect { get; private set; }
    public ReadOnlyReactivePropertySlim<bool> IsAvailableLine2PositionCorrection { get; }
    public ReactiveCommand OpenPositionCorrectionCommand { get; } = new();
    public ReactivePropertySlim<bool> IsOpenPositionCorrection { get; } = new(false);
    public ReactiveCommand<string> Line1PositionCorrectionCommand {get;} = new();
    public ReactiveCommand<string> Line2PositionCorrectionCommand {get;} = new();
    public ReactivePropertySlim<Point> Line1Transform { get; } = new(new Point(0, 0));
    public ReactivePropertySlim<Point> Line2Transform { get; } = new(new Point(0, 0));

    private readonly Helper.CoordinateRenderingHelper _renderingHelper;
    private readonly IEventAggregator _eventAggregator;
    private readonly IDialogService _dialogService;
    /// <summary>
    /// Lines from near the track that the user defined earlier; ApplyAndClose offers them as
    /// suggestions.
    /// </summary>
    private IReadOnlyList<CourseControlLine> NearUserDefinedControlLines { get; set; } = [];
    private IReadOnlyList<CourseSector> NearUserDefinedSectorLines { get; set; } = [];

    public CourseEditDialogViewModel(CoordinateRenderingHelper renderingHelper, IEventAggregator eventAggregator, IDialogService dialogService)
    {
        _eventAggregator = eventAggregator;
        _renderingHelper = renderingHelper;
        _dialogService = dialogService;
        DrawableCourseRect = CoursePathRect.Select(x =>
        {
            // Rect is a struct, so this edits a copy. The origin moves up and left by the padding
            // and the size grows by the same amount, so the right and bottom edges stay put: (10,
            // 10, 100, 50) becomes (-10, -10, 120, 70). Canvas points drawn by the user are later
            // offset by this origin.
            x.Width += DrawablePaddingSize;
            x.Height += DrawablePaddingSize;
            x.X -= DrawablePaddingSize;
            x.Y -= DrawablePaddingSize;
            return x;
        }).ToReadOnlyReactivePropertySlim().AddTo(Disposable);
        // True while any of the three control-line drawing modes is on; the flags are read again
        // because a merged notification does not tell which one changed.
        IsControlLineEditEnabled = IsControlLineDrawing
            .Merge(IsStartLineDrawing)
            .Merge(IsFinishLineDrawing)
            .Select(_ => IsControlLineDrawing.Value || IsStartLineDrawing.Value || IsFinishLineDrawing.Value)
            .ToReadOnlyReactivePropertySlim().AddTo(Disposable);
        IsSectorLineEditEnabled = IsSectorLineDrawing.ToReadOnlyReactivePropertySlim().AddTo(Disposable);
        // These four subscriptions keep the drawing modes mutually exclusive. Switching one on
        // switches the other three off. Switching a mode off changes nothing else, so all four can
        // be off at once.
        IsControlLineDrawing.Where(x => x).Subscribe(_ =>
        {
            IsStartLineDrawing.Value = false;
            IsFinishLineDrawing.Value = false;
            IsSectorLineDrawing.Value = false;
        }).AddTo(Disposable);
        IsStartLineDrawing.Where(x => x).Subscribe(_ =>
        {
            IsControlLineDrawing.Value = false;
            IsFinishLineDrawing.Value = false;
            IsSectorLineDrawing.Value = false;
        }).AddTo(Disposable);
        IsFinishLineDrawing.Where(x => x).Subscribe(_ =>
        {
            IsControlLineDrawing.Value = false;
            IsStartLineDrawing.Value = false;
            IsSectorLineDrawing.Value = false;
        }).AddTo(Disposable);
        IsSectorLineDrawing.Where(x => x).Subscribe(_ =>
        {
            IsControlLineDrawing.Value = false;
            IsStartLineDrawing.Value = false;
            IsFinishLineDrawing.Value = false;
        }).AddTo(Disposable);
        // Dragging the map is allowed only when neither control-line nor sector-line drawing is
        // active.
        IsDragMoveEnabled = IsControlLineEditEnabled
            .Merge(IsSectorLineEditEnabled)
            .Select(_=>!IsControlLineEditEnabled.Value && !IsSectorLineEditEnabled.Value)
            .ToReadOnlyReactivePropertySlim().AddTo(Disposable);
        // While any drawing mode is on, the canvas shows the pen cursor; otherwise the property is
        // null and sets no cursor.
        CanvasMouseCursor = IsDragMoveEnabled.Select(x =>
        {
            if (x)
            {
                return null;
            }
            return Cursors.Pen;
        }).ToReadOnlyReactivePropertySlim().AddTo(Disposable);
        // These values are divided by the map scale so that marks and strokes keep the same
        // on-screen size at any zoom. At MapScale 2, GuiScale is 0.75, ScaledThickness is 2 and
        // TrajectoryThickness is 1.25.
        GuiScale = MapScale.Select(x => 1.5 / x).ToReadOnlyReactivePropertySlim().AddTo(Disposable);
        ScaledThickness = MapScale.Select(x => 4 / x).ToReadOnlyReactivePropertySlim(4).AddTo(Disposable);
        TrajectoryThickness = MapScale.Select(x => 2.5 / x).ToReadOnlyReactivePropertySlim(2.5).AddTo(Disposable);
        SaveAndCloseCommand = new ReactiveCommand();
        SaveAndCloseCommand.Subscribe(ApplyAndClose).AddTo(Disposable);
        SectorMeterValues = new ReactiveCollection<SectorMeter>().AddTo(Disposable);
        ControlLineDrawCommand = new ReactiveCommand<DrawedEventArgs>();
        ControlLineDrawCommand.Subscribe(SetNewControlLine).AddTo(Disposable);
        SectorLineDrawCommand = new ReactiveCommand<DrawedEventArgs>();
        SectorLineDrawCommand.Subscribe(SetNewSectorLine).AddTo(Disposable);
        // IsUnknownCourse and IsVisibleTrajectory follow CoursePackage, so assigning it in
        // OnDialogOpened updates both.
        IsUnknownCourse = CoursePackage.Select(x => x == null).ToReadOnlyReactivePropertySlim();
        CoursePackage.Subscribe(x => IsVisibleTrajectory.Value = x == null || x.Coordinates.Count == 0);

        TripSectorSettingCommand.Subscribe(OpenTripSectorSetting);
        SectorClearCommand.Subscribe(_ => SectorLines.Clear());
        ControlLineLoadCommand.Subscribe(OpenControlLine).AddTo(Disposable);
        ControlLineSaveCommand.Subscribe(SaveControlLine).AddTo(Disposable);
        SectorLineLoadCommand.Subscribe(OpenSectorLine).AddTo(Disposable);
        SectorLineSaveCommand.Subscribe(SaveSectorLine).AddTo(Disposable);


        MessageBoxMessenger = new InteractionMessenger();

        // Zoom steps by 0.1 below 2 and by 2 from 2 upward, up to 20. Zooming out steps by 2 from
        // 4 upward and by 0.1 below that, down to 0.1. For example, zoom-in goes from 1 to 1.1 and
        // from 2 to 4, and zoom-out goes from 4 to 2 and from 3 to 2.9.
        MapZoomInCommand.Subscribe(_ => MapScale.Value = Math.Min(20, MapScale.Value + (MapScale.Value >= 2 ? 2 : 0.1)));
        MapZoomOutCommand.Subscribe(_ => MapScale.Value = Math.Max(0.1, MapScale.Value - (MapScale.Value >= 4 ? 2 : 0.1)));

        // A second trajectory can be offset only when SetGps produced at least one sub trajectory.
        IsAvailableLine2PositionCorrection = SubTrajectories.Select(x => x is not null && x.Count >= 1).ToReadOnlyReactivePropertySlim();
        OpenPositionCorrectionCommand.Subscribe(_ => IsOpenPositionCorrection.Value = !IsOpenPositionCorrection.Value);
        Line1PositionCorrectionCommand.Subscribe(Line1PositionCorrection).AddTo(Disposable);
        Line2PositionCorrectionCommand.Subscribe(Line2PositionCorrection).AddTo(Disposable);
        // Any change to either offset, whether from the arrow commands or OnDialogOpened, is
        // pushed at once to every main and sub trajectory.
        Line1Transform.Subscribe(_ => UpdatePositionCorrection());
        Line2Transform.Subscribe(_ => UpdatePositionCorrection());
    }

    /// <summary>
    /// Converts the course coordinates into a stroke geometry and its canvas bounds. A null package
    /// passes null coordinates to the helper. Setting CoursePathRect also recomputes
    /// DrawableCourseRect.
    /// </summary>
    public void RenderCourse()
    {
        var clipped = this._renderingHelper.ConvertGlobalCoordinatesToStroke(CoursePackage.Value?.Coordinates);
        this.CourseGeometry.Value = clipped.GeometryGroup;
        this.CoursePathRect.Value = clipped.Rect;
    }
    public void LoadFromInheritSectorLine()
    {
        SetControllableSectorLines(InheritSector?.Lines);
    }
    /// <summary>
    /// Replaces all sector lines. Lines are numbered from 1 in list order, so three inherited lines
    /// become "1", "2" and "3"; a null or empty list leaves the collection empty.
    /// </summary>
    private void SetControllableSectorLines(List<GlobalCoordinateLine>? globalCoordinateLines)
    {
        SectorLines.Clear();

        if (globalCoordinateLines == null || globalCoordinateLines.Count == 0)
        {
            return;
        }

        this.SectorLines.AddRangeOnScheduler(globalCoordinateLines.Select((coordinate, index) => GenerateControllableGeometryLine(
            (index + 1).ToString(CultureInfo.InvariantCulture),LineCategory.SectorLine, coordinate.A, coordinate.B)).ToList());
    }
    
    public void LoadFromInheritControlLine()
    {
        SetControllableControlLines(InheritControlLine);
    }

    /// <summary>
    /// A missing line, start or finish clears all control lines. When start and finish are equal,
    /// only the finish line is shown, as a single ControlLine that stands for both.
    /// </summary>
    private void SetControllableControlLines(CourseControlLine? line)
    {
        if (line == null || line.StartLine == null || line.FinishLine == null)
        {
            ControlLines.Value = [];
            return;
        }
        if (line.IsLineEqual)
        {
            ControlLines.Value = [
                GenerateControllableGeometryLine(string.Empty, LineCategory.ControlLine, line.FinishLine.A, line.FinishLine.B)
                ];
        }
        else
        {
            ControlLines.Value = [
                GenerateControllableGeometryLine(string.Empty, LineCategory.StartLine, line.StartLine.A, line.StartLine.B),
                GenerateControllableGeometryLine(string.Empty, LineCategory.FinishLine, line.FinishLine.A, line.FinishLine.B)                
                ];
        }
    }

    /// <summary>
    /// Overload for stored lines: converts both global coordinates to canvas points through the
    /// rendering helper.
    /// </summary>
    private ControllableGeometryLine GenerateControllableGeometryLine(string name, LineCategory category, GlobalCoordinates globalCoordinatesA, GlobalCoordinates globalCoordinatesB)
    {
        return GenerateControllableGeometryLine(name, category, this._renderingHelper.ConvertGlobalCoordinateToPoint(globalCoordinatesA), this._renderingHelper.ConvertGlobalCoordinateToPoint(globalCoordinatesB));
    }

    /// <summary>
    /// Each category gets a fixed colour, and any other category gets a fallback colour. The line
    /// is bound to the current DrawableCourseRect, so lines built before the bounds are set use the
    /// zero-size rectangle.
    /// </summary>
    private ControllableGeometryLine GenerateControllableGeometryLine(string name, LineCategory category, Point pointA, Point pointB)
    {
        var color = category switch
        {
            LineCategory.ControlLine => Color.FromArgb(255, 0, 255, 255),
            LineCategory.StartLine => Color.FromArgb(255, 0, 0, 255),
            LineCategory.FinishLine => Color.FromArgb(255, 0, 255, 0),
            LineCategory.SectorLine => Color.FromArgb(200, 246, 205, 77),
            _ => Color.FromArgb(255, 255, 255, 255),
        };

        return new ControllableGeometryLine(name, category, DrawableCourseRect.Value, pointA, pointB, color);
    }

    /// <summary>
    /// Returns the first control line that is either a shared ControlLine or of the requested
    /// category, so a single ControlLine answers both start and finish lookups. Returns null when
    /// there is none.
    /// </summary>
    private GlobalCoordinateLine? GetGlobalControlLine(LineCategory lineCategory)
    {
        var line = this.ControlLines.Value?.FirstOrDefault(x => x.LineCategory.Value == LineCategory.ControlLine || x.LineCategory.Value == lineCategory);
        return ConvertGeometryLineToGlobalCoordinates(line);
    }

    /// <summary>
    /// Overwrites start and finish even when they are null; callers such as ApplyAndClose check for
    /// missing lines afterwards.
    /// </summary>
    public void ApplyToInheritControlLine()
    {
        var start = GetGlobalControlLine(LineCategory.StartLine);
        var finish = GetGlobalControlLine(LineCategory.FinishLine);

        if (InheritControlLine is null)
        {
            InheritControlLine = new CourseControlLine();
        }

        InheritControlLine.StartLine = start;
        InheritControlLine.FinishLine = finish;
    }

    /// <summary>
    /// No sector lines sets InheritSector to null. Otherwise the existing instance is refilled in
    /// place, and lines that fail conversion are dropped, so its count can be lower than
    /// SectorLines.Count.
    /// </summary>
    public void ApplyToInheritSector()
    {
        if (SectorLines.Count == 0)
        {
            InheritSector = null;
        }
        else
        {
            if (InheritSector is null)
            {
                InheritSector = new CourseSector() { Lines = [] };
            }
            InheritSector.Lines.Clear();

            for (int i = 0; i < this.SectorLines.Count; i++)
            {
                var line = this.SectorLines[i];
                var global = ConvertGeometryLineToGlobalCoordinates(line);
                if (global != null)
                {
                    InheritSector.Lines.Add(global);
                }
            }
        }
    }

    /// <summary>
    /// Shows the shared load dialog for control lines of this course, using "unknown" when no
    /// course is selected. Only an OK result replaces the current control lines.
    /// </summary>
    public void OpenControlLine()
    {
        var param1 = new DialogParameters()
        {
            { "LineCategory", LineCategory.ControlLine },
            { "courseName", CoursePackage.Value?.Name ?? "unknown" }
        };
        IDialogResult? r1 = null;
        _dialogService.ShowDialog("CommonCourseLoadDialog", param1, args => r1 = args);
        // The result is read right after ShowDialog returns, which relies on the modal dialog
        // having already run the callback.
        if (r1?.Result == ButtonResult.OK)
        {
            var param = r1.Parameters;
            var line = param.GetValue<CourseControlLine>("CourseControlLine");
            SetControllableControlLines(line);
        }
    }

    /// <summary>
    /// Both start and finish must resolve, or an error message is raised and no dialog opens. A
    /// single ControlLine satisfies both. The save dialog's result is not used.
    /// </summary>
    public void SaveControlLine()
    {
        var start = GetGlobalControlLine(LineCategory.StartLine);
        var finish = GetGlobalControlLine(LineCategory.FinishLine);
        if (start == null || finish == null)
        {
            MessageBoxMessenger.Raise(new InformationMessage(Resources.Start_line_and_Finish_line_are_required_, Resources.SaveControlLine, System.Windows.MessageBoxImage.Error, "ErrorMessage"));
            return;
        }
        var param1 = new DialogParameters()
        {
            { "LineCategory", LineCategory.ControlLine },
            { "courseName", CoursePackage.Value?.Name ?? "unknown" },
            {
                "CourseControlLine", new CourseControlLine()
                {
                    StartLine = start,
                    FinishLine = finish
                }
            },
        };
        IDialogResult? r1 = null;
        _dialogService.ShowDialog("CommonCourseSaveDialog", param1, args => r1 = args);
    }

    /// <summary>
    /// Same flow as OpenControlLine, but the OK result must carry a CourseSector whose lines
    /// replace the current sector lines.
    /// </summary>
    public void OpenSectorLine()
    {
        var param1 = new DialogParameters()
        {
            { "LineCategory", LineCategory.SectorLine },
            { "courseName", CoursePackage.Value?.Name ?? "unknown" }
        };
        IDialogResult? r1 = null;
        _dialogService.ShowDialog("CommonCourseLoadDialog", param1, args => r1 = args);

        if (r1?.Result == ButtonResult.OK)
        {
            var param = r1.Parameters;
            var sectors = param.GetValue<CourseSector>("CourseSector");
            SetControllableSectorLines(sectors.Lines);
        }
    }

    /// <summary>
    /// Collects the sector lines that convert to global coordinates; with none, it returns without
    /// any message or dialog.
    /// </summary>
    public void SaveSectorLine()
    {
        var current = new CourseSector();
        for(int i = 0;i< SectorLines.Count; i++)
        {
            var line = SectorLines[i];
            var global = ConvertGeometryLineToGlobalCoordinates(line);
            if (global != null)
            {
                current.Lines.Add(global);
            }
        }
        if (current.Lines.Count == 0)
        {
            return;
        }

        var param = new DialogParameters()
        {
            { "LineCategory", LineCategory.SectorLine },
            { "courseName", CoursePackage.Value?.Name ?? "unknown" },
            {
                "CourseSector", current
            },
        };
        IDialogResult? result = null;
        _dialogService.ShowDialog("CommonCourseSaveDialog", param, args => result = args);
    }

    /// <summary>
    /// Drawn points are relative to the padded canvas, so the DrawableCourseRect origin is added.
    /// With origin (-10, -10), a click at (30, 40) becomes (20, 30). A new start line keeps an
    /// existing finish line but drops a shared ControlLine. A new finish line does the reverse, and
    /// a new ControlLine replaces everything.
    /// </summary>
    private void SetNewControlLine(DrawedEventArgs args)
    {
        var a = new Point(args.Point1.X + DrawableCourseRect.Value.X, args.Point1.Y + DrawableCourseRect.Value.Y);
        var b = new Point(args.Point2.X + DrawableCourseRect.Value.X, args.Point2.Y + DrawableCourseRect.Value.Y);
        if (IsStartLineDrawing.Value)
        {
            var start = GenerateControllableGeometryLine(string.Empty, LineCategory.StartLine, a, b);
            var finish = this.ControlLines.Value?.FirstOrDefault(x => x.LineCategory.Value == LineCategory.FinishLine);
            this.ControlLines.Value = [
                start, 
                ..(finish == null ? Array.Empty<ControllableGeometryLine>() : [finish])];
        }
        else if (this.IsFinishLineDrawing.Value)
        {
            var start = this.ControlLines.Value?.FirstOrDefault(x => x.LineCategory.Value == LineCategory.StartLine);
            var finish = GenerateControllableGeometryLine(string.Empty, LineCategory.FinishLine, a, b);
            this.ControlLines.Value = [
                ..(start == null ? Array.Empty<ControllableGeometryLine>() : [start]),
                finish];
        }
        else if (this.IsControlLineDrawing.Value)
        {
            var control = GenerateControllableGeometryLine(string.Empty, LineCategory.ControlLine, a, b);
            this.ControlLines.Value = [control];
        }
    }

    /// <summary>
    /// At most ten sector lines can be drawn; extra draws are ignored. The new line is named one
    /// past the current count, so drawing after "1" and "2" gives "3".
    /// </summary>
    private void SetNewSectorLine(DrawedEventArgs args)
    {
        if (SectorLines.Count >= 10)
        {
            return;
        }
        var a = new Point(args.Point1.X + DrawableCourseRect.Value.X, args.Point1.Y + DrawableCourseRect.Value.Y);
        var b = new Point(args.Point2.X + DrawableCourseRect.Value.X, args.Point2.Y + DrawableCourseRect.Value.Y);
        var sector = GenerateControllableGeometryLine((SectorLines.Count + 1).ToString(CultureInfo.InvariantCulture), LineCategory.SectorLine, a, b);
        SectorLines.Add(sector);
    }

    /// <summary>
    /// Returns null when the line or either end is missing. Otherwise both canvas points are
    /// converted back to global coordinates.
    /// </summary>
    private GlobalCoordinateLine? ConvertGeometryLineToGlobalCoordinates(ControllableGeometryLine? line)
    {
        var gA = line?.A.Value == null ? null : (GlobalCoordinates?)this._renderingHelper.ConvertPointToGlobalCoordinate(line.A.Value);
        var gB = line?.B.Value == null ? null : (GlobalCoordinates?)this._renderingHelper.ConvertPointToGlobalCoordinate(line.B.Value);

        if (gA == null || gB == null)
        {
            return null;
        }
        return new GlobalCoordinateLine(gA.Value, gB.Value);
    }

    /// <summary>
    /// Finds the first lap in the main GPS rows using the current control and sector lines, then
    /// lets the user edit sector distances. The edits are mapped back onto sector lines at GPS
    /// positions. Start and finish each fall back to a shared ControlLine.
    /// </summary>
    public void OpenTripSectorSetting()
    {
        if (MainGprmcRows == null)
        {
            return;
        }
        var start = this.ControlLines.Value?.FirstOrDefault(x => x.LineCategory.Value == LineCategory.ControlLine || x.LineCategory.Value == LineCategory.StartLine);
        var startGeometry = ConvertGeometryLineToGlobalCoordinates(start);
        var finish = this.ControlLines.Value?.FirstOrDefault(x => x.LineCategory.Value == LineCategory.ControlLine || x.LineCategory.Value == LineCategory.FinishLine);
        var finishGeometry = ConvertGeometryLineToGlobalCoordinates(finish);
        var sectors = new List<GlobalCoordinateLine>();

        if (SectorLines.Count != 0)
        {
            for (int i = 0; i < SectorLines.Count; i++)
            {
                var line = SectorLines[i];
                var global = ConvertGeometryLineToGlobalCoordinates(line);
                if (global != null)
                {
                    sectors.Add(global);
                }
            }
        }
        var control = new CourseControlLine() { StartLine = startGeometry, FinishLine = finishGeometry };
        var sector = new CourseSector() { Lines = sectors };
        // An empty result means no lap was detected, which the message blames on control-line
        // placement.
        var (lapSectors, firstLapIndex) = GpsAnalyzeBridge.AnalyzeFirstLap(control, sector, MainGprmcRows);
        if (lapSectors.Count == 0)
        {
            MessageBoxMessenger.Raise(new InformationMessage(Resources.Failed_to_detect_the_trip__Check_correct_adjustment_of_the_control_line_, Resources.Set_from_distance, System.Windows.MessageBoxImage.Error, "ErrorMessage"));
            return;
        }
        var param = new DialogParameters()
        {
            {"Sectors", lapSectors},
            {"CourseLength", (int)(lapSectors.Last().Distance*1000) }
        };
        IDialogResult? result = null;
        _dialogService.ShowDialog("CourseSectorEditDialog", param, args => result = args);
        if (result?.Result == ButtonResult.OK)
        {
            lapSectors = lapSectors.Take(lapSectors.Count - 1).ToList(); //ゴール区間を除外
            var editedTrips = result.Parameters.GetValue<IList<Sector>>("Sectors");
            // Sector lines are removed from the end once for each sector the edit result lacks.
            // With four remaining lap sectors and two edited ones, the last two lines go. Removal
            // assumes the lines are in the same order as the sectors.
            for (int i = editedTrips.Count; i < lapSectors.Count; i++)
            {
                SectorLines.RemoveAt(SectorLines.Count - 1);
            }

            foreach (var editedSector in editedTrips)
            {
                var uneditedSector = lapSectors.FirstOrDefault(x => x.SectorNumber == editedSector.SectorNumber);
                if (uneditedSector == null) //追加区間
                {
                    // The GPS row at the edited distance from the first lap start supplies the new
                    // line's endpoints, and the sector number becomes its name.
                    var sectorLine = GpsAnalyzeBridge.SectorLineFromGpsIndex(GpsAnalyzeBridge.GetRowsIndexFromDistance(editedSector.Distance, firstLapIndex, MainGprmcRows), MainGprmcRows);
                    this.SectorLines.Add(GenerateControllableGeometryLine(editedSector.SectorNumber.ToString(CultureInfo.InvariantCulture), LineCategory.SectorLine, sectorLine.A, sectorLine.B));
                }
                else if (uneditedSector.Distance != editedSector.Distance) //編集区間
                {
                    var sectorLine = GpsAnalyzeBridge.SectorLineFromGpsIndex(GpsAnalyzeBridge.GetRowsIndexFromDistance(editedSector.Distance, firstLapIndex, MainGprmcRows), MainGprmcRows);
                    // Single throws unless exactly one sector line's name equals this number.
                    // Names come from SetControllableSectorLines, SetNewSectorLine and the add
                    // branch above.
                    var rendered = SectorLines.Single(x => x.Name.Value == uneditedSector.SectorNumber.ToString(CultureInfo.InvariantCulture));
                    rendered.A.Value = _renderingHelper.ConvertGlobalCoordinateToPoint(sectorLine.A);
                    rendered.B.Value = _renderingHelper.ConvertGlobalCoordinateToPoint(sectorLine.B);
                }
            }
        }
    }

    /// <summary>
    /// Lays out the main and optional sub trajectories. The main collection must exist and have
    /// both bounds, or nothing changes, not even MainGprmcRows. The canvas bounds take the union of
    /// both trajectories only when the course has no coordinates.
    /// </summary>
    public void SetGps(GprmcCollection? gprmc1Rows, GprmcCollection? gprmc2Rows)
    {
        if (gprmc1Rows == null)
        {
            return;
        }
        if (!gprmc1Rows.LeftTop.HasValue)
        {
            return;
        }
        if (!gprmc1Rows.RightBottom.HasValue)
        {
            return;
        }
        var lt1 = this._renderingHelper.ConvertGlobalCoordinateToPoint(gprmc1Rows.Select(x => x.Position).GetLeftTop());
        var rb1 = this._renderingHelper.ConvertGlobalCoordinateToPoint(gprmc1Rows.Select(x => x.Position).GetRightBottom());

        var ltAll = lt1;
        var rbAll = rb1;
        Point lt2 = default, rb2 = default;
        if(gprmc2Rows is not null && gprmc2Rows.Any())
        {
            lt2 = this._renderingHelper.ConvertGlobalCoordinateToPoint(gprmc2Rows.Select(x => x.Position).GetLeftTop());
            rb2 = this._renderingHelper.ConvertGlobalCoordinateToPoint(gprmc2Rows.Select(x => x.Position).GetRightBottom());
            ltAll = new Point(Math.Min(ltAll.X, lt2.X), Math.Min(ltAll.Y, lt2.Y));
            rbAll = new Point(Math.Max(rbAll.X, rb2.X), Math.Max(rbAll.Y, rb2.Y));
        }

        // Each trajectory geometry is placed by its own bounds inside the shared drawable
        // rectangle, so the two line up on the same map.
        var scale = 5;
        var geometry = this._renderingHelper.ConvertTrajectoryToGeometry(gprmc1Rows, scale);
        if (this.CoursePackage.Value == null || CoursePackage.Value.Coordinates.Count == 0)
        {
            this.CoursePathRect.Value = new Rect(ltAll, rbAll);
        }
        this.MainTrajectories.Value = [
            new RenderableGeometry(geometry, this.DrawableCourseRect.Value, new Rect(lt1, rb1), Color.FromArgb(200, 255, 0, 0))];

        if (gprmc2Rows is not null && gprmc2Rows.Any())
        {
            var geometry2 = this._renderingHelper.ConvertTrajectoryToGeometry(gprmc2Rows, scale);
            this.SubTrajectories.Value = [
                new RenderableGeometry(geometry2, this.DrawableCourseRect.Value, new Rect(lt2, rb2), Color.FromArgb(200, 0, 184, 25))];
        }
        else
        {
            // An empty list, not null, turns IsAvailableLine2PositionCorrection off.
            this.SubTrajectories.Value = new List<RenderableGeometry>(0);
        }

        var edgeLength = 25;
        var geometryEnds = this._renderingHelper.ConvertTrajectoryEdgeToGeometry(gprmc1Rows, this.DrawableCourseRect.Value, edgeLength);
        var edgeGeometries = new List<RenderableGeometry>();
        // Start and finish edge marks are shown only when both exist; if either is missing,
        // TrajectoryMarks becomes empty.
        if (geometryEnds.StartGeometry != null && geometryEnds.FinishGeometry != null)
        {
            geometryEnds.StartGeometry.StrokeColor.Value = Color.FromArgb(200, 0, 0, 255);
            geometryEnds.StartGeometry.FillColor.Value = Color.FromArgb(150, 0, 0, 255);
            geometryEnds.FinishGeometry.StrokeColor.Value = Color.FromArgb(200, 0, 255, 0);
            geometryEnds.FinishGeometry.FillColor.Value = Color.FromArgb(150, 0, 255, 0);
            edgeGeometries.Add(geometryEnds.StartGeometry);
            edgeGeometries.Add(geometryEnds.FinishGeometry);
        }

        var stopMarks = new List<RenderableGeometry>();
        var stopGeometry = this._renderingHelper.ConvertTrajectoryStopToGeometries(gprmc1Rows, this.DrawableCourseRect.Value, 1).ToList();
        if (stopGeometry.Any())
        {
            stopGeometry.ForEach(stopGeometory =>
            {
                stopGeometory.FillColor.Value = Color.FromArgb(150, 150, 150, 150);
                stopGeometory.StrokeColor.Value = Color.FromArgb(190, 200, 200, 200);
                // Shifts each stop mark by half a unit up and left, which centres the mark on its
                // point when the geometry is one unit wide.
                stopGeometory.CustomTransform.Value = new Point(-0.5, -0.5);
            });
            stopMarks.AddRange(stopGeometry); 
        }
        this.TrajectoryStopMarks.Value = stopMarks;
        this.TrajectoryMarks.Value = edgeGeometries;
        // Stored last, so only a fully laid-out main trajectory can be analysed by
        // OpenTripSectorSetting.
        this.MainGprmcRows = gprmc1Rows;
    }

    /// <summary>
    /// Adds one meter entry per sector of the lap, with the distance scaled by 1000 and truncated,
    /// and flags only the last one. Entries are appended, not replaced, and a null lap adds
    /// nothing.
    /// </summary>
    public void SetLap(Lap? lap)
    {
        if (lap == null)
        {
            return;
        }
        var sectorMeterOrigin = lap.Sectors.Select(x => new SectorMeter(x.SectorNumber, (int)(x.Distance*1000), false)).ToList();
        if (sectorMeterOrigin.Count > 0)
        {
            sectorMeterOrigin[sectorMeterOrigin.Count - 1].IsLastSector.Value = true;
        }
        this.SectorMeterValues.AddRangeOnScheduler(sectorMeterOrigin);
    }

    /// <summary>
    /// The order matters. The course and GPS set the canvas bounds before any line is built.
    /// Snapshots are taken before the inherited lines load. The offsets are applied after the
    /// trajectories exist, and the fit request goes out with the final bounds.
    /// </summary>
    public void OnDialogOpened(IDialogParameters parameters)
    {
        if (parameters == null)
            throw new ArgumentNullException(nameof(parameters));
        this.CoursePackage.Value = parameters.GetValue<CoursePackage>("SelectedCoursePreset");
 
        RenderCourse();
        SetGps(
            parameters.GetValue<GprmcCollection>("GpsMain"),
            parameters.GetValue<GprmcCollection>("GpsSub")
            );

        this.InheritSector = parameters.GetValue<CourseSector>("CourseSector");
        this.InheritControlLine = parameters.GetValue<CourseControlLine>("CourseLine");
        this.InitialSector = this.InheritSector?.DeepCopy();
        this.InitialControlLine = this.InheritControlLine?.DeepCopy();
        this.LoadFromInheritControlLine();
        this.LoadFromInheritSectorLine();
        this.NearUserDefinedControlLines = parameters.GetValue<IReadOnlyList<CourseControlLine>>("NearUserDefinedControlLines");
        this.NearUserDefinedSectorLines = parameters.GetValue<IReadOnlyList<CourseSector>>("NearUserDefinedSectorLines");
        this.Line1Transform.Value = parameters.GetValue<Point>("Line1Transform");
        this.Line2Transform.Value = parameters.GetValue<Point>("Line2Transform");
        var lap = parameters.GetValue<Lap>("Lap");
        SetLap(lap);
        // Asks the map view to fit its scale to the padded course bounds.
        _eventAggregator.GetEvent<FitMapScaleRequestEvent>().Publish(DrawableCourseRect.Value);
    }

    public bool CanCloseDialog() => true;

    public void OnDialogClosed()
    {
        Dispose();
    }

    /// <summary>
    /// Writes the edited lines back, refuses to close without both start and finish, and asks the
    /// LineChangedDialog about saving if either set changed. A cancelled LineChangedDialog leaves
    /// this dialog open.
    /// </summary>
    public void ApplyAndClose()
    {
        this.ApplyToInheritControlLine();
        this.ApplyToInheritSector();
        if (InheritControlLine == null || InheritControlLine.StartLine == null || InheritControlLine.FinishLine == null)
        {
            MessageBoxMessenger.Raise(new InformationMessage(Resources.Start_line_and_Finish_line_are_required_, Resources.CourseSettings, System.Windows.MessageBoxImage.Error, "ErrorMessage"));
            return;
        }
        // Control lines count as changed when there was no snapshot or either line differs from it
        // by !=.
        var isControlLineSaving = InitialControlLine == null || InitialControlLine.FinishLine != InheritControlLine.FinishLine || InitialControlLine.StartLine != InheritControlLine.StartLine;
        // Sectors count as changed when none existed before and at least one exists now, or when
        // some existed before and now there are none or their sequence differs. Removing all
        // sectors is flagged here, but the saving flag passed on also requires at least one line.
        var isSectorLineSaving = InitialSector == null && InheritSector != null && InheritSector.Lines.Count >= 1;
        isSectorLineSaving |= InitialSector != null && (InheritSector == null || !InitialSector.Lines.SequenceEqual(InheritSector.Lines));
        if (isControlLineSaving || isSectorLineSaving)
        {
            IDialogResult? result = null;
            var skipParams = new DialogParameters()
                {
                    {"CourseControlLine", InheritControlLine},
                    {"CourseSector", InheritSector},
                    {"SelectedCoursePreset", CoursePackage.Value },
                    {"IsControlLineSaving", isControlLineSaving},
                    {"IsSectorLineSaving", isSectorLineSaving && InheritSector != null && InheritSector.Lines.Count >= 1 },
                };
            if (CoursePackage.Value == null)
            {
                skipParams.Add("SuggestControlLines", this.NearUserDefinedControlLines);
                skipParams.Add("SuggestSectorLines", this.NearUserDefinedSectorLines);
            }
            else
            {
                // For a known course, its own control and sector lines come first in the
                // suggestions, followed by nearby user-defined ones.
                skipParams.Add("SuggestControlLines", CoursePackage.Value.ControlLines.Concat(this.NearUserDefinedControlLines).ToList());
                skipParams.Add("SuggestSectorLines", CoursePackage.Value.SectorLines.Concat(this.NearUserDefinedSectorLines).ToList());
            }
            this._dialogService.ShowDialog("LineChangedDialog", skipParams, args => result = args);
            if (result == null || result.Result != ButtonResult.OK)
            {
                return;
            }
            // LineChangedDialog may replace the lines that are returned; keys it leaves out keep
            // the edited lines.
            if (result.Parameters.ContainsKey("CourseControlLine"))
            { 
                InheritControlLine = result.Parameters.GetValue<CourseControlLine>("CourseControlLine");
            }
            if (result.Parameters.ContainsKey("CourseSector"))
            {
                InheritSector = result.Parameters.GetValue<CourseSector>("CourseSector");
            }
        }

        RequestClose.Invoke(new DialogResult(ButtonResult.OK) { Parameters = new DialogParameters() { 
            { "CourseControlLine", InheritControlLine }, 
            { "CourseSector", this.InheritSector },
            { "Line1Transform", this.Line1Transform.Value },
            { "Line2Transform", this.Line2Transform.Value }
        } });
    }

    /// <summary>
    /// Resets only on a positive confirmation. It uses the course's first sector and control line;
    /// with no course, both sets are cleared.
    /// </summary>
    public void ResetToOfficial(ConfirmationMessage message)
    {
        if (message == null || message.Response != true)
        {
            return;
        }
        var coursePackage = CoursePackage.Value;
        SetControllableSectorLines(coursePackage?.SectorLines.FirstOrDefault()?.Lines);
        SetControllableControlLines(coursePackage?.ControlLines.FirstOrDefault());
    }

    private void Line1PositionCorrection(string direction)
    {
        LinePositionCorrection(0, direction);
    }
    private void Line2PositionCorrection(string direction)
    {
        LinePositionCorrection(1, direction);
    }

    /// <summary>
    /// Moves the chosen trajectory's offset by 0.2 canvas units. "Up" lowers Y, so (0, 0) becomes
    /// (0, -0.2); any other string leaves the offset unchanged.
    /// </summary>
    private void LinePositionCorrection(int index, string direction)
    {
        var moveTarget = index == 0 ? this.Line1Transform : this.Line2Transform;
        var distance = 0.2;
        if (direction == "Up")
            moveTarget.Value = new Point(moveTarget.Value.X, moveTarget.Value.Y - distance);
        else if (direction == "Down")
            moveTarget.Value = new Point(moveTarget.Value.X, moveTarget.Value.Y + distance);
        else if (direction == "Left")
            moveTarget.Value = new Point(moveTarget.Value.X - distance, moveTarget.Value.Y);
        else if (direction == "Right")
            moveTarget.Value = new Point(moveTarget.Value.X + distance, moveTarget.Value.Y);

    }

    /// <summary>
    /// The main offset applies to every main trajectory and the sub offset to every sub trajectory;
    /// a null list is skipped.
    /// </summary>
    private void UpdatePositionCorrection()
    {
        if (MainTrajectories.Value != null)
        {
            foreach (var trajectory in MainTrajectories.Value)
            {
                trajectory.CustomTransform.Value = Line1Transform.Value;
            }
        }
        if (SubTrajectories.Value != null)
        {
            foreach (var trajectory in SubTrajectories.Value)
            {
                trajectory.CustomTransform.Value = Line2Transform.Value;
            }
        }
    }

    /// <summary>
    /// The disposedValue flag makes repeated calls harmless; the subscriptions collected in
    /// Disposable are released only on the first call with disposing true.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!disposedValue)
        {
            if (disposing)
            {
                this.Disposable.Dispose();
            }
            disposedValue = true;
        }
    }

    public void Dispose()
    {
        // このコードを変更しないでください。クリーンアップ コードを 'Dispose(bool disposing)' メソッドに記述します
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }

    private bool disposedValue;
}
