/*
 * Reads a track header box payload from a stream, given its Mp4Box header, into immutable
 * properties. Load seeks to the payload, then reads fields strictly in file order: version and
 * flags, creation and modification times, track ID, duration, layer, alternate group, volume, the
 * 36-byte matrix, width and height. Fixed-size gaps between fields are passed over with relative
 * seeks, so every read and seek must stay in sequence for later fields to line up. The version
 * byte selects 32-bit or 64-bit widths for the times and duration.
 */
using System;
using System.IO;

namespace BrivoVio.Library.Gps.Mp4
{
    // see ISO/IEC 14496-12
    public class TkhdBox
    {
        /// <summary>
        /// Epoch, in UTC, that the creation and modification second counts start from.
        /// </summary>
        private readonly static DateTimeOffset _1904Date = new DateTimeOffset(1904, 1, 1, 0, 0, 0, TimeSpan.Zero);

        /// <summary>
        /// 0 for 32bit TkhdBox, 1 for 64bit TkhdBox.
        /// </summary>
        public int Version { get; }

        /// <summary>
        /// 24bit.
        /// </summary>
        public byte[] Flags { get; }

        public DateTime CreationTime { get; }
        public DateTime ModificationTime { get; }
        /// <summary>
        /// NOT zero.
        /// </summary>
        public uint TrackId { get; }
        /// <summary>
        /// same to Duration in <see cref="MvhdBox"/>.
        /// </summary>
        public long Duration { get; }

        public ushort Layer { get; }

        public ushort AlternateGroup { get; }

        public float Volume { get; }

        /// <summary>
        /// The 36 matrix bytes as stored, not decoded.
        /// </summary>
        public byte[] MatrixStructure { get; }

        public float Width { get; }
        public float Height { get; }

        public TkhdBox(int version, byte[] flags, DateTime creationTime, DateTime modificationTime, uint trackId, long duration, ushort layer, ushort alternateGroup, float volume, byte[] matrixStructure, float width, float height)
        {
            Version = version;
            Flags = flags;
            CreationTime = creationTime;
            ModificationTime = modificationTime;
            TrackId = trackId;
            Duration = duration;
            Layer = layer;
            AlternateGroup = alternateGroup;
            Volume = volume;
            MatrixStructure = matrixStructure;
            Width = width;
            Height = height;
        }

        public static TkhdBox Load(Mp4Box rawBox, Stream stream)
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
            // Any version other than 0, including -1 from ReadByte at end of stream, takes the
            // 64-bit path, so the two times take 8 or 16 bytes.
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
            uint trackId = NativeBinaryHelper.GetUIntValue(buffer, 0);

            // Skips the 4 bytes between the track ID and the duration.
            stream.Seek(4, SeekOrigin.Current);
            long duration;
            // Duration width follows the same version rule as the times; e.g. version 0 reads 4
            // bytes here and version 1 reads 8, which shifts every later field.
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

            // Skips the 8 bytes between the duration and the layer.
            stream.Seek(8, SeekOrigin.Current);

            // Layer and alternate group are both read as unsigned 16-bit values.
            stream.Read(buffer, 0, 2);
            var layer = NativeBinaryHelper.GetUShortValue(buffer, 0);

            stream.Read(buffer, 0, 2);
            var alternateGroup = NativeBinaryHelper.GetUShortValue(buffer, 0);

            stream.Read(buffer, 0, 2);
            float volume = NativeBinaryHelper.GetFixedPoint16Value(buffer, 0);

            // Skips the 2 bytes after the volume so the matrix read starts at its field.
            stream.Seek(2, SeekOrigin.Current);

            // Nine 32-bit values, kept as raw bytes.
            var matrixStructure = new byte[36];
            stream.Read(matrixStructure, 0, matrixStructure.Length);

            // Width and height come last, and the stream is left just after them.
            stream.Read(buffer, 0, 4);
            float width = NativeBinaryHelper.GetFixedPoint32Value(buffer, 0);

            stream.Read(buffer, 0, 4);
            float height = NativeBinaryHelper.GetFixedPoint32Value(buffer, 0);


            return new TkhdBox(
                                 version: version,
                                 flags: flags,
                                 creationTime: creationTime,
                                 modificationTime: modificationTime,
                                 trackId: trackId,
                                 duration: duration,
                                 layer: layer,
                                 alternateGroup: alternateGroup,
                                 volume: volume,
                                 matrixStructure: matrixStructure,
                                 width: width,
                                 height: height
                             );
        }
    }
}
