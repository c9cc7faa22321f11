namespace Pelritor.App.Services;

using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Structured release notes. The notes are the GITHUB RELEASE BODY
/// (`gh release edit --notes-file`), not a file in the repository, so
/// there is ONE copy of the truth and it needs no git architecture - it is
/// shared by the updater (it already has the body) and the GitHub release
/// page alike.
///
/// The authoring format is plain markdown plus one machine-readable block:
/// <code>&lt;!-- update</code> followed by one <c>key: value</c> line each
/// (<c>level: required</c>, <c>zh: ...</c>, <c>en: ...</c>) and closed by
/// <code>--&gt;</code>. A release with no marker defaults to Recommended.
/// The markdown body IS the detail view for every version.
/// </summary>
public static class ReleaseNotes
{
	const string Start = "<!-- update";

	/// <summary>Parses one release body. No (or unreadable) marker -> Recommended.</summary>
	public static ReleaseNote Parse(string version, string? body)
	{
		UpdateLevel level = UpdateLevel.Recommended;
		var byLang = new Dictionary<string, List<string>>(StringComparer.Ordinal);

		var begin = body?.IndexOf(Start, StringComparison.Ordinal) ?? -1;
		// Searching for the closer only from the opener onward keeps an earlier stray "-->" from
		// ending the block; a missing closer leaves end at -1 and the block is ignored.
		var end = begin < 0 ? -1 : body!.IndexOf("-->", begin, StringComparison.Ordinal);
		if (end > begin)
		{
			var fields = body![(begin + Start.Length)..end];
			foreach (var pair in fields.Split('\n'))
			{
				// Lines without a colon, or starting with one, are skipped; a value may itself
				// contain colons because only the first one splits.
				var colon = pair.IndexOf(':');
				if (colon <= 0) continue;
				var key = pair[..colon].Trim().ToLowerInvariant();
				var value = pair[(colon + 1)..].Trim();
				if (value.Length == 0) continue;

				if (key == "level")
				{
					// An unknown level word falls back to Recommended rather than failing the
					// whole note.
					level = value.ToLowerInvariant() switch
					{
						"required" => UpdateLevel.Required,
						"optional" => UpdateLevel.Optional,
						_ => UpdateLevel.Recommended,
					};
				}
				else if (LanguageOf(key) is { } lang)
				{
					// A short code resolves to the shipped culture (zh -> zh-CN).
					if (!byLang.TryGetValue(lang, out var list))
						byLang[lang] = list = [];
					// A language key may repeat; each line becomes one more summary entry in
					// order.
					list.Add(value);
				}
			}
		}

		return new ReleaseNote(
			version,
			level,
			byLang.ToDictionary(p => p.Key, p => (IReadOnlyList<string>)p.Value));
	}

	/// <summary>Marker key -> shipped culture code ("zh" -> "zh-CN"); null if unknown.</summary>
	static string? LanguageOf(string key) => key == "zh"
		? "zh-CN"
		: LocalizationService.Languages
			.FirstOrDefault(l => l.Culture.Equals(key, StringComparison.OrdinalIgnoreCase))
			.Culture;

	/// <summary>
	/// Every release strictly AFTER <paramref name="current"/> and up to
	/// <paramref name="latest"/> (skipped intermediates included, so a user
	/// seeing this for the first time gets the whole catch-up picture).
	/// Newest first.
	/// </summary>
	public static IReadOnlyList<ReleaseNote> Between(
		IEnumerable<(string Version, string? Body)> releases, string current, string latest)
	{
		// An unparsable latest leaves newest at its default, so nothing passes the upper bound and
		// the list comes back empty.
		UpdateService.TryParse(latest, out var newest);
		return releases
			.Where(r => UpdateService.IsNewer(r.Version, current)
				&& UpdateService.TryParse(r.Version, out var v) && v <= newest)
			.Select(r => (Key: UpdateService.TryParse(r.Version, out var v) ? v : new Version(), r.Version, r.Body))
			.GroupBy(r => r.Key) // the same version offered by two package managers is one note
			.OrderByDescending(g => g.Key)
			.Select(g => Parse(g.Key.ToString(3), g.First().Body))
			.ToList();
	}

	/// <summary>The most forceful level across a series (for the banner/page).</summary>
	public static UpdateLevel Highest(IReadOnlyList<ReleaseNote> notes) =>
		notes.Count == 0 ? UpdateLevel.Recommended : notes.Max(n => n.Level);
}
