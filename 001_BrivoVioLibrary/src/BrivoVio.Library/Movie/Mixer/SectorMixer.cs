/*
 * Fills a container's sector data for the row range startIndex..endIndex. For each row it records
 * which sector result to show, or -1, and it appends a record for every sector with positive time,
 * plus the best lap's number and sector times.
 */
using System;
using System.Linq;

namespace BrivoVio.Library.Movie.Mixer
{
    public class SectorMixer
    {
        private readonly MovieMixerOptions _options;
        private readonly MovieMixerVideoOptions _video;
        public SectorMixer(MovieMixerOptions options, MovieMixerVideoOptions video)
        {
            _options = options;
            _video = video;
        }

        public void AddSectorData(int startIndex, int endIndex, MovieParamsContainer container)
        {
            if (container == null) { throw new ArgumentNullException(nameof(container)); }

            var sectorParams = container.SectorParams;
            // Appends one slot per row of the inclusive range, each -1 until a sector's display
            // window writes a record index into it.
            sectorParams.SectorRenderingIndexes.AddRange(Enumerable.Repeat(-1, endIndex - startIndex + 1));
            foreach (var lap in _video.ExportLaps)
            {
                for (int j = 0; j < lap.Sectors.Count; j++)
                {
                    var sector = lap.Sectors[j];
                    // Sectors with zero or negative time get no record and mark no rows.
                    if (sector.Time <= TimeSpan.Zero) { continue; }
                    var r = new SectorRecord
                    {
                        LapNumber = lap.LapNumber,
                        SectorNumber = sector.SectorNumber,
                        Time = sector.Time.TotalSeconds
                    };
                    sectorParams.SectorRecords.Add(r);
                    var index = sectorParams.SectorRecords.Count - 1;

                    // The window length is in rows: display seconds × row rate. For example, 3 s
                    // at 10 rows/s gives 30 rows.
                    var length = _options.SectorDisplayLength.TotalSeconds * _video.Rows.Rate;
                    // Example: lap StartIndex 100, sector RelativeEndIndex 50 and startIndex 120
                    // give from = 30, so rows 30 to min(60, last slot) point at this record. Where
                    // windows overlap, later sectors overwrite earlier ones, and slots below zero
                    // are skipped.
                    var from = lap.StartIndex + sector.RelativeEndIndex - startIndex;
                    var to = Math.Min(from + length, sectorParams.SectorRenderingIndexes.Count - 1);
                    for (int i = from; i <= to; i++)
                    {
                        if (i < 0) { continue; }
                        sectorParams.SectorRenderingIndexes[i] = index;
                    }
                }
            }
            // BestLap must be set; its sector times are appended in sector order.
            sectorParams.BestLapNumber = _video.BestLap.LapNumber;
            sectorParams.SectorBestTimes.AddRange(_video.BestLap.Sectors.Select(x => x.Time.TotalSeconds));
        }

    }
}
