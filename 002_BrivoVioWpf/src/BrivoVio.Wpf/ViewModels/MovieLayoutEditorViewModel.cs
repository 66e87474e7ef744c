/*
 * Drives a WPF editor where the user switches HUD overlays (course map, meters, lap and sector
 * data, PiP, title image and text) onto a 1920x1080 video layout and previews each one as a
 * placeholder or generated thumbnail. Each Has* flag adds or removes one HudLayoutItemViewModel
 * through SwitchHudLayout, and the collection observers copy the item layouts into the shared
 * MovieLayoutSharedModel. That model also carries video paths, start times and title data between
 * this editor and its caller. OnNavigatedTo swaps in the caller's shared model, renders the course
 * map and video thumbnails, then restores saved layouts through LoadFromContainer.
 * InjectHudEnvironmentArguments fills an item's image, asset folder and original size from the
 * current selections, and it runs again whenever a meter, video timing or thumbnail changes. Save,
 * load and timing adjustment go through Prism dialogs.
 */
using BrivoVio.Library.Common;
using BrivoVio.Library.Course;
using BrivoVio.Library.Movie;
using BrivoVio.Library.Movie.Hud;
using BrivoVio.Wpf.Helper;
using BrivoVio.Wpf.Message;
using BrivoVio.Wpf.Model;
using BrivoVio.Wpf.Properties;
using Prism.Dialogs;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation.Regions;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System.IO;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;

namespace BrivoVio.Wpf.ViewModels
{
    /// <summary>
    /// Implements INavigationAware so the region can pass in the shared layout model and a saved
    /// container, and IDisposable so the subscriptions collected in Disposable end with the view
    /// model.
    /// </summary>
    public class MovieLayoutEditorViewModel : BindableBase, IDisposable, INavigationAware, IRegionAware
    {
        private readonly FilePathHelper _filePathHelper;
        private readonly IDialogService _dialogService;
        private readonly MediaFileHelper _mediaFileHelper;
        private readonly MediaProbeHelper _mediaProbeHelper;

        /// <summary>
        /// InteractionMessenger - このモジュールの呼び出し元に通知.
        /// </summary>
        public Livet.Messaging.InteractionMessenger MessageBoxMessenger { get; set; }

        /// <summary>
        /// パレット格納.
        /// </summary>
        public ReactiveCollection<HudLayoutItemViewModel> HudLayouts { get; }

        /// <summary>
        /// Title text received on navigation, kept separately so UpdateFromStackDirection can
        /// rebuild Title with a new suffix instead of appending to an earlier one.
        /// </summary>
        private string BaseTitle { get; set; } = "";

        /// <summary>
        /// Suffix supplied on navigation; UpdateFromStackDirection picks this one or
        /// VerticalAttribute according to the orientation.
        /// </summary>
        public string HorizontalAttribute { get; private set; } = "";

        public string VerticalAttribute { get; private set; } = "";

        /// <summary>
        /// Holds the Video resource string until OnNavigatedTo replaces it.
        /// </summary>
        public ReactiveProperty<string> Title { get; } = new(Resources.Video, mode: ReactivePropertyMode.Default);

        /// <summary>
        /// Each Has* flag backs one toggle, and its constructor subscription adds or removes the
        /// HUD of the matching category. Default mode drops repeated values and emits the current
        /// value on subscribe, so the initial false is a no-op because no layout exists yet.
        /// </summary>
        public ReactivePropertySlim<bool> HasCourseMap { get; set; } = new(false, mode: ReactivePropertyMode.Default);
        public ReactivePropertySlim<bool> HasSectorTime { get; set; } = new(false, mode: ReactivePropertyMode.Default);
        public ReactivePropertySlim<bool> HasSpeedMeter { get; set; } = new(false, mode: ReactivePropertyMode.Default);
        public ReactivePropertySlim<bool> HasAccelerometer { get; set; } = new(false, mode: ReactivePropertyMode.Default);
        public ReactivePropertySlim<bool> HasCornerSpeed { get; set; } = new(false, mode: ReactivePropertyMode.Default);
        public ReactivePropertySlim<bool> HasLapTime { get; set; } = new(false, mode: ReactivePropertyMode.Default);
        public ReactivePropertySlim<bool> HasTrip { get; set; } = new(false, mode: ReactivePropertyMode.Default);
        public ReactivePropertySlim<bool> HasSpeedGraph { get; set; } = new(false, mode: ReactivePropertyMode.Default);
        public ReactivePropertySlim<bool> HasPiP { get; set; } = new(false, mode: ReactivePropertyMode.Default);
        public ReactivePropertySlim<bool> HasMirrorPiP { get; set; } = new(false, mode: ReactivePropertyMode.Default);
        public ReactivePropertySlim<bool> HasTitleImage { get; set; } = new(false, mode: ReactivePropertyMode.Default);
        public ReactivePropertySlim<bool> HasTitleText { get; set; } = new(false, mode: ReactivePropertyMode.Default);

        /// <summary>
        /// Filled once in the constructor from the speed meter folders.
        /// </summary>
        public ReactivePropertySlim<List<SpeedMeterModel>> SpeedMeters { get; set; } = new(new List<SpeedMeterModel>());
        /// <summary>
        /// Stays null when no enabled meter named Default was found; in that case
        /// GenerateDefaultHudLayout throws when the speed meter HUD is switched on.
        /// </summary>
        public ReactivePropertySlim<SpeedMeterModel?> SelectedSpeedMeter { get; } = new(null);
        public ReactivePropertySlim<List<AccelerometerModel>> Accelerometers { get; set; } = new(new List<AccelerometerModel>());
        public ReactivePropertySlim<AccelerometerModel?> SelectedAccelerometer { get; } = new(null);
        /// <summary>
        /// Path of the user-chosen title image. An empty path, or a path to a file that does not
        /// exist, makes the TitleImage HUD show the no-image placeholder.
        /// </summary>
        public ReactivePropertySlim<string> TitleImagePath { get; set; } = new(string.Empty);
        public ReactivePropertySlim<string> TitleText { get; set; } = new(string.Empty);
        /// <summary>
        /// Temporary PNG rendered from TitleText, or empty when the text is blank.
        /// </summary>
        public ReactivePropertySlim<string> TitleTextImagePath { get; set; } = new(string.Empty);
        /// <summary>
        /// Name used at startup to preselect a meter, and the fallback when a loaded layout names a
        /// meter that is not installed.
        /// </summary>
        private string DefaultSpeedMeterName { get; } = "Default";
        private string DefaultAccelerometerName { get; } = "Default(2G)";

        /// <summary>
        /// Thumbnail file paths rewritten by GenerateVideoThumbnails; PiP items read
        /// PiPThumbnailPath or PiPMirrorThumbnailPath when they are injected.
        /// </summary>
        public ReactivePropertySlim<string> MainThumbnailPath { get; set; } = new(string.Empty);
        public ReactivePropertySlim<string> PiPThumbnailPath { get; set; } = new(string.Empty);
        public ReactivePropertySlim<string> PiPMirrorThumbnailPath { get; set; } = new(string.Empty);
        /// <summary>
        /// Course map image rendered in OnNavigatedTo; its subscription pushes the image into an
        /// existing CourseMap item.
        /// </summary>
        public ReactivePropertySlim<string> MapThumbnailPath { get; set; } = new(string.Empty);
        /// <summary>
        /// Set from navigation; when true, OnNavigatedTo wires CopyToAnotherLayoutCommand to the
        /// caller's action.
        /// </summary>
        public ReactivePropertySlim<bool> IsEnableCopyToLayout { get; set; } = new(false);
        /// <summary>
        /// When false, LoadFromContainer skips saved SpeedGraph layouts.
        /// </summary>
        public ReactivePropertySlim<bool> IsEnableSpeedGraph { get; set; } = new(true);

        public ReactiveCommand SaveCommand { get; } = new();
        public ReactiveCommand LoadCommand { get; } = new();
        public ReactiveCommand TimingAdjustmentCommand { get; } = new();
        public ReactiveCommand ReverseMainVideoCommand { get; } = new();
        public ReactiveCommand LoadSubVideoCommand { get; } = new();
        public ReactiveCommand CopyToAnotherLayoutCommand { get; } = new();
        /// <summary>
        /// Created in the constructor rather than inline because its can-execute state is derived
        /// from TitleImagePath.
        /// </summary>
        public ReactiveCommand TitleImageClearCommand { get; }

        /// <summary>
        /// Shared folder for every temporary thumbnail, mirror image and rendered text image that
        /// this editor writes.
        /// </summary>
        private readonly string commonTempFolder = TemporaryFileHelper.GetMovieExportTemporaryFolderPath();

        /// <summary>
        /// Placeholder images under the application base directory: noimage stands in for missing
        /// videos and title images, image_broken for video thumbnails that failed, and notext for
        /// blank title text.
        /// </summary>
        private readonly Uri noImageUri = new(Path.Combine(AppDomain.CurrentDomain.BaseDirectory ?? "", "Media", "Placeholder", "noimage.png"));
        private readonly Uri brokenImageUri = new(Path.Combine(AppDomain.CurrentDomain.BaseDirectory ?? "", "Media", "Placeholder", "image_broken.png"));
        private readonly Uri noTextUri = new(Path.Combine(AppDomain.CurrentDomain.BaseDirectory ?? "", "Media", "Placeholder", "notext.png"));

        /// <summary>
        /// Replaced in OnNavigatedTo by the caller's instance. The default instance only receives
        /// writes made during construction, such as the first TitleImagePath emission calling
        /// UpdateTitleImage.
        /// </summary>
        private MovieLayoutSharedModel LayoutShared { get; set; } = new();

        /// <summary>
        /// Collects the subscriptions registered with AddTo so that Dispose ends them together.
        /// </summary>
        private CompositeDisposable Disposable { get; } = new();

        public MovieLayoutEditorViewModel(
            FilePathHelper filePathHelper,
            IDialogService dialogService,
            MediaFileHelper mediaFileHelper,
            MediaProbeHelper mediaProbeHelper,
            IEventAggregator eventAggregator)
        {
            _filePathHelper = filePathHelper;
            _mediaFileHelper = mediaFileHelper;
            _mediaProbeHelper = mediaProbeHelper;

            MessageBoxMessenger = new Livet.Messaging.InteractionMessenger();
            HudLayouts = new ReactiveCollection<HudLayoutItemViewModel>();
            // This subscription fires once immediately with false, which finds nothing to remove.
            HasCourseMap.Subscribe((newValue) => SwitchHudLayout(newValue, HudCategory.CourseMap));
            HasSectorTime.Subscribe((newValue) => SwitchHudLayout(newValue, HudCategory.SectorTime));
            HasSpeedMeter.Subscribe((newValue) => SwitchHudLayout(newValue, HudCategory.SpeedMeter));
            HasAccelerometer.Subscribe((newValue) => SwitchHudLayout(newValue, HudCategory.Accelerometer));
            HasCornerSpeed.Subscribe((newValue) => SwitchHudLayout(newValue, HudCategory.CornerSpeed));
            HasLapTime.Subscribe((newValue) => SwitchHudLayout(newValue, HudCategory.LapTime));
            HasTrip.Subscribe((newValue) => SwitchHudLayout(newValue, HudCategory.Trip));
            HasSpeedGraph.Subscribe((newValue) => SwitchHudLayout(newValue, HudCategory.SpeedGraph));
            // Turning PiP on forces MirrorPiP off first, and the MirrorPiP subscription then
            // removes the mirrored item, so at most one of the two overlays exists. Setting a flag
            // that is already false emits nothing, because Default mode drops repeated values.
            HasPiP.Subscribe((newValue) =>
            {
                if (newValue) {
                    HasMirrorPiP.Value = false;
                }
                SwitchHudLayout(newValue, HudCategory.PiP);
            });
            // Mirror of the PiP rule: turning the mirrored overlay on switches PiP off and removes
            // the normal PiP item.
            HasMirrorPiP.Subscribe((newValue) =>
            {
                if (newValue) {
                    HasPiP.Value = false;
                }
                SwitchHudLayout(newValue, HudCategory.MirrorPiP);
            });
            HasTitleImage.Subscribe((newValue) => SwitchHudLayout(newValue, HudCategory.TitleImage));
            HasTitleText.Subscribe((newValue) => SwitchHudLayout(newValue, HudCategory.TitleText));

            _dialogService = dialogService;

            //スピードメーターのフォルダをサーチし、コンボボックスに入れる。
            foreach (var path in Directory.EnumerateDirectories(_filePathHelper.GetSpeedMeterFolderPath(string.Empty))) {
                var configfilePath = Path.Combine(path, "config.json");
                if (File.Exists(configfilePath)) {
                    var speedMeter = SpeedMeterOptions.Deserialize(configfilePath);
                    if (speedMeter != null && speedMeter.IsEnabled) {
                        SpeedMeters.Value.Add(new SpeedMeterModel(path, speedMeter));
                    }
                }
            }
            // Preselects the meter named Default; FirstOrDefault leaves the value null when no
            // such meter exists.
            SelectedSpeedMeter.Value = SpeedMeters.Value.FirstOrDefault(s => s.MeterOptions.Name == DefaultSpeedMeterName);

            //加速度計の既定値をコンボボックスに入れる。
            Accelerometers.Value.Add(
                new AccelerometerModel(_filePathHelper.GetAccelerometerFolderPath("Default"),
                new AccelerometerOptions()
                {
                    Name = DefaultAccelerometerName,
                    Diameter = 0.05f,
                    PointCircleColor = new(230, 0, 18),
                    TrajectoryCircleColor = new(230, 76, 18),
                    TrajectoryCircleEndColor = new(246, 171, 0),
                    TrajectoryMinDiameter = 0.02f,
                    TrajectoryDiameter = 0.045f,
                    MaxValue = 2.0f
                }));
            Accelerometers.Value.Add(
                new AccelerometerModel(_filePathHelper.GetAccelerometerFolderPath("Default"),
                new AccelerometerOptions()
                {
                    Name = "Default(4G)",
                    Diameter = 0.05f,
                    PointCircleColor = new(230, 0, 18),
                    TrajectoryCircleColor = new(230, 76, 18),
                    TrajectoryCircleEndColor = new(246, 171, 0),
                    TrajectoryMinDiameter = 0.02f,
                    TrajectoryDiameter = 0.045f,
                    MaxValue = 4f
                }));
            SelectedAccelerometer.Value = Accelerometers.Value[0];

            // Hands a snapshot of the current layout to the save dialog; the dialog result is not
            // read afterwards.
            SaveCommand.Subscribe(() =>
            {
                IDialogResult? result = null;
                DialogParameters parameters = new DialogParameters {
                    { "HudPersistentContainer", LayoutShared.GetPersistentContainer() }
                };
                _dialogService.ShowDialog("MovieLayoutSaveDialog", parameters,
                    args => { result = args; });
            }).AddTo(Disposable);

            // Prism's ShowDialog is modal, so the callback has set result by the time the check
            // below runs. On OK, the container returned by the dialog replaces all current HUD
            // items.
            LoadCommand.Subscribe(() =>
            {
                IDialogResult? result = null;
                DialogParameters parameters = new DialogParameters {
                };
                _dialogService.ShowDialog("MovieLayoutLoadDialog", parameters,
                    args => { result = args; });

                if (result?.Result == ButtonResult.OK) {
                    var persistentContainer = result.Parameters.GetValue<HudPersistentContainer>("HudPersistentContainer");
                    LoadFromContainer(persistentContainer);
                }
            });

            // Both observers rebuild LayoutShared.HudLayouts from the whole collection instead of
            // applying the single change. After each add or remove, the shared list therefore
            // holds the same layouts in the same order as HudLayouts.
            HudLayouts.ObserveAddChangedItems().Subscribe(_ =>
            {
                LayoutShared.HudLayouts.Clear();
                LayoutShared.HudLayouts.AddRange(HudLayouts.Select(x => x.HudLayout.Value).ToList());
            }).AddTo(Disposable);
            HudLayouts.ObserveRemoveChangedItems().Subscribe(_ =>
            {
                LayoutShared.HudLayouts.Clear();
                LayoutShared.HudLayouts.AddRange(HudLayouts.Select(x => x.HudLayout.Value).ToList());
            }).AddTo(Disposable);

            // When the user picks another meter, the existing speed meter item is injected again
            // so that its options, folder, thumbnail and original size follow the selection. The
            // subscription also fires once on subscribe, while no items exist yet.
            SelectedSpeedMeter.Subscribe(meter =>
            {
                if (meter == null) {
                    return;
                }
                // SpeedMeeter ならデータを合助用で差し替える
                var source = HudLayouts.FirstOrDefault(x => x.Category.Value == HudCategory.SpeedMeter);
                if (source != null && source.HudLayout.Value is SpeedMeterHudLayout) {
                    InjectHudEnvironmentArguments(source);
                }
            });

            // Same rule for the accelerometer item.
            SelectedAccelerometer.Subscribe(meter =>
            {
                if (meter == null) {
                    return;
                }
                // Accelerometer ならデータを合助用で差し替える
                var source = HudLayouts.FirstOrDefault(x => x.Category.Value == HudCategory.Accelerometer);
                if (source != null && source.HudLayout.Value is AccelerometerHudLayout) {
                    InjectHudEnvironmentArguments(source);
                }
            });

            // Runs UpdateTitleImage on every path change, including once on subscribe.
            TitleImagePath.Subscribe((x) => UpdateTitleImage());
            // Clear is enabled only while a path is set; the initial value false matches the empty
            // starting path.
            TitleImageClearCommand = new ReactiveCommand(TitleImagePath.Select(x => !string.IsNullOrEmpty(x)), false);
            TitleImageClearCommand.AddTo(Disposable);
            TitleImageClearCommand.Subscribe((_) =>
            {
                TitleImagePath.Value = string.Empty;
            });
            // Throttle waits until 400 ms pass with no new value before rendering. For example,
            // five quick keystrokes produce a single render after the pause. Throttle delivers on
            // Rx's default scheduler, not on the thread that set TitleText.
            TitleText.Throttle(TimeSpan.FromMilliseconds(400)).Subscribe(_ => { UpdateTitleText(); });

            // Empty paths are ignored, so an existing map image is kept; a new path becomes the
            // CourseMap item's image.
            MapThumbnailPath.Subscribe((x) =>
            {
                if (string.IsNullOrEmpty(x)) {
                    return;
                }
                var source = HudLayouts.FirstOrDefault(x => x.Category.Value == HudCategory.CourseMap);
                if (source != null) {
                    source.ImageUri.Value = new Uri(x, UriKind.Absolute);
                }
            });

            // Sends both video paths and start times to the timing dialog. Thumbnails are
            // regenerated only when at least one returned start time differs, because the
            // thumbnails are taken at those times.
            TimingAdjustmentCommand.Subscribe(_ =>
            {
                IDialogResult? result = null;
                DialogParameters parameters = [];
                parameters.Add("MainVideoPath", LayoutShared.MainVideoPath);
                parameters.Add("SubVideoPath", LayoutShared.SubVideoPath);
                parameters.Add("MainVideoStartTime", LayoutShared.MainVideoStartTime);
                parameters.Add("SubVideoStartTime", LayoutShared.SubVideoStartTime);
                _dialogService.ShowDialog("MovieTimingDialog", parameters,
                    args => { result = args; });
                if (result?.Result == ButtonResult.OK) {
                    var newStartMainTime = result.Parameters.GetValue<System.TimeSpan>("MainVideoStartTime");
                    var newStartSubTime = result.Parameters.GetValue<System.TimeSpan>("SubVideoStartTime");
                    if (newStartMainTime != LayoutShared.MainVideoStartTime || newStartSubTime != LayoutShared.SubVideoStartTime) {
                        LayoutShared.MainVideoStartTime = newStartMainTime;
                        LayoutShared.SubVideoStartTime = newStartSubTime;
                        GenerateVideoThumbnails();
                    }
                }
            });

            // Toggles the reverse flag on the shared model, then rebuilds the thumbnails and the
            // PiP images.
            ReverseMainVideoCommand.Subscribe(_ =>
            {
                LayoutShared.IsReverseMainVideo = !LayoutShared.IsReverseMainVideo;
                GenerateVideoThumbnails();
            });

            // Orientation changes published through the event aggregator retitle the editor with
            // the matching attribute.
            eventAggregator.GetEvent<StackDirectionChangedEvent>().Subscribe(UpdateFromStackDirection);
        }

        #region "void"

        /// <summary>
        /// Keeps at most one item per category. Switching on adds a default item only if the
        /// category is absent, and switching off removes the first item of that category.
        /// LoadFromContainer relies on this: it adds each item before setting its flag, so the flag
        /// finds the category present and adds nothing.
        /// </summary>
        public void SwitchHudLayout(bool newValue, HudCategory category)
        {
            if (newValue) {
                if (HudLayouts.All(x => x.Category.Value != category)) {
                    var item = GenerateDefaultHudViewModel(category);
                    HudLayouts.Add(item);
                }
            } else {
                var item = HudLayouts.FirstOrDefault(x => x.Category.Value == category);
                if (item != null) {
                    HudLayouts.Remove(item);
                }
            }
        }

        /// <summary>
        /// Scales the category's native size down to half of the parent, then builds the layout
        /// subtype that the category needs. Height is tested first and only one branch applies. In
        /// a 1920x1080 parent, CourseMap 1280x1306 becomes 540 high and (int)(540*1280/1306)=529
        /// wide. SectorTime 1280x404 becomes 960 wide and 303 high. LapTime 1280x575 becomes
        /// 1202x540, because the width check is skipped. Trip 573x48 stays unchanged.
        /// </summary>
        private CommonHudLayout GenerateDefaultHudLayout(Size parentSize, HudCategory category)
        {
            int originalWidth, originalHeight;
            // Every category stretches to fit unless changed below: CourseMap keeps its
            // proportions, and SpeedGraph stretches horizontally only.
            HudAspectRatio ratio = HudAspectRatio.StretchToFit;
            switch (category) {
                case HudCategory.CourseMap:
                    originalWidth = 1280;
                    originalHeight = 1306;
                    ratio = HudAspectRatio.Proportional;
                    break;
                case HudCategory.SectorTime:
                    originalWidth = 1280;
                    originalHeight = 404;
                    break;
                case HudCategory.SpeedMeter:
                    originalWidth = 606;
                    originalHeight = 606;
                    break;
                case HudCategory.Accelerometer:
                    originalWidth = 1280;
                    originalHeight = 1280;
                    break;
                case HudCategory.CornerSpeed:
                    originalWidth = 1280;
                    originalHeight = 460;
                    break;
                case HudCategory.LapTime:
                    originalWidth = 1280;
                    originalHeight = 575;
                    break;
                case HudCategory.Trip:
                    originalWidth = 573;
                    originalHeight = 48;
                    break;
                case HudCategory.SpeedGraph:
                    originalWidth = 1280;
                    originalHeight = 201;
                    ratio = HudAspectRatio.StretchXOnly;
                    break;
                case HudCategory.PiP:
                    originalWidth = 1202;
                    originalHeight = 677;
                    break;
                case HudCategory.MirrorPiP:
                    originalWidth = 1202;
                    originalHeight = 677;
                    break;
                case HudCategory.TitleImage:
                    originalWidth = 320;
                    originalHeight = 180;
                    break;
                case HudCategory.TitleText:
                    originalWidth = 320;
                    originalHeight = 180;
                    break;
                default:
                    originalWidth = 320;
                    originalHeight = 180;
                    break;
            }
            int width = originalWidth;
            int height = originalHeight;
            if (height >= parentSize.Height / 2.0) {
                height = (int)parentSize.Height / 2;
                width = (int)(height * ((double)originalWidth / (double)originalHeight));
            } else if (width >= parentSize.Width / 2.0) {
                width = (int)parentSize.Width / 2;
                height = (int)(width * ((double)originalHeight / (double)originalWidth));
            }
            switch (category) {
                case HudCategory.SpeedMeter:
                    // The meter layout needs the selected options and folder, so it throws instead
                    // of building a meter without them.
                    if (SelectedSpeedMeter.Value == null) {
                        throw new Exception("SelectedSpeedMeter is null!");
                    }
                    return new SpeedMeterHudLayout((int)parentSize.Width, (int)parentSize.Height, 50, 50, width, height, SelectedSpeedMeter.Value.MeterOptions, SelectedSpeedMeter.Value.MeterDirectory) {
                        OriginalHeight = originalHeight,
                        OriginalWidth = originalWidth,
                        Category = category,
                        StretchAspectRatio = ratio,
                    };
                case HudCategory.Accelerometer:
                    if (SelectedAccelerometer.Value == null) {
                        throw new Exception("SelectedAccelerometer is null!");
                    }
                    return new AccelerometerHudLayout((int)parentSize.Width, (int)parentSize.Height, 50, 50, width, height, SelectedAccelerometer.Value.MeterOptions, SelectedAccelerometer.Value.MeterDirectory) {
                        OriginalHeight = originalHeight,
                        OriginalWidth = originalWidth,
                        Category = category,
                        StretchAspectRatio = ratio,
                    };
                case HudCategory.TitleImage:
                    return new OverlayHudLayout((int)parentSize.Width, (int)parentSize.Height, 50, 50, width, height) {
                        OriginalHeight = originalHeight,
                        OriginalWidth = originalWidth,
                        Category = category,
                        StretchAspectRatio = ratio,
                        StartTime = TimeSpan.Zero,
                        VideoSeekTime = TimeSpan.Zero,
                        Length = TimeSpan.Zero
                    };
                // Carries the current title text so the layout holds it before UpdateTitleText
                // renders the image.
                case HudCategory.TitleText:
                    return new TextHudLayout((int)parentSize.Width, (int)parentSize.Height, 50, 50, width, height) {
                        OriginalHeight = originalHeight,
                        OriginalWidth = originalWidth,
                        Category = category,
                        StretchAspectRatio = ratio,
                        StartTime = TimeSpan.Zero,
                        VideoSeekTime = TimeSpan.Zero,
                        Length = TimeSpan.Zero,
                        Text = TitleText.Value,
                    };
                // PiP and mirrored PiP share one layout shape. VideoSeekTime starts at the sub
                // video start time stored in LayoutShared.
                case HudCategory.PiP:
                case HudCategory.MirrorPiP:
                    return new OverlayHudLayout((int)parentSize.Width, (int)parentSize.Height, 16, 9, width, height) {
                        OriginalHeight = originalHeight,
                        OriginalWidth = originalWidth,
                        Category = category,
                        StretchAspectRatio = ratio,
                        StartTime = TimeSpan.Zero,
                        VideoSeekTime = LayoutShared.SubVideoStartTime,
                        Length = TimeSpan.Zero,
                    };
                default:
                    return new CommonHudLayout((int)parentSize.Width, (int)parentSize.Height, 50, 50, width, height) {
                        OriginalHeight = originalHeight,
                        OriginalWidth = originalWidth,
                        Category = category,
                        StretchAspectRatio = ratio,
                    };
            }
        }

        /// <summary>
        /// Every new item uses a fixed 1920x1080 parent, the same size LoadFromContainer uses for
        /// restored items. Each item is injected at once so it shows a preview from the start.
        /// </summary>
        private HudLayoutItemViewModel GenerateDefaultHudViewModel(HudCategory category)
        {
            Size parentSize = new Size(1920, 1080);
            var hud = new HudLayoutItemViewModel(parentSize, GenerateDefaultHudLayout(parentSize, category));
            InjectHudEnvironmentArguments(hud);
            return hud;
        }

        /// <summary>
        /// Fills an item's preview image, asset folder and original size from the editor's current
        /// state for its category. When isInjectToState is true, as it is while restoring saved
        /// layouts, the meter flow runs the other way: the saved meter name first drives the
        /// selection.
        /// </summary>
        private void InjectHudEnvironmentArguments(HudLayoutItemViewModel model, bool isInjectToState = false)
        {
            var category = model.Category.Value;
            switch (category) {
                // The course map keeps its current image when no map thumbnail exists yet, and is
                // always pinned to the top left.
                case HudCategory.CourseMap:
                    if (!string.IsNullOrEmpty(MapThumbnailPath.Value)) {
                        model.ImageUri.Value = new Uri(MapThumbnailPath.Value, UriKind.Absolute);
                    }
                    model.VerticalPosition.Value = VerticalAlignment.Top;
                    model.HorizontalPosition.Value = HorizontalAlignment.Left;
                    break;
                // Sector time and trip previews use thumbnail.png inside their Default folders,
                // while corner speed and lap time use placeholder images; each of these records
                // its Default folder in SpecificPath. SpeedGraph gets only a placeholder and no
                // path.
                case HudCategory.SectorTime:
                    model.ImageUri.Value = _filePathHelper.ToAbsoluteUri(_filePathHelper.GetSectorFolderPath("Default/thumbnail.png"));
                    model.HudLayout.Value.SpecificPath = _filePathHelper.GetSectorFolderPath("Default");
                    break;
                case HudCategory.SpeedMeter:
                    if (SelectedSpeedMeter.Value == null) {
                        break;
                    }
                    if (model.HudLayout.Value is SpeedMeterHudLayout speedMeterHud) {
                        // When restoring, a saved meter that differs from the selection is
                        // selected by name, falling back to the one named Default; First throws if
                        // that one is also missing. Setting SelectedSpeedMeter triggers its
                        // subscription, which injects the first speed meter item in HudLayouts
                        // before the lines below run.
                        if (isInjectToState && speedMeterHud.MeterOptions != null && speedMeterHud.MeterOptions.Name != SelectedSpeedMeter.Value.Name) {
                            var item = SpeedMeters.Value.FirstOrDefault(x => x.Name == speedMeterHud.MeterOptions.Name) ?? SpeedMeters.Value.First(x => x.Name == DefaultSpeedMeterName);
                            SelectedSpeedMeter.Value = item;
                        }
                        // The item always ends up with the selected meter's options, folder and
                        // thumbnail, and its original size is reapplied to the view model.
                        speedMeterHud.MeterOptions = SelectedSpeedMeter.Value.MeterOptions;
                        speedMeterHud.MeterDirectory = SelectedSpeedMeter.Value.MeterDirectory;
                        model.ImageUri.Value = new Uri(SelectedSpeedMeter.Value.ThumbnailImagePath, UriKind.Absolute);
                        model.ChangeHudOriginalSize(speedMeterHud.OriginalWidth, speedMeterHud.OriginalHeight);
                    }
                    break;
                case HudCategory.Accelerometer:
                    if (SelectedAccelerometer.Value == null) {
                        break;
                    }
                    if (model.HudLayout.Value is AccelerometerHudLayout accelerometerHud) {
                        // Same restore rule as the speed meter, falling back to the preset named
                        // Default(2G).
                        if (isInjectToState && accelerometerHud.MeterOptions != null && accelerometerHud.MeterOptions.Name != SelectedAccelerometer.Value.Name) {
                            var item = Accelerometers.Value.FirstOrDefault(x => x.Name == accelerometerHud.MeterOptions.Name) ?? Accelerometers.Value.First(x => x.Name == DefaultAccelerometerName);
                            SelectedAccelerometer.Value = item;
                        }
                        accelerometerHud.MeterOptions = SelectedAccelerometer.Value.MeterOptions;
                        accelerometerHud.MeterDirectory = SelectedAccelerometer.Value.MeterDirectory;
                        model.ImageUri.Value = new Uri(SelectedAccelerometer.Value.ThumbnailImagePath, UriKind.Absolute);
                        model.ChangeHudOriginalSize(accelerometerHud.OriginalWidth, accelerometerHud.OriginalHeight);
                    }
                    break;
                case HudCategory.CornerSpeed:
                    model.ImageUri.Value = _filePathHelper.GetPlaceHolderUri("corner.png");
                    model.HudLayout.Value.SpecificPath = _filePathHelper.GetCornerSpeedFolderPath("Default");
                    break;
                case HudCategory.LapTime:
                    model.ImageUri.Value = _filePathHelper.GetPlaceHolderUri("lap.png");
                    model.HudLayout.Value.SpecificPath = _filePathHelper.GetLapIndicatorFolderPath("Default");
                    break;
                case HudCategory.Trip:
                    model.ImageUri.Value = _filePathHelper.ToAbsoluteUri(_filePathHelper.GetTripFolderPath("Default/thumbnail.png"));
                    model.HudLayout.Value.SpecificPath = _filePathHelper.GetTripFolderPath("Default");
                    break;
                case HudCategory.SpeedGraph:
                    model.ImageUri.Value = _filePathHelper.GetPlaceHolderUri("graph.png");
                    break;
                case HudCategory.PiP:
                case HudCategory.MirrorPiP:
                    // Refreshes the seek time from the shared model, so a changed sub video start
                    // time reaches existing PiP items. The mirrored item shows the flipped
                    // thumbnail.
                    if (model.HudLayout.Value is OverlayHudLayout o) {
                        o.VideoSeekTime = LayoutShared.SubVideoStartTime;
                    }
                    model.ImageUri.Value = new Uri((model.Category.Value == HudCategory.PiP) ? PiPThumbnailPath.Value : PiPMirrorThumbnailPath.Value, UriKind.Absolute);
                    model.HudLayout.Value.SpecificPath = LayoutShared.SubVideoPath;
                    break;
                // A blank path or a file that no longer exists falls back to the no-image
                // placeholder and clears SpecificPath. In both branches the original size follows
                // the image that is displayed.
                case HudCategory.TitleImage: {
                        if (string.IsNullOrWhiteSpace(TitleImagePath.Value) || !File.Exists(TitleImagePath.Value)) {
                            var imageSize = _mediaFileHelper.GetImageSize(noImageUri);
                            model.ImageUri.Value = noImageUri;
                            model.HudLayout.Value.SpecificPath = string.Empty;
                            model.ChangeHudOriginalSize(imageSize.Width, imageSize.Height);
                        } else {
                            var imageSize = _mediaFileHelper.GetImageSize(TitleImagePath.Value);
                            model.ImageUri.Value = new Uri(TitleImagePath.Value, UriKind.Absolute);
                            model.HudLayout.Value.SpecificPath = TitleImagePath.Value;
                            model.ChangeHudOriginalSize(imageSize.Width, imageSize.Height);
                        }
                        break;
                    }
                // Title text rendering is shared with the throttled text updates.
                case HudCategory.TitleText:
                    UpdateTitleText(model);
                    break;
            }
        }
        #endregion

        #region "INavigationAware"

        /// <summary>
        /// Returning false makes Prism create a new instance for each navigation instead of reusing
        /// this one.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return false;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        /// <summary>
        /// Parameters are applied in a fixed order. The attribute strings must be set before
        /// UpdateFromStackDirection builds the title from them, and LayoutShared must be replaced
        /// before thumbnails and layouts are generated from it.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            var parameters = navigationContext.Parameters;

            if (parameters == null) {
                return;
            }

            // Replaced a few steps later by UpdateFromStackDirection, which appends the
            // orientation attribute to BaseTitle.
            Title.Value = parameters.GetValue<string>("Title");
            BaseTitle = parameters.GetValue<string>("Title");
            HorizontalAttribute = parameters.GetValue<string>("HorizontalAttribute");
            VerticalAttribute = parameters.GetValue<string>("VerticalAttribute");
            UpdateFromStackDirection(parameters.GetValue<Orientation>("Orientation"));
            LayoutShared = parameters.GetValue<MovieLayoutSharedModel>("MovieLayoutSharedModel");

            // The map thumbnail comes from a course package with at least one coordinate,
            // otherwise from the rows. When neither exists, MapThumbnailPath keeps its previous
            // value.
            var mapRenderer = new CourseBitmapRendererSkia();
            var thumbnailFilePath = TemporaryFileHelper.GetTemporaryFilePath(commonTempFolder, ".png");
            if (LayoutShared.CoursePackage != null && LayoutShared.CoursePackage.Coordinates.Count >= 1) {
                mapRenderer.GenerateMapImage(LayoutShared.CoursePackage, 500, -1, CourseMapDisplayOptions.Simple, thumbnailFilePath);
                MapThumbnailPath.Value = thumbnailFilePath;
            } else if (LayoutShared.Rows != null) {
                mapRenderer.GenerateMapImage(LayoutShared.Rows, 500, -1, CourseMapDisplayOptions.Simple, thumbnailFilePath);
                MapThumbnailPath.Value = thumbnailFilePath;
            }

            // Thumbnails are built before layouts are restored so that PiP items can take their
            // image paths; LoadFromContainer regenerates them again at its end.
            GenerateVideoThumbnails();

            // Read before the container is loaded, because LoadFromContainer uses this value to
            // drop saved speed graphs.
            IsEnableSpeedGraph.Value = parameters.GetValue<bool>("IsEnableSpeedGraph");

            var layouts = parameters.GetValue<HudPersistentContainer>("HudPersistentContainer");
            if (layouts != null) {
                LoadFromContainer(layouts);
            }

            IsEnableCopyToLayout.Value = parameters.GetValue<bool>("IsEnableCopyToLayout");
            if (IsEnableCopyToLayout.Value) {
                // Wires the caller's action only when copying is enabled.
                CopyToAnotherLayoutCommand.Subscribe(parameters.GetValue<Action<object>>("CopyToAnotherLayoutCommand"));
            }

            // Lets the caller push a container into this editor later; the subscription ends when
            // the view model is disposed.
            LayoutShared.RequestLoadPersistentContainer.Subscribe(x =>
            {
                LoadFromContainer(x);
            }).AddTo(Disposable);
        }
        #endregion

        #region "Generate Thumbnails"

        /// <summary>
        /// Rebuilds the main, PiP and mirrored PiP thumbnails from the shared model's paths and
        /// start times, using the no-image placeholder when a path is empty. It then injects any
        /// PiP items again so they show the new images.
        /// </summary>
        private void GenerateVideoThumbnails()
        {
            if (string.IsNullOrEmpty(LayoutShared.MainVideoPath)) {
                // LocalPath leaves out any fragment that the Uri parsed from the path, so the
                // unescaped fragment is appended to restore the full file path.
                MainThumbnailPath.Value = noImageUri.LocalPath + Uri.UnescapeDataString(noImageUri.Fragment);
            } else {
                MainThumbnailPath.Value = GenerateThumbnail(LayoutShared.MainVideoPath, LayoutShared.MainVideoStartTime);
            }

            if (string.IsNullOrEmpty(LayoutShared.SubVideoPath)) {
                PiPThumbnailPath.Value = noImageUri.LocalPath + Uri.UnescapeDataString(noImageUri.Fragment);
            } else {
                PiPThumbnailPath.Value = GenerateThumbnail(LayoutShared.SubVideoPath, LayoutShared.SubVideoStartTime);
            }

            // The mirror is always written to a new temporary JPEG. If the PiP thumbnail file or
            // its folder is missing, the placeholder is mirrored instead; other exceptions
            // propagate.
            var mirrorFile = TemporaryFileHelper.GetTemporaryFilePath(commonTempFolder, ".jpg");
            try {
                _mediaFileHelper.GenerateMirrorImage(PiPThumbnailPath.Value, mirrorFile);
            } catch (Exception ex) when (ex is FileNotFoundException || ex is DirectoryNotFoundException) {
                _mediaFileHelper.GenerateMirrorImage(noImageUri.LocalPath + Uri.UnescapeDataString(noImageUri.Fragment), mirrorFile);
            }
            PiPMirrorThumbnailPath.Value = mirrorFile;

            UpdatePiPImage();
        }

        /// <summary>
        /// Takes the first file from the open-file dialog; a null or empty response leaves the path
        /// unchanged.
        /// </summary>
        public void OpenTitleImage(Livet.Messaging.IO.OpeningFileSelectionMessage message)
        {
            if (message.Response != null && message.Response.Length >= 1) {
                TitleImagePath.Value = message.Response[0];
            }
        }

        /// <summary>
        /// Points the TitleImage item, if one exists, at the chosen file or at the placeholder. It
        /// always records the path on the shared model, so the model keeps the path even when no
        /// TitleImage item exists.
        /// </summary>
        private void UpdateTitleImage()
        {
            var source = HudLayouts.FirstOrDefault(x => x.Category.Value == HudCategory.TitleImage);
            if (source != null) {
                if (string.IsNullOrWhiteSpace(TitleImagePath.Value) || !File.Exists(TitleImagePath.Value)) {
                    var imageSize = _mediaFileHelper.GetImageSize(noImageUri);
                    source.ImageUri.Value = noImageUri;
                    source.HudLayout.Value.SpecificPath = string.Empty;
                    source.ChangeHudOriginalSize(imageSize.Width, imageSize.Height);
                } else {
                    var imageSize = _mediaFileHelper.GetImageSize(TitleImagePath.Value);
                    source.ImageUri.Value = new Uri(TitleImagePath.Value, UriKind.Absolute);
                    source.HudLayout.Value.SpecificPath = TitleImagePath.Value;
                    source.ChangeHudOriginalSize(imageSize.Width, imageSize.Height);
                }
            }

            LayoutShared.TitleImagePath = TitleImagePath.Value;
        }

        private void UpdateTitleText()
        {
            var source = HudLayouts.FirstOrDefault(x => x.Category.Value == HudCategory.TitleText);
            UpdateTitleText(source);
        }

        /// <summary>
        /// Renders non-blank text into a new temporary PNG and shows it, or shows the no-text
        /// placeholder for blank text. The item's TextHudLayout also gets the text. A null item
        /// still updates LayoutShared.TitleText.
        /// </summary>
        private void UpdateTitleText(HudLayoutItemViewModel? hud)
        {
            if (hud != null) {
                var fontname = TextRenderHelperSkia.GetSystemDefaultFontName();
                if (string.IsNullOrWhiteSpace(TitleText.Value)) {
                    hud.ImageUri.Value = noTextUri;
                    TitleTextImagePath.Value = string.Empty;
                } else {
                    var outputFilePath = TemporaryFileHelper.GetTemporaryFilePath(commonTempFolder, "png");
                    TextRenderHelperSkia.RenderText(TitleText.Value, fontname, 500, outputFilePath);
                    hud.ImageUri.Value = new Uri(outputFilePath, UriKind.Absolute);
                    TitleTextImagePath.Value = outputFilePath;
                }
                // The original size is read from whichever image is shown, the placeholder or the
                // rendered text.
                var imageSize = _mediaFileHelper.GetImageSize(hud.ImageUri.Value);
                hud.ChangeHudOriginalSize(imageSize.Width, imageSize.Height);

                if (hud.HudLayout.Value is TextHudLayout textHudLayout) {
                    textHudLayout.Text = TitleText.Value;
                }
            }

            LayoutShared.TitleText = TitleText.Value;
        }

        /// <summary>
        /// Injects the PiP and mirrored PiP items again so their images and seek times follow the
        /// latest thumbnails; items that are absent are skipped.
        /// </summary>
        private void UpdatePiPImage()
        {
            var source = HudLayouts.FirstOrDefault(x => x.Category.Value == HudCategory.PiP);
            if (source != null) {
                InjectHudEnvironmentArguments(source);
            }
            var mirrorSource = HudLayouts.FirstOrDefault(x => x.Category.Value == HudCategory.MirrorPiP);
            if (mirrorSource != null) {
                InjectHudEnvironmentArguments(mirrorSource);
            }
        }

        /// <summary>
        /// Writes a frame at the given time to a new temporary JPEG. If no file exists afterwards,
        /// the path of the broken-image placeholder is returned, so callers always receive an image
        /// path.
        /// </summary>
        private string GenerateThumbnail(string movie, TimeSpan time)
        {
            var outputFilePath = TemporaryFileHelper.GetTemporaryFilePath(commonTempFolder, ".jpg");
            _mediaFileHelper.GenerateVideoThumbnail(movie, outputFilePath, time);
            if (File.Exists(outputFilePath)) {
                return outputFilePath;
            } else {
                return Uri.UnescapeDataString(brokenImageUri.AbsolutePath);
            }
        }

        /// <summary>
        /// Stores the chosen file on the shared model, probes it, and always regenerates the
        /// thumbnails afterwards. A negative duration counts as a probe failure and is reported as
        /// an error. Otherwise a duration that differs from the main video by one second or more
        /// raises a warning: 121.6 s against 120.4 s differs by 1.2 s and warns, while 120.9 s does
        /// not.
        /// </summary>
        public void OpenSubVideo(Livet.Messaging.IO.OpeningFileSelectionMessage message)
        {
            if (message.Response != null && message.Response.Length >= 1) {
                LayoutShared.Video2Path = message.Response[0];
                var result = _mediaProbeHelper.Analyze(LayoutShared.Video2Path);
                if (result.Duration.TotalSeconds >= 0) {
                    if (Math.Abs((result.Duration - LayoutShared.Video1Duration).TotalSeconds) >= 1) {
                        MessageBoxMessenger.Raise(new Livet.Messaging.InformationMessage(
                            Resources.PiP_is_incorrectly_displayed_as_the_main_video_duration_are_different__To_synchronize_the_both_videos__please_use_the__Adjust_start_line__,
                            Resources.LoadPiP,
                            MessageBoxImage.Warning,
                            "ErrorMessage"));
                    }
                } else {
                    MessageBoxMessenger.Raise(new Livet.Messaging.InformationMessage(
                        Resources.Failed_to_get_metadata_for_the_selected_file_ + " " +
                        Resources.This_file_may_not_be_available_,
                        Resources.LoadPiP,
                        MessageBoxImage.Error,
                        "ErrorMessage"));
                }
                GenerateVideoThumbnails();
            }
        }
        #endregion

        #region "save / load movie"

        /// <summary>
        /// Replaces the editor state with a saved container. Items are cleared and every flag is
        /// reset; then each saved layout is wrapped, added and injected before its flag is set, so
        /// the flag subscription finds the category present and adds no default. Because turning on
        /// PiP switches MirrorPiP off, a container holding both keeps only whichever comes later.
        /// </summary>
        private void LoadFromContainer(HudPersistentContainer persistentContainer)
        {
            LayoutShared.IsReverseMainVideo = persistentContainer.IsReverseMainVideo;
            HudLayouts.Clear();
            // The collection is already empty, so these resets remove nothing. They make
            // categories missing from the container show as off, and they make the later true
            // assignments register as changes.
            HasCourseMap.Value = HasSectorTime.Value = HasSpeedMeter.Value = HasAccelerometer.Value = HasCornerSpeed.Value = HasLapTime.Value = false;
            HasTrip.Value = HasSpeedGraph.Value = HasPiP.Value = HasMirrorPiP.Value = HasTitleImage.Value = HasTitleText.Value = false;
            foreach (var x in persistentContainer.HudLayouts) {
                // Saved speed graphs are dropped while speed graphs are disabled, and
                // HasSpeedGraph then stays false.
                if (x.Category == HudCategory.SpeedGraph && !IsEnableSpeedGraph.Value) {
                    continue;
                }
                // Restored items use the same fixed 1920x1080 parent as new items.
                var item = new HudLayoutItemViewModel(new Size(1920, 1080), x);
                HudLayouts.Add(item);
                InjectHudEnvironmentArguments(item, true);

                switch (x.Category) {
                    case HudCategory.CourseMap:
                        HasCourseMap.Value = true;
                        break;
                    case HudCategory.SectorTime:
                        HasSectorTime.Value = true;
                        break;
                    case HudCategory.SpeedMeter:
                        HasSpeedMeter.Value = true;
                        break;
                    case HudCategory.Accelerometer:
                        HasAccelerometer.Value = true;
                        break;
                    case HudCategory.CornerSpeed:
                        HasCornerSpeed.Value = true;
                        break;
                    case HudCategory.LapTime:
                        HasLapTime.Value = true;
                        break;
                    case HudCategory.Trip:
                        HasTrip.Value = true;
                        break;
                    case HudCategory.SpeedGraph:
                        HasSpeedGraph.Value = true;
                        break;
                    case HudCategory.PiP:
                        HasPiP.Value = true;
                        break;
                    case HudCategory.MirrorPiP:
                        HasMirrorPiP.Value = true;
                        break;
                    case HudCategory.TitleImage:
                        HasTitleImage.Value = true;
                        break;
                    case HudCategory.TitleText:
                        HasTitleText.Value = true;
                        break;
                }
            }

            // Title values are restored after the items, so their subscriptions update the
            // restored TitleImage item. The title text renders only after the throttle delay.
            TitleImagePath.Value = persistentContainer.TitleImagePath;
            TitleText.Value = persistentContainer.TitleText;

            GenerateVideoThumbnails();
        }
        #endregion

        #region "StackPanel"

        /// <summary>
        /// Builds the title as BaseTitle followed by the vertical or horizontal attribute in
        /// parentheses; for example, Video with attribute X gives Video(X).
        /// </summary>
        private void UpdateFromStackDirection(Orientation orientation)
        {
            var attribute = orientation == Orientation.Vertical ? VerticalAttribute : HorizontalAttribute;
            Title.Value = BaseTitle + "(" + attribute + ")";
        }
        #endregion

        #region "IDisposable"

        private bool disposedValue;

        /// <summary>
        /// Guarded by disposedValue, so repeated calls dispose the subscriptions only once.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue) {
                if (disposing) {
                    Disposable.Dispose();
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
