using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.Versioning;
using System.Xml.Linq;
using Microsoft.Extensions.Logging;
using Pelritor.Core.Platform;

namespace Pelritor.Platform.Linux;

public sealed class LinuxPlatformServices(ILogger? log = null) : IPlatformServices
{
    /// <summary>Marks the program's own Thunar custom action among the user's others.</summary>
    private const string ThunarActionId = "hexfile-convert";

    private static string ConfigFolder => Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify);

    private static string DataFolder => Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify);

    private readonly Lazy<bool> _reducedMotion = new(() =>
        ProcessOutput.Read("gsettings", "get", "org.gnome.desktop.interface", "enable-animations") == "false");

    /// <summary>The desktop's "enable animations" switch, read once.</summary>
    public bool PrefersReducedMotion => _reducedMotion.Value;

    /// <summary>Opens the folder in the desktop's file manager through xdg-open.</summary>
    public void RevealInFileManager(string path) => Open(Directory.Exists(path) ? path : Path.GetDirectoryName(path) ?? path);

    public void OpenUrl(Uri url) => Open(url.AbsoluteUri);

    /// <summary>Without xdg-open (Debian's xdg-utils) nothing opens, and the log says why.</summary>
    private void Open(string target)
    {
        try
        {
            Process.Start("xdg-open", [target])?.Dispose();
        }
        catch (Win32Exception ex)
        {
            log?.LogWarning(ex, "xdg-open could not open {Target}", target);
        }
    }

    /// <summary>X11 lets any program follow the mouse and keys: there is nothing to give.</summary>
    public bool NeedsAccessibilityPermission => false;

    public void OpenAccessibilitySettings()
    {
    }

    /// <summary>The entry of KDE's file manager, a service menu for every file.</summary>
    [UnsupportedOSPlatform("windows")]
    public void SetContextMenu(bool enabled, string executable, string label)
    {
        var path = Path.Combine(DataFolder, "kio", "servicemenus", "hexfile.desktop");
        WriteOrRemove(path, enabled
            ? $"[Desktop Entry]\nType=Service\nMimeType=all/allfiles;\nActions=convert;\n\n[Desktop Action convert]\nName={label}\nExec=\"{executable}\" %F\n"
            : null);
        // KDE reads only service menus that may be run.
        if (enabled) File.SetUnixFileMode(path, File.GetUnixFileMode(path) | UnixFileMode.UserExecute);
    }

    /// <summary>An XDG autostart entry.</summary>
    public void SetStartWithSystem(bool enabled, string executable) =>
        WriteOrRemove(Path.Combine(ConfigFolder, "autostart", "hexfile.desktop"), enabled
            ? $"[Desktop Entry]\nType=Application\nName=Hex File\nExec=\"{executable}\"\n"
            : null);

    /// <summary>Adds the program's custom action to Thunar's menu, or removes it when <paramref name="executable"/> is null.</summary>
    public void SetThunarShortcut(string? executable)
    {
        var path = Path.Combine(ConfigFolder, "Thunar", "uca.xml");
        if (executable is null && !File.Exists(path)) return;
        // The file holds the user's own actions too; only the program's is taken out or put in.
        var actions = File.Exists(path) ? XDocument.Load(path) : new XDocument(new XElement("actions"));
        actions.Root!.Elements("action").Where(action => (string?)action.Element("unique-id") == ThunarActionId).Remove();
        if (executable is not null)
            actions.Root.Add(new XElement("action",
                new XElement("icon", "document-export"), new XElement("name", "Convert with Hex File"),
                new XElement("unique-id", ThunarActionId), new XElement("command", $"\"{executable}\" %F"),
                new XElement("description", ""), new XElement("patterns", "*"),
                new XElement("audio-files"), new XElement("image-files"), new XElement("other-files"),
                new XElement("text-files"), new XElement("video-files")));
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        // Written without a byte order mark, which Thunar's parser does not take.
        File.WriteAllText(path, actions.ToString());
    }

    private static void WriteOrRemove(string path, string? content)
    {
        if (content is null)
        {
            if (File.Exists(path)) File.Delete(path);
            return;
        }
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, content);
    }
}
