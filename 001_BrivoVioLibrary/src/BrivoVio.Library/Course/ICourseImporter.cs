/*
 * Declares the loading side of courses: summaries of stored and user-defined packages, whole
 * packages fetched by name and country or in bulk from summaries, and user-defined control and
 * sector lines. Every member returns a Task except the existence check.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BrivoVio.Library.Course
{
    public interface ICourseImporter
    {
        Task<List<CoursePackage>> LoadCoursePackagesAsync(IEnumerable<CoursePackageSummary> name);

        Task<CoursePackage> LoadCoursePackageAsync(string name, string country);

        bool IsCoursePackageExists(string name, string country);

        Task<List<CoursePackageSummary>> LoadCourseSummariesAsync();

        Task<List<CoursePackageSummary>> LoadUserDefinedCoursePackagesAsync();

        Task<CourseControlLine> LoadUserDefinedCourseControlLineAsync(string name);

        Task<List<CourseSector>> LoadUserDefinedSectorLinesAsync();

        Task<List<CourseControlLine>> LoadUserDefinedCourseControlLinesAsync(IEnumerable<CoursePackageSummary> name);
    }
}
