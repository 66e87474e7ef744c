/*
 * Handles offline course patch zip archives in three steps. AnalyzeOfflinePackage lists the
 * control-line, course and sector entries that sit in three-character folders, and flags through
 * the importer those that would overwrite existing data. ExtractPatches writes the listed entries
 * into per-country folders. InstallPatches then moves the extracted files, by extension, into the
 * repository folders named in the options.
 */
namespace BrivoVio.Library.Course.Patch;

using Geodesy;
using BrivoVio.Library.Course;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;

public class CourseUpdater
{
    /// <summary>
    /// Prefixes stripped from file names before a package is looked up by name.
    /// </summary>
    private static readonly string[] WellKnownPrefixes = new[] { "cd_", "cl_" };

    private readonly CourseCompatibleRepositoryOptions _options;
    private readonly ICourseImporter _importer;

    public CourseUpdater(ICourseImporter importer, CourseCompatibleRepositoryOptions options)
    {
        this._importer = importer;
        this._options = options;
    }

    /// <summary>
    /// オフラインパッケージ（ダウンロードできるzipファイル）を解析して、
    /// インストール可能なパッチのリストを返す
    /// </summary>
    /// <param name="zipArchivePath">オフラインパッケージのzipファイルパス</param>
    /// <returns>インストール可能リスト</returns>
    public List<PatchInstruction> AnalyzeOfflinePackage(string zipArchivePath)
    {
        using var fileStream = new FileStream(zipArchivePath, FileMode.Open, FileAccess.Read, FileShare.Read);
        using var archive = new System.IO.Compression.ZipArchive(fileStream);

        // Keeps only entries whose folder name has exactly three characters, such as
        // "JPN/cd_x.crs"; root-level entries have an empty folder and are skipped.
        return archive.Entries.Where(x => PatchInstruction.IsPatchable(x.FullName) && System.IO.Path.GetDirectoryName(x.FullName)!.Length == 3)
            .Select(x => this.ConvertToInstruction(x, zipArchivePath))
            .ToList();
    }

    /// <summary>
    /// zipファイルから適切なフォルダパスにファイルを抽出する
    /// </summary>
    /// <param name="patches">インストール可能なパッチのリスト</param>
    /// <param name="extractPath">抽出先</param>
    public void ExtractPatches(IReadOnlyList<PatchInstruction> patches, string extractPath)
    {
        // Grouping by archive path opens each zip only once for all of its patches.
        foreach (var archives in patches.GroupBy(x => x.ArchivePath))
        {
            using var fileStream = new FileStream(archives.Key, FileMode.Open, FileAccess.Read, FileShare.Read);
            using var archive = new System.IO.Compression.ZipArchive(fileStream);

            foreach (var patch in archives)
            {
                var directoryPath = System.IO.Path.Combine(extractPath, patch.CountryName);
                // Path.Combine returns the second argument alone when it is rooted, so a rooted
                // country name would fail this ordinal prefix check.
                if (!directoryPath.StartsWith(extractPath, StringComparison.Ordinal))
                {
                    // パストラバーサル脆弱性対策
                    throw new System.IO.InvalidDataException();
                }

                // The entry is found by the full name recorded during analysis, so the archive
                // must still contain it.
                var entry = archive.GetEntry(patch.Path);
                // Only the file name is kept, so any deeper folders in the entry path are
                // flattened into the country folder.
                var filePath = System.IO.Path.Combine(directoryPath, System.IO.Path.GetFileName(patch.Path));
                if (!System.IO.Directory.Exists(directoryPath))
                {
                    System.IO.Directory.CreateDirectory(directoryPath);
                }
                if (!filePath.StartsWith(extractPath, StringComparison.Ordinal))
                {
                    // パストラバーサル脆弱性対策
                    throw new System.IO.InvalidDataException();
                }

                // Existing files at the target are overwritten.
                entry!.ExtractToFile(filePath, true);
            }
        }
    }

    /// <summary>
    /// 抽出済みフォルダからインストールを行う
    /// </summary>
    /// <param name="sourcePath">抽出済みフォルダ</param>
    public int InstallPatches(string sourcePath)
        => InstallPatches(sourcePath, this._options);

    /// <summary>
    /// 抽出済みフォルダからインストールを行う
    /// </summary>
    /// <param name="sourcePath">抽出済みフォルダ</param>
    /// <param name="options">インストール先の指定</param>
    public static int InstallPatches(string sourcePath, CourseCompatibleRepositoryOptions options)
    {
        // Throws for null options before any path is built.
        if (options == null)
        {
            throw new ArgumentNullException(nameof(options));
        }

        // Configured folder names are lowercased, while the country subfolder keeps the case of
        // the source folder.
        var sectorLocationRootPath = System.IO.Path.Combine(options.CompatiblePath, options.SectorFolderName.ToLowerInvariant());
        var controlLineLocationRootPath = System.IO.Path.Combine(options.CompatiblePath, options.ControlLineFolderName.ToLowerInvariant());
        var coursePackageLocationRootPath = System.IO.Path.Combine(options.CompatiblePath, options.CourseFolderName.ToLowerInvariant());

        var successCount = 0;

        // Only first-level subfolders are scanned; files directly under sourcePath are ignored.
        foreach (var directories in Directory.EnumerateDirectories(sourcePath))
        {
            var directoryName = Path.GetFileName(directories);

            foreach (var file in Directory.EnumerateFiles(directories))
            {
                // The extension is upper-cased, so ".crs" and ".CRS" both match; files with other
                // extensions keep an empty movePath and are neither moved nor counted.
                var extension = Path.GetExtension(file).ToUpperInvariant();
                var movePath = string.Empty;
                if (extension == ".CTL")
                {
                    movePath = Path.Combine(controlLineLocationRootPath, directoryName, Path.GetFileName(file));
                }
                else if (extension == ".CRS")
                {
                    movePath = Path.Combine(coursePackageLocationRootPath, directoryName, Path.GetFileName(file));
                }
                else if (extension == ".SCT")
                {
                    movePath = Path.Combine(sectorLocationRootPath, directoryName, Path.GetFileName(file));
                }

                if (!string.IsNullOrWhiteSpace(movePath))
                {
                    // ファイルサイズが0バイトだったら消去する
                    if (new FileInfo(file).Length == 0)
                    {
                        // A zero-byte file acts as a delete marker: the existing target is
                        // removed, and the empty source file is left in place.
                        if (File.Exists(movePath))
                        {
                            File.Delete(movePath);
                        }
                    }
                    else
                    {
                        // アップロードされた時点でファイル名が一致している前提のため
                        if (File.Exists(movePath))
                        {
                            // File.Move with two arguments throws if the destination exists, so
                            // the old file is deleted first.
                            File.Delete(movePath);
                        }
                        if (!Directory.Exists(Path.GetDirectoryName(movePath)))
                        {
                            Directory.CreateDirectory(Path.GetDirectoryName(movePath)!);
                        }

                        File.Move(file, movePath);
                    }
                    // Deletions and moves are counted alike.
                    successCount++;
                }
            }
        }

        return successCount;
    }

    private PatchInstruction ConvertToInstruction(System.IO.Compression.ZipArchiveEntry entry, string archivePath)
    {
        // The upper-cased folder name becomes the country name used for both lookup and
        // extraction.
        var countryName = Path.GetDirectoryName(entry.FullName).ToUpperInvariant();
        // Example: "cd_Suzuka.crs" yields the name "Suzuka".
        var name = TrimPrefix(Path.GetFileNameWithoutExtension(entry.Name));

        // 上書きのフラグチェック 
        var patch = new PatchInstruction(archivePath, countryName, name, entry.FullName, false);

        // The .Result call blocks until the async load completes.
        if (this._importer.IsCoursePackageExists(name, countryName))
        {
            var coursePackageSummary = this._importer.LoadCoursePackageAsync(name, countryName).Result;

            // A patch is flagged as overwriting when the package already has preset control lines,
            // any outline coordinates, or preset sectors, matching the patch's file type.
            if (patch.FileType == FileType.ControlLine)
            {
                patch.IsOverrwrite = coursePackageSummary.ControlLines.Where(x => x.IsPreset).Any();
            }
            else if (patch.FileType == FileType.Course)
            {
                patch.IsOverrwrite = coursePackageSummary.Coordinates.Any();
            }
            else if (patch.FileType == FileType.Sector)
            {
                patch.IsOverrwrite = coursePackageSummary.SectorLines.Where(x => x.IsPreset).Any();
            }
        }

        return patch;
    }

    private string TrimPrefix(string name)
    {
        foreach (var prefix in WellKnownPrefixes)
        {
            // Matching is anchored and case-insensitive, and the prefixes are applied in order:
            // "cd_cl_x" becomes "x", but "cl_cd_x" becomes "cd_x".
            name = Regex.Replace(name, "^" + prefix, "", RegexOptions.IgnoreCase);
        }

        return name;
    }
}
