/*
 * Big-endian integer decoders used by the MP4 box readers; each reads from index onward and relies
 * on the caller to supply enough bytes, or array indexing throws IndexOutOfRangeException.
 */
using System;

namespace BrivoVio.Library.Gps.Mp4
{
    internal static class NativeBinaryHelper
    {
        public static long GetLongValue(byte[] buffer, int index)
        {
            var intValue1 = (buffer[index + 0] << 24)
                          | (buffer[index + 1] << 16)
                          | (buffer[index + 2] << 8)
                          | (buffer[index + 3]);

            var intValue2 = (buffer[index + 4] << 24)
                          | (buffer[index + 5] << 16)
                          | (buffer[index + 6] << 8)
                          | (buffer[index + 7]);
            // Casting the low half to uint stops sign extension from filling the high bits; e.g.
            // bytes 00 00 00 01 FF FF FF FF give 0x1FFFFFFFF rather than -1.
            return (uint)intValue2 | ((long)intValue1 << 32);
        }

        public static ulong GetULongValue(byte[] buffer, int index)
        {
            // Reinterprets the same 64 bits, so a set top bit gives a value above long.MaxValue
            // instead of a negative number.
            return (ulong)NativeBinaryHelper.GetLongValue(buffer, index);
        }

        public static int GetIntValue(byte[] buffer, int index)
        {
            // Shifted bytes never overlap, so addition acts like OR; a first byte of 0x80 or more
            // lands in the sign bit and yields a negative int.
            return (buffer[index + 0] << 24)
                 + (buffer[index + 1] << 16)
                 + (buffer[index + 2] << 8)
                 + buffer[index + 3];
        }

        public static uint GetUIntValue(byte[] buffer, int index)
        {
            // Widening each byte to UInt32 before shifting keeps the result unsigned; e.g. 00 00
            // 02 58 gives 600.
            return ((UInt32)buffer[index + 0] << 24)
                 + ((UInt32)buffer[index + 1] << 16)
                 + ((UInt32)buffer[index + 2] << 8)
                 + buffer[index + 3];
        }

        public static short GetShortValue(byte[] buffer, int index)
        {
            // The cast to short wraps values from 0x8000 up, so FF FF gives -1.
            return (short)((buffer[index + 0] << 8)
                + (buffer[index + 1]));
        }

        public static ushort GetUShortValue(byte[] buffer, int index)
        {
            return (ushort)((buffer[index + 0] << 8)
                + (buffer[index + 1]));
        }

        public static float GetFixedPoint32Value(byte[] buffer, int index)
        {
            return (buffer[index + 0] << 8)
                + (buffer[index + 1]);
        }

        public static float GetFixedPoint16Value(byte[] buffer, int index)
        {
            return (buffer[index + 0]);
        }
    }
}
