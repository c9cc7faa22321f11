/*
 * Converts a single source file to Word, OpenDocument or HTML by running the pandoc program and
 * passing it the file's path and the output path; Accepts takes only known source ids with one of
 * those three targets, whatever the store's settings.
 */
using Pelritor.Core.Conversion;
using Pelritor.Core.Formats;
using Pelritor.Core.Models;
using Pelritor.Core.Presets;
using Pelritor.Core.Settings;
using Pelritor.Engines.Infrastructure;

namespace Pelritor.Engines.Documents;

/// <summary>Text and documents to Word, OpenDocument or HTML, through Pandoc.</summary>
public sealed class PandocConverter(UserDataStore store) : IConverter
{
    private static readonly string[] Sources = ["md", "html", "txt", "epub", "docx", "odt", "rtf"];

    public string Id => "pandoc";

    public bool Accepts(FileFormat? source, Preset preset) =>
        source is not null && Sources.Contains(source.Id) && preset.TargetFormat is "docx" or "odt" or "html";

    public EngineStatus Status() => EngineStatus.Engine(Program());

    public Task ConvertAsync(ConversionRequest request, CancellationToken cancellationToken)
    {
        // The program is looked up again on every conversion, so a pandoc removed since the status
        // check fails with the engine_missing key instead of a process error.
        var program = Program() ?? throw new ConversionException("errors.engine_missing.pandoc");
        var source = request.Sources[0];
        // Plain text has no format of its own to Pandoc; it is read as Markdown.
        string[] reader = FormatRegistry.DetectFile(source)?.Id == "txt" ? ["-f", "markdown"] : [];
        // Only the first source is read; "-s" makes Pandoc write a standalone document rather than
        // a fragment.
        return EngineProcess.RunAsync(program, [.. reader, source, "-s", "-o", request.Output], cancellationToken);
    }

    private string? Program() => EngineEnvironment.FindProgram(Id, "pandoc", store.Settings.EngineOwnCopies);
}
