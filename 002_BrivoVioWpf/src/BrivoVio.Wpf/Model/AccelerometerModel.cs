/*
 * Pairs an accelerometer directory with its options. It derives the thumbnail path inside that
 * directory and takes the display name from the options.
 */
using System.IO;
using BrivoVio.Library.Movie.Hud;

namespace BrivoVio.Wpf.Model;

public class AccelerometerModel
{
    public AccelerometerModel(string directory, AccelerometerOptions options)
    {
        MeterDirectory = directory;
        MeterOptions = options;
    }

    public string MeterDirectory { get; } = string.Empty;
    public string ThumbnailImagePath => Path.Combine(MeterDirectory, "thumbnail.png");
    public AccelerometerOptions MeterOptions { get; }
    public string Name => MeterOptions.Name;
}
