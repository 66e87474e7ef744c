/*
 * Declares the MessagePack-serializable parameter sets for each overlay element of a rendered
 * movie: corner speeds, lap-time graph, lap HUD, course map, and speed and G meters. Every
 * property carries an explicit string Key, so C# property names can be renamed freely. Changing a
 * Key string or a property's type breaks reading data written earlier. Classes that hold lists
 * build them in constructors whose capacities only presize storage. The parameterless constructors
 * chain to default capacities, so a newly constructed instance never starts with a null list.
 */
using MessagePack;
using System.Collections.Generic;

//以下 (最初の一行のみ)付けなくてもMessagePackでシリアライズできるものもある
//プロパティの数が 0x010 以上になるとつけないといけなくなるっぽい。不明。
//全部つけとく
#pragma warning disable CS1591

namespace BrivoVio.Library.Movie
{
    /// <summary>
    /// MessagePackObject(false) turns off naming keys after properties, so every serialized public
    /// member needs its own Key attribute, or an IgnoreMember attribute if it should not be
    /// serialized.
    /// </summary>
    [MessagePackObject(false)]
    public class CornerSpeed
    {
        [Key("maxSpeed")]
        public int MaxSpeed { get; set; }

        [Key("minSpeed")]
        public int MinSpeed { get; set; }

        [Key("maxSpeedIndex")]
        public int MaxSpeedIndex { get; set; }

        [Key("minSpeedIndex")]
        public int MinSpeedIndex { get; set; }
    }

    /// <summary>
    /// Holds the layout, image locations and per-corner speed data used to draw corner speeds.
    /// </summary>
    [MessagePackObject(false)]
    public class CornerSpeedParams
    {
        /// <summary>
        /// Rectangles, points and colors start as new instances and paths as empty strings rather
        /// than null, so readers can use them before they are filled in.
        /// </summary>
        [Key("rect")]
        public PackableRect Rect { get; set; } = new PackableRect(0, 0, 0, 0);

        [Key("baseImagePath")]
        public string BaseImagePath { get; set; } = string.Empty;

        [Key("textFolderPath")]
        public string TextFolderPath { get; set; } = string.Empty;

        [Key("maxSpeedRenderPoint")]
        public PackablePoint MaxSpeedRenderPoint { get; set; } = new PackablePoint();

        [Key("minSpeedRenderPoint")]
        public PackablePoint MinSpeedRenderPoint { get; set; } = new PackablePoint();

        /// <summary>
        /// Presizes for 100 frames and 10 laps; these are capacities only, and both lists start
        /// empty.
        /// </summary>
        public CornerSpeedParams() : this(100, 10) { }
        public CornerSpeedParams(int frameCapacity, int lapCapacity)
        {
            this.CornerRenderingIndexes = new List<int>(frameCapacity);
            // Five corner-speed entries are reserved per lap, so 10 laps gives a capacity of 50;
            // further entries simply grow the list.
            this.CornerSpeeds = new List<CornerSpeed>(lapCapacity * 5);
        }

        [Key("cornerRenderingIndexes")]
        public List<int> CornerRenderingIndexes { get; set; }

        [Key("cornerSpeeds")]
        public List<CornerSpeed> CornerSpeeds { get; set; }

        [Key("textHeight")]
        public int TextHeight { get; set; }
    }

    [MessagePackObject(false)]
    public class GraphParams
    {
        [Key("rect")]
        public PackableRect Rect { get; set; } = new PackableRect(0, 0, 0, 0);

        [Key("bestLinePlotColor")]
        public PackableColor BestLinePlotColor { get; set; } = new PackableColor();

        [Key("bestLinePlotStrokeColor")]
        public PackableColor BestLinePlotStrokeColor { get; set; } = new PackableColor();

        [Key("bestLinePlotDiameter")]
        public float BestLinePlotDiameter { get; set; }

        [Key("currentLinePlotColor")]
        public PackableColor CurrentLinePlotColor { get; set; } = new PackableColor();

        [Key("currentLinePlotStrokeColor")]
        public PackableColor CurrentLinePlotStrokeColor { get; set; } = new PackableColor();

        [Key("currentLinePlotDiameter")]
        public float CurrentLinePlotDiameter { get; set; }


        /// <summary>
        /// Uses the same defaults as the other parameter sets: 100 frames and 10 laps.
        /// </summary>
        public GraphParams() : this(100, 10) { }
        
        public GraphParams(int frameCapacity, int lapCapacity)
        {
            // Images is presized from lapCapacity and Points from frameCapacity; neither
            // constructor adds any entries.
            this.Images = new List<string>(lapCapacity);
            
            this.Points = new List<GraphPoint>(frameCapacity);
        }

        [Key("images")]
        public List<string> Images { get; set; }

        [Key("points")]
        public List<GraphPoint> Points { get; set; }
    }

    /// <summary>
    /// Pairs a current-line position and a best-line position with an image index for one graph
    /// sample.
    /// </summary>
    [MessagePackObject(false)]
    public class GraphPoint
    {
        /// <summary>
        /// The parameterless form gives both points fresh instances so neither is null, while the
        /// three-argument form stores whatever is passed, null included.
        /// </summary>
        public GraphPoint()
        {
            this.CurrentLinePoint = new PackablePoint();
            this.BestLinePoint = new PackablePoint();
        }

        public GraphPoint(int graphImageIndex, PackablePoint currentLinePoint, PackablePoint bestLinePoint)
        {
            this.GraphImageIndex = graphImageIndex;
            this.CurrentLinePoint = currentLinePoint;
            this.BestLinePoint = bestLinePoint;
        }

        [Key("graphImageIndex")]
        public int GraphImageIndex { get; set; }

        [Key("currentLinePoint")]
        public PackablePoint CurrentLinePoint { get; set; }

        [Key("bestLinePoint")]
        public PackablePoint BestLinePoint { get; set; }
    }

    [MessagePackObject(false)]
    public class LapParams
    {
        [Key("rect")]
        public PackableRect Rect { get; set; } = new PackableRect(0, 0, 0, 0);

        [Key("totalLapCount")]
        public int TotalLapCount { get; set; }

        [Key("displayBestLapTime")]
        public string DisplayBestLapTime { get; set; } = string.Empty;

        [Key("bestLapNumber")]
        public int BestLapNumber { get; set; }

        /// <summary>
        /// BestLapTime holds the number next to the preformatted DisplayBestLapTime; nothing here
        /// keeps the two in step.
        /// </summary>
        [Key("bestLapTime")]
        public double BestLapTime { get; set; }

        [Key("lapBaseImagePath")]
        public string LapBaseImagePath { get; set; } = string.Empty;

        [Key("lapTextFolderPath")]
        public string LapTextFolderPath { get; set; } = string.Empty;

        [Key("lapTimeFolderPath")]
        public string LapTimeFolderPath { get; set; } = string.Empty;

        [Key("lapTotalCountRenderPoint")]
        public PackablePoint LapTotalCountRenderPoint { get; set; } = new PackablePoint();

        [Key("bestLapCountRenderPoint")]
        public PackablePoint BestLapCountRenderPoint { get; set; } = new PackablePoint();

        [Key("thisLapCountRenderPoint")]
        public PackablePoint ThisLapCountRenderPoint { get; set; } = new PackablePoint();

        [Key("lapTotalTimeRenderPoint")]
        public PackablePoint LapTotalTimeRenderPoint { get; set; } = new PackablePoint();

        [Key("bestLapTimeRenderPoint")]
        public PackablePoint BestLapTimeRenderPoint { get; set; } = new PackablePoint();

        [Key("thisLapTimeRenderPoint")]
        public PackablePoint ThisLapTimeRenderPoint { get; set; } = new PackablePoint();

        [Key("thisTextRenderPoint")]
        public PackablePoint ThisTextRenderPoint { get; set; } = new PackablePoint();

        [Key("lapStartTimes")]
        public List<double> LapStartTimes { get; set; }

        [Key("displayLapTimes")]
        public List<string> DisplayLapTimes { get; set; }

        [Key("movieStartTime")]
        public double MovieStartTime { get; set; }

        [Key("lapFrames")]
        public List<LapFrame> LapFrames { get; set; }

        [Key("bestTimeDiffs")]
        public List<double> BestTimeDiffs { get; set; }
        
        [Key("lapTextHeight")]
        public int LapTextHeight { get; set; }

        /// <summary>
        /// The lap-count lists (start times, display times, best-time differences) are presized
        /// with lapCapacity, and LapFrames with frameCapacity.
        /// </summary>
        public LapParams() : this(100, 10) { }
        public LapParams(int frameCapacity, int lapCapacity)
        {
            this.LapStartTimes = new List<double>(lapCapacity);
            this.DisplayLapTimes = new List<string>(lapCapacity);
            this.LapFrames = new List<LapFrame>(frameCapacity);
            this.BestTimeDiffs = new List<double>(lapCapacity);
        }
    }

    /// <summary>
    /// Index and Number default to 0 and State to None.
    /// </summary>
    [MessagePackObject(false)]
    public class LapFrame
    {
        /// <summary>
        /// The members take the implicit values 0 to 3 in declaration order and are serialized as
        /// those numbers, so inserting or reordering members changes how stored frames read back.
        /// </summary>
        public enum HudState
        {
            /// <summary>
            /// 통상
            /// </summary>
            None,
            /// <summary>
            /// 카운트업 (현재 랩수 붉은색 문자열) 표시 상태
            /// </summary>
            Countup,
            /// <summary>
            /// 갱신 랩차 표시 상태
            /// </summary>
            ShowLapDiff,
            /// <summary>
            /// 종료 상태(랩 표시 없음)
            /// </summary>
            Finished
        }

        [Key("index")]
        public int Index { get; set; }

        [Key("number")]
        public int Number { get; set; }

        [Key("state")]
        public HudState State { get; set; }
    }

    /// <summary>
    /// Colors start as new instances; MapFps and MapPlotDiameter default to 0.
    /// </summary>
    [MessagePackObject(false)]
    public class MapParams
    {
        [Key("rect")]
        public PackableRect Rect { get; set; } = new PackableRect(0, 0, 0, 0);

        [Key("mapImagePath")]
        public string MapImagePath { get; set; } = string.Empty;

        [Key("currentPlotColor")]
        public PackableColor CurrentPlotColor { get; set; } = new PackableColor();

        [Key("currentPlotStrokeColor")]
        public PackableColor CurrentPlotStrokeColor { get; set; } = new PackableColor();
        
        [Key("mapFps")]
        public int MapFps { get; set; }

        [Key("mapPlots")]
        public List<PackablePoint> MapPlots { get; set; }

        [Key("mapPlotDiameter")]
        public float MapPlotDiameter { get; set; }
        
        /// <summary>
        /// Only MapPlots is presized, with frameCapacity, which is 100 by default.
        /// </summary>
        public MapParams() : this(100) { }
        public MapParams(int frameCapacity)
        {
            this.MapPlots = new List<PackablePoint>(frameCapacity);
        }
    }

    /// <summary>
    /// Has only scalar settings and no lists, so it needs no constructor. Numbers default to 0,
    /// paths to empty strings, and rectangles and colors to new instances.
    /// </summary>
    [MessagePackObject(false)]
    public class MeterParams
    {
        [Key("speedMeterFps")]
        public int SpeedMeterFps { get; set; }

        [Key("accelerometerFps")]
        public int AccelerometerFps { get; set; }

        [Key("meterTextHeight")]
        public int MeterTextHeight { get; set; }

        [Key("textPositionX")]
        public int TextPositionX { get; set; }

        [Key("textPositionY")]
        public int TextPositionY { get; set; }

        [Key("meterTextAlignment")]
        public int MeterTextAlignment { get; set; }

        [Key("speedMeterRect")]
        public PackableRect SpeedMeterRect { get; set; } = new PackableRect(0, 0, 0, 0);

        [Key("accelerometerRect")]
        public PackableRect AccelerometerRect { get; set; } = new PackableRect(0, 0, 0, 0);

        [Key("meterBaseImagePath")]
        public string MeterBaseImagePath { get; set; } = string.Empty;

        [Key("meterNeedleImagePath")]
        public string MeterNeedleImagePath { get; set; } = string.Empty;

        [Key("meterTextImagePath")]
        public string MeterTextImagePath { get; set; } = string.Empty;

        [Key("accelerometerBaseImagePath")]
        public string AccelerometerBaseImagePath { get; set; } = string.Empty;

        [Key("pointCircleColor")]
        public PackableColor PointCircleColor { get; set; } = new PackableColor();

        [Key("trajectoryCircleColor")]
        public PackableColor TrajectoryCircleColor { get; set; } = new PackableColor();

        [Key("trajectoryCircleEndColor")]
        public PackableColor TrajectoryCircleEndColor { get; set; } = new PackableColor();

        [Key("diameter")]
        public float Diameter { get; set; }

        [Key("trajectoryDiameter")]
        public float TrajectoryDiameter { get; set; }

        [Key("trajectoryCount")]
        public int TrajectoryCount { get; set; }

        [Key("trajectoryStep")]
        public int TrajectoryStep { get; set; }

        [Key("trajectoryMinDiameter")]
        public float TrajectoryMinDiameter { get; set; }

        [Key("carningAdjustment")]
        public float CarningAdjustment { get; set; }

        /// <summary>
        /// Gauge mode and text alignment are stored as plain ints, and no values are checked here.
        /// </summary>
        [Key("speedMeterGaugeMode")]
        public int SpeedMeterGaugeMode { get; set; }

        [Key("speedMeterMaskStartAngle")]
        public float SpeedMeterMaskStartAngle { get; set; }
    }
}
#pragma warning restore CS1591
