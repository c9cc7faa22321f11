using Avalonia.Input;
using Avalonia.Platform.Storage;

namespace Pelritor.App.Services;

/// <summary>The files a drag brings, read as paths on this machine.</summary>
public static class DraggedFiles
{
    public static bool Offered(IDataTransfer data) => data.Contains(DataFormat.File);

    /// <summary>The local paths of the dragged files; items without one are left out.</summary>
    public static IReadOnlyList<string> Local(IDataTransfer data) =>
        data.TryGetFiles()?.Select(item => item.TryGetLocalPath()).OfType<string>().ToList() ?? [];
}
