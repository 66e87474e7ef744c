namespace BrivoVio.Library.Common;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using SkiaSharp;

/// <summary>
/// 画像の変換と、ffmpeg による動画のサムネイル生成を行います.
/// </summary>
public class MediaFileHelper
{
    private readonly MediaFileHelperOption _option;

    public MediaFileHelper(MediaFileHelperOption option)
    {
        _option = option;
    }

    /// <summary>
    /// 画像をリサイズします. 幅に -1 を指定すると、縦横比を保ちます.
    /// </summary>
    public void ResizeImage(string sourcePath, string outputPath, int width, int height)
    {
        using var source = SKBitmap.Decode(sourcePath);
        if (width < 0)
        {
            // A negative width keeps the aspect ratio: 1920x1080 scaled to height 360 gives width
            // 640. Math.Max keeps the width at least 1 pixel for very tall sources.
            width = Math.Max(1, (int)Math.Round((double)source.Width * height / source.Height));
        }

        using var resized = source.Resize(new SKImageInfo(width, height), new SKSamplingOptions(SKCubicResampler.Mitchell));
        Save(resized, outputPath);
    }

    public Size GetImageSize(Uri uri)
    {
        // LocalPath leaves out the fragment, so a '#' in a file name is added back unescaped.
        // Other URIs are passed as written.
        return GetImageSize(uri.IsFile ? uri.LocalPath + Uri.UnescapeDataString(uri.Fragment) : uri.OriginalString);
    }

    public Size GetImageSize(string path)
    {
        using var codec = SKCodec.Create(path);
        return new Size(codec.Info.Width, codec.Info.Height);
    }

    /// <summary>
    /// 左右反転した画像を作成します. 画像が無ければ FileNotFoundException (レイアウトエディタはプレースホルダに切り替える).
    /// </summary>
    public void GenerateMirrorImage(string sourcePath, string outputPath)
    {
        // Checked before decoding so that a missing file always surfaces as this exception type.
        if (!File.Exists(sourcePath))
        {
            throw new FileNotFoundException("Image not found.", sourcePath);
        }
        using var source = SKBitmap.Decode(sourcePath);
        using var mirror = new SKBitmap(source.Info);
        using (var canvas = new SKCanvas(mirror))
        {
            // Scaling x by -1 about the horizontal center flips the image within the same bounds:
            // with width 100, x 0 lands at 100.
            canvas.Scale(-1, 1, source.Width / 2f, 0);
            canvas.DrawBitmap(source, 0, 0);
        }
        Save(mirror, outputPath);
    }

    /// <summary>
    /// 動画の指定時刻のフレームを画像に書き出します.
    /// </summary>
    public void GenerateVideoThumbnail(string videoPath, string outputPath, TimeSpan time)
    {
        var startInfo = new ProcessStartInfo(_option.EnginePath)
        {
            UseShellExecute = false,
            CreateNoWindow = true,
            RedirectStandardError = true,
        };
        // -ss placed before -i seeks before decoding, and -y overwrites the output. Seconds are
        // always formatted invariantly, so 62.5 s becomes "62.500".
        foreach (var argument in new[] { "-y", "-ss", time.TotalSeconds.ToString("0.000", CultureInfo.InvariantCulture), "-i", videoPath, "-frames:v", "1", "-q:v", "2", outputPath })
        {
            startInfo.ArgumentList.Add(argument);
        }

        using var process = Process.Start(startInfo);
        // Drain stderr before waiting. Otherwise a full redirected pipe blocks the child and
        // WaitForExit never returns.
        process.StandardError.ReadToEnd();
        process.WaitForExit();
    }

    internal static void Save(SKBitmap bitmap, string path)
    {
        var extension = Path.GetExtension(path).ToUpperInvariant();
        // Only .jpg or .jpeg, in any case, give JPEG. Any other extension, or none, is written as
        // PNG.
        var format = extension == ".JPG" || extension == ".JPEG" ? SKEncodedImageFormat.Jpeg : SKEncodedImageFormat.Png;
        using var image = SKImage.FromBitmap(bitmap);
        using var data = image.Encode(format, 95);
        using var stream = File.Create(path);
        data.SaveTo(stream);
    }
}
