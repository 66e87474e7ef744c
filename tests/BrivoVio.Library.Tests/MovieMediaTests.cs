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

        Helper.ResizeImage(source, output, -1, 10);
        Assert.Equal(new System.Drawing.Size(20, 10), Helper.GetImageSize(output));
        Helper.ResizeImage(source, output, 10, -1);
        Assert.Equal(new System.Drawing.Size(10, 5), Helper.GetImageSize(new Uri(output)));
        Helper.ResizeImage(source, output, -1, -1);
        Assert.Equal(new System.Drawing.Size(40, 20), Helper.GetImageSize(output));

        Helper.GenerateMirrorImage(source, output);
        using (var mirror = SKBitmap.Decode(output))
        {
            Assert.Equal((40, 20), (mirror.Width, mirror.Height));
            Assert.Equal((SKColors.Blue, SKColors.Red), (mirror.GetPixel(0, 10), mirror.GetPixel(39, 10)));
        }

        // the frame at 1 s of a 2 s clip, as the layout editor asks for it (a .jpg)
        var clip = MovieMedia.Clip(temp.Path, "clip.mp4", 2, 160, 90);
        var thumbnail = Path.Combine(temp.Path, "thumbnail.jpg");
        Helper.GenerateVideoThumbnail(clip, thumbnail, TimeSpan.FromSeconds(1));
        Assert.Equal(new System.Drawing.Size(160, 90), Helper.GetImageSize(thumbnail));
    }

    [Fact]
    public void MediaFileHelper_reports_a_missing_or_broken_image_and_leaves_no_thumbnail_of_a_missing_video()
    {
        using var temp = new TempFolder();
        var missing = Path.Combine(temp.Path, "missing.png");
        var text = Path.Combine(temp.Path, "text.png");
        File.WriteAllText(text, "no image");

        // the layout editor falls back to its placeholder on FileNotFoundException, and on a missing thumbnail file
        Assert.Throws<FileNotFoundException>(() => Helper.GenerateMirrorImage(missing, Path.Combine(temp.Path, "m.jpg")));
        Assert.Throws<FileNotFoundException>(() => Helper.ResizeImage(missing, Path.Combine(temp.Path, "r.png"), 10, -1));
        Assert.Throws<InvalidDataException>(() => Helper.GetImageSize(text));
        Assert.Throws<InvalidDataException>(() => Helper.ResizeImage(text, Path.Combine(temp.Path, "r.png"), 10, -1));
        var thumbnail = Path.Combine(temp.Path, "t.jpg");
        Helper.GenerateVideoThumbnail(Path.Combine(temp.Path, "missing.mp4"), thumbnail, TimeSpan.Zero);
        Assert.False(File.Exists(thumbnail));
    }

    [Fact]
    public void TextRenderHelperSkia_draws_the_text_as_wide_as_asked_a_line_under_another()
    {
        using var temp = new TempFolder();
        var one = Path.Combine(temp.Path, "one.png");
        var two = Path.Combine(temp.Path, "two.png");
        var font = TextRenderHelperSkia.GetSystemDefaultFontName();

        TextRenderHelperSkia.RenderText("Brivo Cup", font, 300, one);
        TextRenderHelperSkia.RenderText("Brivo Cup\r\nRound 2", font, 300, two);

        using var first = SKBitmap.Decode(one);
        using var second = SKBitmap.Decode(two);
        Assert.Equal((300, 300), (first.Width, second.Width));
        Assert.InRange(first.Height, 20, 150);
        Assert.Equal(2 * first.Height, second.Height, 1.0);
        // white text on a clear ground, reaching both sides
        var columns = Enumerable.Range(0, 300).Where(x => Enumerable.Range(0, first.Height).Any(y => first.GetPixel(x, y).Alpha > 128)).ToList();
        Assert.InRange(columns.Min(), 0, 30);
        Assert.InRange(columns.Max(), 270, 299);
        Assert.Equal(SKColors.Transparent.Alpha, first.GetPixel(299, 0).Alpha);
    }

    [Fact]
    public void TemporaryFileHelper_gives_new_paths_in_a_folder_it_makes()
    {
        using var temp = new TempFolder();
        var folder = Path.Combine(temp.Path, "new", "folder");

        var first = TemporaryFileHelper.GetTemporaryFilePath(folder, "png");
        var second = TemporaryFileHelper.GetTemporaryFilePath(folder, ".png");

        Assert.True(Directory.Exists(folder));
        Assert.Equal((folder, folder), (Path.GetDirectoryName(first), Path.GetDirectoryName(second)));
        Assert.Equal((".png", ".png"), (Path.GetExtension(first), Path.GetExtension(second)));
        Assert.NotEqual(first, second);
        Assert.True(Directory.Exists(TemporaryFileHelper.GetMovieExportTemporaryFolderPath()));
    }
}
