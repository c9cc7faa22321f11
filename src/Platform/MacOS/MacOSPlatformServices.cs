using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Xml.Linq;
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

    public void OpenUrl(Uri url) => Process.Start("open", [url.AbsoluteUri])?.Dispose();

    /// <summary>The Accessibility permission under Privacy and Security, which global triggers need.</summary>
    public bool NeedsAccessibilityPermission => OperatingSystem.IsMacOS() && !AXIsProcessTrusted();

    public void OpenAccessibilitySettings() =>
        Process.Start("open", ["x-apple.systempreferences:com.apple.preference.security?Privacy_Accessibility"])?.Dispose();

    /// <summary>
    /// The Finder's services come from the app bundle the install puts in place, so there is no
    /// entry of the program's own to add or remove.
    /// </summary>
    public void SetContextMenu(bool enabled, string executable, string label)
    {
        if (enabled) throw new PlatformNotSupportedException("The Finder's services come with the installed app.");
    }

    /// <summary>A LaunchAgent of the current user.</summary>
    public void SetStartWithSystem(bool enabled, string executable)
    {
        var agent = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Library", "LaunchAgents", "com.pelritor.hexfile.plist");
        if (!enabled)
        {
            if (File.Exists(agent)) File.Delete(agent);
            return;
        }
        Directory.CreateDirectory(Path.GetDirectoryName(agent)!);
        File.WriteAllText(agent, new XDocument(new XElement("plist", new XAttribute("version", "1.0"), new XElement("dict",
            new XElement("key", "Label"), new XElement("string", "com.pelritor.hexfile"),
            new XElement("key", "ProgramArguments"), new XElement("array", new XElement("string", executable)),
            new XElement("key", "RunAtLoad"), new XElement("true")))).ToString());
    }

    [DllImport("/System/Library/Frameworks/ApplicationServices.framework/ApplicationServices")]
    [return: MarshalAs(UnmanagedType.U1)]
    private static extern bool AXIsProcessTrusted();
}
