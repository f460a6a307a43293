using System.Collections.Generic;

namespace GarreLor.Shared.DTOs.RevenueShare;

/// <summary>
/// Author's premium revenue breakdown, one entry per month.
/// </summary>
public sealed record AuthorStoryPremiumDto(
    int AuthorId,
    IReadOnlyList<AuthorStoryPremiumMonthDto> Months);
