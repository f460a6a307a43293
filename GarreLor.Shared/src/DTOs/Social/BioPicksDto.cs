namespace GarreLor.Shared.DTOs.Social;

/// <summary>The stories the link-in-bio page shows for one locale, in the order picked.</summary>
public sealed record BioPicksDto(string Locale, IReadOnlyList<StoryDto> Stories);
