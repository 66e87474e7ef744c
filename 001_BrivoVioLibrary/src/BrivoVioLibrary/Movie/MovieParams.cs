using System;
using System.Collections.Generic;
using MessagePack;
using Newtonsoft.Json;

namespace BrivoVio.Library.Movie
{
	[MessagePackObject, Serializable]
	public class MovieParamsContainer
    {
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
    }

	[MessagePackObject, Serializable]
	public class MapParams
	{
		[Key("rect")]
		public PackableRect Rect { get; set; }
		[Key("mapFps")]
		public int MapFps { get; set; }
		[Key("mapImagePath")]
		public string MapImagePath { get; set; }
		[Key("mapPlots")]
		public List<PackablePoint> MapPlots { get; set; }
		[Key("mapPlotDiameter")]
		public float MapPlotDiameter { get; set; }
		[Key("currentPlotColor")]
		public PackableColor CurrentPlotColor { get; set; }
		[Key("currentPlotStrokeColor")]
		public PackableColor CurrentPlotStrokeColor { get; set; }
	}

	[MessagePackObject, Serializable]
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

		[Key("diameter")]
		public float Diameter { get; set; }
		[Key("speedMeterRect")]
		public PackableRect SpeedMeterRect { get; set; }
		[Key("accelerometerRect")]
		public PackableRect AccelerometerRect { get; set; }
		[Key("meterTextAlignment")]
		public int MeterTextAlignment { get; set; }

		[Key("meterBaseImagePath")]
		public string MeterBaseImagePath { get; set; }
		[Key("meterNeedleImagePath")]
		public string MeterNeedleImagePath { get; set; }
		[Key("meterTextImagePath")]
		public string MeterTextImagePath { get; set; }
		[Key("accelerometerBaseImagePath")]
		public string AccelerometerBaseImagePath { get; set; }

		[Key("pointCircleColor")]
		public PackableColor PointCircleColor { get; set; }
		[Key("trajectoryDiameter")]
		public float TrajectoryDiameter { get; set; }
		[Key("trajectoryCircleColor")]
		public PackableColor TrajectoryCircleColor { get; set; }
		[Key("trajectoryCircleEndColor")]
		public PackableColor TrajectoryCircleEndColor { get; set; }
		[Key("trajectoryCount")]
		public int TrajectoryCount { get; set; }
		[Key("trajectoryStep")]
		public int TrajectoryStep { get; set; }
		[Key("trajectoryMinDiameter")]
		public float TrajectoryMinDiameter { get; set; }
		[Key("carningAdjustment")]
		public float CarningAdjustment { get; set; }
		[Key("speedMeterGaugeMode")]
		public int SpeedMeterGaugeMode { get; set; }
		[Key("speedMeterMaskStartAngle")]
		public float SpeedMeterMaskStartAngle { get; set; }
	}

	[MessagePackObject, Serializable]
	public class GraphParams
	{
		[Key("rect")]
		public PackableRect Rect { get; set; }
		[Key("bestLinePlotColor")]
		public PackableColor BestLinePlotColor { get; set; }
		[Key("bestLinePlotStrokeColor")]
		public PackableColor BestLinePlotStrokeColor { get; set; }
		[Key("bestLinePlotDiameter")]
		public float BestLinePlotDiameter { get; set; }
		[Key("currentLinePlotColor")]
		public PackableColor CurrentLinePlotColor { get; set; }
		[Key("currentLinePlotStrokeColor")]
		public PackableColor CurrentLinePlotStrokeColor { get; set; }
		[Key("currentLinePlotDiameter")]
		public float CurrentLinePlotDiameter { get; set; }
		[Key("images")]
		public List<string> Images { get; set; }
		[Key("points")]
		public List<GraphPoint> Points { get; set; }
	}
}
