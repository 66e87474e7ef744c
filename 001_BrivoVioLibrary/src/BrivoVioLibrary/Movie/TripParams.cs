using System;
using System.Collections.Generic;
using MessagePack;

namespace BrivoVio.Library.Movie
{
	[MessagePackObject, Serializable]
	public class TripParams
	{
		[Key("rect")]
		public PackableRect Rect { get; set; }
		[Key("trips")]
		public List<int> Trips { get; set; }

		[Key("baseImagePath")]
		public string BaseImagePath { get; set; }
		[Key("textHeight")]
		public int TextHeight { get; set; }
		[Key("textRenderPoint")]
		public PackablePoint TextRenderPoint { get; set; }
		[Key("textFolderPath")]
		public string TextFolderPath { get; set; }
    }
}
