/*
 * Holds one encoding preset: output size, container format, video and audio codec names, frame
 * rate, hardware-acceleration settings, extra parameters, and a display name that can be looked up
 * by culture. The constructor stores each value as given. The one exception is the extra
 * parameters, which it copies into a new list, so later changes to the caller's sequence do not
 * reach the profile.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace BrivoVio.Library.Movie.FFmpeg
{
    public class EncodeProfile
    {
        public EncodeProfile(string name, Dictionary<string, string> localizedNames, int width, int height, string format, string videoCodec, int frameRate, string audioCodec, string hwaccel, string filterHwDevice, IEnumerable<string> specificParams)
        {
            Name = name;
            LocalizedNames = localizedNames;
            Width = width;
            Height = height;
            Format = format;
            VideoCodec = videoCodec;
            AudioCodec = audioCodec;
            FrameRate = frameRate;
            Hwaccel = hwaccel;
            FilterHwDevice = filterHwDevice;
            // ToList throws ArgumentNullException when specificParams is null, so callers with no
            // extra parameters must pass an empty sequence.
            SpecificParams = specificParams.ToList();
        }

        public string Name { get; set; } = string.Empty;
        public Dictionary<string, string> LocalizedNames { get; private set; }
        public string CurrentCultureLocalizedName
        {
            get
            {
                // The lookup key is the full culture name, such as "ja-JP", with no fallback to
                // the neutral culture, so an entry keyed "ja" is never matched and Name is
                // returned instead.
                var current = CultureInfo.CurrentCulture.Name;
                if (LocalizedNames == null || !LocalizedNames.ContainsKey(current))
                {
                    return Name;
                }
                return LocalizedNames[current];
            }
        }
        public int FrameRate { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public string Format { get; set; }
        public string VideoCodec { get; set; }
        public string AudioCodec { get; set; }
        public List<string> SpecificParams { get; private set; }
        public string Hwaccel { get; set; }
        public string FilterHwDevice { get; set; }
    }
}
