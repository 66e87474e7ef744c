/*
 * Per-video inputs for the movie mixer: GPS rows, exported, first and best laps, lap count, gauge
 * options, editor layouts, time offsets and file paths. SetSectorNumberOffset derives SectorOffset
 * from the sectors of the first exported lap.
 */
using BrivoVio.Library.Gps;
using BrivoVio.Library.Movie.Hud;
using BrivoVio.Library.Record;
using System;
using System.Collections.Generic;

namespace BrivoVio.Library.Movie.Mixer
{
    public class MovieMixerVideoOptions
    {
        public GprmcCollection Rows { get; set; }
        public IReadOnlyList<Lap> ExportLaps { get; set; }
        public Lap FirstLap { get; set; }
        public Lap BestLap { get; set; }
        public int TotalLap { get; set; }
        public SpeedMeterOptions SpeedMeterOptions { get; set; } = new SpeedMeterOptions();
        public List<CommonHudLayout> EditorLayouts { get; set; } = new List<CommonHudLayout>();
        public TimeSpan SectorOffset { get; set; }
        public TimeSpan StartLineTime { get; set; }
        public TimeSpan ContentLength { get; set; }
        public string VideoPath { get; set; } = string.Empty;
        public string ContainerPath { get; set; } = string.Empty;
        public string MapImagePath { get; set; } = string.Empty;

        /// <summary>
        /// Sums the times of sectors listed before the matching sector number in the first exported
        /// lap. For example, sectors of 30 s, 25 s and 40 s with sectorNumber 3 give 55 s. Numbers
        /// of 1 or less give zero, and a number that no sector has sums the whole lap. ExportLaps
        /// must be non-empty when sectorNumber is above 1.
        /// </summary>
        public void SetSectorNumberOffset(int sectorNumber)
        {
            if (sectorNumber <= 1)
            {
                SectorOffset = TimeSpan.Zero;
                return;
            }
            SectorOffset = TimeSpan.Zero;

            var laps = ExportLaps[0];
            foreach (var sector in laps.Sectors)
            {
                if (sector.SectorNumber == sectorNumber)
                {
                    break;
                }
                SectorOffset += sector.Time;
            }
        }
    }
}
