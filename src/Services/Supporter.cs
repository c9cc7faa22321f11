/*
 * Describes one supporter entry read from JSON with lowercase keys; only the name is required.
 */
using System.Text.Json.Serialization;

namespace Pelritor.App.Services;

public sealed record Supporter(
    [property: JsonPropertyName("name")] string Name,
    [property: JsonPropertyName("url")] string? Url = null,
    [property: JsonPropertyName("logo")] string? Logo = null,
    [property: JsonPropertyName("logoDark")] string? LogoDark = null);
