/*
 * Immutable records for campaign test recipients: a full read view, an add request and an update
 * request.
 */
namespace GarreLor.Shared.DTOs;

public sealed record CampaignTestRecipientDto(
    int Id,
    string Email,
    string? DisplayName,
    bool IsActive,
    DateTime CreatedAt);

public sealed record AddCampaignTestRecipientDto(
    string Email,
    string? DisplayName);

/// <summary>
/// Has no Email field, so an update can change only the display name and active flag.
/// </summary>
public sealed record UpdateCampaignTestRecipientDto(
    string? DisplayName,
    bool IsActive);
