namespace Pelritor.Core.Platform;

/// <summary>What the operating system does for the program.</summary>
public interface IPlatformServices
{
    /// <summary>The user asked the system for less animation.</summary>
    bool PrefersReducedMotion { get; }

    /// <summary>Opens the file manager at a folder, or at the folder of a file with the file selected.</summary>
    void RevealInFileManager(string path);

    /// <summary>Opens a web page in the default browser.</summary>
    void OpenUrl(Uri url);

    /// <summary>The system has not yet given the permission the triggers need to follow the mouse and keys.</summary>
    bool NeedsAccessibilityPermission { get; }

    /// <summary>Opens the system settings where that permission is given.</summary>
    void OpenAccessibilitySettings();
}
