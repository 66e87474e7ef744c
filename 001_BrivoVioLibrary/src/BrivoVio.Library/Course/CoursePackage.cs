/*
 * Full course package that extends the summary with localized names, outline coordinate lists,
 * control lines and sector groups.
 */
namespace BrivoVio.Library.Course;

using Geodesy;
using System.Collections.Generic;

public class CoursePackage : CoursePackageSummary
{
    public Dictionary<string, string>? LocalizedNames { get; set; }

    public string CurrentCultureLocalizedName
    {
        get
        {
            var name = System.Globalization.CultureInfo.CurrentCulture.Name;
            // The lookup key is the exact current culture name, such as "ja-JP", so a key like
            // "ja" does not match and Name is returned instead.
            if (this.LocalizedNames == null || !this.LocalizedNames.ContainsKey(name))
            {
                return this.Name;
            }
            return this.LocalizedNames[name];
        }
    }

    /// <summary>
    /// Produces "Name(CountryCode)".
    /// </summary>
    public string DisplayCourseName => this.Name + "(" + this.CountryCode + ")";
    public string DisplayLocalizedCourseName => this.CurrentCultureLocalizedName + "(" + this.CountryCode + ")";

    public List<List<GlobalCoordinates>> Coordinates { get; set; } = new List<List<GlobalCoordinates>>();
    public List<CourseControlLine> ControlLines { get; set; } = new List<CourseControlLine>();
    public List<CourseSector> SectorLines { get; set; } = new List<CourseSector>();
}
