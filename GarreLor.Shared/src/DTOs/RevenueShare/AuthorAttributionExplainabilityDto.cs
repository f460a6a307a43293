/*
 * Immutable record pairing an author id with a read-only list of monthly attribution entries.
 */
using System.Collections.Generic;

namespace GarreLor.Shared.DTOs.RevenueShare;

public sealed record AuthorAttributionExplainabilityDto(
    int AuthorId,
    IReadOnlyList<AuthorAttributionMonthDto> Months);
