using Pelritor.Core.Formats;
using Pelritor.Core.Models;
using Pelritor.Core.Presets;
using Pelritor.Core.Settings;

namespace Pelritor.Core.Conversion;

/// <summary>The converters, in the order the user gave them priority.</summary>
public sealed class ConverterCatalog(IEnumerable<IConverter> converters, UserDataStore store)
{
    private readonly IReadOnlyList<IConverter> _converters = converters.ToList();

    /// <summary>Raised when the engines may have been found or lost.</summary>
    public event EventHandler? Changed;

    /// <summary>Those named in Settings.EnginePriority first, in that order; the others after, as registered.</summary>
    public IEnumerable<IConverter> Ordered
    {
        get
        {
            var priority = store.Settings.EnginePriority;
            return _converters.OrderBy(converter =>
            {
                var index = priority.IndexOf(converter.Id);
                return index < 0 ? int.MaxValue : index;
            });
        }
    }

    public EngineStatus StatusOf(IConverter converter) => converter.Status();

    public void Refresh() => Changed?.Invoke(this, EventArgs.Empty);

    /// <summary>
    /// The first converter by priority that takes every source to the preset's target and can run;
    /// else the first that takes them, so that its run names the engine that is missing.
    /// </summary>
    public IConverter? For(IReadOnlyList<FileFormat?> sources, Preset preset)
    {
        var candidates = Ordered.Where(converter => sources.All(source => converter.Accepts(source, preset))).ToList();
        return candidates.FirstOrDefault(converter => StatusOf(converter).IsAvailable) ?? candidates.FirstOrDefault();
    }
}
