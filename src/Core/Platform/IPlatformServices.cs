namespace Pelritor.Core.Platform;

/// <summary>What the operating system does for the program.</summary>
public interface IPlatformServices
{
    /// <summary>The user asked the system for less animation.</summary>
    bool PrefersReducedMotion { get; }

    /// <summary>Opens the file manager at a folder, or at the folder of a file with the file selected.</summary>
    void RevealInFileManager(string path);
}
