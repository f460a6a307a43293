namespace GarreLor.Shared.DTOs.Reader;

/// <summary>Payload for creating a gift link. The label is optional.</summary>
public sealed record GiftLinkCreateDto(string? Label);
