/*
 * Filters courses, and groups of sector lines, down to those whose bounding rectangle is touched
 * by a GPS track. The track is first thinned to at most CollisionLimit samples. Each search runs
 * in parallel with PLINQ, and the async variants only wrap the synchronous ones in Task.Run.
 */
namespace BrivoVio.Library.Course;

using BrivoVio.Library.Coordinate;
using BrivoVio.Library.Extension;
using BrivoVio.Library.Gps;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

public class CourseFinder
{
    public int CollisionLimit { get; set; }

    /// <summary>
    /// Default sampling limit is 500 rows.
    /// </summary>
    public CourseFinder() : this(500)
    {
    }

    public CourseFinder(int collisionLimit)
    {
        this.CollisionLimit = collisionLimit;
    }

    /// <summary>
    /// Example: 1200 rows with limit 500 give interval 2, so rows 0, 2, …, 998 are taken, 500 in
    /// all.
    /// </summary>
    private IReadOnlyList<GprmcRow> ExtractSamples(IReadOnlyList<GprmcRow> rows)
    {
        // Tracks shorter than the limit are used whole.
        if (rows.Count < this.CollisionLimit)
        {
            return rows;
        }

        var interval = rows.Count / this.CollisionLimit;
        var samples = Enumerable.Empty<GprmcRow>();

        for (var i = 0; i < this.CollisionLimit; i++)
        {
            samples = samples.Union(rows.Skip(i * interval).Take(1));
        }

        return samples.ToList();
    }

    public Task<List<CoursePackageSummary>> FindNearCoursesAsync(IReadOnlyList<CoursePackageSummary> courses, IReadOnlyList<GprmcRow> rows)
        => Task.Run(() => this.FindNearCourses(courses, rows));

    public List<CoursePackageSummary> FindNearCourses(IReadOnlyList<CoursePackageSummary> courses, IReadOnlyList<GprmcRow> rows)
    {
        if (rows == null)
        {
            throw new ArgumentNullException(nameof(rows));
        }
        var samples = this.ExtractSamples(rows);
        // Without AsOrdered, PLINQ does not promise that the result keeps the input order of
        // courses.
        return courses.AsParallel().Where(course => course.CoordsRect.IsCollision(samples)).ToList();
    }

    public Task<List<CourseSector>> FindNearSectorLinesAsync(IReadOnlyList<CourseSector> sectorLines, IReadOnlyList<GprmcRow> rows) 
        => Task.Run(() => this.FindNearSectorLines(sectorLines, rows));

    public List<CourseSector> FindNearSectorLines(IReadOnlyList<CourseSector> sectorLines, IReadOnlyList<GprmcRow> rows)
    {
        if (rows == null)
        {
            throw new ArgumentNullException(nameof(rows));
        }
        var samples = this.ExtractSamples(rows);
        // Each sector's rectangle is built from every endpoint of all its lines, then tested
        // against the same samples.
        return sectorLines.AsParallel()
            .Select(sector => new
            {
                Sector = sector,
                Lines = new CoordsRect(sector.Lines.SelectMany(x => new[] { x.A, x.B }).GetLeftTop(), sector.Lines.SelectMany(x => new[] { x.A, x.B }).GetRightBottom()),
            })
            .Where(normalizedSector => normalizedSector.Lines.IsCollision(samples)).Select(normalizedSector => normalizedSector.Sector)
            .ToList();
    }
}
