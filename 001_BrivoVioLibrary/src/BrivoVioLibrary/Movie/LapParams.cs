using System;
using System.Collections.Generic;

using MessagePack;

namespace BrivoVio.Library.Movie
{
	[MessagePackObject, Serializable]
	public class LapParams
	{
		[Key("rect")]
		public PackableRect Rect { get; set; }
		[Key("totalLapCount")]
		public int TotalLapCount { get; set; }
		[Key("bestLapNumber")]
		public int BestLapNumber { get; set; }
		[Key("bestLapTime")]
		public double BestLapTime { get; set; }
		[Key("displayBestLapTime")]
		public string DisplayBestLapTime { get; set; }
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
		[Key("lapBaseImagePath")]
		public string LapBaseImagePath { get; set; }
		[Key("lapTextFolderPath")]
		public string LapTextFolderPath { get; set; }
		[Key("lapTimeFolderPath")]
		public string LapTimeFolderPath { get; set; }


		[Key("lapTotalCountRenderPoint")]
		public PackablePoint LapTotalCountRenderPoint { get; set; }
		[Key("bestLapCountRenderPoint")]
		public PackablePoint BestLapCountRenderPoint { get; set; }
		[Key("thisLapCountRenderPoint")]
		public PackablePoint ThisLapCountRenderPoint { get; set; }
		[Key("lapTotalTimeRenderPoint")]
		public PackablePoint LapTotalTimeRenderPoint { get; set; }
		[Key("bestLapTimeRenderPoint")]
		public PackablePoint BestLapTimeRenderPoint { get; set; }
		[Key("thisLapTimeRenderPoint")]
		public PackablePoint ThisLapTimeRenderPoint { get; set; }

		[Key("thisTextRenderPoint")]
		public PackablePoint ThisTextRenderPoint { get; set; }
	}
}
