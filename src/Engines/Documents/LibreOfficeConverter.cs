using Pelritor.Core.Conversion;
using Pelritor.Core.Formats;
using Pelritor.Core.Models;
using Pelritor.Core.Presets;
using Pelritor.Core.Settings;
using Pelritor.Engines.Infrastructure;

namespace Pelritor.Engines.Documents;

/// <summary>
/// Office files to PDF, and documents to Word or OpenDocument, through LibreOffice, each to its own
/// file; each kind of office file only while its LibreOfficeFor… setting is on.
/// </summary>
public sealed class LibreOfficeConverter(UserDataStore store) : IConverter
{
    /// <summary>A profile of its own, so that a LibreOffice the user has open does not hold the conversion.</summary>
    private static readonly string Profile = new Uri(Path.Combine(Path.GetTempPath(), "hexfile-libreoffice")).AbsoluteUri;

    public string Id => "libreoffice";

    public bool Accepts(FileFormat? source, Preset preset)
    {
        var settings = store.Settings;
        return !preset.CombinesSources && (source?.Category, preset.TargetFormat) switch
        {
            (FormatCategory.Document, "pdf" or "docx" or "odt") => settings.LibreOfficeForDocuments,
            (FormatCategory.Spreadsheet, "pdf") => settings.LibreOfficeForSheets,
            (FormatCategory.Presentation, "pdf") => settings.LibreOfficeForSlides,
            (FormatCategory.Hwp, "pdf") => settings.LibreOfficeForHwp,
            _ => false
        };
    }

    public EngineStatus Status() => EngineStatus.Engine(Program());

    public async Task ConvertAsync(ConversionRequest request, CancellationToken cancellationToken)
    {
        var program = Program() ?? throw new ConversionException("errors.engine_missing.libreoffice");
        var source = request.Sources[0];
        // LibreOffice names its result after the source, so it writes into a folder of its own.
        var folder = Directory.CreateTempSubdirectory("hexfile-soffice-").FullName;
        try
        {
            await EngineProcess.RunAsync(program,
                ["-env:UserInstallation=" + Profile, "--headless", "--norestore", "--convert-to",
                 request.Preset.TargetFormat, "--outdir", folder, source],
                cancellationToken);
            var result = Path.Combine(folder, Path.GetFileNameWithoutExtension(source) + "." + request.Preset.TargetFormat);
            if (!File.Exists(result))
                throw new ConversionException("errors.engine_failed");
            File.Move(result, request.Output, overwrite: true);
        }
        finally
        {
            Directory.Delete(folder, recursive: true);
        }
    }

    private string? Program() => EngineEnvironment.FindProgram(Id, "soffice", store.Settings.EngineOwnCopies);
}
