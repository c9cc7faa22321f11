namespace Pelritor.Core.Localization;

/// <summary>The program's strings by key, in the active language.</summary>
public interface ILocalizer
{
    /// <summary>Culture code of the active language, such as "en".</summary>
    string Language { get; }

    /// <summary>Raised when the active language changes.</summary>
    event EventHandler? LanguageChanged;

    /// <summary>The text for the key, or the key itself when there is none.</summary>
    string this[string key] { get; }

    /// <summary>The text for the key with its {0}, {1} ... placeholders filled in.</summary>
    string Format(string key, params object[] args);
}
