using GarreLor.Ads.House.Web;
using GarreLor.Shared.DTOs.Ads;
using System.Globalization;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// The real <see cref="IHouseAdSource"/>, reading creatives that admin has actually published.
/// </summary>
/// <remarks>
/// Enabled creatives only — disabled ones are kept for later re-publishing.
/// </remarks>
public sealed class DbHouseAdSource(IHouseAdState state) : IHouseAdSource
{
    /// <summary>The language used when the UI culture has none (or is the invariant culture).</summary>
    public const string DefaultLanguage = "en";

    /// <summary>
    /// Builds a new list on every read, so callers should read it once per render rather than in a
    /// loop.
    /// </summary>
    public IReadOnlyList<HouseCreative> Current =>
    [
        .. state.Current
            .Where(a => a.Enabled)
            .Select(a => new HouseCreative(
                a.Id,
                a.Brand,
                a.DisplayName,
                a.TargetUrl,
                a.LogoUrl,
                a.Headline,
                a.SubHeadline,
                a.CallToAction,
                a.GradientStart,
                a.GradientEnd,
                a.AccentColor,
                a.TextColor,
                a.CtaBackground,
                a.CtaTextColor,
                a.Language,
                a.Weight,
                a.SortOrder)),
    ];

    /// <summary>
    /// The two-letter language of the current UI culture, or <see cref="DefaultLanguage"/> when there is none.
    /// </summary>
    public string CurrentLanguage => ResolveLanguage(System.Globalization.CultureInfo.CurrentUICulture);

    /// <summary>
    /// Invariant culture reports "iv", which is mapped to the default rather than passed on as a
    /// language.
    /// </summary>
    internal static string ResolveLanguage(CultureInfo uiCulture)
    {
        var language = uiCulture.TwoLetterISOLanguageName;
        return string.IsNullOrWhiteSpace(language) || language == "iv" ? DefaultLanguage : language;
    }
}
