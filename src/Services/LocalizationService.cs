using System.Globalization;
using System.Text.Json;
using Avalonia;
using Avalonia.Platform;
using Pelritor.Core.Localization;

namespace Pelritor.App.Services;

/// <summary>A language the program ships strings for.</summary>
public readonly record struct LanguageInfo(string Culture, string Name);

/// <summary>
/// Serves the strings of Assets/Strings/&lt;culture&gt;.json and publishes each one as an
/// application resource under its key, for the views that read them as DynamicResource.
/// </summary>
public sealed class LocalizationService : ILocalizer
{
    private readonly Dictionary<string, string> _strings;

    public LocalizationService()
    {
        using var stream = AssetLoader.Open(new Uri($"avares://HexFile/Assets/Strings/{Language}.json"));
        _strings = JsonSerializer.Deserialize<Dictionary<string, string>>(stream) ?? [];
        if (Application.Current is { } app)
        {
            foreach (var (key, text) in _strings)
                app.Resources[key] = text;
        }
    }

    public static IReadOnlyList<LanguageInfo> Languages { get; } = [new("en", "English")];

    public string Language => Languages[0].Culture;

    /// <summary>Only English ships, so the language never changes and no handler is kept.</summary>
    public event EventHandler? LanguageChanged { add { } remove { } }

    public string this[string key] => _strings.TryGetValue(key, out var text) ? text : key;

    public string Format(string key, params object[] args) => string.Format(CultureInfo.CurrentCulture, this[key], args);
}
