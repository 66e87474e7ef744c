/*
 * Holds root paths and folder names for course line files and builds JSON file paths from them.
 * User-defined lines go under CustomPath, then the sector or control folder, then UserDefined.
 * Preset-dependent lines go under CustomPath, then the sector or control folder, then the course's
 * country code and name.
 */
using System;
using System.IO;

namespace BrivoVio.Library.Course
{
    public class CourseCompatibleRepositoryOptions
    {
        /// <summary>
        /// With the default empty CustomPath, Path.Combine skips it and every built path is
        /// relative to the current directory.
        /// </summary>
        public string CompatiblePath { get; set; } = string.Empty;
        public string CustomPath { get; set; } = string.Empty;
        public string SectorFolderName { get; set; } = "Sector";
        public string ControlLineFolderName { get; set; } = "Control";
        public string CourseFolderName { get; set; } = "Course";
        public string UserDefinedFolderName { get; set; } = "UserDefined";

        public string UserDefinedSectorLineFolder()
        {
            return Path.Combine(CustomPath, SectorFolderName, UserDefinedFolderName);
        }

        public string UserDefinedSectorLinePath(string name)
        {
            // ChangeExtension replaces any existing extension, so "turn1.txt" becomes "turn1.json"
            // and "turn1" gains one. A rooted name makes Path.Combine discard the folder part.
            return Path.Combine(UserDefinedSectorLineFolder(), Path.ChangeExtension(name, ".json"));
        }

        public string UserDefinedControlLineFolder()
        {
            return Path.Combine(CustomPath, ControlLineFolderName, UserDefinedFolderName);
        }

        public string UserDefinedControlLinePath(string name)
        {
            return Path.Combine(UserDefinedControlLineFolder(), Path.ChangeExtension(name, ".json"));
        }

        public string PresetDependSectorLineFolder()
        {
            return Path.Combine(CustomPath, SectorFolderName);
        }

        public string PresetDependSectorLinePath(CoursePackage course, string name)
        {
            if (course == null)
                throw new ArgumentNullException(nameof(course));

            // The course's country code and name become two extra folder levels; a null course is
            // rejected before any path is built.
            return Path.Combine(PresetDependSectorLineFolder(), course.CountryCode, course.Name, Path.ChangeExtension(name, ".json"));
        }

        public string PresetDependControlLineFolder()
        {
            return Path.Combine(CustomPath, ControlLineFolderName);
        }

        public string PresetDependControlLinePath(CoursePackage course, string name)
        {
            if (course == null)
                throw new ArgumentNullException(nameof(course));
            return Path.Combine(PresetDependControlLineFolder(), course.CountryCode, course.Name, Path.ChangeExtension(name, ".json"));
        }
    }
}
