/*
 * Runs a program with its arguments passed one by one without a shell, and returns its trimmed
 * standard output when it exits with code zero; a program that cannot start or exits otherwise
 * gives null.
 */
using System.Diagnostics;

namespace Pelritor.Platform;

internal static class ProcessOutput
{
    /// <summary>What the program printed, trimmed; null when it cannot run or fails.</summary>
    public static string? Read(string program, params string[] arguments)
    {
        try
        {
            var start = new ProcessStartInfo(program) { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
            foreach (var argument in arguments)
                start.ArgumentList.Add(argument);
            using var process = Process.Start(start);
            if (process is null) return null;
            // Standard output is read to its end before waiting for exit, so the program is not
            // stalled on a full output pipe while this waits.
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return process.ExitCode == 0 ? output.Trim() : null;
        }
        catch (Exception ex) when (ex is System.ComponentModel.Win32Exception or InvalidOperationException)
        {
            return null;
        }
    }
}
