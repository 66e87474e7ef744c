/*
 * Turns per-video HUD layouts and GPS rows into data files and filter scripts for the final movie
 * render. The constructor requires a Video1 with at least one export lap. For each video,
 * GeneratePreScaledParts renders the title text to a PNG and stores its path on the layout.
 * ExportMovieParams then works out pixel rectangles and render points, copies each HUD's text
 * sprites into temp folders resized to their text height, and feeds the GPS rows of the export
 * range to per-HUD mixers. It serializes the result to the video's ContainerPath. ExportFilters
 * builds and caches the ScriptGenerator, and GetEncoderArguments depends on that cache, so
 * ExportFilters must run first.
 */
using BrivoVio.Library.Common;
using BrivoVio.Library.Course;
using BrivoVio.Library.Gps;
using BrivoVio.Library.Movie.FFmpeg;
using BrivoVio.Library.Movie.Hud;
using BrivoVio.Library.Record;
using SkiaSharp;
using System;
using System.IO;
using System.Linq;
using System.Reflection.Metadata;
using System.Text;

namespace BrivoVio.Library.Movie.Mixer
{
    public class MovieMixer
    {
        private readonly MovieMixerOptions _options;
        /// <summary>
        /// Built on the first ExportFilters call and reused by every later call.
        /// GetEncoderArguments throws while it is still null.
        /// </summary>
        ScriptGenerator _scriptGenerator;
        MediaFileHelper _mediaFileHelper;

        /// <summary>
        /// Only options is null-checked here. mediaFileHelper is used by GeneratePreScaledText
        /// whenever a lap time, corner speed, sector time or trip HUD is exported.
        /// </summary>
        public MovieMixer(MovieMixerOptions options, MediaFileHelper mediaFileHelper)
        {
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            _options = options;
            _mediaFileHelper = mediaFileHelper;

            if (_options.Video1 == null)
            {
                throw new ArgumentNullException(nameof(options), "Video 1 is null.");
            }
            // Only Video1 is validated. Video2 may stay null, and a null Video2 selects
            // single-video behaviour in ExportMovieParams and ExportFilters.
            if (_options.Video1.ExportLaps.Count <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(options), "Video1 - Export lap is null.");
            }
        }

        /// <summary>
        /// Looks only at the first layout whose category is TitleText, and acts only if that layout
        /// is a TextHudLayout; otherwise nothing changes. Nonblank text is rendered to a new
        /// temporary PNG in commonTempFolder, and that path is written into SpecificPath for later
        /// steps to pick up. Blank or whitespace-only text sets SpecificPath to an empty string
        /// instead.
        /// </summary>
        public void GeneratePreScaledParts(int videoIndex, string commonTempFolder)
        {
            var videoOptions = _options.GetVideo(videoIndex);
            // GetVideo already throws for indexes other than 0 and 1. This check catches index 1
            // when Video2 is unset.
            if (videoOptions == null)
            {
                throw new ArgumentOutOfRangeException(nameof(videoIndex));
            }

            if (videoOptions.EditorLayouts.FirstOrDefault(x => x.Category == HudCategory.TitleText) is TextHudLayout titleTextLayout)
            {
                if (!string.IsNullOrWhiteSpace(titleTextLayout.Text))
                {
                    var font = TextRenderHelperSkia.GetSystemDefaultFontName();
                    var tempFilePath = TemporaryFileHelper.GetTemporaryFilePath(commonTempFolder, "png");
                    // The rendered width is the layout's pixel width for VideoWidth, rounded to an
                    // integer; for example, 412.6 px gives 413.
                    TextRenderHelperSkia.RenderText(titleTextLayout.Text, font, (int)Math.Round(titleTextLayout.GetWidthPx(_options.VideoWidth)), tempFilePath);

                    titleTextLayout.SpecificPath = tempFilePath;
                }
                else
                {
                    titleTextLayout.SpecificPath = string.Empty;
                }
            }

        }

        /// <summary>
        /// Resizes every file directly inside textFolderPath (subfolders are not read) into
        /// exportFolder under the same file name, at the given pixel height with -1 passed as the
        /// width. Directory.GetFiles throws if the source folder does not exist. CreateDirectory
        /// does nothing when the target folder already exists.
        /// </summary>
        private void GeneratePreScaledText(string textFolderPath, string exportFolder, int height)
        {
            var files = Directory.GetFiles(textFolderPath);
            var tempPath = Path.Combine(exportFolder);
            Directory.CreateDirectory(tempPath);
            foreach (var file in files)
            {
                var tempFile = Path.Combine(tempPath, Path.GetFileName(file));
                _mediaFileHelper.ResizeImage(file, tempFile, -1, height);
            }
        }

        /// <summary>
        /// Fills one MovieParamsContainer for the chosen video and writes it to that video's
        /// ContainerPath. Each HUD category is looked up once. Each present HUD gets its parameter
        /// block filled, and absent HUDs leave their blocks untouched. Per-row data for the speed
        /// meter, accelerometer and lap time HUDs is then added in the row loop. Corner speed,
        /// graph, map, sector and trip data are added in one call each over the same row range.
        /// </summary>
        public void ExportMovieParams(int videoIndex)
        {
            // Left and Top are fractions of the video size, while the width and height come from
            // GetWidthPx and GetHeightPx; each value is rounded. For example, Left 0.25 and Top
            // 0.1 on a 1920x1080 video give X 480 and Y 108.
            static PackableRect getRect(CommonHudLayout layout, MovieMixerOptions options)
            {
                return new PackableRect((int)Math.Round(layout.Left * options.VideoWidth),
                    (int)Math.Round(layout.Top * options.VideoHeight),
                    (int)Math.Round(layout.GetWidthPx(options.VideoWidth)),
                    (int)Math.Round(layout.GetHeightPx(options.VideoHeight)));
            }

            var videoOptions = _options.GetVideo(videoIndex);
            if (videoOptions == null)
            {
                throw new ArgumentOutOfRangeException(nameof(videoIndex));
            }

            // The "as" cast means a layout with this category but a different type counts as
            // absent. Only the first layout per category is used.
            var speedMeterHud = videoOptions.EditorLayouts.FirstOrDefault(x => x.Category == HudCategory.SpeedMeter) as SpeedMeterHudLayout;
            var accelerometerHud = videoOptions.EditorLayouts.FirstOrDefault(x => x.Category == HudCategory.Accelerometer) as AccelerometerHudLayout;

            var lapTimeHud = videoOptions.EditorLayouts.FirstOrDefault(x => x.Category == HudCategory.LapTime);

            var cornerSpeedHud = videoOptions.EditorLayouts.FirstOrDefault(x => x.Category == HudCategory.CornerSpeed);
            var graphHud = videoOptions.EditorLayouts.FirstOrDefault(x => x.Category == HudCategory.SpeedGraph);
            var mapHud = videoOptions.EditorLayouts.FirstOrDefault(x => x.Category == HudCategory.CourseMap);
            var sectorTimeHud = videoOptions.EditorLayouts.FirstOrDefault(x => x.Category == HudCategory.SectorTime);
            var tripHud = videoOptions.EditorLayouts.FirstOrDefault(x => x.Category == HudCategory.Trip);

            var paramsContainer = new MovieParamsContainer(videoOptions.Rows.Count, videoOptions.ExportLaps.Count);
            paramsContainer.GpsRate = videoOptions.Rows.Rate;
            paramsContainer.MovieFps = _options.Fps;
            // A meter frame rate never drops below the GPS sample rate: with Rows.Rate 10 and
            // SpeedMeterFps 5, the speed meter runs at 10.
            paramsContainer.MeterParams = new MeterParams
            {
                SpeedMeterFps = Math.Max(videoOptions.Rows.Rate, _options.SpeedMeterFps),
                AccelerometerFps = Math.Max(videoOptions.Rows.Rate, _options.AccelerometerFps),
            };
            if (speedMeterHud != null) // 速度メーター
            {
                paramsContainer.MeterParams.SpeedMeterRect = getRect(speedMeterHud, _options);
                paramsContainer.MeterParams.MeterBaseImagePath = Path.Combine(speedMeterHud.MeterDirectory, "circle.png");
                // When both MinimumSpeed and MaximumSpeed are negative, the needle image path is
                // left empty.
                if (speedMeterHud.MeterOptions.MinimumSpeed < 0 && speedMeterHud.MeterOptions.MaximumSpeed < 0)
                {
                    paramsContainer.MeterParams.MeterNeedleImagePath = "";
                }
                else
                {
                    paramsContainer.MeterParams.MeterNeedleImagePath = Path.Combine(speedMeterHud?.MeterDirectory ?? "", "needle.png");
                }
                paramsContainer.MeterParams.MeterTextImagePath = Path.Combine(speedMeterHud?.MeterDirectory ?? "", $"Text{Path.DirectorySeparatorChar}");
                // The text height is the meter's pixel height times the relative height; for
                // example, 300 px times 0.2 gives 60.
                paramsContainer.MeterParams.MeterTextHeight = (int)Math.Round((speedMeterHud == null ? 0 : speedMeterHud.GetHeightPx(_options.VideoHeight) * videoOptions.SpeedMeterOptions.MeterTextRelativeHeight));
                paramsContainer.MeterParams.TextPositionX = speedMeterHud?.GetTextPositionX(videoOptions.SpeedMeterOptions.MeterTextRelativeX, _options.VideoWidth) ?? -1;
                paramsContainer.MeterParams.TextPositionY = speedMeterHud?.GetTextPositionY(videoOptions.SpeedMeterOptions.MeterTextRelativeY, _options.VideoHeight) ?? -1;
                paramsContainer.MeterParams.MeterTextAlignment = (int)videoOptions.SpeedMeterOptions.MeterTextAlignment;
                paramsContainer.MeterParams.CarningAdjustment = (float)videoOptions.SpeedMeterOptions.CarningAdjustment;
                paramsContainer.MeterParams.SpeedMeterGaugeMode = (int)videoOptions.SpeedMeterOptions.Gauge;
                paramsContainer.MeterParams.SpeedMeterMaskStartAngle = videoOptions.SpeedMeterOptions.MinimumAngle;
            }
            if (accelerometerHud != null)
            {
                paramsContainer.MeterParams.AccelerometerRect = getRect(accelerometerHud, _options);
                paramsContainer.MeterParams.AccelerometerBaseImagePath = Path.Combine(accelerometerHud.MeterDirectory, "background.png");
                paramsContainer.MeterParams.Diameter = accelerometerHud.GetDiameterPx(_options.VideoWidth);
                paramsContainer.MeterParams.PointCircleColor = accelerometerHud.MeterOptions.PointCircleColor;
                paramsContainer.MeterParams.TrajectoryDiameter = accelerometerHud.GetTrajectoryDiameterPx(_options.VideoWidth);
                paramsContainer.MeterParams.TrajectoryMinDiameter = accelerometerHud.GetTrajectoryDiameterMinPx(_options.VideoWidth);
                paramsContainer.MeterParams.TrajectoryCircleColor = accelerometerHud.MeterOptions.TrajectoryCircleColor;
                paramsContainer.MeterParams.TrajectoryCircleEndColor = accelerometerHud.MeterOptions.TrajectoryCircleEndColor;
                // The trajectory count and step are fixed values here rather than coming from the
                // options.
                paramsContainer.MeterParams.TrajectoryCount = 10;
                paramsContainer.MeterParams.TrajectoryStep = 1;
            }

            if (lapTimeHud != null)
            {
                var layout = lapTimeHud;
                paramsContainer.LapParams.Rect = getRect(layout, _options);


                paramsContainer.LapParams.BestLapNumber = videoOptions.BestLap.LapNumber;
                paramsContainer.LapParams.BestLapTime = videoOptions.BestLap.LapTime.TotalMilliseconds;
                paramsContainer.LapParams.DisplayBestLapTime = videoOptions.BestLap.FormattedLapTime;
                paramsContainer.LapParams.TotalLapCount = videoOptions.TotalLap;
                // Gives the milliseconds from the start of the first lap to the start of the
                // export. The row offset of ExportLaps[0] is converted at 1000/Rate ms per row,
                // then SectorOffset is added and BeforeMargin subtracted. Example: first lap at
                // row 100, export lap at row 700, Rate 10, offset 0 and a 5 s margin give 600*100
                // - 5000 = 55000 ms. This uses ExportLaps[0], while the row range below uses the
                // minimum StartIndex.
                paramsContainer.LapParams.MovieStartTime = ((videoOptions.ExportLaps[0].StartIndex - videoOptions.FirstLap.StartIndex) * (1000 / (double)videoOptions.Rows.Rate)) + videoOptions.SectorOffset.TotalMilliseconds - _options.BeforeMargin.TotalMilliseconds;
                // Render points are fractions of the HUD size. Counts sit at 18% of the width and
                // times at 93%, with the three rows at 30%, 56.6% and 83.4% of the height. For
                // example, a 400x200 HUD puts the total lap count at (72, 60).
                paramsContainer.LapParams.LapTotalCountRenderPoint = new PackablePoint((int)Math.Round(layout.GetWidthPx(_options.VideoWidth) * 0.18), (int)Math.Round(layout.GetHeightPx(_options.VideoHeight) * 0.30));
                paramsContainer.LapParams.BestLapCountRenderPoint = new PackablePoint((int)Math.Round(layout.GetWidthPx(_options.VideoWidth) * 0.18), (int)Math.Round(layout.GetHeightPx(_options.VideoHeight) * 0.566));
                paramsContainer.LapParams.ThisLapCountRenderPoint = new PackablePoint((int)Math.Round(layout.GetWidthPx(_options.VideoWidth) * 0.18), (int)Math.Round(layout.GetHeightPx(_options.VideoHeight) * 0.834));
                paramsContainer.LapParams.LapTotalTimeRenderPoint = new PackablePoint((int)Math.Round(layout.GetWidthPx(_options.VideoWidth) * 0.93), (int)Math.Round(layout.GetHeightPx(_options.VideoHeight) * 0.30));
                paramsContainer.LapParams.BestLapTimeRenderPoint = new PackablePoint((int)Math.Round(layout.GetWidthPx(_options.VideoWidth) * 0.93), (int)Math.Round(layout.GetHeightPx(_options.VideoHeight) * 0.566));
                paramsContainer.LapParams.ThisLapTimeRenderPoint = new PackablePoint((int)Math.Round(layout.GetWidthPx(_options.VideoWidth) * 0.93), (int)Math.Round(layout.GetHeightPx(_options.VideoHeight) * 0.834));
                paramsContainer.LapParams.ThisTextRenderPoint = new PackablePoint((int)Math.Round(layout.GetWidthPx(_options.VideoWidth) * 0.48), (int)Math.Round(layout.GetHeightPx(_options.VideoHeight) * 0.834));
                paramsContainer.LapParams.LapBaseImagePath = Path.Combine(layout.SpecificPath, "background.png");

                // Preview sprites come from different folders, and all seven points move up by 2%
                // of the HUD height; for example, a 200 px HUD moves them 4 px up.
                if (_options.IsUsePreviewSprite)
                {
                    paramsContainer.LapParams.LapTextFolderPath = Path.Combine(layout.SpecificPath, $"Text{Path.DirectorySeparatorChar}PreviewBold{Path.DirectorySeparatorChar}");
                    paramsContainer.LapParams.LapTimeFolderPath = Path.Combine(layout.SpecificPath, $"Text{Path.DirectorySeparatorChar}PreviewNormal{Path.DirectorySeparatorChar}");

                    var previewOffsetY = (int)Math.Round(layout.GetHeightPx(_options.VideoHeight) * 0.02);
                    paramsContainer.LapParams.LapTotalTimeRenderPoint.Y -= previewOffsetY;
                    paramsContainer.LapParams.BestLapTimeRenderPoint.Y -= previewOffsetY;
                    paramsContainer.LapParams.ThisLapTimeRenderPoint.Y -= previewOffsetY;
                    paramsContainer.LapParams.LapTotalCountRenderPoint.Y -= previewOffsetY;
                    paramsContainer.LapParams.BestLapCountRenderPoint.Y -= previewOffsetY;
                    paramsContainer.LapParams.ThisLapCountRenderPoint.Y -= previewOffsetY;
                    paramsContainer.LapParams.ThisTextRenderPoint.Y -= previewOffsetY;
                }
                else
                {
                    paramsContainer.LapParams.LapTextFolderPath = Path.Combine(layout.SpecificPath, $"Text{Path.DirectorySeparatorChar}Bold{Path.DirectorySeparatorChar}");
                    paramsContainer.LapParams.LapTimeFolderPath = Path.Combine(layout.SpecificPath, $"Text{Path.DirectorySeparatorChar}Normal{Path.DirectorySeparatorChar}");
                }

                if (_options.IsUsePreviewSprite)
                {
                    // Preview text is 13.91% of the HUD height and normal text is 7.82%; for a 200
                    // px HUD that is 28 px versus 16 px.
                    paramsContainer.LapParams.LapTextHeight = (int)Math.Round(layout.GetHeightPx(_options.VideoHeight) * 0.1391);
                }
                else
                {
                    paramsContainer.LapParams.LapTextHeight = (int)Math.Round(layout.GetHeightPx(_options.VideoHeight) * 0.0782);
                }


                // Only the time sprite folder is resized into a per-video temp folder, and
                // LapTimeFolderPath is repointed to that folder. LapTextFolderPath keeps pointing
                // at the source sprites. The video index in the folder name keeps the two videos'
                // sprites apart.
                var tempPath = Path.Combine(_options.TempFolderPath, $"LapText{videoIndex}{Path.DirectorySeparatorChar}Normal{Path.DirectorySeparatorChar}");
                GeneratePreScaledText(paramsContainer.LapParams.LapTimeFolderPath, tempPath, paramsContainer.LapParams.LapTextHeight);
                paramsContainer.LapParams.LapTimeFolderPath = tempPath;
            }

            if (cornerSpeedHud != null) // 最小コーナリング速度とその待機時間の描画
            {
                var layout = cornerSpeedHud;
                paramsContainer.CornerSpeedParams.Rect = getRect(layout, _options);
                paramsContainer.CornerSpeedParams.BaseImagePath = Path.Combine(layout.SpecificPath, "background.png");
                paramsContainer.CornerSpeedParams.TextFolderPath = Path.Combine(layout.SpecificPath, $"Text{Path.DirectorySeparatorChar}");
                // Both speeds share a row at 58.2% of the height, with the maximum at 24.84% of
                // the width and the minimum at 75.39%.
                paramsContainer.CornerSpeedParams.MaxSpeedRenderPoint = new PackablePoint((int)Math.Round(layout.GetWidthPx(_options.VideoWidth) * 0.2484), (int)Math.Round(layout.GetHeightPx(_options.VideoHeight) * 0.582));
                paramsContainer.CornerSpeedParams.MinSpeedRenderPoint = new PackablePoint((int)Math.Round(layout.GetWidthPx(_options.VideoWidth) * 0.7539), (int)Math.Round(layout.GetHeightPx(_options.VideoHeight) * 0.582));
                paramsContainer.CornerSpeedParams.TextHeight = (int)Math.Round(layout.GetHeightPx(_options.VideoHeight) * 0.2304);


                // The resized copies replace the source folder in the container, so the renderer
                // reads sprites already at TextHeight.
                var tempPath = Path.Combine(_options.TempFolderPath, $"CornerSpeedText{videoIndex}{Path.DirectorySeparatorChar}");
                GeneratePreScaledText(paramsContainer.CornerSpeedParams.TextFolderPath, tempPath, paramsContainer.CornerSpeedParams.TextHeight);
                paramsContainer.CornerSpeedParams.TextFolderPath = tempPath;
            }

            if (graphHud != null) // グラフ描画
            {
                var layout = graphHud;
                paramsContainer.GraphParams.Rect = getRect(layout, _options);

                paramsContainer.GraphParams.BestLinePlotColor = new PackableColor(246, 171, 0);
                paramsContainer.GraphParams.BestLinePlotStrokeColor = new PackableColor(246, 171, 0);
                paramsContainer.GraphParams.CurrentLinePlotColor = new PackableColor(255, 0, 0);
                paramsContainer.GraphParams.CurrentLinePlotStrokeColor = new PackableColor(255, 0, 0);

                var rectWidth = paramsContainer.GraphParams.Rect.Width;
                // At 1000 px or wider, the diameter is 0.3% of the width capped at 3; below that,
                // it is 0.3% with a floor of 0.8. For example, 1200 gives 3.0, 800 gives 2.4 and
                // 200 gives 0.8. The current line uses 0.4% with a cap of 4 and a floor of 1.2.
                paramsContainer.GraphParams.BestLinePlotDiameter = rectWidth >= 1000 ? Math.Min(rectWidth * 0.003f, 3.0f) : Math.Max(rectWidth * 0.003f, 0.8f);
                paramsContainer.GraphParams.CurrentLinePlotDiameter = rectWidth >= 1000 ? Math.Min(rectWidth * 0.004f, 4.0f) : Math.Max(rectWidth * 0.004f, 1.2f);
            }

            if (mapHud != null) // コース図描画
            {
                var layout = mapHud;
                paramsContainer.MapParams.Rect = getRect(layout, _options);
                paramsContainer.MapParams.MapFps = _options.Fps;
                paramsContainer.MapParams.MapImagePath = videoOptions.MapImagePath;
                paramsContainer.MapParams.CurrentPlotColor = new PackableColor(230, 0, 18);
                paramsContainer.MapParams.CurrentPlotStrokeColor = new PackableColor(255, 0, 0);

                var rectMinSide = Math.Min(paramsContainer.MapParams.Rect.Width, paramsContainer.MapParams.Rect.Height);
                // When the shorter side is 400 px or more, the diameter is 1.25% of it capped at
                // 5; below that, it is 1.25% with a floor of 2. For example, 600 gives 5, 300
                // gives 3.75 and 100 gives 2.
                paramsContainer.MapParams.MapPlotDiameter = rectMinSide >= 400 ? Math.Min(rectMinSide * 0.0125f, 5.0f) : Math.Max(rectMinSide * 0.0125f, 2.0f);
            }

            if (sectorTimeHud != null) // セクTIME描画
            {
                var layout = sectorTimeHud;
                paramsContainer.SectorParams.Rect = getRect(layout, _options);
                paramsContainer.SectorParams.BaseImagePath = Path.Combine(layout.SpecificPath, "background.png");
                paramsContainer.SectorParams.TextFolderPath = Path.Combine(layout.SpecificPath, $"Text{Path.DirectorySeparatorChar}Bold{Path.DirectorySeparatorChar}");
                paramsContainer.SectorParams.BestLapTextFolderPath = Path.Combine(layout.SpecificPath, $"Text{Path.DirectorySeparatorChar}Normal{Path.DirectorySeparatorChar}");
                paramsContainer.SectorParams.BestLapNumberRenderPoint = new PackablePoint((int)Math.Round(layout.GetWidthPx(_options.VideoWidth) * 0.42578), (int)Math.Round(layout.GetHeightPx(_options.VideoHeight) * 0.42698019));
                paramsContainer.SectorParams.BestLapRecordRenderPoint = new PackablePoint((int)Math.Round(layout.GetWidthPx(_options.VideoWidth) * 0.24869), (int)Math.Round(layout.GetHeightPx(_options.VideoHeight) * 0.61386138));
                paramsContainer.SectorParams.DiffRenderPoint = new PackablePoint((int)Math.Round(layout.GetWidthPx(_options.VideoWidth) * 0.75234), (int)Math.Round(layout.GetHeightPx(_options.VideoHeight) * 0.61386138));
                paramsContainer.SectorParams.TextHeight = (int)Math.Round(layout.GetHeightPx(_options.VideoHeight) * 0.1703296);
                paramsContainer.SectorParams.BestLapNumberTextHeight = (int)Math.Round(layout.GetHeightPx(_options.VideoHeight) * 0.106435);

                // The two sector sprite sets go to folders suffixed 1 and 2 after the video index;
                // video 0 gets SectorTimeHud01 and SectorTimeHud02. Each set is resized to its own
                // height.
                var tempPath = Path.Combine(_options.TempFolderPath, $"SectorTimeHud{videoIndex}1{Path.DirectorySeparatorChar}");
                GeneratePreScaledText(paramsContainer.SectorParams.TextFolderPath, tempPath, paramsContainer.SectorParams.TextHeight);
                paramsContainer.SectorParams.TextFolderPath = tempPath;

                var tempPathBestLap = Path.Combine(_options.TempFolderPath, $"SectorTimeHud{videoIndex}2{Path.DirectorySeparatorChar}");
                GeneratePreScaledText(paramsContainer.SectorParams.BestLapTextFolderPath, tempPathBestLap, paramsContainer.SectorParams.BestLapNumberTextHeight);
                paramsContainer.SectorParams.BestLapTextFolderPath = tempPathBestLap;
            }

            if (tripHud != null) // Trip描画
            {
                var layout = tripHud;
                paramsContainer.TripParams.Rect = getRect(layout, _options);
                paramsContainer.TripParams.BaseImagePath = Path.Combine(layout.SpecificPath, "background.png");
                // Trip text fills the whole HUD height and is drawn from the HUD origin.
                paramsContainer.TripParams.TextHeight = (int)Math.Round(layout.GetHeightPx(_options.VideoHeight) * 1.0000);
                paramsContainer.TripParams.TextRenderPoint = new PackablePoint(0, 0);
                paramsContainer.TripParams.TextFolderPath = Path.Combine(layout.SpecificPath, $"Text{Path.DirectorySeparatorChar}");

                var tempPath = Path.Combine(_options.TempFolderPath, $"TripText{videoIndex}{Path.DirectorySeparatorChar}");
                GeneratePreScaledText(paramsContainer.TripParams.TextFolderPath, tempPath, paramsContainer.TripParams.TextHeight);
                paramsContainer.TripParams.TextFolderPath = tempPath;
            }

            // The start row is the earliest export-lap start, moved by SectorOffset and back by
            // BeforeMargin, both converted to rows by truncation and clamped at 0. The end row is
            // the latest lap end plus the AfterMargin rows, clamped to the last row. Example: Rate
            // 10, earliest start 50, offset 0 and an 8 s margin give 50 - 80, which clamps to 0.
            var exportStartRowIndex = Math.Max(videoOptions.ExportLaps.Min(x => x.StartIndex) + (int)(videoOptions.SectorOffset.TotalSeconds * videoOptions.Rows.Rate) - (int)(_options.BeforeMargin.TotalSeconds * videoOptions.Rows.Rate), 0);
            var endRowIndex = Math.Min(videoOptions.ExportLaps.Max(x => x.EndIndex) + (int)(_options.AfterMargin.TotalSeconds * videoOptions.Rows.Rate), videoOptions.Rows.Count - 1);


            var speedMeterMixer = new SpeedMeterMixer(_options);
            var accelerometerMixer = new AccelerometerMixer(_options);
            var lapIndicatorMixer = new LapIndicatorMixer(_options, videoOptions);
            var cornerSpeedMixer = new CornerSpeedMixer(_options, videoOptions);
            // The graph compares against the other video. For video 0 in a single-video export
            // this is the null Video2.
            var graphMixer = new GraphMixer(_options, videoOptions, videoIndex == 0 ? _options.GetVideo(1) : _options.GetVideo(0));
            var mapMixer = new MapMixer(_options, videoOptions);

            // Both ends of the range are included. Only the speed meter, accelerometer and lap
            // indicator take data per row. AddAnalyzedLap runs after the loop, once every row has
            // been added.
            for (int currentIndex = exportStartRowIndex; currentIndex <= endRowIndex; currentIndex++)
            {
                var row = videoOptions.Rows[currentIndex];
                // On the last row of the data, that row is reused as its own successor so the
                // index stays in range.
                var nextRow = (currentIndex + 1) < videoOptions.Rows.Count ? videoOptions.Rows[currentIndex + 1] : videoOptions.Rows[currentIndex];
                if (speedMeterHud != null)
                {
                    speedMeterMixer.AddRow(row, nextRow, paramsContainer, videoOptions.SpeedMeterOptions);
                }
                if (accelerometerHud != null)
                {
                    accelerometerMixer.AddRow(videoOptions.Rows, currentIndex, paramsContainer, (int)accelerometerHud.GetWidthPx(_options.VideoWidth), accelerometerHud.MeterOptions.MaxValue);
                }
                if (lapTimeHud != null)
                {
                    lapIndicatorMixer.AddRow(currentIndex, paramsContainer);
                }
            }
            if (lapTimeHud != null)
            {
                lapIndicatorMixer.AddAnalyzedLap(paramsContainer);
            }
            if (cornerSpeedHud != null)
            {
                cornerSpeedMixer.AddCornerSpeedData(exportStartRowIndex, endRowIndex, paramsContainer);
            }
            if (graphHud != null)
            {
                const int alignment = 8;
                // The graph width is rounded to the nearest multiple of 8, and the height is
                // scaled by the same ratio to keep the aspect. Example: 413 px gives 51.625,
                // rounded to 52, so 416; a 200 px height becomes about 201.45, rounded to 201.
                // Math.Round rounds halves to even, so 404 px gives 50.5, rounded to 50, so 400.
                var adjustedPixelWidth = (int)(Math.Round(graphHud.GetWidthPx(_options.VideoWidth) / alignment) * alignment);
                var ratio = adjustedPixelWidth / (graphHud.GetWidthPx(_options.VideoWidth));
                var adjustedPixelHeight = (int)(Math.Round(graphHud.GetHeightPx(_options.VideoHeight) * ratio));

                // With no Video2 the graph compares against the best lap; otherwise it compares
                // against the other video. The axis is always distance.
                graphMixer.GenerateImages(adjustedPixelWidth, adjustedPixelHeight, _options.GetVideo(1) == null ? GraphMixer.GraphCompareTarget.BestLap : GraphMixer.GraphCompareTarget.OtherVideo, GraphMixer.GraphAxis.Distance, paramsContainer);
            }
            if (mapHud != null)
            {
                const int alignment = 8;
                // The map uses the same multiple-of-8 width rounding and proportional height as
                // the graph.
                var adjustedPixelWidth = (int)(Math.Round(mapHud.GetWidthPx(_options.VideoWidth) / alignment) * alignment);
                var ratio = adjustedPixelWidth / mapHud.GetWidthPx(_options.VideoWidth);
                var adjustedPixelHeight = (int)(Math.Round(mapHud.GetHeightPx(_options.VideoHeight) * ratio));

                mapMixer.ConstructMapTracing(adjustedPixelWidth, adjustedPixelHeight, paramsContainer, videoOptions.Rows, _options.CoursePackage);
            }

            if (sectorTimeHud != null)
            {
                // The sector and trip mixers are created only when their HUD exists, unlike the
                // mixers built before the loop.
                var sectorMixer = new SectorMixer(_options, videoOptions);
                sectorMixer.AddSectorData(exportStartRowIndex, endRowIndex, paramsContainer);
            }

            if (tripHud != null)
            {
                var tripMixer = new TripMixer(_options, videoOptions);
                tripMixer.AddTripData(exportStartRowIndex, endRowIndex, paramsContainer);
            }

            // Everything gathered above is written to this video's ContainerPath in a single call.
            paramsContainer.Serialize(videoOptions.ContainerPath);
        }

        /// <summary>
        /// The first call builds the filter definition for video 0. If Video2 is set, the
        /// definition for video 1 is concatenated to it, stacked according to IsVerticalStack. The
        /// result is cached, so option changes made after that first call do not reach the script.
        /// Each call rewrites FilterPath as UTF-8 without a byte order mark.
        /// </summary>
        public void ExportFilters()
        {
            if (_scriptGenerator == null)
            {
                var script = MovieFilterGenerator.GenerateScriptDefinition(_options, 0);
                if (_options.Video2 != null)
                {
                    var script2 = MovieFilterGenerator.GenerateScriptDefinition(_options, 1);
                    MovieFilterGenerator.Concat(script, script2, _options.IsVerticalStack, false);
                }
                else // シングル動画時に音声を取るように
                {
                    // The audio stream selector is applied to source 0, stream 0.
                    MovieFilterGenerator.UseExplicitMapping(script, new FileSource(0, 0) { StreamSpecifier = "a" });
                }
                _scriptGenerator = new ScriptGenerator(script);
            }
            var filterText = _scriptGenerator.Generate(true);
            File.WriteAllText(_options.FilterPath, filterText, new UTF8Encoding(false));
        }

        /// <summary>
        /// Throws ArgumentNullException for a null profile, and InvalidOperationException until
        /// ExportFilters has built the generator. FilterPath is passed so that the arguments refer
        /// to the file ExportFilters writes.
        /// </summary>
        public string GetEncoderArguments(EncodeProfile profile)
        {
            if (profile == null)
            {
                throw new ArgumentNullException(nameof(profile));
            }
            if (_scriptGenerator == null)
            {
                throw new InvalidOperationException();
            }

            var filterFilePath = _options.FilterPath;
            return _scriptGenerator.GenerateArguments(filterFilePath, profile);
        }
    }
}
