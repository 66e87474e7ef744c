/*
 * A MessagePack object, written as a map, holding a trip overlay's placement, base image, text
 * point, text folder and text height, plus the int list Trips.
 */
using MessagePack;
using System.Collections.Generic;

namespace BrivoVio.Library.Movie
{
    [MessagePackObject]
    public class TripParams
    {
        /// <summary>
        /// The 100 only sets Trips' initial capacity; the property initializers also run in the
        /// chained constructor, so all reference properties start non-null.
        /// </summary>
        public TripParams() : this(100)
        {
        }

        [Key("rect")]
        public PackableRect Rect { get; set; } = new PackableRect(0, 0, 0, 0);

        [Key("baseImagePath")]
        public string BaseImagePath { get; set; } = string.Empty;

        [Key("textRenderPoint")]
        public PackablePoint TextRenderPoint { get; set; } = new PackablePoint();

        [Key("textFolderPath")]
        public string TextFolderPath { get; set; } = string.Empty;

        public TripParams(int frameCapacity)
        {
            Trips = new List<int>(frameCapacity);
        }

        [Key("trips")]
        public List<int> Trips { get; set; }

        [Key("textHeight")]
        public int TextHeight { get; set; }
    }
}
