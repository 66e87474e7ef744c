/*
 * Checks image resizing, mirroring, size measuring, video thumbnails and text rendering by writing
 * real files into a temporary folder and reading them back with SkiaSharp or the helper itself.
 * Input images and clips come from MovieMedia, and one static MediaFileHelper built with an
 * EnginePath of "ffmpeg" serves both tests.
 */
using BrivoVio.Library.Common;
using SkiaSharp;

namespace BrivoVio.Library.Tests;

public class MovieMediaTests
{
    private static readonly MediaFileHelper Helper = new(new MediaFileHelperOption { EnginePath = "ffmpeg" });

    [Fact]
    public void MediaFileHelper_resizes_with_kept_aspect_mirrors_measures_and_takes_a_video_thumbnail()
    {
        using var temp = new TempFolder();
        var source = MovieMedia.Png(Path.Combine(temp.Path, "red-blue.png"), 40, 20, SKColors.Red, SKColors.Blue);
        var output = Path.Combine(temp.Path, "out.png");

        // A width of -1 is derived from the kept aspect: 40×20 scaled to height 10 gives 40 × 10 /
        // 20 = 20, so the output is 20×10.
        Helper.ResizeImage(source, output, -1, 10);
        Assert.Equal(new System.Drawing.Size(20, 10), Helper.GetImageSize(output));

        Helper.GenerateMirrorImage(source, output);
        using (var mirror = SKBitmap.Decode(output))
        {
            Assert.Equal((40, 20), (mirror.Width, mirror.Height));
            // Column 0 and column 39 on the middle row show the horizontal flip: each colour ends
            // up on the opposite side, and the size stays 40×20.
            Assert.Equal((SKColors.Blue, SKColors.Red), (mirror.GetPixel(0, 10), mirror.GetPixel(39, 10)));
        }
        // the layout editor falls back to its placeholder on FileNotFoundException (no thumbnail of the PiP video)
        Assert.Throws<FileNotFoundException>(() => Helper.GenerateMirrorImage(Path.Combine(temp.Path, "missing.jpg"), output));

        // the frame at 1 s of a 2 s clip, as the layout editor asks for it (a .jpg)
        var clip = MovieMedia.Clip(temp.Path, "clip.mp4", 2, 160, 90);
        var thumbnail = Path.Combine(temp.Path, "thumbnail.jpg");
        Helper.GenerateVideoThumbnail(clip, thumbnail, TimeSpan.FromSeconds(1));
        // The thumbnail keeps the clip's 160×90 frame size; this measures it through the Uri
        // overload of GetImageSize.
        Assert.Equal(new System.Drawing.Size(160, 90), Helper.GetImageSize(new Uri(thumbnail)));
    }

    [Fact]
    public void TextRenderHelperSkia_draws_the_text_as_wide_as_asked_a_line_under_another()
    {
        using var temp = new TempFolder();
        var one = Path.Combine(temp.Path, "one.png");
        var two = Path.Combine(temp.Path, "two.png");
        // Using the system default font keeps the test independent of which named fonts are
        // installed.
        var font = TextRenderHelperSkia.GetSystemDefaultFontName();

        TextRenderHelperSkia.RenderText("Brivo Cup", font, 300, one);
        TextRenderHelperSkia.RenderText("Brivo Cup\r\nRound 2", font, 300, two);

        using var first = SKBitmap.Decode(one);
        using var second = SKBitmap.Decode(two);
        Assert.Equal((300, 300), (first.Width, second.Width));
        Assert.InRange(first.Height, 20, 150);
        // A second line doubles the height, within one pixel, while the width stays at the
        // requested 300.
        Assert.Equal(2 * first.Height, second.Height, 1.0);
        // white text on a clear ground, reaching both sides
        var columns = Enumerable.Range(0, 300).Where(x => Enumerable.Range(0, first.Height).Any(y => first.GetPixel(x, y).Alpha > 128)).ToList();
        Assert.InRange(columns.Min(), 0, 30);
        Assert.InRange(columns.Max(), 270, 299);
        // The top-right corner is fully transparent, so the text has no background fill.
        Assert.Equal(SKColors.Transparent.Alpha, first.GetPixel(299, 0).Alpha);
    }
}
