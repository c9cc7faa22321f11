namespace Pelritor.Core.Settings;

/// <summary>Everything the user sets, saved as one JSON file by <see cref="UserDataStore"/>.</summary>
public sealed class AppSettings
{
    /// <summary>Shows the Advanced controls on every page.</summary>
    public bool AdvancedSettings { get; set; }

    public ThemeSettings Theme { get; set; } = new();

    public DropDockSettings? DropDock { get; set; }

    public QuickMenuLayout QuickMenuLayout { get; set; }

    /// <summary>The profile the quick menu offers first; null leaves the choice to the files.</summary>
    public string? ActiveProfileId { get; set; }

    /// <summary>Converter ids in the order they are tried; those not listed follow in their own order.</summary>
    public List<string> EnginePriority { get; set; } = [];

    /// <summary>Per engine package id, a copy of the engine the user has and wants used.</summary>
    public Dictionary<string, string> EngineOwnCopies { get; set; } = [];

    /// <summary>Address of the server that lists and serves the tool packages; none leaves every tool to install by hand.</summary>
    public string? EnginePackageServer { get; set; }

    /// <summary>The engine setup window was closed once, so it no longer opens at start.</summary>
    public bool EngineSetupClosed { get; set; }

    // Whether LibreOffice converts each kind of office file.
    public bool LibreOfficeForSlides { get; set; } = true;
    public bool LibreOfficeForHwp { get; set; } = true;
    public bool LibreOfficeForDocuments { get; set; } = true;
    public bool LibreOfficeForSheets { get; set; } = true;

    /// <summary>
    /// Where connections to the update host go instead, as https://host:port (a stand-in of it);
    /// null reaches the update host itself. The addresses, TLS and signatures are checked as ever.
    /// </summary>
    public string? UpdateServer { get; set; }
}

/// <summary>The floating drop button: whether it shows and where it was left.</summary>
public sealed class DropDockSettings
{
    public bool Enabled { get; set; }
    public int X { get; set; }
    public int Y { get; set; }

    /// <summary>Scaling of the screen the position was saved on; 0 means never placed.</summary>
    public double SavedScale { get; set; }

    public int ScreenX { get; set; }
    public int ScreenY { get; set; }

    /// <summary>A scale read back from a hand-edited or damaged file counts as never placed.</summary>
    public void Normalize()
    {
        if (!double.IsFinite(SavedScale) || SavedScale < 0)
            SavedScale = 0;
    }
}
