using System.Text.Json;
using Pelritor.Core.Presets;
using Pelritor.Core.Profiles;

namespace Pelritor.Core.Settings;

/// <summary>
/// Keeps the user's data as JSON files in one folder: the per-user application data folder, or
/// <see cref="OverrideDirectory"/> when it is set. Presets and profiles start as the built-in ones.
/// </summary>
public sealed class UserDataStore
{
    private const string SettingsFile = "settings.json";
    private const string HistoryFile = "history.json";

    private static readonly JsonSerializerOptions Json = new() { WriteIndented = true };

    public UserDataStore()
    {
        Settings = Load<AppSettings>(SettingsFile) ?? new AppSettings();
        var builtIn = BuiltIn();
        Presets = Load<List<Preset>>("presets.json") ?? builtIn.Presets;
        Profiles = Load<List<ToolbarProfile>>("profiles.json") ?? builtIn.Profiles;
        History = Load<List<string>>(HistoryFile) ?? [];
    }

    /// <summary>Another data folder, for a portable copy or a test; null uses the default.</summary>
    public static string? OverrideDirectory { get; set; }

    public static string DataDirectory => OverrideDirectory ?? Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify),
        "HexFile");

    public static string LogDirectory => Path.Combine(DataDirectory, "logs");

    public AppSettings Settings { get; }

    public List<Preset> Presets { get; }

    public List<ToolbarProfile> Profiles { get; }

    /// <summary>The ids of the jobs the home page lists as recent conversions, newest first.</summary>
    public List<string> History { get; }

    /// <summary>Raised after every successful <see cref="SaveSettings"/>.</summary>
    public event EventHandler? SettingsChanged;

    /// <summary>Writes the settings; throws IOException or UnauthorizedAccessException when the folder refuses.</summary>
    public void SaveSettings()
    {
        Save(SettingsFile, Settings);
        SettingsChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Writes the presets; throws IOException or UnauthorizedAccessException when the folder refuses.</summary>
    public void SavePresets() => Save("presets.json", Presets);

    /// <summary>Writes the profiles; throws IOException or UnauthorizedAccessException when the folder refuses.</summary>
    public void SaveProfiles() => Save("profiles.json", Profiles);

    /// <summary>Writes the recent conversions' list; throws IOException or UnauthorizedAccessException when the folder refuses.</summary>
    public void SaveHistory() => Save(HistoryFile, History);

    public Preset? FindPreset(string id) => Presets.Find(preset => preset.Id == id);

    private static (List<Preset> Presets, List<ToolbarProfile> Profiles) BuiltIn()
    {
        using var stream = typeof(UserDataStore).Assembly.GetManifestResourceStream("builtin-presets.json")!;
        var data = JsonSerializer.Deserialize<BuiltInData>(stream, Json)!;
        return (data.Presets, data.Profiles);
    }

    private sealed record BuiltInData(List<Preset> Presets, List<ToolbarProfile> Profiles);

    private static T? Load<T>(string name) where T : class
    {
        var path = Path.Combine(DataDirectory, name);
        try
        {
            using var stream = File.OpenRead(path);
            return JsonSerializer.Deserialize<T>(stream, Json);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException)
        {
            // A missing or unreadable file starts from the defaults.
            return null;
        }
    }

    private static void Save<T>(string name, T value)
    {
        Directory.CreateDirectory(DataDirectory);
        var path = Path.Combine(DataDirectory, name);
        // Written beside the file and moved over it, so a crash never leaves half a file.
        var temporary = path + ".tmp";
        File.WriteAllText(temporary, JsonSerializer.Serialize(value, Json));
        File.Move(temporary, path, overwrite: true);
    }
}
