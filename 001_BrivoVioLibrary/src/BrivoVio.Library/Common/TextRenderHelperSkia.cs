namespace BrivoVio.Library.Common;
using System;
using System.Linq;
using SkiaSharp;

/// <summary>
/// タイトル文字を PNG に描画します.
/// </summary>
public static class TextRenderHelperSkia
{
    public static string GetSystemDefaultFontName()
    {
        return SKTypeface.Default.FamilyName;
    }

    /// <summary>
    /// 文字列を指定の幅いっぱいに描画し、PNG で保存します. 改行で複数行になります.
    /// </summary>
    public static void RenderText(string text, string fontName, int width, string pngPath)
    {
        var lines = text.Replace("\r\n", "\n").Split('\n');
        // Falls back to the default typeface when the family cannot be resolved.
        using var typeface = SKTypeface.FromFamilyName(fontName) ?? SKTypeface.Default;
        using var font = new SKFont(typeface, 100);
        // Lines are measured at size 100 and the size is scaled linearly: a widest line of 400
        // with width 800 gives size 200. The floor of 1 avoids dividing by zero when every line is
        // empty.
        var widest = Math.Max(1f, lines.Max(x => font.MeasureText(x)));
        font.Size = 100 * width / widest;

        var lineHeight = font.Spacing;
        var height = Math.Max(1, (int)Math.Ceiling(lineHeight * lines.Length));
        using var bitmap = new SKBitmap(new SKImageInfo(width, height, SKColorType.Rgba8888, SKAlphaType.Premul));
        using (var canvas = new SKCanvas(bitmap))
        using (var paint = new SKPaint { Color = SKColors.White, IsAntialias = true })
        {
            canvas.Clear(SKColors.Transparent);
            for (var i = 0; i < lines.Length; i++)
            {
                // Ascent is negative, so subtracting it puts each baseline one ascent below the
                // top of its line slot.
                canvas.DrawText(lines[i], 0, lineHeight * i - font.Metrics.Ascent, SKTextAlign.Left, font, paint);
            }
        }

        MediaFileHelper.Save(bitmap, pngPath);
    }
}
