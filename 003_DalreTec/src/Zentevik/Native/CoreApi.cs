/*
 * P/Invoke bindings to the native Core.dll using stdcall: XZ compression and decompression of
 * memory buffers or files, error-text lookup and a version query. Native strings come back as
 * UTF-8 pointers and are turned into managed strings, with a zero pointer giving an empty string;
 * file paths are sent as UTF-8.
 */
using System;
using System.Runtime.InteropServices;

namespace Zentevik.Native {
    public static class CoreApi {
        private const string Dll = "Core.dll";
        private const CallingConvention CC = CallingConvention.StdCall;

        [DllImport(Dll, CallingConvention = CC)] private static extern nint Core_GetLastError();
        [DllImport(Dll, CallingConvention = CC)] public static unsafe extern CoreResult Core_FreeBuffer(byte* Buffer);

        [DllImport(Dll, EntryPoint = "Core_GetXzVersion", CallingConvention = CC)] private static extern CoreResult Core_GetXzVersion_Raw(out nint Version);
        /// <summary>
        /// Source is passed by reference to its first byte, with SourceSize as its length; the
        /// result comes back as a raw pointer in Dest with its length in DestSize.
        /// </summary>
        [DllImport(Dll, CallingConvention = CC)] public static extern CoreResult Core_XzCompress(in byte Source, long SourceSize, int Preset, out nint Dest, out long DestSize);
        [DllImport(Dll, CallingConvention = CC)] public static extern CoreResult Core_XzDecompress(in byte Source, long SourceSize, out nint Dest, out long DestSize);
        [DllImport(Dll, CallingConvention = CC)] public static extern CoreResult Core_XzCompressFile([MarshalAs(UnmanagedType.LPUTF8Str)] string SourceFile, [MarshalAs(UnmanagedType.LPUTF8Str)] string DestFile, int Preset);
        [DllImport(Dll, CallingConvention = CC)] public static extern CoreResult Core_XzDecompressFile([MarshalAs(UnmanagedType.LPUTF8Str)] string SourceFile, [MarshalAs(UnmanagedType.LPUTF8Str)] string DestFile);

        public static string GetLastError() {
            return Marshal.PtrToStringUTF8(Core_GetLastError()) ?? "";
        }

        public static unsafe CoreResult Core_FreeBuffer(Span<byte> Buffer) {
            // Pins the span and passes the address of its first element; an empty span passes a
            // null pointer.
            fixed (byte* b = &Buffer.GetPinnableReference())
                return Core_FreeBuffer(b);
        }

        public static CoreResult Core_GetXzVersion(out string Version) {
            var result = Core_GetXzVersion_Raw(out nint str);
            // Version is filled whatever CoreResult is returned.
            Version = Marshal.PtrToStringUTF8(str) ?? "";
            return result;
        }
    }
}
