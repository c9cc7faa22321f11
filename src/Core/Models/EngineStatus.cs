namespace Pelritor.Core.Models;

/// <summary>
/// Whether a converter can run now: built-in ones always can; an engine can when its program
/// was found, at <see cref="ProgramPath"/>.
/// </summary>
public sealed record EngineStatus(bool IsAvailable, bool IsBuiltIn, string? ProgramPath)
{
    public static readonly EngineStatus BuiltIn = new(true, true, null);

    public static EngineStatus Engine(string? programPath) => new(programPath is not null, false, programPath);
}
