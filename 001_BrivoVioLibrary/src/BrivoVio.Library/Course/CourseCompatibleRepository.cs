/*
 * Loads course definitions from two folder trees named in the options. One tree holds fixed-format
 * text files grouped by country folder: control line (.ctl), course outline (.crs) and sector
 * (.sct) files. The other holds JSON control lines and sectors, saved either per course or in a
 * user-defined folder. LoadCoursePackage is the central path: it reads the control line file, adds
 * the matching outline and sector files when they exist and computes a bounding rectangle from the
 * outline. It then appends the JSON lines found in the custom folder for that country and name,
 * marking them as not preset. The summary methods walk the same trees but keep only the name,
 * country and rectangle, and most public methods wrap the synchronous readers in Task.Run.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Geodesy;
using BrivoVio.Library.Coordinate;
using BrivoVio.Library.Extension;
using Serilog;
using File = System.IO.File;

namespace BrivoVio.Library.Course
{
    /// <summary>
    ///     MSCamを完全に再現するコースリポジトリです.
    /// </summary>
    public class CourseCompatibleRepository : ICourseImporter
    {
        /// <summary>
        /// Supplies every root and folder name. The compatible-tree folder names are lowercased by
        /// the properties below, while the custom-tree lookups use the option values as given.
        /// </summary>
        private readonly CourseCompatibleRepositoryOptions _options;
        private string BasePath => _options.CompatiblePath;

        private string CustomBasePath => _options.CustomPath;

        private string CompatibleSectorFolderName => _options.SectorFolderName.ToLowerInvariant();

        private string CompatibleControlLineFolderName => _options.ControlLineFolderName.ToLowerInvariant();

        private string CompatibleCourseFolderName => _options.CourseFolderName.ToLowerInvariant();

        public CourseCompatibleRepository(CourseCompatibleRepositoryOptions options)
        {
            // Fails at construction so every path property can read the options without a null
            // check.
            if (options == null) throw new ArgumentNullException(nameof(options));

            _options = options;
        }

        public Task<List<CoursePackage>> LoadCoursePackagesAsync(IEnumerable<CoursePackageSummary> name)
        {
            // Loads the packages one after another on a single pool thread, in the order of the
            // summaries. An exception from any package faults the whole task, and no partial list
            // is returned.
            return Task.Run(() => { return name.Select(x => { return LoadCoursePackage(x.Name, x.CountryCode); }).ToList(); });
        }


        /// <summary>
        ///     Loads the course package asynchronous.
        /// </summary>
        /// <param name="name">コースプレセット名</param>
        /// <param name="country">大会場・地方名</param>
        /// <returns>CoursePackage.</returns>
        /// <exception cref="System.ArgumentOutOfRangeException">
        ///     countryが未定義の場合
        /// </exception>
        public Task<CoursePackage> LoadCoursePackageAsync(string name, string country)
        {
            return Task.Run(() => LoadCoursePackage(name, country));
        }

        public bool IsCoursePackageExists(string name, string country)
        {
            // Checks the same control line path that LoadCoursePackage opens. The outline and
            // sector files are not checked, since LoadCoursePackage treats them as optional.
            return File.Exists(Path.Combine(BasePath, CompatibleControlLineFolderName, country, $"cl_{name}.ctl"));
        }
        
        public CoursePackage LoadCoursePackage(string name, string country)
        {
            // Only the country is validated here. An empty country would otherwise be dropped by
            // Path.Combine and the path would point directly under the control line folder.
            if (string.IsNullOrWhiteSpace(country))
                throw new ArgumentOutOfRangeException(nameof(country));

            var path = Path.Combine(BasePath, CompatibleControlLineFolderName, country, $"cl_{name}.ctl");

            // Name comes from the file name with cl_ removed, and Replace removes every occurrence
            // rather than just the prefix. For example, name "abc" gives path cl_abc.ctl and Name
            // "abc". The official control line is the first entry in ControlLines.
            var course = new CoursePackage
            {
                Name = Path.GetFileNameWithoutExtension(path).Replace("cl_", "", StringComparison.InvariantCulture),
                CountryCode = country,
                ControlLines = new List<CourseControlLine> {LoadControlLineFile(path)}
            };

            // The outline file shares the name with cl_ swapped for cd_, so cl_abc.ctl maps to
            // cd_abc.crs under the course folder of the same country.
            var coursePath = Path.Combine(BasePath, CompatibleCourseFolderName, country,
                Path.GetFileNameWithoutExtension(path).Replace("cl_", "cd_", StringComparison.InvariantCulture) + ".crs");
            if (File.Exists(coursePath)) course.Coordinates = LoadCourseFile(coursePath);

            // The sector file drops cl_ entirely, so cl_abc.ctl maps to abc.sct. When that file is
            // absent, SectorLines keeps whatever CoursePackage initializes it to.
            var sectorPath = Path.Combine(BasePath, CompatibleSectorFolderName, country,
                Path.GetFileNameWithoutExtension(path).Replace("cl_", "", StringComparison.InvariantCulture) + ".sct");
            if (File.Exists(sectorPath)) course.SectorLines = new List<CourseSector>(1) {LoadSectorFile(sectorPath)};

            // GetLeftTop and GetRightBottom reduce each outline group to its own corners, and
            // those corners are reduced again to one rectangle over every group. The rectangle is
            // only set when at least one group was read.
            if (course.Coordinates.Count >= 1)
                course.CoordsRect = new CoordsRect(
                    course.Coordinates.Select(x => x.GetLeftTop()).GetLeftTop(),
                    course.Coordinates.Select(x => x.GetRightBottom()).GetRightBottom());

            // User-saved lines live in a folder named after the course itself, not after the cl_
            // file name. This path uses the option folder name without lowercasing.
            var coursePreUserPath = Path.Combine(CustomBasePath, _options.ControlLineFolderName, country, name);
            if (Directory.Exists(coursePreUserPath))
            {
                var controls = LoadUserDefinedControlLines(coursePreUserPath);
                // Clears IsPreset even when the JSON said otherwise, so only the official line
                // loaded above counts as preset.
                controls.ForEach(x => { x.IsPreset = false; });
                course.ControlLines.AddRange(controls);
            }


            var sectorPreUserPath = Path.Combine(CustomBasePath, _options.SectorFolderName, country, name);
            if (Directory.Exists(sectorPreUserPath))
            {
                // Blocks on the sector task. When this method runs inside LoadCoursePackageAsync,
                // the wait happens on that pool thread.
                var sectors = LoadUserDefinedSectorLinesAsync(sectorPreUserPath).Result;
                sectors.ForEach(x => { x.IsPreset = false; });
                course.SectorLines.AddRange(sectors);
            }

            return course;
        }

        private CourseControlLine LoadControlLineFile(string path)
        {
            // Lines starting with # are removed before indexing, so the positions below count only
            // the remaining lines.
            var lines = File.ReadAllLines(path)
                .Where(x => !x.StartsWith("#", StringComparison.InvariantCulture))
                .ToList();

            var output = new CourseControlLine {Name = "Official", IsPreset = true};

            // After comments are removed, entry 0 is skipped and entries 1 to 4 hold start
            // longitude, start latitude, end longitude and end latitude. Fewer than five lines
            // throws from the list indexer, and a non-numeric entry throws FormatException.
            var sLonDeg = double.Parse(lines[1], CultureInfo.InvariantCulture);
            var sLatDeg = double.Parse(lines[2], CultureInfo.InvariantCulture);
            var eLonDeg = double.Parse(lines[3], CultureInfo.InvariantCulture);
            var eLatDeg = double.Parse(lines[4], CultureInfo.InvariantCulture);
            // ストレッチ楕円体を使わずに日本測地系2000
            output.FinishLine = new GlobalCoordinateLine(new GlobalCoordinates(new Angle(sLatDeg), new Angle(sLonDeg)),
                new GlobalCoordinates(new Angle(eLatDeg), new Angle(eLonDeg)));
            // The file holds a single line, so start and finish are the same object, which
            // IsLineEqual then compares.
            output.StartLine = output.FinishLine;

            return output;
        }

        private List<List<GlobalCoordinates>> LoadCourseFile(string path)
        {
            var lines = File.ReadAllLines(path)
                .Where(x => !x.StartsWith("#", StringComparison.InvariantCulture))
                .ToList();

            var output = new List<List<GlobalCoordinates>>();
            
            // Starts at -1 so the first SP marker moves to group 0. A coordinate before any SP
            // marker would index group -1 and throw.
            var groupIndex = -1;
            for (var i = 0; i < lines.Count; i++)
            {
                // Lines starting with ! are skipped here, separately from the # lines already
                // filtered out.
                if (lines[i].StartsWith("!", StringComparison.Ordinal)) continue;
                
                // Each SP marker opens a new group. For example, SP, 135.1, 34.2, 135.3, 34.4, SP,
                // 135.5, 34.6 yields two groups holding two points and one point.
                if (lines[i].StartsWith("SP", StringComparison.Ordinal))
                {
                    groupIndex++;
                    output.Add(new List<GlobalCoordinates>());
                    continue;
                }

                var lonDeg = double.Parse(lines[i], CultureInfo.InvariantCulture);
                // Longitude comes first and the following line is its latitude; ++i consumes that
                // line so the loop's i++ moves on to the next pair. A longitude with no latitude
                // after it throws.
                var latDeg = double.Parse(lines[++i], CultureInfo.InvariantCulture);
                output[groupIndex].Add(new GlobalCoordinates(new Angle(latDeg), new Angle(lonDeg)));
            }


            return output;
        }

        private CourseSector LoadSectorFile(string path)
        {
            var lines = File.ReadAllLines(path)
                .Where(x => !x.StartsWith("#", StringComparison.InvariantCulture))
                .ToList();

            // Every line read from the file goes into one official sector, marked as preset.
            var output = new CourseSector {Name = "Official", IsPreset = true};

            // i=0はアスリートだけどなにこれ SPS_ATHLETE
            for (var i = 1; i < lines.Count; i++)
            {
                // Each pass reads four lines (i plus three ++i), and the loop's i++ then moves
                // past them. So entries 1 to 4 form the first line and 5 to 8 the second, which
                // means the count after entry 0 must be a multiple of four.
                var sLonDeg = double.Parse(lines[i], CultureInfo.InvariantCulture);
                var sLatDeg = double.Parse(lines[++i], CultureInfo.InvariantCulture);
                var eLonDeg = double.Parse(lines[++i], CultureInfo.InvariantCulture);
                var eLatDeg = double.Parse(lines[++i], CultureInfo.InvariantCulture);

                // Coordinates are built latitude first, the reverse of their order in the file.
                output.Lines.Add(new GlobalCoordinateLine(new GlobalCoordinates(new Angle(sLatDeg), new Angle(sLonDeg)),
                    new GlobalCoordinates(new Angle(eLatDeg), new Angle(eLonDeg))));
            }

            return output;
        }

        /// <summary>
        ///     Loads the course summaries asynchronous.
        /// </summary>
        /// <returns>Task&lt;System.Collections.Generic.List&lt;CoursePackageSummary&gt;&gt;.</returns>
        public Task<List<CoursePackageSummary>> LoadCourseSummariesAsync()
        {
            return Task.Run(() =>
            {
                var output = new List<CoursePackageSummary>();

                // Each subfolder of the control line folder is a country, and every .ctl file
                // inside it becomes one candidate summary.
                foreach (var countryPath in Directory.GetDirectories(Path.Combine(BasePath, CompatibleControlLineFolderName)))
                {
                    // The country code is uppercased here, whereas LoadCoursePackage uses the
                    // country string as passed. The outline file path below is built with this
                    // uppercased name.
                    var countryName = Path.GetFileName(countryPath).ToUpperInvariant();
                    foreach (var path in Directory.GetFiles(countryPath, "*.ctl"))
                    {
                        var controlPrePackage = new CoursePackage
                        {
                            Name = Path.GetFileNameWithoutExtension(path)
                                .Replace("cl_", "", StringComparison.InvariantCulture),
                            CountryCode = countryName ?? "UNK",
                            ControlLines = new List<CourseControlLine> {LoadControlLineFile(path)}
                        };

                        // Unlike LoadCoursePackage, this swap uses ordinal comparison; for cl_ the
                        // resulting cd_ file name is the same.
                        var coursePath = Path.Combine(BasePath, CompatibleCourseFolderName, countryName,
                            Path.GetFileNameWithoutExtension(path).Replace("cl_", "cd_", StringComparison.Ordinal) +
                            ".crs");
                        if (File.Exists(coursePath))
                        {
                            controlPrePackage.Coordinates = LoadCourseFile(coursePath);
                        }
                        else
                        {
                            // Without an outline file, the control line endpoints form a single
                            // group so a rectangle can still be computed. Because start and finish
                            // are one object, each endpoint appears twice.
                            var coordList = new List<GlobalCoordinates>();
                            foreach (var cl in controlPrePackage.ControlLines)
                            {
                                if (cl.StartLine != null)
                                {
                                    coordList.Add(cl.StartLine.A);
                                    coordList.Add(cl.StartLine.B);
                                }

                                if (cl.FinishLine != null)
                                {
                                    coordList.Add(cl.FinishLine.A);
                                    coordList.Add(cl.FinishLine.B);
                                }
                            }

                            controlPrePackage.Coordinates = new List<List<GlobalCoordinates>> {coordList};
                        }

                        // A package whose outline file parsed to no groups is left out of the
                        // summaries.
                        if (controlPrePackage.Coordinates != null && controlPrePackage.Coordinates.Count >= 1)
                            output.Add(new CoursePackageSummary
                            {
                                Name = controlPrePackage.Name,
                                CoordsRect = new CoordsRect(
                                    controlPrePackage.Coordinates.Select(x => x.GetLeftTop()).GetLeftTop(),
                                    controlPrePackage.Coordinates.Select(x => x.GetRightBottom()).GetRightBottom()),
                                CountryCode = controlPrePackage.CountryCode
                            });
                    }
                }


                return output;
            });
        }

        public List<CourseControlLine> LoadUserDefinedControlLines(string directoryPath)
        {
            // A missing folder yields an empty list instead of throwing.
            if (!Directory.Exists(directoryPath)) return new List<CourseControlLine>();
            return Directory.GetFiles(directoryPath, "*.json")
                .Select(controlFilePath =>
                {
                    try
                    {
                        return LoadJsonControlLine(controlFilePath);
                    }
                    catch (Exception e)
                    {
                        // A file that fails to read or parse is logged and becomes null before
                        // ExcludeNull, so one bad file does not stop the others.
                        Log.Error(e, "Failed load user defined control line.(Path: {Path})", controlFilePath);
                        return null;
                    }
                })
                
                .ExcludeNull()
                .ToList();
        }

        public Task<List<CoursePackageSummary>> LoadUserDefinedCoursePackagesAsync()
        {
            return Task.Run(() =>
            {
                var results = new List<CoursePackageSummary>();

                // User-defined lines sit in their own folder under the custom root, apart from any
                // course or country folder.
                var directoryPath = Path.Combine(CustomBasePath, _options.ControlLineFolderName, _options.UserDefinedFolderName);
                if (!Directory.Exists(directoryPath)) return new List<CoursePackageSummary>();

                var files = LoadUserDefinedControlLines(directoryPath);
                foreach (var file in files)
                {
                    // The rectangle covers only the start and finish endpoints of each saved line.
                    var coordList = new List<GlobalCoordinates>();
                    if (file.StartLine != null)
                    {
                        coordList.Add(file.StartLine.A);
                        coordList.Add(file.StartLine.B);
                    }

                    if (file.FinishLine != null)
                    {
                        coordList.Add(file.FinishLine.A);
                        coordList.Add(file.FinishLine.B);
                    }

                    // CountryCode is left empty because these lines are not read from a country
                    // folder.
                    results.Add(new CoursePackageSummary
                    {
                        Name = file.Name,
                        CoordsRect = new CoordsRect(
                            coordList.GetLeftTop(),
                            coordList.GetRightBottom()
                        ),
                        CountryCode = ""
                    });
                }

                return results;
            });
        }

        public Task<CourseControlLine> LoadUserDefinedCourseControlLineAsync(string name)
        {
            return Task.Run(() =>
            {
                // Path.ChangeExtension replaces any existing extension, so "abc" and "abc.txt"
                // both resolve to abc.json. A missing or unparsable file faults the returned task
                // instead of being logged.
                var path = Path.Combine(CustomBasePath, _options.ControlLineFolderName, _options.UserDefinedFolderName,
                    Path.ChangeExtension(name, ".json"));
                return LoadJsonControlLine(path);
            });
        }

        public Task<CourseSector> LoadUserDefinedSectorLineAsync(string name)
        {
            return Task.Run(() =>
            {
                var path = Path.Combine(CustomBasePath, _options.SectorFolderName, _options.UserDefinedFolderName,
                    Path.ChangeExtension(name, ".json"));
                return LoadJsonSector(path);
            });
        }

        public Task<List<CourseSector>> LoadUserDefinedSectorLinesAsync(string directoryPath)
        {
            // The folder check and file listing run synchronously on the caller's thread; only the
            // parsing is deferred.
            if (!Directory.Exists(directoryPath)) return Task.FromResult(new List<CourseSector>());

            var filePaths = Directory.GetFiles(directoryPath, "*.json");

            // Select is lazy, so no file is read here. The reads happen one after another when
            // ToList enumerates inside Task.Run.
            var tasks = filePaths.Select(sectorFilePath =>
            {
                try
                {
                    return LoadJsonSector(sectorFilePath);
                }
                catch (Exception e)
                {
                    Log.Error(e, "Failed load user defined sector.(Path: {Path})", sectorFilePath);
                    return null;
                }
            });

            return Task.Run(() => tasks.ExcludeNull().ToList());
        }

        public Task<List<CourseSector>> LoadUserDefinedSectorLinesAsync()
        {
            var path = Path.Combine(CustomBasePath, _options.SectorFolderName, _options.UserDefinedFolderName);
            // Reads the shared user-defined sector folder, not the per-course folders that
            // LoadCoursePackage reads.
            return LoadUserDefinedSectorLinesAsync(path);
        }

        public async Task<List<CourseControlLine>> LoadUserDefinedCourseControlLinesAsync(
            IEnumerable<CoursePackageSummary> name)
        {
            // Starts one load per summary at once, and the result keeps the input order. If any
            // file fails, awaiting throws and no list is returned.
            return (await Task.WhenAll(name.Select(x => LoadUserDefinedCourseControlLineAsync(x.Name)))
                .ConfigureAwait(false))
                .ToList();
        }

        private CourseControlLine LoadJsonControlLine(string path)
        {
            // Parses the whole file as one CourseControlLine using default Json.NET settings, and
            // exceptions propagate to the caller.
            return Newtonsoft.Json.JsonConvert.DeserializeObject<CourseControlLine>(File.ReadAllText(path));
        }

        private CourseSector LoadJsonSector(string path)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<CourseSector>(File.ReadAllText(path));
        }
    }
}
