namespace Pelritor.App.Services;

/// <summary>
/// Source of truth for sponsor destinations. Keep every supported support channel
/// here so UI code does not spread external URLs across the app.
/// </summary>
public sealed record SponsorLink(
    string Id,
    string Name,
    string Url,
    string Icon,
    string Color);
