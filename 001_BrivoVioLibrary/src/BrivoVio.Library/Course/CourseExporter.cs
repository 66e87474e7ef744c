/*
 * Writes control lines and sectors as JSON files, either tied to a course package or in the
 * user-defined folder, with each path computed by an options method. The existence checks use the
 * same path methods as the saves, so a caller can ask before a save replaces an existing file.
 * Each save checks its arguments before starting the background task, so a null argument throws
 * immediately rather than faulting the returned task. The task then creates the target folder if
 * needed and writes the file.
 */
using System;
using System.Threading.Tasks;
using File = System.IO.File;
using Path = System.IO.Path;
using Directory = System.IO.Directory;

namespace BrivoVio.Library.Course
{
    /// <summary>
    ///     エクスポート専用リポジトリです.
    /// </summary>
    public class CourseExporter : ICourseExporter
    {
        private readonly CourseCompatibleRepositoryOptions _options;
        private readonly Newtonsoft.Json.JsonSerializerSettings _serializerSettings;

        public CourseExporter(CourseCompatibleRepositoryOptions options)
        {
            if (options == null) throw new ArgumentNullException(nameof(options));

            _options = options;
            // Ignore makes Json.NET skip a member that refers back to an object already being
            // serialized, instead of throwing on the loop.
            _serializerSettings = new Newtonsoft.Json.JsonSerializerSettings()
            {
                ReferenceLoopHandling = Newtonsoft.Json.ReferenceLoopHandling.Ignore
            };
        }

        public bool IsControlLineExists(CoursePackage course, string name)
        {
            if (course == null) throw new ArgumentNullException(nameof(course));
            
            return File.Exists(_options.PresetDependControlLinePath(course, name));
        }

        public bool IsSectorLineExists(CoursePackage course, string name)
        {
            if (course == null) throw new ArgumentNullException(nameof(course));
            
            return File.Exists(_options.PresetDependSectorLinePath(course, name));
        }

        public bool IsUserDefinedControlLineExists(string name)
        {
            return File.Exists(_options.UserDefinedControlLinePath(name));
        }

        public bool IsUserDefinedSectorLineExists(string name)
        {
            return File.Exists(_options.UserDefinedSectorLinePath(name));
        }

        public Task SaveCourseControlLineAsync(CoursePackage course, CourseControlLine controlLine)
        {
            if (course == null) throw new ArgumentNullException(nameof(course));

            if (controlLine == null) throw new ArgumentNullException(nameof(controlLine));
            
            return Task.Run(() =>
            {
                // The path depends only on the course and the line's Name, so a second line with
                // the same Name for one course maps to the same file and overwrites it.
                var path = _options.PresetDependControlLinePath(course, controlLine.Name);
                // The folder is created first because File.WriteAllText does not create missing
                // directories.
                if(!Directory.Exists(Path.GetDirectoryName(path))) Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, Newtonsoft.Json.JsonConvert.SerializeObject(controlLine, _serializerSettings));
            });
        }

        public Task SaveSectorLineAsync(CoursePackage course, CourseSector sector)
        {
            if (course == null) throw new ArgumentNullException(nameof(course));
            
            if (sector == null) throw new ArgumentNullException(nameof(sector));
            
            return Task.Run(() =>
            {
                var path = _options.PresetDependSectorLinePath(course, sector.Name);
                if(!Directory.Exists(Path.GetDirectoryName(path))) Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, Newtonsoft.Json.JsonConvert.SerializeObject(sector, _serializerSettings));
            });
        }

        public Task SaveUserDefinedControlLineAsync(CourseControlLine controlLine)
        {
            if (controlLine == null) throw new ArgumentNullException(nameof(controlLine));
            
            return Task.Run(() =>
            {
                // Only the Name picks the file here, so user-defined lines share one set of names
                // across all courses.
                var path = _options.UserDefinedControlLinePath(controlLine.Name);
                if(!Directory.Exists(Path.GetDirectoryName(path))) Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, Newtonsoft.Json.JsonConvert.SerializeObject(controlLine, _serializerSettings));
            });
        }

        public Task SaveUserDefinedSectorLineAsync(CourseSector sector)
        {
            if (sector == null) throw new ArgumentNullException(nameof(sector));

            return Task.Run(() =>
            {
                var path = _options.UserDefinedSectorLinePath(sector.Name);
                if(!Directory.Exists(Path.GetDirectoryName(path))) Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, Newtonsoft.Json.JsonConvert.SerializeObject(sector, _serializerSettings));
            });
        }
    }
}
