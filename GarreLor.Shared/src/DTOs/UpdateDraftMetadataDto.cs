/*
 * Holds one draft metadata edit as an immutable positional record.
 */
namespace GarreLor.Shared.DTOs;

/// <summary>
/// The first eight values must be passed, though CategoryId and IsAiGenerated may be null; the rest
/// default to null or false, and ClearIsAiGenerated is a separate flag beside the nullable
/// IsAiGenerated.
/// </summary>
public record UpdateDraftMetadataDto(
    string Title,
    string Description,
    int? CategoryId,
    string Language,
    bool? IsAiGenerated,
    IReadOnlyList<string> TagNames,
    IReadOnlyList<string> MainCharacterNames,
    string Copyright,
    int? MinAge = null,
    string? Slug = null,
    bool? AdsEnabled = null,
    bool? IsComplete = null,
    IReadOnlyList<MainCharacterInputDto>? MainCharacterDetails = null,
    IReadOnlyList<LocationInputDto>? Locations = null,
    bool ClearIsAiGenerated = false);
