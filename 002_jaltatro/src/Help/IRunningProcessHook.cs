/*
 * Declares interop callback types, a struct for device size and frame timing, and the push-stream
 * kinds.
 */
using System;
using System.Runtime.InteropServices;

namespace jaltatro.Help
{
    public delegate int TCameraOsrRender(int pic, int bufferSize, int stride);

    public struct TDeviceOption
    {
        public int width;
        public int height;

        public int avgTimePerFrame;
    }

    /// <summary>
    /// Cdecl sets the native calling convention used by this callback.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int Twrite_buffer(IntPtr opaque, IntPtr lpBytes, int size);

    public enum PushStreamType
    {
        MainPushStream,
        CameraPushStream,
    }
}
