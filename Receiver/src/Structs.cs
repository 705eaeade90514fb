/*
 * Declares sequential-layout value types shaped for native Win32 process-creation calls, and an
 * integer-valued enum of notification operation codes.
 */
using System;
using System.Runtime.InteropServices;

namespace Receiver
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct PROCESS_INFORMATION
    {
        public IntPtr hProcess;
        public IntPtr hThread;
        public uint dwProcessId;
        public uint dwThreadId;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct SECURITY_ATTRIBUTES
    {
        public int length;
        public IntPtr lpSecurityDescriptor;
        /// <summary>
        /// Marshaled by default as a four-byte Win32 BOOL.
        /// </summary>
        public bool bInheritHandle;
    }

    public enum NotifyDataOp: int
    {
        n2m_NewOdbcData = 123,
        m2c_NewOdbcData = 456,
    }

}
