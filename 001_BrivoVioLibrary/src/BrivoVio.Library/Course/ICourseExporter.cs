/*
 * Declares the saving side of courses: checks whether a named control line or sector line already
 * exists, either inside a given course package or among user-defined lines, and asynchronous saves
 * for each case.
 */
using System.Threading.Tasks;

namespace BrivoVio.Library.Course
{
    public interface ICourseExporter
    {
        bool IsControlLineExists(CoursePackage course, string name);

        bool IsSectorLineExists(CoursePackage course, string name);

        /// <summary>
        /// The user-defined checks and saves take no course package, so their lines are kept apart
        /// from any course.
        /// </summary>
        bool IsUserDefinedControlLineExists(string name);

        bool IsUserDefinedSectorLineExists(string name);

        Task SaveCourseControlLineAsync(CoursePackage course, CourseControlLine controlLine);

        Task SaveSectorLineAsync(CoursePackage course, CourseSector sector);

        Task SaveUserDefinedControlLineAsync(CourseControlLine controlLine);

        Task SaveUserDefinedSectorLineAsync(CourseSector sector);
    }
}
