using System.Globalization;

namespace GarreLor.App.Services;

/// <summary>The <c>ui_locales</c> value that asks Auth0's hosted login page for the app's language.</summary>
internal static class Auth0UiLocale
{
    /// <summary>The culture's two-letter language code (e.g. "de" for de-DE); English for the invariant culture.</summary>
    public static string FromCulture(CultureInfo culture) =>
        string.IsNullOrEmpty(culture.Name) ? "en" : culture.TwoLetterISOLanguageName;
}
