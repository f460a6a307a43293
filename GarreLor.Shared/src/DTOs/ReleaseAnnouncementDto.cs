/*
 * Immutable record shapes for release announcement settings, their recipients, and the requests
 * that add or change them.
 */
namespace GarreLor.Shared.DTOs;

public sealed record ReleaseAnnouncementRecipientDto(int Id, string Email, string DisplayName, bool IsActive);

/// <summary>
/// The last four store links default to null, so a caller may pass only Enabled and the first two
/// URLs.
/// </summary>
public sealed record ReleaseAnnouncementSettingsDto(
    bool Enabled,
    string? TestFlightUrl,
    string? GooglePlayUrl,
    string? AppStoreUrl = null,
    string? MacAppStoreUrl = null,
    string? MicrosoftStoreUrl = null,
    string? AmazonAppstoreUrl = null);

public sealed record ReleaseAnnouncementAdminViewDto(
    ReleaseAnnouncementSettingsDto Settings,
    IReadOnlyList<ReleaseAnnouncementRecipientDto> Recipients);

public sealed record AddReleaseRecipientDto(string Email, string? DisplayName);

/// <summary>
/// Email is absent here, so an update changes only the display name and active flag.
/// </summary>
public sealed record UpdateReleaseRecipientDto(string? DisplayName, bool IsActive);

public sealed record UpdateReleaseSettingsDto(
    bool Enabled,
    string? TestFlightUrl,
    string? GooglePlayUrl,
    string? AppStoreUrl = null,
    string? MacAppStoreUrl = null,
    string? MicrosoftStoreUrl = null,
    string? AmazonAppstoreUrl = null);
