namespace Pelritor.Core.Platform;

/// <summary>A system the program knows nothing of: nothing is offered and nothing is registered.</summary>
public sealed class NullPlatformServices : IPlatformServices
{
    public bool PrefersReducedMotion => false;

    public void RevealInFileManager(string path)
    {
    }

    public void OpenUrl(Uri url)
    {
    }

    public bool NeedsAccessibilityPermission => false;

    public void OpenAccessibilitySettings()
    {
    }

    public void SetContextMenu(bool enabled, string executable, string label)
    {
    }

    public void SetStartWithSystem(bool enabled, string executable)
    {
    }
}
