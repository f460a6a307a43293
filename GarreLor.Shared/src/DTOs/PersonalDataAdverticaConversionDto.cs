namespace GarreLor.Shared.DTOs;

// Server-admin view of one Advertica conversion postback.
// Same rationale as PersonalData*Dto: one reader per aggregate, never
// scattered raw-IQueryable projections.
//
// The record carries what was attributed to which story and when, together
// with the postback's raw query string (RawQuery) and the time it was
// processed.
public sealed record PersonalDataAdverticaConversionDto(
    Guid Id,
    string Kind,
    DateTime ReceivedAtUtc,
    int StoryId,
    string? ConversionId,
    string? CustomValue,
    string? ClickCustomValue,
    string? PlacementName,
    string? CampaignId,
    string? CountryCode,
    decimal? PriceNative,
    string? CurrencyCode,
    decimal? UsdPrice,
    DateOnly? ForDate,
    decimal? AmountUsd,
    string RawQuery,
    DateTime? ProcessedAtUtc);
