/*
 * Wraps one native virtual-channel handle for a session, opened in the constructor and closed by
 * Dispose or the finalizer. Each read, write and query allocates unmanaged scratch memory, calls
 * the native function and captures the last Win32 error at once. It then copies any results into
 * managed arrays and frees the memory. Only after that does it throw an IOException carrying the
 * error code, when the native call returned zero. SessionId and Name report the values given at
 * construction, with the name trimmed.
 */
using System;
using Citrix.Cps.Wfapi.IcaDataTypes;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;

namespace Citrix.Cps.Wfapi
{
    public sealed class VirtualChannel : IDisposable
    {
        private int m_sessionId;
        private string m_virtualChannelName;
        private IntPtr m_channelHandle;
        private bool m_disposed;

        public VirtualChannel(int sessionId, string virtualChannelName)
        {
            int lastError = 0;
            m_sessionId = sessionId;

            if (virtualChannelName == null)
            {
                throw new ArgumentNullException("virtualChannelName");
            }

            // The name is trimmed before opening, so Name returns the text that was actually
            // passed to the native call.
            m_virtualChannelName = virtualChannelName.Trim();

            // The name is marshalled as a null-terminated ANSI string in unmanaged memory, which
            // is freed right after the open whether or not it succeeded.
            IntPtr p = Marshal.StringToHGlobalAnsi(m_virtualChannelName);
            m_channelHandle = UnsafeNativeMethods.WFVirtualChannelOpen(IntPtr.Zero, sessionId, p);
            if (m_channelHandle == IntPtr.Zero)
            {
                // The error is captured only for a zero handle, and before FreeHGlobal, so no
                // later call can change the value reported.
                lastError = Marshal.GetLastWin32Error();
            }
            Marshal.FreeHGlobal(p);

            if (lastError != 0)
            {
                throw new IOException(String.Format(CultureInfo.CurrentCulture, "Failed to open virtual channel, error code {0}", lastError));
            }
        }

        /// <summary>
        /// Runs only if Dispose was never called, because Dispose suppresses finalization.
        /// </summary>
        ~VirtualChannel()
        {
            Dispose();
        }

        public void Dispose()
        {
            // The flag makes repeated calls harmless, and the handle is zeroed after closing so it
            // is closed at most once.
            if (!m_disposed)
            {
                if (m_channelHandle != IntPtr.Zero)
                {
                    UnsafeNativeMethods.WFVirtualChannelClose(m_channelHandle);
                    m_channelHandle = IntPtr.Zero;
                }
            }
            m_disposed = true;
            GC.SuppressFinalize(this);
        }

        public int SessionId
        {
            get { return m_sessionId; }
        }

        public string Name
        {
            get { return m_virtualChannelName; }
        }

        public byte[] QueryClientData()
        {
            // pq receives a pointer to the native data and pl its 4-byte length; the query type 0
            // is passed through unchanged.
            IntPtr pq = Marshal.AllocHGlobal(IntPtr.Size);
            IntPtr pl = Marshal.AllocHGlobal(4);
            int ok = UnsafeNativeMethods.WFVirtualChannelQuery(m_channelHandle, 0, pq, pl);
            int lastError = Marshal.GetLastWin32Error();
            byte[] result = null;
            if (ok != 0)
            {
                int length = Marshal.ReadInt32(pl);
                // The native block is copied into a new managed array and then released, so the
                // caller gets its own copy.
                IntPtr p = Marshal.ReadIntPtr(pq);
                result = new byte[length];
                Marshal.Copy(p, result, 0, length);
                Marshal.FreeHGlobal(p);
            }
            // The scratch allocations are freed before the success check, so they are released on
            // failure as well.
            Marshal.FreeHGlobal(pl);
            Marshal.FreeHGlobal(pq);
            if (ok != 0)
            {
                return result;
            }
            else
            {
                throw new IOException(String.Format(CultureInfo.CurrentCulture, "Failed to query virtual channel data, error code {0}", lastError));
            }
        }

        public int ReadData(int timeoutInMilliseconds, ref byte[] buffer)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }

            // The unmanaged buffer matches the managed array's length, so at most buffer.Length
            // bytes can be read.
            IntPtr pr = Marshal.AllocHGlobal(4);
            IntPtr pb = Marshal.AllocHGlobal(buffer.Length);
            int ok = UnsafeNativeMethods.WFVirtualChannelRead(m_channelHandle, timeoutInMilliseconds, pb, buffer.Length, pr);
            int lastError = Marshal.GetLastWin32Error();
            int bytesRead = 0;
            if (ok != 0)
            {
                bytesRead = Marshal.ReadInt32(pr);
                // Only the first bytesRead elements are overwritten, and the rest keep their
                // earlier contents. The array reference itself is not replaced even though it is
                // passed by ref.
                Marshal.Copy(pb, buffer, 0, bytesRead);
            }
            Marshal.FreeHGlobal(pr);
            Marshal.FreeHGlobal(pb);
            if (ok != 0)
            {
                return bytesRead;
            }
            else
            {
                throw new IOException(String.Format(CultureInfo.CurrentCulture, "Failed to read virtual channel, error code {0}", lastError));
            }
        }

        public int WriteData(byte[] buffer)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }

            int bufferSize = buffer.Length;
            IntPtr pw = Marshal.AllocHGlobal(4);
            IntPtr pb = Marshal.AllocHGlobal(bufferSize);
            // The whole array is copied out before the write. The value returned is the count the
            // native call reports, which callers can compare with buffer.Length.
            Marshal.Copy(buffer, 0, pb, bufferSize);
            int ok = UnsafeNativeMethods.WFVirtualChannelWrite(m_channelHandle, pb, bufferSize, pw);
            int lastError = Marshal.GetLastWin32Error();
            int bytesWritten = 0;

            if (ok != 0)
            {
                bytesWritten = Marshal.ReadInt32(pw);
            }
            Marshal.FreeHGlobal(pw);
            Marshal.FreeHGlobal(pb);
            if (ok != 0)
            {
                return bytesWritten;
            }
            else
            {
                throw new IOException(String.Format(CultureInfo.CurrentCulture, "Failed to write to virtual channel, error code {0}", lastError));
            }
        }

        /// <summary>
        /// Passing true purges pending input and passing false purges pending output.
        /// </summary>
        public void PurgeBuffer(bool input)
        {
            if (input)
            {
                UnsafeNativeMethods.WFVirtualChannelPurgeInput(m_channelHandle);
            }
            else
            {
                UnsafeNativeMethods.WFVirtualChannelPurgeOutput(m_channelHandle);
            }
        }
    }
}
