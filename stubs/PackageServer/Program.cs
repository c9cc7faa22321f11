// Stand-in for the engine package server, which can't be had: see PackageServer.cs.
// dotnet run --project stubs/PackageServer -- [--port 8765] [--folder DIR] [ffmpeg] [pandoc]
using Pelritor.Stubs;

var port = 8765;
string? folder = null;
var packages = new List<string>();
for (var i = 0; i < args.Length; i++)
{
    if (args[i] == "--port") port = int.Parse(args[++i]);
    else if (args[i] == "--folder") folder = args[++i];
    else packages.Add(args[i]);
}

using var server = PackageServer.Start(port, folder ?? Directory.CreateTempSubdirectory("hexfile-packages-").FullName,
    packages.Count > 0 ? packages : ["ffmpeg", "pandoc"]);
Console.WriteLine($"Serving {server.Address} (Ctrl+C ends it)");
var stop = new TaskCompletionSource();
Console.CancelKeyPress += (_, e) =>
{
    e.Cancel = true;
    stop.TrySetResult();
};
await stop.Task;
