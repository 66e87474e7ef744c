/*
 * Probes whether the configured engine can use Quick Sync (qsv) hardware. Each probe runs the
 * engine executable once with an ffmpeg-style command line that feeds a generated test pattern and
 * discards the output. It then decides the result by searching both output streams for a fixed
 * marker text. Each result is cached in a nullable bool for the lifetime of this instance, so a
 * probe launches a process at most once after it succeeds. If the engine cannot be started,
 * Process.Start throws before the cache is set, so the next call tries again.
 */
using BrivoVio.Library.Common;
using System;
using System.Diagnostics;

namespace BrivoVio.Wpf.Helper
{
    public class HardwareTestHelper
    {
        /// <summary>
        /// Supplies EnginePath, the executable every probe launches.
        /// </summary>
        private readonly MediaFileHelperOption _mediaFileOption;

        public HardwareTestHelper(MediaFileHelperOption mediaFileOption)
        {
            _mediaFileOption = mediaFileOption;
        }

        /// <summary>
        /// Null means not probed yet. Once set, the stored answer is returned without starting a
        /// process.
        /// </summary>
        private bool? IsAvailableQsvCache { get; set; }

        public bool IsAvailableQsv()
        {
            if (IsAvailableQsvCache.HasValue)
            {
                return IsAvailableQsvCache.Value;
            }

            // The run initializes a qsv device and encodes zero seconds (-t 0) of a 1920x1080 test
            // source. The probe counts as available only if the engine reports its empty-output
            // message.
            var psi = new ProcessStartInfo(_mediaFileOption.EnginePath,
              "-init_hw_device qsv=qsv:hw -filter_hw_device qsv -hwaccel qsv -threads 1 -f lavfi -i testsrc=size=1920x1080 -t 0 -f null - -benchmark");
            psi.RedirectStandardOutput = true;
            psi.RedirectStandardError = true;
            psi.CreateNoWindow = true;
            psi.UseShellExecute = false;

            using var p = new Process();
            p.StartInfo = psi;
            p.Start();
            // Stderr is read asynchronously while stdout is read synchronously. If both were read
            // one after the other, a full stderr pipe could block the child and hang this call.
            var stderrTask = p.StandardError.ReadToEndAsync();
            string stdout = p.StandardOutput.ReadToEnd();
            string stderr = stderrTask.Result;
            // The wait happens after both streams have reached end of file, so no output is lost.
            p.WaitForExit();

            // The marker is searched case-insensitively in both streams. The result is true only
            // if the text appears; a non-zero exit code alone is not checked.
            IsAvailableQsvCache = stdout.Contains("Output file is empty, nothing was encoded", StringComparison.InvariantCultureIgnoreCase) ||
                                           stderr.Contains("Output file is empty, nothing was encoded", StringComparison.InvariantCultureIgnoreCase);

            return IsAvailableQsvCache.Value;
        }

        /// <summary>
        /// This cache works the same way as the one for the basic probe, but for the 2560-wide
        /// encode test.
        /// </summary>
        private bool? IsAvailableQsv2kCache { get; set; }

        public bool IsAvailableQsv2k()
        {
            if (IsAvailableQsv2kCache.HasValue)
            {
                return IsAvailableQsv2kCache.Value;
            }

            // The run encodes a single 2560x1080 frame with the h264_qsv encoder. It counts as
            // success only when the progress output shows one frame written.
            var psi = new ProcessStartInfo(_mediaFileOption.EnginePath,
              "-init_hw_device qsv=qsv:hw -filter_hw_device qsv -hwaccel qsv -threads 1 -f lavfi -i testsrc=size=2560x1080 -frames 1 -c:v h264_qsv -f null - -benchmark");
            psi.RedirectStandardOutput = true;
            psi.RedirectStandardError = true;
            psi.CreateNoWindow = true;
            psi.UseShellExecute = false;

            using var p = new Process();
            p.StartInfo = psi;
            p.Start();
            var stderrTask = p.StandardError.ReadToEndAsync();
            string stdout = p.StandardOutput.ReadToEnd();
            string stderr = stderrTask.Result;
            p.WaitForExit();

            // The marker includes the engine's padded frame counter, so the spacing must match the
            // output exactly for a success to be detected.
            IsAvailableQsv2kCache = stdout.Contains("frame=    1", StringComparison.InvariantCultureIgnoreCase) ||
                                           stderr.Contains("frame=    1", StringComparison.InvariantCultureIgnoreCase);

            return IsAvailableQsv2kCache.Value;
        }

        /// <summary>
        /// This cache works the same way as the one for the basic probe, but for the 3840-wide
        /// encode test.
        /// </summary>
        private bool? IsAvailableQsv4kCache { get; set; }

        public bool IsAvailableQsv4k()
        {
            if (IsAvailableQsv4kCache.HasValue)
            {
                return IsAvailableQsv4kCache.Value;
            }

            // This probe is the same as the 2560-wide test but with a 3840x1080 frame. Both tests
            // keep the height at 1080 and vary only the width.
            var psi = new ProcessStartInfo(_mediaFileOption.EnginePath,
              "-init_hw_device qsv=qsv:hw -filter_hw_device qsv -hwaccel qsv -threads 1 -f lavfi -i testsrc=size=3840x1080 -frames 1 -c:v h264_qsv -f null - -benchmark");
            psi.RedirectStandardOutput = true;
            psi.RedirectStandardError = true;
            psi.CreateNoWindow = true;
            psi.UseShellExecute = false;

            using var p = new Process();
            p.StartInfo = psi;
            p.Start();
            var stderrTask = p.StandardError.ReadToEndAsync();
            string stdout = p.StandardOutput.ReadToEnd();
            string stderr = stderrTask.Result;
            p.WaitForExit();

            IsAvailableQsv4kCache = stdout.Contains("frame=    1", StringComparison.InvariantCultureIgnoreCase) ||
                                           stderr.Contains("frame=    1", StringComparison.InvariantCultureIgnoreCase);

            return IsAvailableQsv4kCache.Value;
        }
    }
}
