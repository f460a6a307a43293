namespace GarreLor.Shared.DTOs;

// ── Requests ──────────────────────────────────────────────

public sealed record UpdateThemeRequestDto(string Theme, string ThemeMode);

// ── Responses ──────────────────────────────────────────────

public record UserProfileDto(
    string Sub,
    string Name,
    string Email,
    string Phone,
    string AvatarUrl,
    string Address,
    string City,
    bool IsPremium,
    DateTime? PremiumExpiry,
    string? AccessToken = null,
    IReadOnlyList<string>? Roles = null,
    string? Theme = null,
    string? ThemeMode = null);
