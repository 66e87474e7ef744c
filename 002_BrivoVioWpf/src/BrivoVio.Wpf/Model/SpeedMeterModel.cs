/*
 * Pairs a meter folder with its SpeedMeterOptions; the thumbnail path is always thumbnail.png
 * inside that folder, and Name comes from the options.
 */
using BrivoVio.Library.Movie.Hud;
using System.IO;

namespace BrivoVio.Wpf.Model;

public class SpeedMeterModel
{
    public string MeterDirectory { get; } = string.Empty;

    public SpeedMeterModel(
        string directory,
        SpeedMeterOptions options)
    {
        MeterDirectory = directory;
        MeterOptions = options;
    }

    public string ThumbnailImagePath => Path.Combine(MeterDirectory, "thumbnail.png");

    public SpeedMeterOptions MeterOptions { get; }

    public string Name => MeterOptions.Name;
}
