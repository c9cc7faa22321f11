using System.IO.Compression;
using System.Text.Json;
using Pelritor.Core.Settings;

namespace Pelritor.App.Services;

/// <summary>A saved quick-menu theme; alone in a theme file, it is that file's manifest.</summary>
public sealed class QuickMenuThemePackage
{
    public string Id { get; set; } = Guid.NewGuid().ToString("N");
    public string Name { get; set; } = "";
    public QuickMenuAppearance Appearance { get; set; } = new();
}

/// <summary>
/// The quick menu's appearance and the saved themes, kept in the data folder; imported textures
/// are copied into a folder beside them.
/// </summary>
public sealed class QuickMenuAppearanceLibrary
{
    private const string FileName = "quick-menu.json";
    private const string ManifestName = "theme.json";
    private const string TextureFolder = "textures/";

    public QuickMenuAppearance Current { get; set; } = new();
    public List<QuickMenuThemePackage> Themes { get; set; } = [];

    public static string TextureDirectory => Path.Combine(UserDataStore.DataDirectory, "quick-menu-textures");

    /// <summary>The file of an imported texture; null for the built-in one.</summary>
    public static string? TexturePath(string textureId) =>
        textureId == QuickMenuAppearance.DefaultTexture ? null : Path.Combine(TextureDirectory, Path.GetFileName(textureId));

    /// <summary>The library in the data folder; a missing or unreadable file starts from the defaults.</summary>
    public static QuickMenuAppearanceLibrary Load()
    {
        try
        {
            using var stream = File.OpenRead(Path.Combine(UserDataStore.DataDirectory, FileName));
            return JsonSerializer.Deserialize(stream, QuickMenuAppearanceJsonContext.Default.QuickMenuAppearanceLibrary) ?? new();
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException)
        {
            return new();
        }
    }

    /// <summary>Writes the library; throws IOException or UnauthorizedAccessException when the folder refuses.</summary>
    public void Save()
    {
        Directory.CreateDirectory(UserDataStore.DataDirectory);
        var path = Path.Combine(UserDataStore.DataDirectory, FileName);
        // Written beside the file and moved over it, so a crash never leaves half a file.
        File.WriteAllText(path + ".tmp", JsonSerializer.Serialize(this, QuickMenuAppearanceJsonContext.Default.QuickMenuAppearanceLibrary));
        File.Move(path + ".tmp", path, overwrite: true);
    }

    /// <summary>Copies a picture into the data folder and gives the texture id it is known by.</summary>
    public static string ImportTexture(string path)
    {
        Directory.CreateDirectory(TextureDirectory);
        var id = Guid.NewGuid().ToString("N") + Path.GetExtension(path).ToLowerInvariant();
        File.Copy(path, Path.Combine(TextureDirectory, id));
        return id;
    }

    /// <summary>Writes a theme file: a zip of the theme's manifest and the textures it uses.</summary>
    public static void Export(QuickMenuThemePackage theme, string path)
    {
        // The save picker has already asked whether to replace a file of that name.
        File.Delete(path);
        using var archive = ZipFile.Open(path, ZipArchiveMode.Create);
        using (var manifest = archive.CreateEntry(ManifestName).Open())
            JsonSerializer.Serialize(manifest, theme, QuickMenuAppearanceJsonContext.Default.QuickMenuThemePackage);
        foreach (var id in theme.Appearance.Layers.Select(layer => layer.TextureId).Distinct())
        {
            if (TexturePath(id) is { } file && File.Exists(file))
                archive.CreateEntryFromFile(file, TextureFolder + Path.GetFileName(id));
        }
    }

    /// <summary>
    /// Reads a theme file into the saved themes under a new id, its textures copied into the data
    /// folder; a layer whose texture the file lacks takes the built-in one. Not saved.
    /// </summary>
    public QuickMenuThemePackage Import(string path)
    {
        using var archive = ZipFile.OpenRead(path);
        QuickMenuThemePackage theme;
        using (var manifest = (archive.GetEntry(ManifestName) ?? throw new InvalidDataException(ManifestName)).Open())
            theme = JsonSerializer.Deserialize(manifest, QuickMenuAppearanceJsonContext.Default.QuickMenuThemePackage)
                ?? throw new InvalidDataException(ManifestName);
        Directory.CreateDirectory(TextureDirectory);
        foreach (var layer in theme.Appearance.Layers.Where(layer => layer.TextureId != QuickMenuAppearance.DefaultTexture))
        {
            var entry = archive.GetEntry(TextureFolder + Path.GetFileName(layer.TextureId));
            var id = Guid.NewGuid().ToString("N") + Path.GetExtension(layer.TextureId).ToLowerInvariant();
            entry?.ExtractToFile(Path.Combine(TextureDirectory, id));
            layer.TextureId = entry is null ? QuickMenuAppearance.DefaultTexture : id;
        }
        theme.Id = Guid.NewGuid().ToString("N");
        Themes.Add(theme);
        return theme;
    }
}
