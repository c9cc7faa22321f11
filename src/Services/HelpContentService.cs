/*
 * Loads packaged JSON help content from Avalonia assets: an index read once at construction, plus
 * per-language content files that are loaded on demand, checked against the index and cached. The
 * constructor validates the index and loads the localizer's current language. When an application
 * is running, it also merges a private resource dictionary into the application resources and
 * copies every UI label into it under a "help." prefix. On each language change the content is
 * reloaded, the labels are republished and Changed is raised. Dispose detaches the handler and
 * removes the dictionary. The classes at the end only describe the JSON shapes.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Platform;
using Pelritor.Core.Localization;
using System.Globalization;
using System.Text.Json;

namespace Pelritor.App.Services;

/// <summary>
/// Loads the packaged, versioned help content and publishes its labels as
/// application resources instead of hard-coding strings in Avalonia views.
/// </summary>
public sealed class HelpContentService : IDisposable
{
    /// <summary>
    /// Both the JSON files and the screenshot paths are appended to this prefix.
    /// </summary>
    private const string Root = "avares://HexFile/HelpContent/";
    private static readonly JsonSerializerOptions Json = new() { PropertyNameCaseInsensitive = true };
    private readonly ResourceDictionary _resources = new();
    /// <summary>
    /// Validated content keyed by exact language id. Entries are never evicted, so switching back
    /// to a language reuses the first load.
    /// </summary>
    private readonly Dictionary<string, HelpLanguageContent> _languages = new(StringComparer.Ordinal);
    private readonly ILocalizer _localizer;

    public HelpIndex Index { get; }
    public HelpLanguageContent Content { get; private set; }
    public event EventHandler? Changed;

    public HelpContentService(ILocalizer localizer)
    {
        _localizer = localizer;
        Index = Read<HelpIndex>("index.json");
        // Any schema other than 1, an empty topic list, or a tour outside 3 to 5 steps makes
        // construction throw.
        if (Index.SchemaVersion != 1 || Index.Topics.Count == 0 || Index.Tour.Count is < 3 or > 5)
            throw new InvalidDataException("Unsupported or incomplete help content.");
        Content = Load(localizer.Language);
        Application.Current?.Resources.MergedDictionaries.Add(_resources);
        PublishLabels();
        localizer.LanguageChanged += OnLanguageChanged;
    }

    /// <summary>
    /// A missing key returns the key itself, so Text("close") yields "close" when no translation
    /// exists.
    /// </summary>
    public string Text(string key) => Content.Ui.TryGetValue(key, out var value) ? value : key;
    public string Format(string key, params object?[] values) => string.Format(CultureInfo.CurrentUICulture, Text(key), values);

    public HelpLanguageContent Load(string language)
    {
        // Unknown ids fall back to DefaultLanguage, which is "es" when the index omits it. The
        // fallback itself is not checked against Languages.
        if (!Index.Languages.Any(item => item.Id == language)) language = Index.DefaultLanguage;
        if (_languages.TryGetValue(language, out var cached)) return cached;
        var content = Read<HelpLanguageContent>(language + ".json");
        // A file is rejected when its schema or language field does not match, or when it lacks
        // any topic or tour id the index lists. A rejected file is not cached, so a later call
        // reads it again.
        if (content.SchemaVersion != 1 || content.Language != language ||
            Index.Topics.Any(topic => !content.Topics.ContainsKey(topic.Id)) ||
            Index.Tour.Any(step => !content.Tour.ContainsKey(step.Id)))
            throw new InvalidDataException("Incomplete help translation: " + language);
        _languages.Add(language, content);
        return content;
    }

    /// <summary>Returns the respective screenshot in the active language, the
    /// source-language fallback while translation is pending, or none when the
    /// asset is missing or the path is not the packaged images folder.</summary>
    public (Uri? Uri, bool UsedFallback) Screenshot(string id)
    {
        if (!Index.Screenshots.TryGetValue(id, out var image)) return (null, false);
        // Example: with Content.Language "en" and Paths holding only "es", usedFallback is true.
        // The path then comes from FallbackLanguage, or SourceLanguage when that is null, or the
        // single Path property as a last resort.
        var usedFallback = !image.Paths.TryGetValue(Content.Language, out var path);
        if (usedFallback) path = image.Paths.TryGetValue(image.FallbackLanguage ?? image.SourceLanguage, out var fallback) ? fallback : image.Path;
        // Only relative paths under images/ with no "..", backslash or colon are turned into asset
        // URIs.
        if (string.IsNullOrWhiteSpace(path) || !path.StartsWith("images/", StringComparison.Ordinal) ||
            path.Contains("..", StringComparison.Ordinal) || path.Contains('\\') || path.Contains(':')) return (null, usedFallback);
        var uri = new Uri(Root + path);
        // A well-formed path whose asset is absent still returns a null Uri, but it keeps the
        // fallback flag.
        return AssetLoader.Exists(uri) ? (uri, usedFallback) : (null, usedFallback);
    }

    private static T Read<T>(string name)
    {
        using var stream = AssetLoader.Open(new Uri(Root + name));
        // A file containing JSON null deserializes to null and is reported as empty.
        return JsonSerializer.Deserialize<T>(stream, Json) ?? throw new InvalidDataException("Empty help resource: " + name);
    }

    private void OnLanguageChanged(object? sender, EventArgs e)
    {
        // If the new language fails validation, the exception leaves this handler and Content
        // keeps the previous language.
        Content = Load(_localizer.Language);
        PublishLabels();
        Changed?.Invoke(this, EventArgs.Empty);
    }

    private void PublishLabels()
    {
        // Keys are only added or overwritten, never removed, so a label missing from the new
        // language keeps its old text.
        foreach (var (key, value) in Content.Ui) _resources["help." + key] = value;
    }

    public void Dispose()
    {
        _localizer.LanguageChanged -= OnLanguageChanged;
        Application.Current?.Resources.MergedDictionaries.Remove(_resources);
    }
}

/// <summary>
/// Deserialized with case-insensitive property names. The initializers supply values for properties
/// the JSON omits.
/// </summary>
public sealed class HelpIndex
{
    public int SchemaVersion { get; set; }
    public string ContentVersion { get; set; } = "";
    public string DefaultLanguage { get; set; } = "es";
    public List<HelpLanguage> Languages { get; set; } = [];
    public List<HelpCategoryDefinition> Categories { get; set; } = [];
    public List<HelpTopicDefinition> Topics { get; set; } = [];
    public Dictionary<string, HelpScreenshotDefinition> Screenshots { get; set; } = [];
    public List<HelpTourDefinition> Tour { get; set; } = [];
}
public sealed class HelpLanguage { public string Id { get; set; } = ""; public string Label { get; set; } = ""; }
public sealed class HelpCategoryDefinition { public string Id { get; set; } = ""; public int Order { get; set; } }
public sealed class HelpTopicDefinition
{
    public string Id { get; set; } = "";
    public string Category { get; set; } = "";
    public int Order { get; set; }
    public string? PageId { get; set; }
    public bool Advanced { get; set; }
    public List<string> Screenshots { get; set; } = [];
}
public sealed class HelpScreenshotDefinition
{
    public string? Path { get; set; }
    public Dictionary<string, string> Paths { get; set; } = [];
    public int Width { get; set; }
    public int Height { get; set; }
    public string SourceLanguage { get; set; } = "es";
    public string? FallbackLanguage { get; set; }
    public string SourceVersion { get; set; } = "";
}
public sealed class HelpTourDefinition { public string Id { get; set; } = ""; public string PageId { get; set; } = ""; public string TopicId { get; set; } = ""; }
public sealed class HelpLanguageContent
{
    public int SchemaVersion { get; set; }
    public string Language { get; set; } = "";
    public Dictionary<string, string> Ui { get; set; } = [];
    public Dictionary<string, string> Categories { get; set; } = [];
    public Dictionary<string, HelpTopicText> Topics { get; set; } = [];
    public Dictionary<string, HelpTourText> Tour { get; set; } = [];
}
public sealed class HelpTopicText
{
    public string Title { get; set; } = "";
    public string Summary { get; set; } = "";
    public List<string> Steps { get; set; } = [];
    public List<string> Details { get; set; } = [];
    public List<string> Warnings { get; set; } = [];
    public List<string> Keywords { get; set; } = [];
    public Dictionary<string, string> ScreenshotAlts { get; set; } = [];
}
public sealed class HelpTourText { public string Title { get; set; } = ""; public string Body { get; set; } = ""; }
