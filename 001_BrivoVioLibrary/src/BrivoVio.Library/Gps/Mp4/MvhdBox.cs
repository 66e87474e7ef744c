/*
 * Reads the movie header box payload from a stream, given its Mp4Box header, into immutable
 * properties. Load seeks to the payload itself, so the caller's stream position does not matter,
 * then reads the version byte, three flag bytes, the 32-bit or 64-bit creation and modification
 * times, the time scale, the duration, the rate and the volume in file order. MovieLength turns
 * the duration, counted in time-scale units, into a TimeSpan.
 */
using System;
using System.IO;

namespace BrivoVio.Library.Gps.Mp4
{
    // see ISO/IEC 14496-12
    public class MvhdBox
    {
        /// <summary>
        /// Epoch, in UTC, that the box's creation and modification second counts start from.
        /// </summary>
        private readonly static DateTimeOffset _1904Date = new DateTimeOffset(1904, 1, 1, 0, 0, 0, TimeSpan.Zero);

        public MvhdBox(int version, byte[] flags, DateTime creationTime, DateTime modificationTime, uint timeScale, long duration, float rate, float volume)
        {
            Version = version;
            Flags = flags;
            CreationTime = creationTime;
            ModificationTime = modificationTime;
            TimeScale = timeScale;
            Duration = duration;
            Rate = rate;
            Volume = volume;
        }

        public int Version { get; }

        /// <summary>
        /// 24 bits.
        /// </summary>
        public byte[] Flags { get; }

        public DateTime CreationTime { get; }
        public DateTime ModificationTime { get; }

        public uint TimeScale { get; }

        public long Duration { get; }

        /// <summary>
        /// TimeScale is units per second; e.g. TimeScale 600 and Duration 36000 give 60 seconds. A
        /// zero TimeScale makes the quotient non-finite, and TimeSpan.FromSeconds then throws.
        /// </summary>
        public TimeSpan MovieLength { get => TimeSpan.FromSeconds((double)Duration / TimeScale); }

        /// <summary>
        /// fixed point 16.16 number indicating the preferred rate to play the movie
        /// </summary>
        public float Rate { get; }

        /// <summary>
        /// fixed point 8.8 number indicating the preferred playback volume.
        /// </summary>
        public float Volume { get; }

        public static MvhdBox Load(Mp4Box rawBox, Stream stream)
        {
            if (rawBox == null)
            {
                throw new ArgumentNullException("rawBox");
            }

            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            stream.Seek(rawBox.Index + rawBox.HeaderLength, SeekOrigin.Begin);
            int version = stream.ReadByte();
            var flags = new byte[3];
            stream.Read(flags, 0, flags.Length);
            var buffer = new byte[8];

            DateTime creationTime;
            DateTime modificationTime;
            // Version 0 stores both times as 32-bit values; any other version byte, including -1
            // from ReadByte at end of stream, takes the 64-bit layout.
            if (version == 0)
            {
                stream.Read(buffer, 0, 8);
                creationTime = _1904Date.AddSeconds(NativeBinaryHelper.GetUIntValue(buffer, 0)).UtcDateTime;
                modificationTime = _1904Date.AddSeconds(NativeBinaryHelper.GetUIntValue(buffer, 4)).UtcDateTime;
            }
            else
            {
                var buffer1 = new byte[16];
                stream.Read(buffer1, 0, 16);
                // A 64-bit second count outside the DateTimeOffset range makes AddSeconds throw
                // ArgumentOutOfRangeException.
                creationTime = _1904Date.AddSeconds(NativeBinaryHelper.GetLongValue(buffer1, 0)).UtcDateTime;
                modificationTime = _1904Date.AddSeconds(NativeBinaryHelper.GetLongValue(buffer1, 8)).UtcDateTime;
            }

            stream.Read(buffer, 0, 4);
            uint timeScale = NativeBinaryHelper.GetUIntValue(buffer, 0);
            long duration;
            // Duration width follows the same version rule as the times, so both branches must
            // stay in step for rate and volume to line up.
            if (version == 0)
            {
                stream.Read(buffer, 0, 4);
                duration = NativeBinaryHelper.GetUIntValue(buffer, 0);
            }
            else
            {
                stream.Read(buffer, 0, 8);
                duration = NativeBinaryHelper.GetLongValue(buffer, 0);
            }

            // Reading stops after the volume, leaving the stream inside the box, so any caller
            // reading more must seek first.
            stream.Read(buffer, 0, 4);
            float rate = NativeBinaryHelper.GetFixedPoint32Value(buffer, 0);

            stream.Read(buffer, 0, 2);
            float volume = NativeBinaryHelper.GetFixedPoint16Value(buffer, 0);
            return new MvhdBox(
                    version: version,
                    flags: flags,
                    creationTime: creationTime,
                    modificationTime: modificationTime,
                    timeScale: timeScale,
                    duration: duration,
                    rate: rate,
                    volume: volume
                );
        }
    }
}
