/*
 * Static helpers turn raw device data into .NET values: seconds into a DateTime, a 32-bit value
 * with its 16-bit halves swapped, bytes into a struct and a struct into 16-bit words.
 */
using System;
using System.Runtime.InteropServices;

namespace RalroMex
{
    /// <summary>
    /// Преобразования регистров устройства
    /// </summary>
    public static class CastingHelper
    {
        /// <summary>
        /// Время устройства: секунды от 01.01.1970 (без сдвига часового пояса)
        /// </summary>
        public static DateTime FromUnixTimeSeconds(this uint seconds)
        {
            // The result has DateTimeKind.Unspecified, with no zone conversion; 86400 gives
            // 02.01.1970 00:00:00.
            return new DateTime(1970, 1, 1).AddSeconds(seconds);
        }

        /// <summary>
        /// Меняет местами 16-битные половины
        /// </summary>
        public static void Swap32(ref uint value)
        {
            value = (value << 16) | (value >> 16);
        }

        public static T CastToStruct<T>(byte[] data) where T : struct
        {
            // Pinning keeps data in place while PtrToStructure reads it, and the read needs at
            // least Marshal.SizeOf(T) bytes.
            GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                return (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T));
            }
            finally
            {
                handle.Free();
            }
        }

        public static ushort[] CastToArray_16<T>(T value) where T : struct
        {
            int size = Marshal.SizeOf(typeof(T));
            IntPtr ptr = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.StructureToPtr(value, ptr, false);
                // An odd struct size drops its last byte; each word keeps the machine byte order.
                short[] words = new short[size / 2];
                Marshal.Copy(ptr, words, 0, words.Length);
                return Array.ConvertAll(words, w => (ushort)w);
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
        }
    }
}
