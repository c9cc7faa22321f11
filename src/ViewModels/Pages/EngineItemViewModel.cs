using Pelritor.Core.Conversion;
using Pelritor.Core.Localization;
using Pelritor.Core.Models;
using Pelritor.Engines.Infrastructure;

namespace Pelritor.App.ViewModels.Pages;

/// <summary>One converter in the engines page's priority list, with whether and from where it runs.</summary>
public sealed class EngineItemViewModel(IConverter converter, EngineStatus status, ILocalizer loc)
{
    public IConverter Converter { get; } = converter;

    public string Name => loc[$"engines.converter.{Converter.Id}"];

    public bool IsAvailable => status.IsAvailable;

    /// <summary>Names the program that runs, so the copy in use can be seen.</summary>
    public string StatusText =>
        status.IsBuiltIn ? loc["engines.status.builtin"]
        : status.ProgramPath is not { } program ? loc["engines.status.missing"]
        : program.StartsWith(EngineEnvironment.DownloadRoot + Path.DirectorySeparatorChar, StringComparison.Ordinal)
            ? loc.Format("engines.status.downloaded", program)
            : loc.Format("engines.status.found", program);
}
