/*
 * Groups the frame rates and the per-frame and per-lap parameter collections (speeds, angles,
 * accelerometer points, and the lap, corner, graph, map, sector and trip parameters). It moves
 * them to and from MessagePack bytes or files. Each property is stored under its string Key, so
 * renaming a key stops files written earlier from filling that property.
 */
using MessagePack;
using System.Collections.Generic;
using System.IO;

namespace BrivoVio.Library.Movie;

[MessagePackObject(false)]
public class MovieParamsContainer {
    /// <summary>
    /// Defaults presize the collections for 100 frames and 10 laps; these are capacities only and
    /// do not limit how many items may be added.
    /// </summary>
    public MovieParamsContainer() : this(100, 10) {
    }

    public MovieParamsContainer(
        int frameCapacity,
        int lapCapacity) {
        MeterParams = new MeterParams();
        Speeds = new List<int>(frameCapacity);
        SpeedAngles = new List<float>(frameCapacity);
        LapParams = new LapParams(frameCapacity, lapCapacity);
        CornerSpeedParams = new CornerSpeedParams(frameCapacity, lapCapacity);
        Accelerometers = new List<PackablePoint>(frameCapacity);
        GraphParams = new GraphParams(frameCapacity, lapCapacity);
        MapParams = new MapParams(frameCapacity);
        SectorParams = new SectorParams(frameCapacity, lapCapacity);
        TripParams = new TripParams(frameCapacity);
        // FillRect starts with -1 in every field rather than as a zero-sized rectangle.
        FillRect = new PackableRect2d(-1, -1, -1, -1);
    }

    [Key("movieFps")]
    public int MovieFps { get; set; }
    [Key("gpsRate")]
    public int GpsRate { get; set; }
    [Key("meterParams")]
    public MeterParams MeterParams { get; set; }
    [Key("speeds")]
    public List<int> Speeds { get; set; }
    [Key("speedAngles")]
    public List<float> SpeedAngles { get; set; }
    [Key("lapParams")]
    public LapParams LapParams { get; set; }
    [Key("cornerSpeedParams")]
    public CornerSpeedParams CornerSpeedParams { get; set; }
    [Key("accelerometers")]
    public List<PackablePoint> Accelerometers { get; set; }
    [Key("graphParams")]
    public GraphParams GraphParams { get; set; }
    [Key("mapParams")]
    public MapParams MapParams { get; set; }
    [Key("sectorParams")]
    public SectorParams SectorParams { get; set; }
    [Key("tripParams")]
    public TripParams TripParams { get; set; }
    [Key("fillRect")]
    public PackableRect2d FillRect { get; set; }

    public byte[] Serialize() {
        return MessagePackSerializer.Serialize(this);
    }

    /// <summary>
    /// FileMode.Create overwrites any existing file at path.
    /// </summary>
    public void Serialize(string path) {
        using var fso = new FileStream(path, FileMode.Create, FileAccess.Write);
        MessagePackSerializer.Serialize(fso, this);
    }

    /// <summary>
    /// Throws when the file does not exist, since the stream is opened with FileMode.Open.
    /// </summary>
    public static MovieParamsContainer Deserialize(string path) {
        using var fso = new FileStream(path, FileMode.Open, FileAccess.Read);
        return MessagePackSerializer.Deserialize<MovieParamsContainer>(fso);
    }
}
