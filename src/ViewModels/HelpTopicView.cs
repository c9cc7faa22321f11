using System;
using Avalonia.Platform;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Pelritor.App.Services;
using Pelritor.Core.Localization;

namespace Pelritor.App.ViewModels;

/// <summary>
/// Screenshot shown at the top of the help topic — already loaded — with its
/// captions localized.
/// </summary>
public sealed record HelpScreenshotView(
    Avalonia.Media.Imaging.Bitmap? Image, string? Alt, string? Notice, string Version);

/// <summary>
/// Number is the step's position as shown to the reader, kept separate from the text so the list
/// can render it apart.
/// </summary>
public sealed record HelpStepView(int Number, string Text);

/// <summary>Topic already in the display language, with its step-by-step.</summary>
public sealed record HelpTopicView(HelpTopicDefinition Definition, HelpTopicText Text)
{
    /// <summary>
    /// These pass through to the definition and localized text so the view can bind to one object
    /// per topic.
    /// </summary>
    public string Id => Definition.Id;

    public string Title => Text.Title;

    public string Summary => Text.Summary;
}

/// <summary>
/// Category in the left column. The "All" entry has a <c>null</c> id.
/// </summary>
public sealed record HelpCategoryChoice(string? Id, string Title);
