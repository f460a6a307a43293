namespace GarreLor.Shared.DTOs.Campaigns;

/// <summary>Response shape for the live audience resolution count.</summary>
public sealed record AudienceCountDto(int Count);
