namespace BrivoVio.Library.Common;
using System;
using System.IO;

/// <summary>
/// 動画出力で使う一時ファイルのパスを作ります.
/// </summary>
public static class TemporaryFileHelper
{
    public static string GetMovieExportTemporaryFolderPath()
    {
        var path = Path.Combine(Path.GetTempPath(), "BrivoVio", "MovieExport");
        // CreateDirectory does nothing when the folder exists, so every call can ensure it.
        Directory.CreateDirectory(path);
        return path;
    }

    /// <summary>
    /// フォルダ内の重複しないファイルパスを返します. 拡張子は "png" と ".png" のどちらでも指定できます.
    /// </summary>
    public static string GetTemporaryFilePath(string folderPath, string extension)
    {
        Directory.CreateDirectory(folderPath);
        // "N" gives 32 hex digits without hyphens. The trim leaves exactly one dot for "png" and
        // ".png" alike.
        return Path.Combine(folderPath, Guid.NewGuid().ToString("N") + "." + extension.TrimStart('.'));
    }
}
