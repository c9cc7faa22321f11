namespace Pelritor.App.ViewModels;

/// <summary>
/// Marks a page that fits itself to the window's height and scrolls its own list, so the page
/// host gives it the window's height rather than a scroll viewer around it.
/// </summary>
public interface IFitsWindowHeight;
