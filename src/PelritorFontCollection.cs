using Avalonia;
using Avalonia.Media.Fonts;

namespace Pelritor.App;

/// <summary>
/// Registers the fonts embedded under Assets/Fonts so they resolve through the fonts:Pelritor key.
/// </summary>
internal sealed class PelritorFontCollection() : EmbeddedFontCollection(
    new Uri("fonts:Pelritor", UriKind.Absolute),
    new Uri("avares://HexFile/Assets/Fonts", UriKind.Absolute))
{
}
