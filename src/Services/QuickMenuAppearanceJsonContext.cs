using System.Text.Json;
using System.Text.Json.Serialization;

namespace Pelritor.App.Services;

[JsonSourceGenerationOptions(
    WriteIndented = true,
    PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase,
    UseStringEnumConverter = true,
    DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    MaxDepth = 32)]
[JsonSerializable(typeof(QuickMenuAppearanceLibrary))]
[JsonSerializable(typeof(QuickMenuThemePackage))]
internal sealed partial class QuickMenuAppearanceJsonContext : JsonSerializerContext;
