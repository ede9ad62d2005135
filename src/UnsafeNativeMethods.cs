/*
 * Declares P/Invoke entry points into wfapi.dll that open, read, write, purge, query and close a
 * virtual channel, and wait for a system event. Every import sets SetLastError, so a caller can
 * read the native error through Marshal.GetLastWin32Error straight after the call. Buffers and
 * out-values are raw IntPtr, so callers allocate and free the unmanaged memory themselves.
 * VirtualChannel treats a nonzero int result as success.
 */
using System;
using System.Runtime.InteropServices;

namespace Citrix.Cps.Wfapi
{
    internal static class UnsafeNativeMethods
    {
        [DllImport("wfapi.dll", SetLastError = true, EntryPoint = "WFVirtualChannelOpen")]
        internal static extern IntPtr WFVirtualChannelOpen(IntPtr serverHandle, int sessionId, IntPtr virtualChannelName);

        [DllImport("wfapi.dll", SetLastError = true, EntryPoint = "WFWaitSystemEvent")]
        internal static extern IntPtr WFWaitSystemEvent(bool bFlush);

        [DllImport("wfapi.dll", SetLastError = true, EntryPoint = "WFVirtualChannelClose")]
        internal static extern int WFVirtualChannelClose(IntPtr channelHandle);

        /// <summary>
        /// bytesRead must point to four writable bytes that receive the count actually read.
        /// </summary>
        [DllImport("wfapi.dll", SetLastError = true, EntryPoint = "WFVirtualChannelRead")]
        internal static extern int WFVirtualChannelRead(IntPtr channelHandle, int timeout, IntPtr buffer, int bufferSize, IntPtr bytesRead);

        [DllImport("wfapi.dll", SetLastError = true, EntryPoint = "WFVirtualChannelWrite")]
        internal static extern int WFVirtualChannelWrite(IntPtr channelHandle, IntPtr buffer, int bufferSize, IntPtr bytesWritten);

        [DllImport("wfapi.dll", SetLastError = true, EntryPoint = "WFVirtualChannelPurgeInput")]
        internal static extern int WFVirtualChannelPurgeInput(IntPtr channelHandle);

        [DllImport("wfapi.dll", SetLastError = true, EntryPoint = "WFVirtualChannelPurgeOutput")]
        internal static extern int WFVirtualChannelPurgeOutput(IntPtr channelHandle);

        [DllImport("wfapi.dll", SetLastError = true, EntryPoint = "WFVirtualChannelQuery")]
        internal static extern int WFVirtualChannelQuery(IntPtr channelHandle, int queryType, IntPtr buffer, IntPtr bytesRead);
    }
}
