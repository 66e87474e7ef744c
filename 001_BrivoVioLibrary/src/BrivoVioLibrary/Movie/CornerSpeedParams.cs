using System;
using System.Collections.Generic;
using MessagePack;
using Newtonsoft.Json;

namespace BrivoVio.Library.Movie
{
    [MessagePackObject, Serializable]
    public class CornerSpeedParams
    {
		[Key("rect")]
		public PackableRect Rect { get; set; }
		[Key("cornerRenderingIndexes")]
		public List<int> CornerRenderingIndexes { get; set; }
		[Key("cornerSpeeds")]
		public List<CornerSpeed> CornerSpeeds { get; set; }

		[Key("baseImagePath")]
		public string BaseImagePath { get; set; }
		[Key("textFolderPath")]
		public string TextFolderPath { get; set; }
		[Key("textHeight")]
		public int TextHeight { get; set; }
		[Key("maxSpeedRenderPoint")]
		public PackablePoint MaxSpeedRenderPoint { get; set; }
		[Key("minSpeedRenderPoint")]
		public PackablePoint MinSpeedRenderPoint { get; set; }
    }

	[MessagePackObject, Serializable]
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
}
