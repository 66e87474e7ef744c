/*
 * Parses ISO base media box headers: GetMp4Box reads one header at the stream's position, and
 * GetMp4Boxes walks sibling boxes by reading each header and seeking past its payload. Each Mp4Box
 * records the absolute offset, four-character type, total size, payload size and header size,
 * which the box-specific Load methods use to seek to the payload. The stream must support Length,
 * Position and Seek.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace BrivoVio.Library.Gps.Mp4
{
    // see ISO/IEC 14496-12
    public class Mp4Box
    {
        public Mp4Box(long index, string boxType, ulong length, ulong dataLength, uint headerLength, bool isLargeBox)
        {
            Index = index;
            BoxType = boxType;
            Length = length;
            DataLength = dataLength;
            HeaderLength = headerLength;
            IsLargeBox = isLargeBox;
        }

        /// <summary>
        /// Absolute stream offset of the box's first header byte.
        /// </summary>
        public long Index { get; }

        public string BoxType { get; }

        public ulong Length { get; }

        public ulong DataLength { get; }

        public uint HeaderLength { get; }

        public bool IsLargeBox { get; }

        public static List<Mp4Box> GetMp4Boxes(Stream stream, long maxLength = long.MaxValue)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            var boxes = new List<Mp4Box>();
            var start = stream.Position;

            // Reading a header leaves the stream at the payload start, so skipping DataLength
            // lands on the next sibling box. The do-while reads at least one box even when
            // maxLength is 0, and maxLength is measured from the starting position, not from the
            // start of the stream.
            do
            {
                var box = Mp4Box.GetMp4Box(stream);
                boxes.Add(box);
                stream.Seek((long)box.DataLength, SeekOrigin.Current);
            } while (stream.Position < stream.Length && (stream.Position - start) < maxLength);
            return boxes;
        }

        public static Mp4Box GetMp4Box(Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            var index = stream.Position;
            var buffer = new byte[8];
            // A read that returns no bytes, as at end of stream, throws
            // ArgumentOutOfRangeException.
            if (stream.Read(buffer, 0, 4) <= 0)
            {
                throw new ArgumentOutOfRangeException("stream");
            }
            // Sizes are big-endian; a size of 1 means a 64-bit size follows the type, and 0 means
            // the box runs to the end of the stream.
            uint length = NativeBinaryHelper.GetUIntValue(buffer, 0);

            if (stream.Read(buffer, 0, 4) <= 0)
            {
                throw new ArgumentOutOfRangeException("stream");
            }
            var boxType = Encoding.UTF8.GetString(buffer, 0, 4);

            ulong largeLength = 0;
            if (length == 1)
            {
                if (stream.Read(buffer, 0, 8) <= 0)
                {
                    throw new ArgumentOutOfRangeException("stream");
                }
                largeLength = NativeBinaryHelper.GetULongValue(buffer, 0);
            }

            // The header is 16 bytes only when a non-zero 64-bit size was read; e.g. size field 24
            // gives header 8 and DataLength 16, while size field 1 with a 64-bit size of
            // 4294967312 gives header 16 and DataLength 4294967296. A large box whose 64-bit size
            // is 0 keeps header 8 and then fails the check below.
            uint headerLength = (uint)(largeLength == 0 ? 8 : 16);
            // size 0: the box extends to the end of the file
            ulong boxLength = (length == 1) ? largeLength : (length == 0) ? (ulong)(stream.Length - index) : length;
            if (boxLength < headerLength)
            {
                throw new ArgumentOutOfRangeException("stream");
            }

            return new Mp4Box(
                index: index,
                boxType: boxType,
                length: boxLength,
                dataLength: boxLength - headerLength,
                headerLength: headerLength,
                isLargeBox: length == 1);
        }
    }
}
