using System;
using System.Collections.Generic;
using MessagePack;

namespace BrivoVio.Library.Movie
{
	[MessagePackObject, Serializable]
	public class SectorParams
	{
		[Key("rect")]
		public PackableRect Rect { get; set; }
		[Key("sectorRenderingIndexes")]
		public List<int> SectorRenderingIndexes { get; set; }
		[Key("sectorBestTimes")]
		public List<double> SectorBestTimes { get; set; }

		[Key("bestLapNumber")]
		public int BestLapNumber { get; set; }
		[Key("sectorRecords")]
		public List<SectorRecord> SectorRecords { get; set; }

		[Key("baseImagePath")]
		public string BaseImagePath { get; set; }

		[Key("textFolderPath")]
		public string TextFolderPath { get; set; }
		[Key("bestLapTextFolderPath")]
		public string BestLapTextFolderPath { get; set; }
		[Key("textHeight")]
		public int TextHeight { get; set; }
		[Key("bestLapNumberTextHeight")]
		public int BestLapNumberTextHeight { get; set; }

		[Key("bestLapNumberRenderPoint")]
		public PackablePoint BestLapNumberRenderPoint { get; set; }
		[Key("bestLapRecordRenderPoint")]
		public PackablePoint BestLapRecordRenderPoint { get; set; }
		[Key("diffRenderPoint")]
		public PackablePoint DiffRenderPoint { get; set; }
	}
}
