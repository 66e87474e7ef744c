/*
 * Turns one lap record into strings for a printed table, with the sector times exposed as a
 * dynamic column list. The sector times take their digit layout from the lap time, so every time
 * in a row shares one format.
 */
using DotNetKit.Windows.Controls;
using BrivoVio.Library.Record;
using System.Globalization;

namespace BrivoVio.Wpf.Print;

[HasDynamicColumn(EnumerablePropertyName = nameof(FormattedSectors))]
public class PrintableLap
{
    readonly Lap _lap;
    public PrintableLap(Lap lap)
    {
        _lap = lap;
        FormattedSectors = [.. lap.Sectors.Select(x => new PrintableSector(LocalizeTimeSpan(_lap.LapTime, x.Time), x.IsBestRecord))];
    }

    /// <summary>
    /// A digitBase of an hour or more prints hh:mm:ss plus two fractional digits. A shorter one
    /// prints mm:ss plus three, joined by the current culture's decimal separator. For example,
    /// 83.456 s gives 01:23 + "." + 456.
    /// </summary>
    private string LocalizeTimeSpan(TimeSpan digitBase, TimeSpan timeSpan)
    {
        if (digitBase.TotalHours >= 1)
        {
            return timeSpan.ToString(@"hh\:mm\:ss", CultureInfo.InvariantCulture) + CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator + timeSpan.ToString(@"ff", CultureInfo.InvariantCulture);
        }

        return timeSpan.ToString(@"mm\:ss", CultureInfo.InvariantCulture) + CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator + timeSpan.ToString(@"fff", CultureInfo.InvariantCulture);
    }

    public string StartTimeFormatted => _lap.StartDateToLocal.ToString("T", CultureInfo.CurrentCulture);
    /// <summary>
    /// Best laps get a leading ● mark, and the number is zero-padded to four digits. For example,
    /// lap 7 prints as 0007, or ●0007 for a best lap.
    /// </summary>
    public string LapNumberFormatted => (_lap.IsBestRecord ? "●" : "") + _lap.LapNumber.ToString("0000", CultureInfo.InvariantCulture);
    public string LapTimeFormatted => LocalizeTimeSpan(_lap.LapTime, _lap.LapTime);
    public string DistanceFormatted => _lap.Distance.ToString("F2", CultureInfo.CurrentCulture);
    public string TopSpeedFormatted => _lap.TopSpeed.ToString("F2", CultureInfo.CurrentCulture);
    public bool IsBestRecord => _lap.IsBestRecord;
    public bool IsBestTopSpeed => _lap.IsBestTopSpeed;
    public IList<PrintableSector> FormattedSectors { get; }
}

public class PrintableSector
{
    public PrintableSector(string formattedTime, bool isBestRecord)
    {
        FormattedTime = formattedTime;
        IsBestRecord = isBestRecord;
    }

    public string FormattedTime { get; }
    public bool IsBestRecord { get; }
}
