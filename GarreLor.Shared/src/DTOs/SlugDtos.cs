/*
 * Two positional records, each carrying one slug string: one for an update request, one for a
 * suggestion.
 */
namespace GarreLor.Shared.DTOs;

public record UpdateSlugRequestDto(string Slug);

public record SuggestedSlugDto(string Slug);
