using System.Diagnostics;
using Pelritor.Core.Conversion;

namespace Pelritor.Engines.Infrastructure;

public static class EngineProcess
{
    /// <summary>
    /// Runs an engine's program to its end. A failed run throws a ConversionException with the
    /// last lines the program wrote; cancelling ends the program and what it started.
    /// </summary>
    public static async Task RunAsync(string program, IEnumerable<string> arguments, CancellationToken cancellationToken)
    {
        var start = new ProcessStartInfo(program)
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
            CreateNoWindow = true
        };
        foreach (var argument in arguments)
            start.ArgumentList.Add(argument);
        using var process = Process.Start(start) ?? throw new ConversionException("errors.engine_failed");
        var output = process.StandardOutput.ReadToEndAsync(CancellationToken.None);
        var error = process.StandardError.ReadToEndAsync(CancellationToken.None);
        try
        {
            await process.WaitForExitAsync(cancellationToken);
        }
        catch (OperationCanceledException)
        {
            process.Kill(entireProcessTree: true);
            throw;
        }
        var said = (await error).Trim() is { Length: > 0 } text ? text : (await output).Trim();
        if (process.ExitCode != 0)
            throw new ConversionException("errors.engine_failed",
                string.Join(Environment.NewLine, said.Split('\n').TakeLast(3).Select(line => line.TrimEnd())));
    }
}
