/*
 * Bundle of a chosen package, control line and sector, set once through the constructor; the
 * parameter order (package, control line, sector) differs from the property order.
 */
namespace BrivoVio.Library.Course;

public class CourseSelection
{
    public CoursePackage SelectedPackage { get; private set; }
    public CourseSector Sector { get; private set; }
    public CourseControlLine ControlLine { get; private set; }

    public CourseSelection(CoursePackage selectedCoursePreset, CourseControlLine courseLine, CourseSector courseSector)
    {
        this.SelectedPackage = selectedCoursePreset;
        this.ControlLine = courseLine;
        this.Sector = courseSector;
    }
}
