/*
 * Keeps the fixed support destinations with their display data and returns them in an order that
 * depends on the language code.
 */
using System.Collections.Generic;

namespace Pelritor.App.Services;

public static class SponsorLinks
{
    /// <summary>
    /// Exposes the URLs as public constants so callers can use them directly and not only through
    /// the records.
    /// </summary>
    public const string GitHubSponsorsUrl = "https://github.com/sponsors/ExampleDev";
    public const string FairyUrl = "https://fairy.hada.io/@pelritor";
    public const string PatreonUrl = "https://patreon.com/ExampleDev";
    public const string KoFiUrl = "https://ko-fi.com/exampledev";
    public const string PayPalUrl = "https://paypal.me/exampledev";

    /// <summary>
    /// Each entry holds an id, a display name, a URL, an icon resource key and a hex color, in the
    /// record's positional order.
    /// </summary>
    private static readonly SponsorLink GitHub = new(
        "github", "GitHub Sponsors", GitHubSponsorsUrl, "Brand.GitHubSponsors", "#BF3989");
    private static readonly SponsorLink Fairy = new(
        "fairy", "Fairy", FairyUrl, "Icon.Heart", "#2E9E6B");
    private static readonly SponsorLink Patreon = new(
        "patreon", "Patreon", PatreonUrl, "Brand.Patreon", "#141518");
    private static readonly SponsorLink KoFi = new(
        "kofi", "Ko-fi", KoFiUrl, "Brand.KoFi", "#FF5E5B");
    private static readonly SponsorLink PayPal = new(
        "paypal", "PayPal", PayPalUrl, "Brand.PayPal", "#003087");

    /// <summary>Returns the support provider order appropriate for the active language.</summary>
    public static IReadOnlyList<SponsorLink> For(string language) => language == "ko"
        ? [Fairy, GitHub, Patreon, KoFi, PayPal]
        : [GitHub, Patreon, KoFi, PayPal, Fairy];
}
