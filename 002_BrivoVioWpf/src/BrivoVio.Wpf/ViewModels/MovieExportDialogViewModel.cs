/*
 * Runs the export dialog for a video with GPS-driven HUD overlays, and a second video can be
 * stacked beside or below the first. OnDialogOpened reads the shared container that the caller
 * passes in. It then fills the start-sector choices, probes the main video, loads the saved left
 * and right layouts and opens one or two layout editors in a private region manager. Both editors
 * share Editor1Layout and Editor2Layout with this view model, and a non-null Editor2Layout.Rows is
 * the sign everywhere that the second video is active. PreviewCommand and Export build the same
 * kind of mixer options and open the exporting dialog, one as a preview and one as a real export.
 * OnDialogClosed writes the layouts, video offsets and dialog settings back.
 */
using Livet.Messaging;
using Livet.Messaging.IO;
using BrivoVio.Library.Common;
using BrivoVio.Library.Movie;
using BrivoVio.Library.Movie.FFmpeg;
using BrivoVio.Library.Movie.Hud;
using BrivoVio.Library.Movie.Mixer;
using BrivoVio.Library.Record;
using BrivoVio.Wpf.Helper;
using BrivoVio.Wpf.Message;
using BrivoVio.Wpf.Model;
using BrivoVio.Wpf.Properties;
using Prism.Common;
using Prism.Dialogs;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Navigation.Regions;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Controls;

namespace BrivoVio.Wpf.ViewModels
{
    public class MovieExportDialogViewModel : BindableBase, IDialogAware, IDisposable
    {
        /// <summary>
        /// Used to open the modal exporting dialog for both preview and export.
        /// </summary>
        private readonly IDialogService _dialogService;
        /// <summary>
        /// Loads and saves the left and right layout presets and deep-copies layouts for Copy1To2.
        /// </summary>
        private readonly LayoutConfigHelper _layoutConfigHelper;
        private readonly ConfigService _configService;
        /// <summary>
        /// Asked only in the constructor to fill the three QSV flags.
        /// </summary>
        private readonly HardwareTestHelper _hardwareTestHelper;
        private readonly MediaProbeHelper _mediaProbeHelper;
        /// <summary>
        /// Carries StackDirectionChangedEvent whenever the stack direction selection changes.
        /// </summary>
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Guards Dispose(bool) so the CompositeDisposable is released at most once.
        /// </summary>
        private bool disposedValue;
        /// <summary>
        /// Reads the config through the service on every access, so after MovieConfig.SaveToConfig
        /// the values read here include the dialog's edits.
        /// </summary>
        private Config Config => _configService.Config;

        /// <summary>
        /// Dialog caption, taken from the localized resources.
        /// </summary>
        public string Title => Resources.ExportVideo;
        /// <summary>
        /// Required by Prism's IDialogAware.
        /// </summary>
        public DialogCloseListener RequestClose { get; }

        /// <summary>
        /// 動画エディタVMのネストを回避するためのRegionManager: #60 #62
        /// </summary>
        public IRegionManager EditorRegionManager { get; }

        /// <summary>
        /// Builds a low-resolution 15 fps preview of the current layout and shows it in the
        /// exporting dialog.
        /// </summary>
        public ReactiveCommand PreviewCommand { get; set; }
        /// <summary>
        /// Built once in the constructor: four openh264 profiles, with four QSV profiles placed in
        /// front of them when QSV is enabled.
        /// </summary>
        public ReactivePropertySlim<List<EncodeProfile>> EncodeProfiles { get; set; }
        /// <summary>
        /// Starts at the first entry of EncodeProfiles, which is the first QSV profile whenever QSV
        /// is enabled.
        /// </summary>
        public ReactivePropertySlim<EncodeProfile> SelectedProfile { get; set; }
        /// <summary>
        /// Set to 0 or 1 in OnDialogOpened, depending on whether a second GPS session was analyzed.
        /// </summary>
        public ReactivePropertySlim<double> Video2PanelWidth { get; set; }

        /// <summary>
        /// クリッピングセクター番号選択肢
        /// </summary>
        public ReactiveCollection<KeyValuePair<string, int>> SuggestSectors { get; }
        /// <summary>
        /// Its Value.Value is passed to SetSectorNumberOffset for every video at preview and export
        /// time. Until the view selects an entry it holds the default pair.
        /// </summary>
        public ReactivePropertySlim<KeyValuePair<string, int>> SelectedStartSector { get; }

        /// <summary>
        /// Seeded from the config and written back to it in OnDialogClosed.
        /// </summary>
        public ReactivePropertySlim<bool> IsAdvancedVideoConfigExpanded { get; }
        /// <summary>
        /// Layout model for the left or top editor. The editor view and this class read and write
        /// the same instance.
        /// </summary>
        public MovieLayoutSharedModel Editor1Layout { get; set; }
        /// <summary>
        /// Layout model for the right or bottom editor. Its Rows stays null unless OnDialogOpened
        /// found a second analyzed session, and that null check decides whether the second video
        /// takes part.
        /// </summary>
        public MovieLayoutSharedModel Editor2Layout { get; set; }

        /// <summary>
        /// True only when hardware encoding is turned on in the config and the helper reports QSV
        /// support. The 2k and 4k variants follow the same rule with their own helper checks.
        /// </summary>
        private bool IsQsvEnabled { get; set; }
        private bool IsQsv2kEnabled { get; set; }
        private bool IsQsv4kEnabled { get; set; }

        /// <summary>
        /// Probe result of the main video. Setting it recomputes AutoProfileText.
        /// </summary>
        public ReactivePropertySlim<MediaProbeResult> MainMediaStream { get; }
        /// <summary>
        /// Text shown for the resolution and frame rate that export will use. When two videos are
        /// stacked, it includes the doubled width or height.
        /// </summary>
        public ReadOnlyReactivePropertySlim<string> AutoProfileText { get; }

        /// <summary>
        /// Holds exactly two choices, horizontal and vertical, each paired with its localized
        /// label.
        /// </summary>
        public ReactiveCollection<KeyValuePair<Orientation, string>> SuggestStackDirections { get; }
        public ReactivePropertySlim<KeyValuePair<Orientation, string>> SelectedStackDirection { get; }

        /// <summary>
        /// 動画スタック設定の表示状態
        /// </summary>
        public ReactivePropertySlim<Visibility> IsAvailableMovieStack { get; }


        /// <summary>
        /// Advanced video settings. They are saved to the config only while IsValid is true.
        /// </summary>
        public MovieConfigViewModel MovieConfig { get; }

        /// <summary>
        /// Shared project data. It is null until OnDialogOpened assigns it, and the preview, close
        /// and save paths return early while it is null.
        /// </summary>
        public BrivoVioContainer Container { get; set; }

        /// <summary>
        /// Livet messenger that raises error message boxes under the key "ErrorMessage".
        /// </summary>
        public InteractionMessenger MessageBoxMessenger { get; set; }
        
        /// <summary>
        /// Holds the PreviewCommand subscription and is released in Dispose.
        /// </summary>
        private CompositeDisposable Disposable { get; }
        

        /// <summary>
        /// Creates every reactive property and builds the encode profile list. Project data arrives
        /// later, in OnDialogOpened.
        /// </summary>
        public MovieExportDialogViewModel
            (IRegionManager regionManager
            , IDialogService dialogService
            , LayoutConfigHelper layoutConfigHelper
            , ConfigService configService
            , HardwareTestHelper hardwareTestHelper
            , MediaProbeHelper mediaProbeHelper
            , IEventAggregator eventAggregator
            )
        {
            SelectedStartSector = new ReactivePropertySlim<KeyValuePair<string, int>>();
            SuggestStackDirections = new ReactiveCollection<KeyValuePair<Orientation, string>>() { new KeyValuePair<Orientation, string>(Orientation.Horizontal, Resources.Horizontal_Left_Right_), new KeyValuePair<Orientation, string>(Orientation.Vertical, Resources.Vertical_Top_Bottom_) };
            IsAvailableMovieStack = new ReactivePropertySlim<Visibility>();
            Disposable = new CompositeDisposable();
            MessageBoxMessenger = new InteractionMessenger();
            _dialogService = dialogService;
            _layoutConfigHelper = layoutConfigHelper;
            _configService = configService;
            _hardwareTestHelper = hardwareTestHelper;
            _mediaProbeHelper = mediaProbeHelper;
            _eventAggregator = eventAggregator;

            // These are computed once here, so changing the hardware encode setting while the
            // dialog is open does not change which encoder is chosen.
            IsQsvEnabled = _configService.Config.IsHardwareEncode && _hardwareTestHelper.IsAvailableQsv();
            IsQsv2kEnabled = _configService.Config.IsHardwareEncode && _hardwareTestHelper.IsAvailableQsv2k();
            IsQsv4kEnabled = _configService.Config.IsHardwareEncode && _hardwareTestHelper.IsAvailableQsv4k();

            // Starts with an empty probe result so that AutoProfileText and GetAutoProfile have a
            // value to read before OnDialogOpened probes the real file.
            MainMediaStream = new ReactivePropertySlim<MediaProbeResult>(new MediaProbeResult());

            //ネストを回避するため、新しいRegionManagerを作成: #62
            EditorRegionManager = regionManager.CreateRegionManager();

            // Both layout models must exist before AutoProfileText is wired below, because its
            // selector reads Editor2Layout.
            Editor1Layout = new MovieLayoutSharedModel();
            Editor2Layout = new MovieLayoutSharedModel();

            // 右側パネルの幅: 0（非表示）or 1（表示）
            Video2PanelWidth = new ReactivePropertySlim<double>();

            // 設定
            IsAdvancedVideoConfigExpanded = new ReactivePropertySlim<bool>(_configService.Config.IsAdvancedVideoConfigExpanded);

            // Maps the stored IsStackVertical flag to one of the two entries. First cannot fail,
            // because both orientations are in the list.
            var initialStackDirection = SuggestStackDirections.First(x => x.Key == (_configService.Config.IsStackVertical ? Orientation.Vertical : Orientation.Horizontal));

            SelectedStackDirection = new ReactivePropertySlim<KeyValuePair<Orientation, string>>(initialStackDirection);
            // ReactivePropertySlim pushes its current value to new subscribers, so the initial
            // direction is published once here during construction and again on each change.
            SelectedStackDirection.Subscribe(value =>
            {
                _eventAggregator.GetEvent<StackDirectionChangedEvent>().Publish(value.Key);
            });

            // CombineLatest recomputes the text when either the probe result or the stack
            // direction changes. A change to Editor2Layout.Rows on its own does not trigger a
            // recompute, so OnDialogOpened sets MainMediaStream last.
            AutoProfileText = MainMediaStream
                .CombineLatest(SelectedStackDirection, Tuple.Create)
                .Select(_ =>
                {
                    var profile = GetAutoProfile();

                    // For example, a 1920×1080 60p auto profile with a second video stacked
                    // horizontally shows as "3840×1080 60p", and stacked vertically as "1920×2160
                    // 60p".
                    var displayWidth = Editor2Layout?.Rows != null && SelectedStackDirection.Value.Key == Orientation.Horizontal ? profile.Width * 2 : profile.Width;
                    var displayHeight = Editor2Layout?.Rows != null && SelectedStackDirection.Value.Key == Orientation.Vertical ? profile.Height * 2 : profile.Height;

                    return $"{displayWidth}×{displayHeight} {profile.FrameRate}p";
                })
                .ToReadOnlyReactivePropertySlim("");

            PreviewCommand = new ReactiveCommand();
            PreviewCommand
                .Subscribe(() =>
                {
                    // Nothing can be previewed before OnDialogOpened has supplied the project
                    // data.
                    if (Container == null)
                    {
                        return;
                    }

                    // Valid advanced settings are saved first because the margin and display
                    // options below read Config. Invalid settings stop the preview with an error.
                    if (MovieConfig != null && MovieConfig.IsValid.Value)
                    {
                        MovieConfig.SaveToConfig();
                    }
                    else
                    {
                        MessageBoxMessenger.Raise(new InformationMessage(Resources.Advanced_video_config_has_invalid_input__Please_enter_valid_value_, Resources.Preview, MessageBoxImage.Error, "ErrorMessage"));
                        return;
                    }

                    // The mixer needs a real main video file for the first editor.
                    if (string.IsNullOrWhiteSpace(Editor1Layout.MainVideoPath) || !File.Exists(Editor1Layout.MainVideoPath))
                    {
                        MessageBoxMessenger.Raise(new InformationMessage(Resources.The_main_video_is_not_selected__Please__Swap_Main_and_PiP__or__Load_PiP__, Resources.Preview, MessageBoxImage.Error, "ErrorMessage"));
                        return;
                    }

                    // Every HUD item must lie inside its valid area. The second editor is checked
                    // only when it is active.
                    if (!Editor1Layout.HudLayouts.All(x => x.IsInValidArea()) ||
                        (Editor2Layout.Rows != null && !Editor2Layout.HudLayouts.All(x => x.IsInValidArea())))
                    {
                        MessageBoxMessenger.Raise(new InformationMessage(Resources.Item_is_placed_outside_the_range__Please_move_to_inside_area_, Resources.Preview, MessageBoxImage.Error, "ErrorMessage"));
                        return;
                    }

                    // A null lap list ends the command silently without opening any dialog.
                    List<Lap> laps = Container.GetExportTargetMainLaps();
                    if (laps != null)
                    {
                        // The preview renders at a fixed 1024×576 regardless of the source
                        // resolution or the chosen profile.
                        int previewWidth = 1024;
                        int previewHeight = 576;
                        // Starts from the configured before and after margins. CalcMargin then
                        // adjusts them against the GPS and video durations of one or both videos.
                        var marginAdjuster = new MarginAdjuster(Config.LapBeforeMarginSeconds, Config.LapAfterMarginSeconds);

                        // GPS span in seconds is (largest EndIndex minus smallest StartIndex)
                        // divided by the sample rate. For example, (1300 - 100) / 10 gives 120 s.
                        // The double cast keeps the fraction.
                        var option1 = new MarginAdjusterOptions
                        {
                            GpsDuration = TimeSpan.FromSeconds((double)(laps.Max(x => x.EndIndex) - laps.Min(x => x.StartIndex)) / Container.GpsMain.Value.Rate),
                            StartLineVideoTime = Editor1Layout.MainVideoStartTime,
                            VideoDuration = Editor1Layout.Video1Duration,
                        };

                        // With a second video, both spans are passed so that one margin fits both.
                        // Otherwise only the first video's span is used.
                        var margin = Editor2Layout.Rows != null ? marginAdjuster.CalcMargin(option1,
                            new MarginAdjusterOptions
                            {
                                GpsDuration = TimeSpan.FromSeconds((double)(Container.GetExportTargetSubLaps().Max(x => x.EndIndex) - Container.GetExportTargetSubLaps().Min(x => x.StartIndex)) / Container.GpsSub.Value.Rate),
                                StartLineVideoTime = Editor2Layout.MainVideoStartTime,
                                VideoDuration = Editor2Layout.Video1Duration,
                            }
                            ) : marginAdjuster.CalcMargin(option1);

                        // The first SpeedMeter-category item is cast with "as", so a missing item
                        // or one of another type gives null, and default SpeedMeterOptions are
                        // used below.
                        var speedmeterLayout = (Editor1Layout.HudLayouts.FirstOrDefault(x => x.Category == HudCategory.SpeedMeter)) as SpeedMeterHudLayout;

                        // Both videos share one temporary folder and write their own container,
                        // map image and filter files under fixed names inside it.
                        var tempPath = TemporaryFileHelper.GetMovieExportTemporaryFolderPath();
                        // Preview options use CPU filtering, 15 fps video, 10 fps meters, preview
                        // sprites and "pipe" as the output path instead of a file.
                        var movieMixerOptions = new MovieMixerOptions
                        {
                            FilterProcessor = FilterProcessor.CPU,
                            BeforeMargin = margin.LapBeforeMargin,
                            AfterMargin = margin.LapAfterMargin,
                            TempFolderPath = tempPath,
                            FilterPath = Path.Combine(tempPath, "filter.txt"),
                            Fps = 15,
                            SpeedMeterFps = 10,
                            AccelerometerFps = 10,
                            OutputFilePath = "pipe", // パイプから出力
                            VideoHeight = previewHeight,
                            VideoWidth = previewWidth,

                            Video1 = new MovieMixerVideoOptions
                            {
                                ContainerPath = Path.Combine(tempPath, "video1-container.bin"),
                                MapImagePath = Path.Combine(tempPath, "m1.png"),
                                StartLineTime = Editor1Layout.MainVideoStartTime,
                                ContentLength = TimeSpan.FromSeconds((double)(laps.Max(x => x.EndIndex) - laps.Min(x => x.StartIndex)) / Container.GpsMain.Value.Rate),
                                EditorLayouts = Editor1Layout.HudLayouts,
                                ExportLaps = laps,
                                Rows = Container.GpsMain.Value,
                                VideoPath = Editor1Layout.MainVideoPath,
                                SpeedMeterOptions = speedmeterLayout?.MeterOptions ?? new SpeedMeterOptions(),
                                BestLap = Container.GpsMainAnalyzed.Value.First(x => x.IsBestRecord),
                                FirstLap = Container.GpsMainAnalyzed.Value[0],
                                TotalLap = Container.GpsMainAnalyzed.Value.Count,
                            },

                            LapTimeDisplaySecond = Config.LapTimeSeconds,
                            CornerSpeedThreshold = Config.CornerSpeedThreshold,
                            CornerSpeedDisplayLength = TimeSpan.FromSeconds(Config.CornerSpeedSeconds),
                            SectorDisplayLength = TimeSpan.FromSeconds(Config.SectorTimeSeconds),

                            CoursePackage = Container.Course.Value.SelectedCoursePreset,
                            IsUsePreviewSprite = true,
                            IsVerticalStack = SelectedStackDirection.Value.Key == Orientation.Vertical,
                        };
                        // Applies the selected start sector number to the first video's sector
                        // labels.
                        movieMixerOptions.Video1.SetSectorNumberOffset(SelectedStartSector.Value.Value);

                        // The second video is added only when OnDialogOpened gave Editor2Layout
                        // GPS rows.
                        if (Editor2Layout.Rows != null)
                        {
                            // This check runs after the first video's options are built, but
                            // nothing has been written or shown yet, so returning here leaves no
                            // side effects.
                            if (string.IsNullOrWhiteSpace(Editor2Layout.MainVideoPath) || !File.Exists(Editor2Layout.MainVideoPath))
                            {
                                MessageBoxMessenger.Raise(new InformationMessage(Resources.The_main_video_is_not_selected__Please__Swap_Main_and_PiP__or__Load_PiP__, Resources.Preview, MessageBoxImage.Error, "ErrorMessage"));
                                return;
                            }

                            // The second video takes its laps, GPS rows and lap statistics from
                            // the sub session, and its span uses the sub session's sample rate.
                            var laps2 = Container.GetExportTargetSubLaps();
                            var speedmeterLayout2 = (Editor2Layout.HudLayouts.FirstOrDefault(x => x.Category == HudCategory.SpeedMeter)) as SpeedMeterHudLayout;

                            movieMixerOptions.Video2 = new MovieMixerVideoOptions
                            {
                                ContainerPath = Path.Combine(tempPath, "video2-container.bin"),
                                MapImagePath = Path.Combine(tempPath, "m2.png"),
                                StartLineTime = Editor2Layout.MainVideoStartTime,
                                ContentLength = TimeSpan.FromSeconds((double)(laps2.Max(x => x.EndIndex) - laps2.Min(x => x.StartIndex)) / Container.GpsSub.Value.Rate),
                                EditorLayouts = Editor2Layout.HudLayouts,
                                ExportLaps = laps2,
                                Rows = Container.GpsSub.Value,
                                VideoPath = Editor2Layout.MainVideoPath,
                                SpeedMeterOptions = speedmeterLayout2?.MeterOptions ?? new SpeedMeterOptions(),
                                BestLap = Container.GpsSubAnalyzed.Value.First(x => x.IsBestRecord),
                                FirstLap = Container.GpsSubAnalyzed.Value[0],
                                TotalLap = Container.GpsSubAnalyzed.Value.Count,
                            };
                            // The same start sector offset is applied to both videos.
                            movieMixerOptions.Video2.SetSectorNumberOffset(SelectedStartSector.Value.Value);
                        }


                        IDialogResult result = null;
                        // Because && binds tighter than ||, QSV is chosen when QSV is available
                        // and only one video is used, or whenever the 2k QSV check passed.
                        // Otherwise libopenh264 is used at 20000k, and both produce MPEG-TS at the
                        // preview size and 15 fps.
                        var profile = IsQsvEnabled && Editor2Layout.Rows == null || IsQsv2kEnabled
                            ? new EncodeProfile("preview", new Dictionary<string, string>(), previewWidth, previewHeight, "mpegts", "h264_qsv", 15, "aac", "", "", new string[] { "-look_ahead 0", "-preset veryfast", "-q:v 18", })
                            : new EncodeProfile("preview", new Dictionary<string, string>(), previewWidth, previewHeight, "mpegts", "libopenh264", 15, "aac", "", "", new string[] { "-b:v 20000k", "-profile:v main", "-allow_skip_frames 1", "-rc_mode buffer", });
                        // IsPreview tells the exporting dialog that this run is a preview.
                        var dialogParams = new DialogParameters
                        {
                            { "MovieMixerOptions", movieMixerOptions },
                            { "EncodeProfile", profile },
                            { "IsPreview", true },
                        };
                        // Prism's ShowDialog is modal. The callback stores the result when the
                        // exporting dialog closes.
                        _dialogService.ShowDialog("MovieExportingDialog", dialogParams, args => { result = args; });
                    }
                })
                .AddTo(Disposable);

            // Standard and high-quality openh264 profiles at 1080p30 and 720p30, each with a
            // Japanese display name.
            var profiles = new List<EncodeProfile>
            {
                new EncodeProfile("1080p30 Standard", new Dictionary<string, string> { { "ja-JP", "1080p30 フルHD標準"} }, 1920, 1080, "mp4", "libopenh264", 30, "aac", "", "", new[] { "-b 5000k" }),
                new EncodeProfile("1080p30 High quality(Slow)", new Dictionary<string, string> { { "ja-JP", "1080p30 フルHD高画質" } }, 1920, 1080, "mp4", "libopenh264", 30, "aac", "", "", new[] { "-cabac 1", "-b 8500k" }),
                new EncodeProfile("720p30 Fast(Low quality)", new Dictionary<string, string> { { "ja-JP", "720p30 HD高速" } }, 1280, 720, "mp4", "libopenh264", 30, "aac", "", "", new[] { "-b 2000k" }),
                new EncodeProfile("720p30 High quality(Slow)", new Dictionary<string, string> { { "ja-JP", "720p30 HD高画質" } }, 1280, 720, "mp4", "libopenh264", 30, "aac", "", "", new[] { "-cabac 1", "-b 5000k" }),
            };

            // Inserting at index 0 lists the QSV profiles first, which also makes the QSV standard
            // 1080p profile the initial selection.
            if (IsQsvEnabled)
            {
                profiles.InsertRange(0, new[] {
                    new EncodeProfile("1080p30 Standard", new Dictionary<string, string> { { "ja-JP", "1080p30 フルHD標準[QSV]"} }, 1920, 1080, "mp4", "h264_qsv", 30, "aac", "", "", new string[]{ "-look_ahead 0", "-preset fast", "-q:v 23", }),
                    new EncodeProfile("1080p30 High quality(Slow)", new Dictionary<string, string> { { "ja-JP", "1080p30 フルHD高画質[QSV]" } }, 1920, 1080, "mp4", "h264_qsv", 30, "aac", "", "", new string[]{ "-look_ahead 0", "-preset medium", "-q:v 20", }),
                    new EncodeProfile("720p30 Fast(Low quality)", new Dictionary<string, string> { { "ja-JP", "720p30 HD高速[QSV]" } }, 1280, 720, "mp4", "h264_qsv", 30, "aac", "", "", new string[]{ "-look_ahead 0", "-preset fast", "-q:v 23", }),
                    new EncodeProfile("720p30 High quality(Slow)", new Dictionary<string, string> { { "ja-JP", "720p30 HD高画質[QSV]" } }, 1280, 720, "mp4", "h264_qsv", 30, "aac", "", "", new string[]{ "-look_ahead 0", "-preset medium", "-q:v 20", }),
                });
            }

            EncodeProfiles = new ReactivePropertySlim<List<EncodeProfile>>(profiles);
            // The list always has at least four entries, so First cannot fail.
            SelectedProfile = new ReactivePropertySlim<EncodeProfile>(EncodeProfiles.Value.First());

            // Left empty here and filled from the first exported lap in OnDialogOpened.
            SuggestSectors = new ReactiveCollection<KeyValuePair<string, int>>();

            // Built from the config service. Its values are loaded in OnDialogOpened.
            MovieConfig = new MovieConfigViewModel(configService);
        }

        /// <summary>
        /// The dialog can always be closed.
        /// </summary>
        public bool CanCloseDialog() => true;
        /// <summary>
        /// Saves state when the dialog closes. The order is the layout presets, the video offsets
        /// in the container, and then the config, which is written to storage once at the end.
        /// </summary>
        public void OnDialogClosed()
        {
            if (Container == null)
            {
                return;
            }

            // The left editor's layout is stored under the "previous" name so that the next
            // OnDialogOpened reloads it.
            _layoutConfigHelper.SaveLayoutPreset(_layoutConfigHelper.PreviousLeftConfigName, Editor1Layout.GetPersistentContainer());
            // The right layout is saved only if the second editor was active.
            if (Editor2Layout.Rows != null)
            {
                _layoutConfigHelper.SaveLayoutPreset(_layoutConfigHelper.PreviousRightConfigName, Editor2Layout.GetPersistentContainer());
            }

            // Offsets for the sub session are saved only when it has at least one export lap,
            // because SaveToContainer takes the minimum StartIndex of that list.
            SaveToContainer(0);
            if (Container.GetExportTargetSubLaps().Count >= 1)
            {
                SaveToContainer(1);
            }

            // Invalid advanced settings are dropped on close without any message.
            if (MovieConfig.IsValid.Value)
            {
                MovieConfig.SaveToConfig();
            }

            _configService.Config.IsAdvancedVideoConfigExpanded = IsAdvancedVideoConfigExpanded.Value;
            // Stores the orientation as a single flag, which the constructor turns back into a
            // selection next time.
            _configService.Config.IsStackVertical = SelectedStackDirection.Value.Key == Orientation.Vertical;
            // Persists the advanced-settings flag and the stack direction together with anything
            // MovieConfig saved above.
            _configService.Save();
        }

        /// <summary>
        /// Turns an editor's video start time back into the gap stored in the container, measured
        /// from the first exported lap's start. Index 0 is the main session and Editor1Layout, and
        /// index 1 is the sub session and Editor2Layout. This reverses the sum made in
        /// OnDialogOpened.
        /// </summary>
        private void SaveToContainer(int index)
        {
            if (Container == null)
            {
                return;
            }

            // For example, a smallest StartIndex of 600 at 10 Hz is 60 s, so a Video1StartTime of
            // 75 s stores a gap of 15 s.
            if (index == 0)
            {
                var laps = Container.GetExportTargetMainLaps();
                Container.MainVideo1Gap.Value = Editor1Layout.Video1StartTime - TimeSpan.FromSeconds((double)laps.Min(x => x.StartIndex) / Container.GpsMain.Value.Rate);
                // The second video's path and gap are written only when the editor has a path, so
                // an empty path keeps the container's old values.
                if (!string.IsNullOrEmpty(Editor1Layout.Video2Path))
                {
                    Container.MainVideo2.Value = Editor1Layout.Video2Path;
                    Container.MainVideo2Gap.Value = Editor1Layout.Video2StartTime - TimeSpan.FromSeconds((double)laps.Min(x => x.StartIndex) / Container.GpsMain.Value.Rate);
                }
            }
            else if (index == 1)
            {
                var laps = Container.GetExportTargetSubLaps();
                Container.SubVideo1Gap.Value = Editor2Layout.Video1StartTime - TimeSpan.FromSeconds((double)laps.Min(x => x.StartIndex) / Container.GpsSub.Value.Rate);
                // Same rule for the sub session: an empty second video path leaves the stored path
                // and gap unchanged.
                if (!string.IsNullOrEmpty(Editor2Layout.Video2Path))
                {
                    Container.SubVideo2.Value = Editor2Layout.Video2Path;
                    Container.SubVideo2Gap.Value = Editor2Layout.Video2StartTime - TimeSpan.FromSeconds((double)laps.Min(x => x.StartIndex) / Container.GpsSub.Value.Rate);
                }
            }
        }

        /// <summary>
        /// Loads the project into the dialog. It must run before the preview or export can do
        /// anything, because it assigns Container and fills both layout models.
        /// </summary>
        public void OnDialogOpened(IDialogParameters parameters)
        {
            // Reads the container passed by the caller under the key "BrivoVioContainer".
            Container = parameters.GetValue<BrivoVioContainer>("BrivoVioContainer");

            // Fills the advanced settings from the current config each time the dialog opens.
            MovieConfig.LoadFromConfig();

            // Video paths come straight from the container. The start times are derived further
            // down.
            Editor1Layout.Video1Path = Container.MainVideo1.Value;
            Editor1Layout.Video2Path = Container.MainVideo2.Value;

            // 開始セクター番号選択肢
            var laps = Container.GetExportTargetMainLaps();
            // Cleared first so that reopening does not duplicate the choices.
            SuggestSectors.Clear();
            // Choices come from the sectors of the first exported lap and are valued by sector
            // number. Without laps or sectors, a single fallback choice with value -1 is offered
            // instead.
            if (laps.Count >= 1 && laps[0].Sectors.Count >= 1)
            {
                var clippingStartSectorOptions = laps[0].Sectors.Select(x => new KeyValuePair<string, int>(string.Format(CultureInfo.InvariantCulture, Resources.Sector_1_, -1, x.SectorNumber), x.SectorNumber));
                // AddRangeOnScheduler adds the items through the collection's scheduler.
                SuggestSectors.AddRangeOnScheduler(clippingStartSectorOptions);
            }
            else
            {
                SuggestSectors.Add(new KeyValuePair<string, int>(string.Format(CultureInfo.InvariantCulture, Resources.Sector_1_, 0, 1), -1));
            }

            // Probes the main video once. The result gives Editor1Layout its duration and is
            // published through MainMediaStream at the end.
            var mediainfo = _mediaProbeHelper.Analyze(Container.MainVideo1.Value);
            // Start time is the first exported lap's GPS time plus the stored gap. For example, a
            // StartIndex of 600 at 10 Hz gives 60 s, and with a 15 s gap the result is 75 s.
            Editor1Layout.Video1StartTime = TimeSpan.FromSeconds((double)laps.Min(x => x.StartIndex) / Container.GpsMain.Value.Rate) + Container.MainVideo1Gap.Value;
            Editor1Layout.Video2StartTime = TimeSpan.FromSeconds((double)laps.Min(x => x.StartIndex) / Container.GpsMain.Value.Rate) + Container.MainVideo2Gap.Value;
            Editor1Layout.Rows = Container.GpsMain.Value;
            Editor1Layout.CoursePackage = Container.Course.Value.SelectedCoursePreset;
            Editor1Layout.Video1Duration = mediainfo.Duration;

            // Parameters for the left editor. It receives the shared Editor1Layout model, labels
            // and the current orientation.
            NavigationParameters leftNavigationParameters = new();
            leftNavigationParameters.Add("Title", Resources.Video + "1");
            leftNavigationParameters.Add("MovieLayoutSharedModel", Editor1Layout);
            // Copying the layout to video 2 is offered only when a second analyzed session exists.
            leftNavigationParameters.Add("IsEnableCopyToLayout", Container.GpsSubAnalyzed.Value.Count >= 1);
            leftNavigationParameters.Add("IsEnableSpeedGraph", true);
            // The editor calls this action to copy its layout to the other editor through
            // Copy1To2.
            leftNavigationParameters.Add("CopyToAnotherLayoutCommand", new Action<object>(_ => { this.Copy1To2(); }));
            leftNavigationParameters.Add("HorizontalAttribute", Resources.Left_Short);
            leftNavigationParameters.Add("VerticalAttribute", Resources.Top);
            leftNavigationParameters.Add("Orientation", SelectedStackDirection.Value.Key);

            // Makes sure default presets exist before either preset is loaded.
            _layoutConfigHelper.SetupDefaultLayoutIfNotExists();
            // Loads the layout saved by the last OnDialogClosed, with the first initial preset
            // name as the fallback. It is only passed on when the result is not null.
            var leftContainer = _layoutConfigHelper.LoadLayoutPreset(_layoutConfigHelper.PreviousLeftConfigName, _layoutConfigHelper.InitialConfigNames[0]);
            if (leftContainer != null)
            {
                leftNavigationParameters.Add("HudPersistentContainer", leftContainer);
            }

            // The right editor has the speed graph and copy-to-layout features turned off, and it
            // gets right and bottom labels.
            NavigationParameters rightNavigationParameters = new();
            rightNavigationParameters.Add("Title", Resources.Video + "2");
            rightNavigationParameters.Add("MovieLayoutSharedModel", Editor2Layout);
            rightNavigationParameters.Add("IsEnableSpeedGraph", false);
            rightNavigationParameters.Add("IsEnableCopyToLayout", false);
            rightNavigationParameters.Add("HorizontalAttribute", Resources.Right_Short);
            rightNavigationParameters.Add("VerticalAttribute", Resources.Bottom);
            rightNavigationParameters.Add("Orientation", SelectedStackDirection.Value.Key);

            // The right preset is loaded even when no second session exists, but it is used only
            // if the right editor is opened below.
            var rightContainer = _layoutConfigHelper.LoadLayoutPreset(_layoutConfigHelper.PreviousRightConfigName, _layoutConfigHelper.InitialConfigNames[0]);
            if (rightContainer != null)
            {
                rightNavigationParameters.Add("HudPersistentContainer", rightContainer);
            }

            // Opens the left editor in the private region manager, so this view is not nested
            // inside another editor's regions.
            EditorRegionManager.RequestNavigate("VideoEditor1", "MovieLayoutEditor", leftNavigationParameters);

            // With no second analyzed session, Editor2Layout.Rows stays null, and that disables
            // the second video everywhere else.
            if (Container.GpsSubAnalyzed.Value.Count == 0)
            {
                // 右側非表示
                Video2PanelWidth.Value = 0;
            }
            else
            {
                // 動画エディタ(2)
                var mediainfo2 = _mediaProbeHelper.Analyze(Container.SubVideo1.Value);
                // The second editor is filled in the same way as the first, but from the sub
                // session's videos, gaps and sample rate.
                Editor2Layout.Video1Path = Container.SubVideo1.Value;
                Editor2Layout.Video2Path = Container.SubVideo2.Value;
                Editor2Layout.Video1Duration = mediainfo2.Duration;
                Editor2Layout.Video1StartTime = TimeSpan.FromSeconds((double)Container.GetExportTargetSubLaps().Min(x => x.StartIndex) / Container.GpsSub.Value.Rate) + Container.SubVideo1Gap.Value;
                Editor2Layout.Video2StartTime = TimeSpan.FromSeconds((double)Container.GetExportTargetSubLaps().Min(x => x.StartIndex) / Container.GpsSub.Value.Rate) + Container.SubVideo2Gap.Value;
                // Setting Rows here is what marks the second video as active for the preview,
                // Export, OnDialogClosed and GetAutoProfile.
                Editor2Layout.Rows = Container.GpsSub.Value;
                Editor2Layout.CoursePackage = Container.Course.Value.SelectedCoursePreset;

                // 右側表示
                Video2PanelWidth.Value = 1;
                // The right editor is opened only after its shared model has been filled.
                EditorRegionManager.RequestNavigate("VideoEditor2", "MovieLayoutEditor", rightNavigationParameters);
            }


            // Set last so that the AutoProfileText recompute it triggers already sees
            // Editor2Layout.Rows.
            MainMediaStream.Value = mediainfo;
            // The stack direction choice is shown only when there is a second video to stack.
            IsAvailableMovieStack.Value = Container.GpsSubAnalyzed.Value.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// 動画出力
        /// </summary>
        public void Export(SavingFileSelectionMessage message)
        {
            // Runs after the user picks a save path. It repeats the preview's HUD-area check for
            // the first editor and for the second when it is active.
            if (!Editor1Layout.HudLayouts.All(x => x.IsInValidArea()) ||
                (Editor2Layout.Rows != null && !Editor2Layout.HudLayouts.All(x => x.IsInValidArea())))
            {
                MessageBoxMessenger.Raise(new InformationMessage(Resources.Item_is_placed_outside_the_range__Please_move_to_inside_area_, Resources.ExportVideo, MessageBoxImage.Error, "ErrorMessage"));
                return;
            }


            // Valid advanced settings are written to the config before the margin and display
            // values are read from it.
            if (MovieConfig.IsValid.Value)
            {
                MovieConfig.SaveToConfig();
            }
            else
            {
                MessageBoxMessenger.Raise(new InformationMessage(Resources.Advanced_video_config_has_invalid_input__Please_enter_valid_value_, Resources.ExportVideo, MessageBoxImage.Error, "ErrorMessage"));
                return;
            }

            // A cancelled save dialog leaves the response null or empty, and export then ends
            // without a message.
            if (message.Response == null || message.Response.Length < 1)
            {
                return;
            }


            if (Container == null)
            {
                return;
            }

            // A null lap list ends the export without opening the exporting dialog.
            List<Lap> laps = Container.GetExportTargetMainLaps();
            if (laps != null)
            {
                if (string.IsNullOrWhiteSpace(Editor1Layout.MainVideoPath) || !File.Exists(Editor1Layout.MainVideoPath))
                {
                    MessageBoxMessenger.Raise(new InformationMessage(Resources.The_main_video_is_not_selected__Please__Swap_Main_and_PiP__or__Load_PiP__, Resources.ExportVideo, MessageBoxImage.Error, "ErrorMessage"));
                    return;
                }

                // Output size and frame rate come from GetAutoProfile, the same profile
                // AutoProfileText describes. Stacking is handled by the mixer through
                // IsVerticalStack.
                var profile = GetAutoProfile();
                var videoHeight = profile.Height;
                var videoWidth = profile.Width;

                // Margins are computed exactly as in the preview: one span, or both spans when the
                // second video is active.
                var marginAdjuster = new MarginAdjuster(Config.LapBeforeMarginSeconds, Config.LapAfterMarginSeconds);
                var option1 = new MarginAdjusterOptions
                {
                    GpsDuration = TimeSpan.FromSeconds((double)(laps.Max(x => x.EndIndex) - laps.Min(x => x.StartIndex)) / Container.GpsMain.Value.Rate),
                    StartLineVideoTime = Editor1Layout.MainVideoStartTime,
                    VideoDuration = Editor1Layout.Video1Duration,
                };

                var margin = Editor2Layout.Rows != null ? marginAdjuster.CalcMargin(option1,
                    new MarginAdjusterOptions
                    {
                        GpsDuration = TimeSpan.FromSeconds((double)(Container.GetExportTargetSubLaps().Max(x => x.EndIndex) - Container.GetExportTargetSubLaps().Min(x => x.StartIndex)) / Container.GpsSub.Value.Rate),
                        StartLineVideoTime = Editor2Layout.MainVideoStartTime,
                        VideoDuration = Editor2Layout.Video1Duration,
                    }
                    ) : marginAdjuster.CalcMargin(option1);

                var speedmeterLayout = (Editor1Layout.HudLayouts.FirstOrDefault(x => x.Category == HudCategory.SpeedMeter)) as SpeedMeterHudLayout;

                string tempPath = TemporaryFileHelper.GetMovieExportTemporaryFolderPath();
                // Unlike the preview, these options follow the profile's frame rate, write to the
                // first selected path and do not use preview sprites. Accelerometer frames run at
                // twice the GPS rate, so 10 Hz gives 20.
                var movieMixerOptions = new MovieMixerOptions
                {
                    FilterProcessor = FilterProcessor.CPU,
                    BeforeMargin = margin.LapBeforeMargin,
                    AfterMargin = margin.LapAfterMargin,
                    TempFolderPath = tempPath,
                    FilterPath = Path.Combine(tempPath, "filter.txt"),
                    Fps = profile.FrameRate,
                    SpeedMeterFps = profile.FrameRate,
                    AccelerometerFps = Container.GpsMain.Value.Rate * 2,
                    OutputFilePath = message.Response[0],
                    VideoHeight = videoHeight,
                    VideoWidth = videoWidth,

                    Video1 = new MovieMixerVideoOptions
                    {
                        ContainerPath = Path.Combine(tempPath, "video1-container.bin"),
                        MapImagePath = Path.Combine(tempPath, "m1.png"),
                        StartLineTime = Editor1Layout.MainVideoStartTime,
                        ContentLength = TimeSpan.FromSeconds((double)(laps.Max(x => x.EndIndex) - laps.Min(x => x.StartIndex)) / Container.GpsMain.Value.Rate),
                        EditorLayouts = Editor1Layout.HudLayouts,
                        ExportLaps = laps,
                        Rows = Container.GpsMain.Value,
                        VideoPath = Editor1Layout.MainVideoPath,
                        SpeedMeterOptions = speedmeterLayout?.MeterOptions ?? new SpeedMeterOptions(),
                        BestLap = Container.GpsMainAnalyzed.Value.First(x => x.IsBestRecord),
                        FirstLap = Container.GpsMainAnalyzed.Value[0],
                        TotalLap = Container.GpsMainAnalyzed.Value.Count,
                    },

                    LapTimeDisplaySecond = Config.LapTimeSeconds,
                    CornerSpeedThreshold = Config.CornerSpeedThreshold,
                    CornerSpeedDisplayLength = TimeSpan.FromSeconds(Config.CornerSpeedSeconds),
                    SectorDisplayLength = TimeSpan.FromSeconds(Config.SectorTimeSeconds),

                    CoursePackage = Container.Course.Value.SelectedCoursePreset,
                    IsVerticalStack = SelectedStackDirection.Value.Key == Orientation.Vertical,
                };
                // The chosen start sector offsets the sector numbers of the first video.
                movieMixerOptions.Video1.SetSectorNumberOffset(SelectedStartSector.Value.Value);

                // The second video is added only when its editor has GPS rows, after its own main
                // video file is checked.
                if (Editor2Layout.Rows != null)
                {
                    if (string.IsNullOrWhiteSpace(Editor2Layout.MainVideoPath) || !File.Exists(Editor2Layout.MainVideoPath))
                    {
                        MessageBoxMessenger.Raise(new InformationMessage(Resources.The_main_video_is_not_selected__Please__Swap_Main_and_PiP__or__Load_PiP__, Resources.ExportVideo, MessageBoxImage.Error, "ErrorMessage"));
                        return;
                    }

                    var laps2 = Container.GetExportTargetSubLaps();
                    var speedmeterLayout2 = (Editor2Layout.HudLayouts.FirstOrDefault(x => x.Category == HudCategory.SpeedMeter)) as SpeedMeterHudLayout;

                    // The second video's options mirror the first but use the sub session's laps,
                    // rows, lap statistics and sample rate.
                    movieMixerOptions.Video2 = new MovieMixerVideoOptions
                    {
                        ContainerPath = Path.Combine(tempPath, "video2-container.bin"),
                        MapImagePath = Path.Combine(tempPath, "m2.png"),
                        StartLineTime = Editor2Layout.MainVideoStartTime,
                        ContentLength = TimeSpan.FromSeconds((double)(laps2.Max(x => x.EndIndex) - laps2.Min(x => x.StartIndex)) / Container.GpsSub.Value.Rate),
                        EditorLayouts = Editor2Layout.HudLayouts,
                        ExportLaps = laps2,
                        Rows = Container.GpsSub.Value,
                        VideoPath = Editor2Layout.MainVideoPath,
                        SpeedMeterOptions = speedmeterLayout2?.MeterOptions ?? new SpeedMeterOptions(),
                        BestLap = Container.GpsSubAnalyzed.Value.First(x => x.IsBestRecord),
                        FirstLap = Container.GpsSubAnalyzed.Value[0],
                        TotalLap = Container.GpsSubAnalyzed.Value.Count,
                    };
                    movieMixerOptions.Video2.SetSectorNumberOffset(SelectedStartSector.Value.Value);
                }

                // IsPreview false makes the exporting dialog write the real file with the auto
                // profile.
                IDialogResult result = null;
                var dialogParams = new DialogParameters
                {
                    { "MovieMixerOptions", movieMixerOptions },
                    { "EncodeProfile", profile },
                    { "IsPreview", false },
                };
                // Modal, as in the preview. The callback stores the result when the exporting
                // dialog closes.
                _dialogService.ShowDialog("MovieExportingDialog", dialogParams, args => { result = args; });
            }
        }

        /// <summary>
        /// 動画(1)の設定を動画(2)へコピーする
        /// </summary>
        private void Copy1To2()
        {
            // The deep copy gives the second editor its own layout objects, so later edits in one
            // editor do not change the other.
            Editor2Layout.RequestLoadPersistentContainer.Execute(_layoutConfigHelper.DeepCopy(Editor1Layout.GetPersistentContainer()));
        }

        private EncodeProfile GetAutoProfile()
        {
            // Any probed frame rate of 31 or more selects 60, and anything lower selects 30. For
            // example, 29.97 gives 30 and 59.94 gives 60.
            var frameRate = MainMediaStream.Value.Framerate >= 31 ? 60 : 30;
            // Sources at least 1920 pixels wide get a 1080p profile, and narrower sources get
            // 720p.
            if (MainMediaStream.Value.Width >= 1920)
            {
                // With one video, any QSV support picks QSV. With two videos, whose stacked frame
                // is twice as wide or tall, the 1080p case needs IsQsv4kEnabled.
                if (IsQsvEnabled && Editor2Layout?.Rows == null || IsQsv4kEnabled)
                {
                    return new EncodeProfile("1080p[QSV]", new Dictionary<string, string>(), 1920, 1080, "mp4", "h264_qsv", frameRate, "aac", "", "", new string[] { "-look_ahead 0", "-preset medium", "-q:v 20", });
                }
                else
                {
                    return new EncodeProfile("1080p[openh264]", new Dictionary<string, string>(), 1920, 1080, "mp4", "libopenh264", frameRate, "aac", "", "", new string[] { "-coder cabac", "-b:v 9000k", "-profile:v main", "-allow_skip_frames 1", });
                }
            }
            else
            {
                // Same rule at 720p, except that two stacked videos need IsQsv2kEnabled instead.
                if (IsQsvEnabled && Editor2Layout?.Rows == null || IsQsv2kEnabled)
                {
                    return new EncodeProfile("720p[QSV]", new Dictionary<string, string>(), 1280, 720, "mp4", "h264_qsv", frameRate, "aac", "", "", new string[] { "-look_ahead 0", "-preset medium", "-q:v 20", });
                }
                else
                {
                    // The openh264 fallback uses a fixed 6000k bitrate at 720p, against 9000k at
                    // 1080p.
                    return new EncodeProfile("720p[openh264]", new Dictionary<string, string>(), 1280, 720, "mp4", "libopenh264", frameRate, "aac", "", "", new string[] { "-coder cabac", "-b:v 6000k", "-profile:v main", "-allow_skip_frames 1", });
                }
            }
        }

        /// <summary>
        /// Standard dispose pattern. Only the CompositeDisposable is released, and only when called
        /// from Dispose().
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    Disposable.Dispose();
                }

                // Setting the flag makes further calls do nothing.
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            // There is no finalizer work left to do after an explicit Dispose.
            GC.SuppressFinalize(this);
        }
    }
}
