namespace GarreLor.Shared.Configuration;

/// <summary>
/// Shared policy for whether a <c>LegalDocument</c> slug supports a per-document
/// override, and whether that override is section-scoped.
/// </summary>
public static class LegalDocumentOverrideEligibility
{
    /// <summary>
    /// Compared case-insensitively and after trimming, so " Privacy " also matches.
    /// </summary>
    private const string PrivacySlug = "privacy";

    /// <summary>
    /// Any slug that is not null/whitespace is eligible.
    /// </summary>
    public static bool IsEligible(string slug) => !string.IsNullOrWhiteSpace(slug);

    /// <summary>
    /// True for the <c>privacy</c> slug and its <c>privacy/{section}</c> composites
    /// (e.g. <c>privacy/security</c>), compared case-insensitively after trimming;
    /// all other slugs stay exact-match singletons.
    /// </summary>
    public static bool RequiresSectionScopedOverride(string slug) =>
        !string.IsNullOrWhiteSpace(slug)
        && (slug.Trim().Equals(PrivacySlug, StringComparison.OrdinalIgnoreCase)
            || slug.Trim().StartsWith("privacy/", StringComparison.OrdinalIgnoreCase));
}
