using System.Collections.Generic;

namespace GarreLor.Shared.DTOs.RevenueShare;

/// <summary>
/// Per-month premium revenue breakdown for one author, split across the author's stories,
/// with a remainder line for the rest.
/// </summary>
public sealed record AuthorStoryPremiumMonthDto(
    int Year,
    int Month,
    long PremiumTotalEurCents,
    IReadOnlyList<AuthorStoryPremiumLineDto> Stories,
    AuthorStoryPremiumLineDto Remainder,
    bool Measured);
