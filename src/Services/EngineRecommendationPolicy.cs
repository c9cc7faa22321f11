namespace Pelritor.App.Services;

/// <summary>
/// Decide which suggested engines the setup should install first. Only the
/// core engines (FFmpeg video/audio, Pandoc documents) are recommended before
/// the first use; the rest install individually from their conversion options.
/// </summary>
public static class EngineRecommendationPolicy
{
    /// <summary>
    /// Suggested packages still worth installing: the core engines that are
    /// missing or failed, supported here and with no install already running.
    /// </summary>
    public static IReadOnlyList<EnginePackageState> Pending(IReadOnlyList<EnginePackageState> packages)
        => packages.Where(p => p.Package.Id is "ffmpeg" or "pandoc")
                   .Where(p => p.Status == EnginePackageStatus.NotInstalled || p.Status == EnginePackageStatus.Failed)
                   .Where(p => p.CanInstall && !p.IsInstalled && !p.IsBusy)
                   .ToList();
}
