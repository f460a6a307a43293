namespace GarreLor.Shared.DTOs.RevenueShare;

/// <summary>
/// Response: Author's revenue split between ad and premium channels for a date range.
/// Enables author to see if they're earning more from ads or premium subscriptions.
/// </summary>
public sealed record AuthorAdPremiumSplitDto(
    int AuthorId,
    IReadOnlyList<AuthorAdPremiumSplitMonthDto> Months
);

/// <summary>
/// Single month's ad + premium breakdown for an author.
/// </summary>
public sealed record AuthorAdPremiumSplitMonthDto(
    int Year,
    int Month,
    long AdNetEurCents,
    long PremiumNetEurCents,
    long OtherNetEurCents
);
