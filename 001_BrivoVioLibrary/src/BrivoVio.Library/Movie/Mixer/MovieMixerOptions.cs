/*
 * Settings shared by the whole mix: output, filter and temp paths, margins around the exported
 * laps, frame rates, output size, up to two per-video option sets, HUD display durations and
 * course data. GetVideo maps index 0 to Video1 and 1 to Video2 and throws for any other index.
 * Leaving Video2 null means single-video output.
 */
using System;
using BrivoVio.Library.Course;
using BrivoVio.Library.Movie.FFmpeg;

namespace BrivoVio.Library.Movie.Mixer
{
    public class MovieMixerOptions
    {
        /// <summary>
        /// 最終的なビデオの出力ファイル名
        /// </summary>
        public string OutputFilePath { get; set; } = string.Empty;
        /// <summary>
        /// フィルタ生成ファイルのパス
        /// </summary>
        public string FilterPath { get; set; } = string.Empty;
        /// <summary>
        /// 途中処理でのテンポラリファイル出力フォルダのパス
        /// </summary>
        public string TempFolderPath { get; set; } = string.Empty;

        public FilterProcessor FilterProcessor { get; set; }

        /// <summary>
        /// These margins widen the exported row range and shift the lap timer's start time in
        /// MovieMixer.
        /// </summary>
        public TimeSpan BeforeMargin { get; set; }
        public TimeSpan AfterMargin { get; set; }

        public int SpeedMeterFps { get; set; }

        public int AccelerometerFps { get; set; }

        public int Fps { get; set; }
        
        /// <summary>
        /// Used to turn fractional HUD layouts into pixel rectangles.
        /// </summary>
        public int VideoWidth { get; set; }
        public int VideoHeight { get; set; }

        public MovieMixerVideoOptions Video1 { get; set; }
        public MovieMixerVideoOptions Video2 { get; set; }
        public int LapTimeDisplaySecond { get; set; } // ラップタイム表示時間

        public int CornerSpeedThreshold { get; set; } // コーナリング検知速度

        public TimeSpan CornerSpeedDisplayLength { get; set; }
        public TimeSpan SectorDisplayLength { get; set; }

        public CoursePackage CoursePackage { get; set; }

        public MovieMixerVideoOptions GetVideo(int videoIndex)
        {
            if (videoIndex == 0)
            {
                return Video1;
            }
            else if (videoIndex == 1)
            {
                return Video2;
            }
            else
            {
                throw new ArgumentOutOfRangeException(nameof(videoIndex));
            }
        }

        /// <summary>
        /// Selects the preview lap sprite folders, the larger lap text height and the small upward
        /// shift applied in MovieMixer.
        /// </summary>
        public bool IsUsePreviewSprite { get; set; }

        /// <summary>
        /// 動画比較モード時に、上下に縦に並べて比較するか
        /// </summary>
        public bool IsVerticalStack { get; set; }
    }
}
