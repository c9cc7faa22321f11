// STAND-IN for the update server; see UpdateServer.cs and README.md.
using HexFile.Stubs;

if (args.Length is < 2 or > 3)
{
    Console.Error.WriteLine("usage: UpdateServer <folder> <version> [port]");
    return 2;
}
await using var server = await UpdateServer.StartAsync(args[0], args[1], args.Length > 2 ? int.Parse(args[2]) : 0);
Console.WriteLine($"Serving {server.Site} as https://updates.example on {server.Address}");
Console.WriteLine($"Its certificate, to be trusted on this machine: {server.CertificatePath}");
Console.WriteLine("Build the program with its key:");
Console.WriteLine($"  dotnet build src/HexFile.csproj -p:HexFileUpdateKeyId={UpdateServer.KeyId} " +
    $"-p:HexFileUpdatePublicKeySpkiBase64={server.PublicKeySpkiBase64} -p:HexFileUpdatePublisherSpkiSha256={server.PublisherSpkiSha256}");
Console.WriteLine($"and point it here with \"UpdateServer\": \"{server.Address}\" in its settings.json. Ctrl+C stops.");
await server.WaitForShutdownAsync();
return 0;
