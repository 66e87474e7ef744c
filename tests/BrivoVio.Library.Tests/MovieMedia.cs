using System.Diagnostics;
using System.Globalization;
using SkiaSharp;

namespace BrivoVio.Library.Tests;

/// <summary>Small media the movie tests make: clips from ffmpeg's lavfi test sources and flat PNGs.</summary>
internal static class MovieMedia
{
    /// <summary>Runs ffmpeg or ffprobe, fails the test on a non-zero exit, and returns what it printed.</summary>
    public static string Run(string tool, params string[] args)
    {
        // Input is redirected as well, so ffmpeg cannot read keystrokes from the test runner's
        // console.
        var info = new ProcessStartInfo(tool) { RedirectStandardOutput = true, RedirectStandardError = true, RedirectStandardInput = true };
        foreach (var arg in args) info.ArgumentList.Add(arg);
        using var process = Process.Start(info)!;
        // Standard error is drained in the background while standard output is read. If both were
        // read one after the other, a full error pipe could stall the tool.
        var error = process.StandardError.ReadToEndAsync();
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        // The tool's error output becomes the failure message.
        Assert.True(process.ExitCode == 0, error.Result);
        return output;
    }

    /// <summary>An MP4 clip with a test-pattern video (10 fps) and a sine tone.</summary>
    public static string Clip(string folder, string name, double seconds, int width = 160, int height = 90)
    {
        var path = Path.Combine(folder, name);
        // Invariant culture keeps a decimal point, not a comma, inside the lavfi filter arguments.
        var length = seconds.ToString(CultureInfo.InvariantCulture);
        Run("ffmpeg", "-v", "error", "-f", "lavfi", "-i", $"testsrc=size={width}x{height}:rate=10:duration={length}",
            "-f", "lavfi", "-i", $"sine=frequency=440:sample_rate=8000:duration={length}", "-c:v", "mpeg4", "-c:a", "aac", "-y", path);
        return path;
    }

    /// <summary>A PNG whose left half has one colour and right half another.</summary>
    public static string Png(string path, int width, int height, SKColor left, SKColor right)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        using var bitmap = new SKBitmap(width, height);
        for (var x = 0; x < width; x++)
        for (var y = 0; y < height; y++)
            bitmap.SetPixel(x, y, x < width / 2 ? left : right);
        using var image = SKImage.FromBitmap(bitmap);
        using var data = image.Encode(SKEncodedImageFormat.Png, 100);
        File.WriteAllBytes(path, data.ToArray());
        return path;
    }
}
