using System.Diagnostics;

namespace Pelritor.Platform.Windows;

/// <summary>Whether a registration change went through, and the system's word when it did not.</summary>
public sealed record RegistrationResult(bool Succeeded, string? Error);

/// <summary>Windows 11's own file menu, which lists the program through its sparse package.</summary>
public static class ExplorerMenuRegistration
{
    private const string PackageName = "HexFile.ExplorerMenu";

    public static bool IsSupportedOs => OperatingSystem.IsWindowsVersionAtLeast(10, 0, 22000);

    /// <summary>Removes the sparse package for the current user; a package that is not there counts as removed.</summary>
    public static async Task<RegistrationResult> RemoveAsync()
    {
        if (!IsSupportedOs) return new(false, "The Explorer menu exists only on Windows 11.");
        var start = new ProcessStartInfo("powershell.exe")
        {
            RedirectStandardError = true,
            UseShellExecute = false,
            CreateNoWindow = true
        };
        foreach (var argument in new[] { "-NoProfile", "-NonInteractive", "-Command", $"Get-AppxPackage -Name {PackageName} | Remove-AppxPackage" })
            start.ArgumentList.Add(argument);
        using var process = Process.Start(start)!;
        var error = await process.StandardError.ReadToEndAsync();
        await process.WaitForExitAsync();
        return process.ExitCode == 0 ? new(true, null) : new(false, error.Trim());
    }
}
