/*
 * Reads a full box that gives either one shared size for all samples or a size per sample, and in
 * both cases exposes one size per sample in EntrySize. Load seeks to the payload via the Mp4Box
 * header, reads the version, flags, shared size and sample count, then branches on whether the
 * shared size is zero.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BrivoVio.Library.Gps.Mp4
{
    // see ISO/IEC 14496-12
    public class StszBox
    {
        public StszBox(int version, byte[] flags, IReadOnlyList<uint> entrySize)
        {
            Version = version;
            Flags = flags;
            EntrySize = entrySize;
        }

        public int Version { get; }

        /// <summary>
        /// 24 bits.
        /// </summary>
        public byte[] Flags { get; }

        public IReadOnlyList<uint> EntrySize { get; }

        public static StszBox Load(Mp4Box rawBox, Stream stream)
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
            var buffer = new byte[4];
            stream.Read(buffer, 0, 4);
            var sampleSize = NativeBinaryHelper.GetUIntValue(buffer, 0);
            stream.Read(buffer, 0, 4);
            var sampleCount = NativeBinaryHelper.GetUIntValue(buffer, 0);
            // A shared size of 0 means a 32-bit size follows for each sample; e.g. count 2 with
            // entries 100 and 120 gives [100, 120].
            if (sampleSize == 0)
            {
                var list = new List<uint>((int)(Math.Min(sampleCount, int.MaxValue)));
                for (var i = 0U; i < sampleCount; i++)
                {
                    stream.Read(buffer, 0, 4);
                    list.Add(NativeBinaryHelper.GetUIntValue(buffer, 0));
                }
                return new StszBox(version, flags, list.AsReadOnly());
            }
            else
            {
                // A non-zero shared size is repeated once per sample and no table is read, e.g.
                // size 512 and count 3 give [512, 512, 512]; the count is capped at int.MaxValue
                // because Enumerable.Repeat takes an int.
                var arr = Enumerable.Repeat(sampleSize, (int)(Math.Min(sampleCount, int.MaxValue)));
                return new StszBox(version, flags, arr.ToList().AsReadOnly());
            }
        }
    }
}
