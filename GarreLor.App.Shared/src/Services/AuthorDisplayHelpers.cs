using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Resources;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// Pure display helpers: zero DI, just strings.
/// </summary>
/// <remarks>
/// Not a Strategy or DI decorator — these are stateless value formatters that
/// look up a localized label by language code. Free-function-as-static is the
/// natural shape and keeps the call sites concise (<c>AuthorDisplayHelpers.FormatCount(x)</c>
/// instead of <c>_helpers.FormatCount(x)</c>).
/// </remarks>
public static class AuthorDisplayHelpers
{
    /// <summary>
    /// <c>1500</c> → <c>"1.5k"</c>; sub-1000 numbers pass through
    /// <see cref="int.ToString()"/> unchanged. Only a thousands suffix
    /// is produced.
    /// </summary>
    public static string FormatCount(int count) =>
        count < 1000 ? count.ToString() : $"{count / 1000.0:F1}k";

    /// <summary>
    /// Language code → flag glyph; <c>en</c> maps to the flag of Great Britain.
    /// Codes without a mapping (<c>zh</c>, <c>ko</c>, <c>pt</c>, etc.) fall back
    /// to <c>🌐</c> rather than an empty string.
    /// </summary>
    public static string GetFlag(string languageCode) => languageCode switch
    {
        "en" => "🇬🇧",
        "de" => "🇩🇪",
        "fr" => "🇫🇷",
        "es" => "🇪🇸",
        "it" => "🇮🇹",
        "ja" => "🇯🇵",
        _ => "🌐",
    };

    /// <summary>
    /// Localized language name for a language code. Unknown codes
    /// fall back to the code itself so the UI never renders an empty
    /// string.
    /// </summary>
    public static string GetLanguageName(string languageCode, IStringLocalizer<AuthorsResource> localizer) =>
        languageCode switch
        {
            "en" => localizer["Authors_LangEnglish"],
            "de" => localizer["Authors_LangGerman"],
            "fr" => localizer["Authors_LangFrench"],
            "es" => localizer["Authors_LangSpanish"],
            "it" => localizer["Authors_LangItalian"],
            "ja" => localizer["Authors_LangJapanese"],
            _ => languageCode,
        };
}
