using System.IO;
using System.Windows;
using BrivoVio.Library.Common;
using BrivoVio.Library.Course;
using BrivoVio.Library.Course.Patch;
using BrivoVio.Wpf.Helper;
using BrivoVio.Wpf.ViewModels;
using BrivoVio.Wpf.Views;
using Geodesy;
using Prism;
using Prism.Ioc;
using Serilog;

namespace BrivoVio.Wpf;

public partial class App : PrismApplication
{
    /// <summary>
    /// Prism calls RegisterTypes before CreateShell, so every registration below is in place when
    /// MainWindow is resolved.
    /// </summary>
    protected override Window CreateShell()
    {
        // Resolving through the container lets MainWindow's constructor dependencies be injected.
        return Container.Resolve<MainWindow>();
    }

    protected override void RegisterTypes(IContainerRegistry containerRegistry)
    {
        // Created by hand because the container cannot resolve anything yet; the same instance is
        // registered below so every consumer shares these paths.
        var filePathHelper = new FilePathHelper();
        // The logger is configured first so the rest of startup can log. Serilog adds the date to
        // this base name and starts a new file each day.
        Log.Logger = new LoggerConfiguration()
            .WriteTo.File(Path.Combine(filePathHelper.AppStoragePath, "logs", "brivovio-.log"), rollingInterval: RollingInterval.Day)
            .CreateLogger();

        var engineFolder = filePathHelper.GetFfmpegSharedDllFolderPath();
        containerRegistry.RegisterInstance(filePathHelper);
        // ffmpeg, ffprobe and ffplay are expected in the same folder as the shared ffmpeg DLLs.
        containerRegistry.RegisterInstance(new MediaFileHelperOption
        {
            EnginePath = Path.Combine(engineFolder, "ffmpeg.exe"),
            ProbePath = Path.Combine(engineFolder, "ffprobe.exe"),
            PlayerPath = Path.Combine(engineFolder, "ffplay.exe"),
        });
        // Registered as a fixed instance, so anything that takes these options gets the built-in
        // and custom course folders from FilePathHelper.
        containerRegistry.RegisterInstance(new CourseCompatibleRepositoryOptions
        {
            CompatiblePath = filePathHelper.CourseFolderPath,
            CustomPath = filePathHelper.CustomCourseFolderPath,
        });
        containerRegistry.RegisterSingleton<ConfigService>();
        containerRegistry.RegisterSingleton<OpenH264Helper>();
        containerRegistry.RegisterSingleton<LayoutConfigHelper>();
        containerRegistry.RegisterSingleton<MediaFileHelper>();
        containerRegistry.RegisterSingleton<MediaProbeHelper>();
        containerRegistry.RegisterSingleton<HardwareTestHelper>();
        // Consumers that ask for GlobalMercatorProjection receive the elliptical implementation,
        // as one shared instance.
        containerRegistry.RegisterSingleton<GlobalMercatorProjection, EllipticalMercatorProjection>();
        containerRegistry.RegisterSingleton<CoordinateRenderingHelper>();
        containerRegistry.RegisterInstance(new CourseFinder());
        // Code that needs ICourseImporter gets the singleton CourseCompatibleRepository.
        containerRegistry.RegisterSingleton<ICourseImporter, CourseCompatibleRepository>();
        containerRegistry.RegisterSingleton<ICourseExporter, CourseExporter>();
        containerRegistry.RegisterSingleton<CourseUpdater>();
        containerRegistry.RegisterSingleton<BrivoVioContainer>();

        // Dialogs shown through the dialog service are hosted in ModernDialogWindow rather than
        // Prism's default window.
        containerRegistry.RegisterDialogWindow<ModernDialogWindow>();
        containerRegistry.RegisterDialog<CourseSuggestDialog, CourseSuggestDialogViewModel>();
        containerRegistry.RegisterDialog<CourseEditDialog, CourseEditDialogViewModel>();
        containerRegistry.RegisterDialog<CourseSectorEditDialog, CourseSectorEditDialogViewModel>();
        containerRegistry.RegisterDialog<CommonCourseLoadDialog, CommonCourseLoadDialogViewModel>();
        containerRegistry.RegisterDialog<CommonCourseSaveDialog, CommonCourseSaveDialogViewModel>();
        containerRegistry.RegisterDialog<LineChangedDialog, LineChangedDialogViewModel>();
        containerRegistry.RegisterDialog<GlobalConfigDialog, GlobalConfigDialogViewModel>();
        containerRegistry.RegisterDialog<AboutDialog, AboutDialogViewModel>();
        containerRegistry.RegisterDialog<LinesManagerDialog, LinesManagerDialogViewModel>();
        containerRegistry.RegisterDialog<GraphDialog, GraphDialogViewModel>();
        containerRegistry.RegisterDialog<LapPrintDialog, LapPrintDialogViewModel>();
        containerRegistry.RegisterDialog<PrintConfigDialog, PrintConfigDialogViewModel>();
        containerRegistry.RegisterDialog<MovieExportDialog, MovieExportDialogViewModel>();
        containerRegistry.RegisterDialog<MovieExportingDialog, MovieExportingDialogViewModel>();
        containerRegistry.RegisterDialog<MovieLayoutSaveDialog, MovieLayoutSaveDialogViewModel>();
        containerRegistry.RegisterDialog<MovieLayoutLoadDialog, MovieLayoutLoadDialogViewModel>();
        containerRegistry.RegisterDialog<MovieTimingDialog, MovieTimingDialogViewModel>();
        containerRegistry.RegisterForNavigation<MovieLayoutEditor>();
    }
}
