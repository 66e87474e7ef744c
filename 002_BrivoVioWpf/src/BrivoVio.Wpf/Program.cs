/*
 * Either starts the WPF application normally, or, when launched with "--apply-course-update" and a
 * package directory, installs course patches without any UI. The install run reports one JSON line
 * on standard output and ends the process with an exit code. The code is -1 when the directory is
 * missing and -2 on any exception, which is also written to error.log in that directory. On
 * success the code is 0x10000000 combined with the count that CourseUpdater.InstallPatches
 * returns. Both course folders from FilePathHelper are passed as install targets.
 */
using System;
using System.IO;
using System.Windows;
using BrivoVio.Library.Course;
using BrivoVio.Library.Course.Patch;
using BrivoVio.Wpf.Helper;
using Newtonsoft.Json;

namespace BrivoVio.Wpf
{
    class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            // The switch only takes effect when a package path follows it; with a single argument
            // the normal UI starts instead.
            if (args.Length >= 2)
            {
                if (args[0] == "--apply-course-update")
                {
                    RunCourseUpdateApply(args);
                    return;
                }
            }
            var app = new App();
            app.InitializeComponent();
            app.Run();
        }
        
        private static void RunCourseUpdateApply(string[] args)
        {
            if (!Directory.Exists(args[1]))
            {
                Console.WriteLine(JsonConvert.SerializeObject(new { Success = false, Message = "Not found target package."}));
                Environment.Exit(-1);
                return;
            }

            var filePathHelper = new FilePathHelper();
            try
            {
                
                // The returned count becomes both the UpdateCoursesCount field in the JSON and the
                // low bits of the exit code.
                var copiedFileCount = CourseUpdater.InstallPatches(args[1], new CourseCompatibleRepositoryOptions()
                                                                                   {
                                                                                       CompatiblePath = filePathHelper.CourseFolderPath,
                                                                                           CustomPath = filePathHelper.CustomCourseFolderPath,
                                                                                   });
            Console.WriteLine(JsonConvert.SerializeObject(new { Success = true, Message = "Success" , UpdateCoursesCount = copiedFileCount}));
            // For example, 3 updated courses give exit code 0x10000003; a failure gives a negative
            // code instead.
            Environment.Exit(0x10000000 | copiedFileCount);
            }
            catch (Exception e)
            {
                var message = JsonConvert.SerializeObject(new
                {
                    Success = false,
                    Message = e.Message,
                    Error = e.ToString()
                });
                Console.WriteLine(message);
                // The same JSON is also saved as error.log inside the package directory, replacing
                // any earlier file of that name.
                File.WriteAllText(Path.Combine(args[1], "error.log"), message);
                Environment.Exit(-2);
            }
        }
    }
}
