namespace Pelritor.Core.Formats;

public enum FormatCategory
{
    Image,
    Pdf,
    Video,
    Audio,
    Text,
    Document,
    Spreadsheet,
    Presentation,
    Hwp,
    Archive,
    Folder
}

/// <summary>A kind of file the program converts from, known by its extensions (without the dot).</summary>
public sealed record FileFormat(string Id, FormatCategory Category, params string[] Extensions);

/// <summary>The formats the program knows, found by a file's extension.</summary>
public static class FormatRegistry
{
    /// <summary>Stands for a folder, which can only be put into an archive.</summary>
    public static readonly FileFormat Folder = new("folder", FormatCategory.Folder);

    public static IReadOnlyList<FileFormat> All { get; } =
    [
        new("jpg", FormatCategory.Image, "jpg", "jpeg", "jpe", "jfif"),
        new("png", FormatCategory.Image, "png"),
        new("webp", FormatCategory.Image, "webp"),
        new("bmp", FormatCategory.Image, "bmp"),
        new("gif", FormatCategory.Image, "gif"),
        new("tiff", FormatCategory.Image, "tif", "tiff"),
        new("pdf", FormatCategory.Pdf, "pdf"),
        new("mp4", FormatCategory.Video, "mp4", "m4v"),
        new("mov", FormatCategory.Video, "mov"),
        new("mkv", FormatCategory.Video, "mkv"),
        new("avi", FormatCategory.Video, "avi"),
        new("webm", FormatCategory.Video, "webm"),
        new("wmv", FormatCategory.Video, "wmv"),
        new("mp3", FormatCategory.Audio, "mp3"),
        new("wav", FormatCategory.Audio, "wav"),
        new("flac", FormatCategory.Audio, "flac"),
        new("ogg", FormatCategory.Audio, "ogg", "oga", "opus"),
        new("m4a", FormatCategory.Audio, "m4a", "aac"),
        new("wma", FormatCategory.Audio, "wma"),
        new("md", FormatCategory.Text, "md", "markdown"),
        new("html", FormatCategory.Text, "html", "htm"),
        new("txt", FormatCategory.Text, "txt"),
        new("epub", FormatCategory.Text, "epub"),
        new("doc", FormatCategory.Document, "doc"),
        new("docx", FormatCategory.Document, "docx"),
        new("odt", FormatCategory.Document, "odt"),
        new("rtf", FormatCategory.Document, "rtf"),
        new("xls", FormatCategory.Spreadsheet, "xls"),
        new("xlsx", FormatCategory.Spreadsheet, "xlsx"),
        new("ods", FormatCategory.Spreadsheet, "ods"),
        new("csv", FormatCategory.Spreadsheet, "csv"),
        new("ppt", FormatCategory.Presentation, "ppt"),
        new("pptx", FormatCategory.Presentation, "pptx"),
        new("odp", FormatCategory.Presentation, "odp"),
        new("hwp", FormatCategory.Hwp, "hwp", "hwpx"),
        new("zip", FormatCategory.Archive, "zip"),
        new("tar.gz", FormatCategory.Archive, "tar.gz", "tgz")
    ];

    /// <summary>The format of a file by its extension; null when the program does not convert it.</summary>
    public static FileFormat? DetectFile(string path)
    {
        var extension = ExtensionOf(path);
        return All.FirstOrDefault(format => format.Extensions.Contains(extension, StringComparer.OrdinalIgnoreCase));
    }

    /// <summary>A folder, or the format of a file; null for a file of an unknown kind.</summary>
    public static FileFormat? Detect(string path) => Directory.Exists(path) ? Folder : DetectFile(path);

    /// <summary>The extension without its dot, a two-part one such as "tar.gz" whole; empty when there is none.</summary>
    public static string ExtensionOf(string path)
    {
        var name = Path.GetFileName(path);
        var compound = All.SelectMany(format => format.Extensions).FirstOrDefault(extension =>
            extension.Contains('.') && name.EndsWith("." + extension, StringComparison.OrdinalIgnoreCase));
        return compound is not null ? name[^compound.Length..] : Path.GetExtension(name).TrimStart('.');
    }
}
