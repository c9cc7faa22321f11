using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Pelritor.App.Services;
using Pelritor.Core.Formats;
using Pelritor.Core.Localization;
using Pelritor.Core.Platform;
using Pelritor.Core.Presets;
using Microsoft.Extensions.Logging;

namespace Pelritor.App.ViewModels.Pages;

/// <summary>
/// A file the user picked on the home page, kept with its display name and kind for listing.
/// </summary>
public sealed record HomeSelectedFile(string Path, string Name, string Kind);

public sealed record HomeRecipe(Preset Preset, string Label);
