using System.Diagnostics;
using Pelritor.Core.Platform;

namespace Pelritor.Platform.MacOS;

public sealed class MacOSPlatformServices : IPlatformServices
{
    private readonly Lazy<bool> _reducedMotion = new(() =>
        ProcessOutput.Read("defaults", "read", "com.apple.universalaccess", "reduceMotion") == "1");

    /// <summary>The Accessibility "Reduce motion" setting, read once.</summary>
    public bool PrefersReducedMotion => _reducedMotion.Value;

    public void RevealInFileManager(string path) =>
        Process.Start("open", Directory.Exists(path) ? [path] : ["-R", path])?.Dispose();
}
