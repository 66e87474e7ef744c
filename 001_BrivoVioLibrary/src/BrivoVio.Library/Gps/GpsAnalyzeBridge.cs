/*
 * Turns the string rows produced by a GPSAnalyze pass into Lap and Sector objects and flags the
 * best results among them. Each Analyze overload creates a fresh GPSAnalyze and runs
 * AnalysisLapData over the course and GPS rows. It then reads lapDataList and sectorDataList by
 * matching index, so the i-th sector row belongs to the i-th lap. Cells are parsed with the
 * invariant culture, and time cells go through ParseTimeSpan. AnalyzeFirstLap and the two index
 * helpers also hand their work to GPSAnalyze, and nothing is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Geodesy;
using BrivoVio.Library.Course;
using BrivoVio.Library.Gps.VideoLink2.Common;
using BrivoVio.Library.Record;

namespace BrivoVio.Library.Gps
{
    public static class GpsAnalyzeBridge
    {
        /// <summary>
        /// Returns one Lap per analyzer lap row, numbered from 1, then marks best lap time, best
        /// top speed and best sector times; a malformed cell throws from its Parse call and ends
        /// the whole call.
        /// </summary>
        public static List<Lap> Analyze(CourseComposite courseComposite, GprmcCollection rows)
        {
            if (courseComposite == null) throw new ArgumentNullException(nameof(courseComposite));
            if (rows == null) throw new ArgumentNullException(nameof(rows));

            var analyzer = new GPSAnalyze();
            analyzer.AnalysisLapData(courseComposite, rows);

            var laps = new List<Lap>(analyzer.lapDataList.Count);
            // A course without a CourseSector gives zero sectors, so every lap gets an empty
            // sector list and sectorDataList is never read.
            int sectorCount = courseComposite.CourseSector?.IncludeSectorCount ?? 0;

            for (int i = 0; i < analyzer.lapDataList.Count; i++)
            {
                try
                {
                    string[] lapRow = analyzer.lapDataList[i];
                    var sectors = new List<Sector>(sectorCount);
                    if (sectorCount != 0)
                    {
                        string[] sectorRow = analyzer.sectorDataList[i];
                        for (int k = 0; k < sectorCount; k++)
                        {
                            // Sector k takes its time from column k, its distance from column 22+k
                            // and its relative end index from column 33+k; a null distance or
                            // index cell becomes -1.
                            sectors.Add(new Sector(
                                sectorNumber: k + 1,
                                time: ParseTimeSpan(sectorRow[k]),
                                distance: double.Parse(sectorRow[22 + k] ?? "-1", CultureInfo.InvariantCulture),
                                relativeEndIndex: int.Parse(sectorRow[33 + k] ?? "-1", CultureInfo.InvariantCulture)));
                        }
                    }

                    // Columns 4 and 5 hold the date and time in yyyy/MM/dd and HH:mm:ss form;
                    // AssumeUniversal makes the result a UTC offset rather than local time.
                    var lapDatetime = DateTimeOffset.ParseExact(
                        lapRow[4] + " " + lapRow[5],
                        "yyyy/MM/dd HH:mm:ss",
                        CultureInfo.InvariantCulture,
                        DateTimeStyles.AssumeUniversal);

                    var lapTime = ParseTimeSpan(lapRow[6]);

                    // Columns 6 to 10 hold lap time, top speed, length, start index and end index;
                    // isParadeLap is always false on this path.
                    var lap = new Lap(
                        isParadeLap: false,
                        startIndex: int.Parse(lapRow[9], CultureInfo.InvariantCulture),
                        endIndex: int.Parse(lapRow[10], CultureInfo.InvariantCulture),
                        lapNumber: i + 1,
                        startDate: lapDatetime,
                        lapTime: lapTime,
                        topSpeed: double.Parse(lapRow[7], CultureInfo.InvariantCulture),
                        length: double.Parse(lapRow[8], CultureInfo.InvariantCulture),
                        sectors: sectors.AsReadOnly());

                    laps.Add(lap);
                }
                catch (Exception)
                {
                    throw;
                }
            }

            // Min and Max throw on an empty sequence, so returning here keeps an analysis with no
            // laps from failing.
            if (laps.Count == 0) return laps;

            // 레거시: Best LapTime/Top Speed는 랩 전체 비교로 마킹
            TimeSpan bestLapTime = laps.Min(x => x.LapTime);
            // Every lap whose time equals the minimum is flagged, so two laps tied at the same
            // time both get IsBestRecord.
            laps.ForEach(x => x.IsBestRecord = x.LapTime.Equals(bestLapTime));

            double bestTopSpeed = laps.Max(x => x.TopSpeed);
            laps.ForEach(x => x.IsBestTopSpeed = x.TopSpeed.Equals(bestTopSpeed));

            // 레거시: Sector Best는 "0 row 제외 후 최소"로 마킹
            for (int i = 0; i < sectorCount; i++)
            {
                // Zero times, which ParseTimeSpan returns for blank cells, are left out; if every
                // lap has zero for this sector, no flag for it is touched.
                var candidates = laps.Select(x => x.Sectors[i]).Where(x => x.Time > TimeSpan.Zero).ToList();

                if (candidates.Count < 1) continue;

                TimeSpan bestSectorTime = candidates.Min(x => x.Time);
                laps.ForEach(x => x.Sectors[i].IsBestRecord = x.Sectors[i].Time.Equals(bestSectorTime));
            }

            return laps;
        }

        /// <summary>
        /// Builds laps the same way as the two-argument overload, without a try block per lap, but
        /// marks only best lap time and best sector time; IsBestTopSpeed is not assigned here.
        /// </summary>
        public static List<Lap> Analyze(CourseComposite courseComposite, GprmcCollection rows, string path)
        {
            if (courseComposite == null) throw new ArgumentNullException(nameof(courseComposite));
            if (rows == null) throw new ArgumentNullException(nameof(rows));

            var analyzer = new GPSAnalyze();
            analyzer.AnalysisLapData(courseComposite, rows);

            var laps = new List<Lap>(analyzer.lapDataList.Count);
            int sectorCount = courseComposite.CourseSector?.IncludeSectorCount ?? 0;

            for (int i = 0; i < analyzer.lapDataList.Count; i++)
            {
                var lapRow = analyzer.lapDataList[i];
                var sectors = new List<Sector>(sectorCount);

                if (sectorCount != 0)
                {
                    var sectorRow = analyzer.sectorDataList[i];
                    for (int k = 0; k < sectorCount; k++)
                    {
                        sectors.Add(new Sector(
                            sectorNumber: k + 1,
                            time: ParseTimeSpan(sectorRow[k]),
                            distance: double.Parse(sectorRow[22 + k] ?? "-1", CultureInfo.InvariantCulture),
                            relativeEndIndex: int.Parse(sectorRow[33 + k] ?? "-1", CultureInfo.InvariantCulture)));
                    }
                }

                var lapDatetime = DateTimeOffset.ParseExact(
                    lapRow[4] + " " + lapRow[5],
                    "yyyy/MM/dd HH:mm:ss",
                    CultureInfo.InvariantCulture,
                    DateTimeStyles.AssumeUniversal);

                var lapTime = ParseTimeSpan(lapRow[6]);

                laps.Add(new Lap(
                    isParadeLap: false,
                    startIndex: int.Parse(lapRow[9], CultureInfo.InvariantCulture),
                    endIndex: int.Parse(lapRow[10], CultureInfo.InvariantCulture),
                    lapNumber: i + 1,
                    startDate: lapDatetime,
                    lapTime: lapTime,
                    topSpeed: double.Parse(lapRow[7], CultureInfo.InvariantCulture),
                    length: double.Parse(lapRow[8], CultureInfo.InvariantCulture),
                    sectors: sectors.AsReadOnly()));
            }

            if (laps.Count == 0) return laps;

            // Best lap time and best sector time flags
            TimeSpan bestLapTime = laps.Min(x => x.LapTime);
            laps.ForEach(x => x.IsBestRecord = x.LapTime.Equals(bestLapTime));

            for (int i = 0; i < sectorCount; i++)
            {
                // Unlike the other overload, zero sector times take part in the minimum, so a
                // blank sector cell parsed as TimeSpan.Zero wins that sector.
                TimeSpan bestSectorTime = laps.Select(x => x.Sectors[i]).Min(x => x.Time);
                laps.ForEach(x => x.Sectors[i].IsBestRecord = x.Sectors[i].Time.Equals(bestSectorTime));
            }

            return laps;
        }

        /// <summary>
        /// Finds the first lap from a control line and sector layout and returns its sectors with
        /// the index GPSAnalyze reports; when no lap row is found the list is empty and the index
        /// is passed through as returned.
        /// </summary>
        public static (IList<Sector> FirstLapSectors, int FirstLapIndex) AnalyzeFirstLap(
            CourseControlLine controlLine,
            CourseSector courseSector,
            GprmcCollection rows)
        {
            if (controlLine == null) throw new ArgumentNullException(nameof(controlLine));
            if (rows == null) throw new ArgumentNullException(nameof(rows));
            if (courseSector == null) throw new ArgumentNullException(nameof(courseSector));

            var analyzer = new GPSAnalyze();
            var (lapRow, firstLapIndex) = analyzer.AnalysisLapData(controlLine, courseSector, rows);

            var sectors = new List<Sector>();
            if (lapRow == null) return (sectors, firstLapIndex);

            // Runs at least once, so a course with zero included sectors still yields one Sector
            // built from columns 0, 22 and 33 of the lap row, which here carries the sector cells
            // itself.
            for (int i = 0; i < Math.Max(courseSector.IncludeSectorCount, 1); i++)
            {
                sectors.Add(new Sector(
                    sectorNumber: i + 1,
                    time: ParseTimeSpan(lapRow[i]),
                    distance: double.Parse(lapRow[22 + i] ?? "-1", CultureInfo.InvariantCulture),
                    relativeEndIndex: int.Parse(lapRow[33 + i] ?? "-1", CultureInfo.InvariantCulture)));
            }

            return (sectors, firstLapIndex);
        }

        public static GlobalCoordinateLine SectorLineFromGpsIndex(int index, GprmcCollection rows)
        {
            if (rows == null) throw new ArgumentNullException(nameof(rows));
            // Delegates to GPSAnalyze.GetSectorLinePoints for the row at the given index, with a
            // fixed 0.0002 argument.
            return GPSAnalyze.GetSectorLinePoints(index, rows, 0.0002);
        }

        public static int GetRowsIndexFromDistance(double distance, int startIndex, GprmcCollection rows)
        {
            if (rows == null) throw new ArgumentNullException(nameof(rows));
            // Delegates to GPSAnalyze.GetGPSTrajectoryIndex, passing distance and start index
            // unchanged.
            return GPSAnalyze.GetGPSTrajectoryIndex(distance, startIndex, rows);
        }

        /// <summary>
        /// Blank or null input yields TimeSpan.Zero; otherwise the formats are tried in order and
        /// text matching none throws FormatException. For example, "1:23.456" matches m:ss.fff and
        /// gives 1 minute 23.456 seconds.
        /// </summary>
        private static TimeSpan ParseTimeSpan(string value)
        {
            if (string.IsNullOrWhiteSpace(value)) return TimeSpan.Zero;
            return TimeSpan.ParseExact(
                value,
                new[] { @"hh\:mm\:ss\.fff", @"h\:mm\:ss\.fff", @"mm\:ss\.fff", @"m\:ss\.fff", @"ss\.fff", @"s\.fff" },
                CultureInfo.InvariantCulture);
        }
    }

}
