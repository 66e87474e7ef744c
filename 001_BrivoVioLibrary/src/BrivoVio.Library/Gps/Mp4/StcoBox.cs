/*
 * Reads a full box whose payload is a version byte, three flag bytes, a 32-bit entry count and
 * that many 32-bit big-endian values, exposing the values in file order as a read-only list. Load
 * seeks to the payload using the Mp4Box header, so the caller's stream position does not matter.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace BrivoVio.Library.Gps.Mp4
{
    // see ISO/IEC 14496-12
    public class StcoBox
    {
        public StcoBox(int version, byte[] flags, IReadOnlyList<uint> entrySize)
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

        public static StcoBox Load(Mp4Box rawBox, Stream stream)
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
            var entryCount = NativeBinaryHelper.GetUIntValue(buffer, 0);
            // Capacity is capped at int.MaxValue so the cast cannot overflow; an entry count of 0
            // gives an empty list.
            var list = new List<uint>((int)(Math.Min(entryCount, int.MaxValue)));
            for (var i = 0U; i < entryCount; i++)
            {
                stream.Read(buffer, 0, 4);
                list.Add(NativeBinaryHelper.GetUIntValue(buffer, 0));
            }

            // AsReadOnly wraps the list so callers cannot add or remove entries through EntrySize.
            return new StcoBox(version, flags, list.AsReadOnly());
        }
    }
}
