namespace BrivoVio.Library.Gps.VideoLink2.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

/// <summary>
/// カメラの GPS ログ (GPRMC 形式のカンマ区切り行) を読み込みます.
/// </summary>
public static class GPSReadData
{
    /// <summary>
    /// Reads a comma-separated log one line at a time. Short lines are skipped silently, and lines
    /// whose status is not "A" are only counted as invalid. Lines that fail to parse are collected
    /// with their 1-based line number. Throws if no line survives.
    /// </summary>
    public static ReadNmeaResult readNmeaData(string path)
    {
        var causeData = new List<string[]>();
        var failedExceptions = new List<ReadNmeaFailedException>();
        var times = new List<DateTimeOffset>();
        int invalidDataCount = 0;
        int lineNumber = 0;

        foreach (var line in File.ReadLines(path, Encoding.UTF8))
        {
            lineNumber++;
            // The converter reads up to field 16, so a line needs at least 17 fields or it is
            // skipped.
            var token = line.Split(',');
            //ダミー行
            if (token.Length <= 16)
            {
                continue;
            }

            if (token[2] != "A")
            {
                invalidDataCount++;
                continue;
            }

            GprmcRow row;
            try
            {
                // Convert is lazy, so First() forces the parse inside this try. The converter logs
                // the failure and rethrows it.
                row = NmeaResultToGprmcRowConverter.Convert(new[] { token }).First();
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException)
            {
                failedExceptions.Add(new ReadNmeaFailedException($"Line {lineNumber}: invalid time, position or speed.", e));
                continue;
            }

            causeData.Add(token);
            times.Add(row.Date);
        }

        // This also throws when every line was invalid or failed, not only for an empty file.
        if (causeData.Count == 0)
        {
            throw new ReadNmeaFailedException($"No GPS data found in '{Path.GetFileName(path)}'.");
        }

        return new ReadNmeaResult(causeData, DetectRate(times), invalidDataCount, failedExceptions);
    }

    /// <summary>
    /// 最も多い時刻の間隔から GPS の周波数 (Hz) を求めます.
    /// </summary>
    private static int DetectRate(IReadOnlyList<DateTimeOffset> times)
    {
        // Zero and negative gaps from repeated or backwards timestamps are dropped. For example,
        // stamps 100 ms apart give intervals of 100.
        var intervals = times.Zip(times.Skip(1), (a, b) => (b - a).TotalMilliseconds).Where(x => x > 0).ToList();
        if (intervals.Count == 0)
        {
            // Fewer than two increasing timestamps fall back to 1 Hz.
            return 1;
        }

        // Gaps are grouped by whole milliseconds and the most frequent one wins. Gaps of 100 ms
        // give 10 Hz. At 2000 ms or more the rounded rate is 0, so Max keeps it at 1.
        var interval = intervals.GroupBy(x => Math.Round(x)).OrderByDescending(x => x.Count()).First().Key;
        return Math.Max(1, (int)Math.Round(1000d / interval));
    }
}
