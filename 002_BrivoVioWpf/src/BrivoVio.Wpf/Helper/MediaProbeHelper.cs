/*
 * Runs the configured probe executable on one media file and scrapes the text output to fill a
 * MediaProbeResult. Stdout and stderr are merged and split into lines. Bitrate and duration come
 * from the first line containing "Duration:", and resolution and frame rate come from the first
 * H.264 video stream line. Any value that cannot be parsed keeps its sentinel default.
 */
using BrivoVio.Library.Common;
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace BrivoVio.Wpf.Helper
{
    public class MediaProbeHelper
    {
        private readonly MediaFileHelperOption _mediaFileOption;

        public MediaProbeHelper(MediaFileHelperOption mediaFileOption)
        {
            _mediaFileOption = mediaFileOption;
        }

        public MediaProbeResult Analyze(string filePath)
        {
            // Passing the file path through ArgumentList quotes it as one argument, so paths with
            // spaces are handled.
            var psi = new ProcessStartInfo(_mediaFileOption.ProbePath);
            psi.ArgumentList.Add("-hide_banner");
            psi.ArgumentList.Add(filePath);
            psi.RedirectStandardOutput = true;
            psi.RedirectStandardError = true;
            psi.CreateNoWindow = true;
            psi.UseShellExecute = false;

            using var p = new Process();
            p.StartInfo = psi;
            p.Start();
            // Reading the two streams concurrently keeps either pipe from filling and blocking the
            // child process.
            var stderrTask = p.StandardError.ReadToEndAsync();
            string stdout = p.StandardOutput.ReadToEnd();
            string stderr = stderrTask.Result;
            p.WaitForExit();

            // 各ログ行
            var lines = $"{stdout}\n{stderr}".Split('\n', StringSplitOptions.RemoveEmptyEntries);

            // `Duration: ` を含むログ行
            var durationLine = lines.FirstOrDefault(x => x.Contains("Duration:", StringComparison.InvariantCultureIgnoreCase)) ?? "";

            // `h264` を含むログ行
            var videoLine = lines.FirstOrDefault(x => x.Contains("Video: h264 (", StringComparison.InvariantCultureIgnoreCase)) ?? "";

            // The result starts with sentinels: -1 for the numbers and TimeSpan.MinValue for the
            // duration.
            var ret = new MediaProbeResult();

            // For example, "..., bitrate: 1234 kb/s" gives 1234. When nothing matches, the empty
            // group value fails TryParse and the sentinel stays.
            var durationGroups = Regex.Match(durationLine, @"bitrate: (\d+) kb").Groups;
            if (durationGroups.Count >= 2 && int.TryParse(durationGroups[1].Value, out var bitrate))
            {
                ret.Bitrate = bitrate;
            }

            // The fractional digits are read as a decimal fraction, not as a count of
            // milliseconds. "Duration: 00:01:02.50" gives 62 s plus 0.50 s, which is 62.5 s.
            var durationTimeGroups = Regex.Match(durationLine, @"Duration: (?<hour>\d+):(?<min>\d+):(?<sec>\d+)\.(?<mills>\d+)").Groups;
            if (durationTimeGroups.Count >= 5
                && int.TryParse(durationTimeGroups["hour"].Value, out var h) && int.TryParse(durationTimeGroups["min"].Value, out var m) && int.TryParse(durationTimeGroups["sec"].Value, out var s) && int.TryParse(durationTimeGroups["mills"].Value, out var millsec))
            {
                ret.Duration = new TimeSpan(h, m, s);
                ret.Duration += TimeSpan.FromSeconds(double.Parse($"0.{durationTimeGroups["mills"].Value}", CultureInfo.InvariantCulture));
            }

            // The pattern needs a space, then at least two digits, an "x" and at least two digits,
            // and later a number followed by " fps". From ", 1920x1080, ... 29.97 fps" it takes
            // 1920, 1080 and 29.97.
            var resolutionGroups = Regex.Match(videoLine, @" (?<resolution>\d\d+x\d\d+).+ (?<fps>\d+(?:\.\d+)?) fps").Groups;

            if (resolutionGroups.Count >= 3 && double.TryParse(resolutionGroups["fps"].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var fps))
            {
                var d = resolutionGroups["resolution"].Value.Split("x");
                ret.Width = int.Parse(d[0], CultureInfo.InvariantCulture);
                ret.Height = int.Parse(d[1], CultureInfo.InvariantCulture);
                // Math.Round rounds halves to even by default, so 29.97 becomes 30 and 24.5
                // becomes 24.
                ret.Framerate = (int)Math.Round(fps);
            }

            return ret;
        }
    }

    /// <summary>
    /// Values that the probe output did not provide keep the constructor's sentinels, so callers
    /// must check for -1 and TimeSpan.MinValue.
    /// </summary>
    public class MediaProbeResult
    {
        public MediaProbeResult()
        {
            Width = -1;
            Height = -1;
            Framerate = -1;
            Bitrate = -1;
            Duration = TimeSpan.MinValue;
        }

        public int Width { get; set; }
        public int Height { get; set; }
        public int Framerate { get; set; }
        public int Bitrate { get; set; }

        public TimeSpan Duration { get; set; }
    }
}
