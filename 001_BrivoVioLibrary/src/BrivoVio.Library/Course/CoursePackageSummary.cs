/*
 * Minimal course description: name, country code, and a bounding rectangle defaulting to one built
 * from two default coordinates.
 */
namespace BrivoVio.Library.Course;

using BrivoVio.Library.Coordinate;

public class CoursePackageSummary
{
    public string Name { get; set; } = "";
    public CoordsRect CoordsRect { get; set; } = new CoordsRect(new Geodesy.GlobalCoordinates(), new Geodesy.GlobalCoordinates());
    public string CountryCode { get; set; } = "";
}
