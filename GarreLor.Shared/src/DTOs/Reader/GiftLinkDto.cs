using System;

namespace GarreLor.Shared.DTOs.Reader;

/// <summary>
/// A shareable gift link owned by a subscriber, identified by its <paramref name="Token"/>.
/// </summary>
public sealed record GiftLinkDto(string Token, string? Label, DateTime CreatedAt);
