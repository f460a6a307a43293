namespace GarreLor.Shared.DTOs.Reader;

/// <summary>
/// Payload for sending a gift link by e-mail.
/// </summary>
public sealed record GiftLinkEmailRequestDto(string? RecipientEmail, string? PersonalMessage, string? Locale);
