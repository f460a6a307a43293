using GarreLor.Domain.Age;

namespace GarreLor.Ads.Google.Mobile;

/// <summary>
/// How strictly to treat viewers in ad requests: known minors, viewers whose birth date has
/// never been captured, and viewers at or over the age of consent.
/// </summary>
public sealed class MinorAdsOptions
{
    /// <summary>
    /// <c>true</c> tags a viewer of unknown age as under the age of consent, which turns off
    /// personalized ads for them.
    /// </summary>
    public bool TreatUnknownAgeAsUnderAgeOfConsent { get; set; } = false;

    /// <summary>
    /// Ceiling-only rating for a viewer who has never answered — not a declaration of age.
    /// Defaults to PG.
    /// </summary>
    public AdContentRating UnknownAgeMaxAdContentRating { get; set; } = AdContentRating.PG;

    /// <summary>
    /// Ceiling-only rating for a viewer the birth date puts at 16 or over. Defaults to T.
    /// </summary>
    public AdContentRating AtOrOverAgeOfConsentMaxAdContentRating { get; set; } = AdContentRating.T;

    /// <summary>
    /// Whether ads are suppressed entirely for a viewer known to be a child or under the age
    /// of consent. Off by default.
    /// </summary>
    public bool SuppressAdsForKnownMinors { get; set; } = false;
}

/// <summary>
/// Pure policy: viewer birth date in, <see cref="MinorAdsPosture"/> out — one computed source
/// of truth the host applies both as SDK request tagging and as a render gate.
/// </summary>
public static class MinorAdsPolicy
{
    /// <summary>Children's Online Privacy Protection Act threshold — under 13 is a child.</summary>
    public const int ChildDirectedAgeThreshold = 13;

    /// <summary>Age of consent (GDPR) — under 16.</summary>
    public const int AgeOfConsentThreshold = 16;

    public static MinorAdsPosture Decide(
        DateOnly? birthDate,
        DateOnly today,
        MinorAdsOptions? options = null)
    {
        // A null options argument falls back to the defaults: unknown age untagged, rated PG, and
        // no suppression.
        options ??= new MinorAdsOptions();
        AdViewerAgeBand band = Classify(birthDate, today);

        return band switch
        {
            AdViewerAgeBand.Child => new(
                Band: band,
                // COPPA: a child's data never reaches behavioral targeting or demand-side
                // optimization, whether or not consent would otherwise permit it.
                TagForChildDirectedTreatment: true,
                TagForUnderAgeOfConsent: false,
                MaxAdContentRating: AdContentRating.G,
                SuppressAds: options.SuppressAdsForKnownMinors),

            AdViewerAgeBand.UnderAgeOfConsent => new(
                Band: band,
                TagForChildDirectedTreatment: false,
                TagForUnderAgeOfConsent: true,
                MaxAdContentRating: AdContentRating.G,
                SuppressAds: options.SuppressAdsForKnownMinors),

            AdViewerAgeBand.AtOrOverAgeOfConsent => new(
                Band: band,
                TagForChildDirectedTreatment: false,
                TagForUnderAgeOfConsent: false,
                // A ceiling only — never a floor, and never a declaration that this viewer is
                // actually T-rated.
                MaxAdContentRating: options.AtOrOverAgeOfConsentMaxAdContentRating,
                SuppressAds: false),

            // Never answered. Not treated as a child: not knowing how old someone is is not
            // evidence they are a child. TreatUnknownAgeAsUnderAgeOfConsent decides the
            // consent tag, and Band stays Unknown either way.
            _ => new(
                Band: band,
                TagForChildDirectedTreatment: false,
                TagForUnderAgeOfConsent: options.TreatUnknownAgeAsUnderAgeOfConsent,
                MaxAdContentRating: options.UnknownAgeMaxAdContentRating,
                SuppressAds: false),
        };
    }

    /// <summary>
    /// The full four-way banding, kept separate from <see cref="Decide"/> so a caller that
    /// wants the viewer's band for its own copy or analytics does not have to re-derive the
    /// ceiling alongside it.
    /// </summary>
    public static AdViewerAgeBand Classify(DateOnly? birthDate, DateOnly today)
    {
        // A birth date after today is treated as never answered rather than producing a negative
        // or nonsensical age.
        if (birthDate is not { } born || AgeCalculator.IsFutureBirthDate(born, today))
        {
            return AdViewerAgeBand.Unknown;
        }

        int age = AgeCalculator.CalculateAge(born, today);

        // Example: born 2010-06-01, on 2023-05-31 the age is 12 (Child) and on 2023-06-01 it is 13
        // (UnderAgeOfConsent).
        if (age < ChildDirectedAgeThreshold)
        {
            return AdViewerAgeBand.Child;
        }

        if (age < AgeOfConsentThreshold)
        {
            return AdViewerAgeBand.UnderAgeOfConsent;
        }

        return AdViewerAgeBand.AtOrOverAgeOfConsent;
    }
}
