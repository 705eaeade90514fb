/*
 * Declares the kernel32 entry points for starting a process, and the STARTUPINFO structure that
 * CreateProcess reads, as P/Invoke signatures with no logic of their own.
 */
using System;
using System.Runtime.InteropServices;
using Receiver;

namespace ElviRio
{
    /// <summary>
    /// The kernel32 functions that Util and PrtDispl call.
    /// </summary>
    public static class Kernel32
    {
        /// <summary>
        /// With CharSet.Ansi the runtime binds to CreateProcessA and passes the strings as ANSI;
        /// SetLastError keeps the Win32 error for Marshal.GetLastWin32Error after a false return.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern bool CreateProcess(IntPtr lpApplicationName, string lpCommandLine,
            IntPtr lpProcessAttributes, IntPtr lpThreadAttributes, bool bInheritHandles, uint dwCreationFlags,
            IntPtr lpEnvironment, string lpCurrentDirectory, ref STARTUPINFO lpStartupInfo, out PROCESS_INFORMATION lpProcessInformation);

        [DllImport("kernel32", SetLastError = true)]
        public static extern uint WaitForInputIdle(IntPtr hProcess, uint dwMilliseconds);

        [DllImport("kernel32", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr hObject);

        [DllImport("kernel32", CharSet = CharSet.Ansi)]
        public static extern uint WinExec(string lpCmdLine, uint uCmdShow);
    }

    /// <summary>
    /// The sequential layout mirrors Win32 STARTUPINFOA field by field, so the order and the sizes
    /// of the fields must not change.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct STARTUPINFO
    {
        public uint cb;
        public string lpReserved;
        public string lpDesktop;
        public string lpTitle;
        public uint dwX;
        public uint dwY;
        public uint dwXSize;
        public uint dwYSize;
        public uint dwXCountChars;
        public uint dwYCountChars;
        public uint dwFillAttribute;
        public uint dwFlags;
        public short wShowWindow;
        public short cbReserved2;
        public IntPtr lpReserved2;
        public IntPtr hStdInput;
        public IntPtr hStdOutput;
        public IntPtr hStdError;

        /// <summary>
        /// CreateProcess expects cb to be set to this size before the call.
        /// </summary>
        public static int Sizeof()
        {
            return Marshal.SizeOf(typeof(STARTUPINFO));
        }
    }
}
