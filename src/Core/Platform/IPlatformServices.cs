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

    /// <summary>Adds the file manager's "convert with" entry for the program, or removes it.</summary>
    void SetContextMenu(bool enabled, string executable, string label);

    /// <summary>Starts the program when the user signs in, or stops doing so.</summary>
    void SetStartWithSystem(bool enabled, string executable);
}
