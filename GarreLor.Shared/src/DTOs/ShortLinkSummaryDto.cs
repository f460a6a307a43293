/*
 * Summary record for a short link, where ExpiresAt may be null but CreatedAt is always set, plus a
 * click total.
 */
using System;
using System.Text.Json.Serialization;

namespace GarreLor.Shared.DTOs;

public sealed record ShortLinkSummaryDto(
    int Id,
    string Code,
    string DestinationUrl,
    string Label,
    bool IsActive,
    DateTime? ExpiresAt,
    string CreatedBy,
    DateTime CreatedAt,
    int TotalClicks
);
