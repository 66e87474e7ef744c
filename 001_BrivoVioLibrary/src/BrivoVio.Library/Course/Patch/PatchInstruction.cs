/*
 * Describes one patch file: its archive, country folder, name, entry path, overwrite flag and
 * type. The first constructor derives the type from the extension and throws for anything else.
 * IsPatchable accepts the same three extensions, so entries filtered with it are always accepted
 * by that constructor.
 */
namespace BrivoVio.Library.Course.Patch;

using System;

public class PatchInstruction
{
    public PatchInstruction(string archivePath, string countryName, string name, string path, bool isOverrwrite)
    {
        this.ArchivePath = archivePath;
        this.CountryName = countryName;
        this.Name = name;
        this.Path = path;
        this.IsOverrwrite = isOverrwrite;

        var extension = System.IO.Path.GetExtension(path).ToUpperInvariant();
        if (extension == ".CTL")
        {
            this.FileType = FileType.ControlLine;
        }
        else if (extension == ".CRS")
        {
            this.FileType = FileType.Course;
        }
        else if (extension == ".SCT")
        {
            this.FileType = FileType.Sector;
        }
        else
        {
            // Any extension other than .CTL, .CRS or .SCT is rejected, comparing
            // case-insensitively through upper-casing.
            throw new ArgumentOutOfRangeException(nameof(path));
        }
    }

    /// <summary>
    /// Takes the type as given, without checking it against the extension.
    /// </summary>
    public PatchInstruction(string archivePath, string countryName, string name, string path, bool isOverrwrite, FileType fileType)
    {
        this.ArchivePath = archivePath;
        this.CountryName = countryName;
        this.Name = name;
        this.Path = path;
        this.IsOverrwrite = isOverrwrite;
        this.FileType = fileType;
    }

    public static bool IsPatchable(string path)
    {
        var extension = System.IO.Path.GetExtension(path).ToUpperInvariant();
        return extension == ".CTL"
            || extension == ".CRS"
            || extension == ".SCT";
    }

    public string ArchivePath { get; }

    public string Name { get; }

    public string CountryName { get; }

    public string Path { get; }

    /// <summary>
    /// Settable because the updater decides whether a patch overwrites existing data only after the
    /// instruction has been created.
    /// </summary>
    public bool IsOverrwrite { get; set; }

    public FileType FileType { get; }
}
