using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Pelritor.Platform.Windows;

/// <summary>Hands the memory the process no longer uses back to the system.</summary>
public static class ProcessMemory
{
    /// <summary>
    /// On Windows the working set is emptied; on Linux the C library returns its free heap pages;
    /// elsewhere there is no such call, which a PlatformNotSupportedException says.
    /// </summary>
    public static void TrimWorkingSet()
    {
        if (OperatingSystem.IsWindows())
        {
            using var process = Process.GetCurrentProcess();
            if (!SetProcessWorkingSetSizeEx(process.Handle, -1, -1, 0))
                throw new System.ComponentModel.Win32Exception(Marshal.GetLastPInvokeError());
        }
        else if (OperatingSystem.IsLinux())
        {
            malloc_trim(0);
        }
        else
        {
            throw new PlatformNotSupportedException("Trimming the working set is not possible on this system.");
        }
    }

    [DllImport("kernel32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool SetProcessWorkingSetSizeEx(IntPtr process, nint minimum, nint maximum, uint flags);

    [DllImport("libc")]
    private static extern int malloc_trim(nuint pad);
}
