/*
 * A MessagePack object, written as a map under the string keys, that holds a sector overlay's
 * placement, image and text folder paths, render points and text heights. It also holds the
 * SectorRenderingIndexes, SectorBestTimes and SectorRecords lists and the best lap number.
 */
using MessagePack;
using System.Collections.Generic;

namespace BrivoVio.Library.Movie
{
    [MessagePackObject]
    public class SectorParams
    {
        /// <summary>
        /// Chains to the two-argument constructor with 100 and 10, so an instance built without
        /// arguments still gets non-null lists.
        /// </summary>
        public SectorParams()
            : this(100, 10)
        {
        }

        [Key("rect")]
        public PackableRect Rect { get; set; } = new PackableRect(0, 0, 0, 0);

        [Key("baseImagePath")]
        public string BaseImagePath { get; set; } = string.Empty;

        [Key("textFolderPath")]
        public string TextFolderPath { get; set; } = string.Empty;

        [Key("bestLapTextFolderPath")]
        public string BestLapTextFolderPath { get; set; } = string.Empty;

        [Key("bestLapNumberRenderPoint")]
        public PackablePoint BestLapNumberRenderPoint { get; set; } = new PackablePoint();

        [Key("bestLapRecordRenderPoint")]
        public PackablePoint BestLapRecordRenderPoint { get; set; } = new PackablePoint();

        [Key("diffRenderPoint")]
        public PackablePoint DiffRenderPoint { get; set; } = new PackablePoint();

        /// <summary>
        /// The arguments only set initial list capacities, and the lists grow as needed. The
        /// property initializers for Rect, the paths and the points also run in this constructor,
        /// so every reference property starts non-null.
        /// </summary>
        public SectorParams(int frameCapacity, int lapCapacity)
        {
            SectorRenderingIndexes = new List<int>(frameCapacity);
            SectorBestTimes = new List<double>(lapCapacity);
            SectorRecords = new List<SectorRecord>(lapCapacity);
        }

        [Key("sectorRenderingIndexes")]
        public List<int> SectorRenderingIndexes { get; set; }

        [Key("sectorBestTimes")]
        public List<double> SectorBestTimes { get; set; }

        [Key("bestLapNumber")]
        public int BestLapNumber { get; set; }

        [Key("sectorRecords")]
        public List<SectorRecord> SectorRecords { get; set; }

        [Key("textHeight")]
        public int TextHeight { get; set; }

        [Key("bestLapNumberTextHeight")]
        public int BestLapNumberTextHeight { get; set; }
    }
}
