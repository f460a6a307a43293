/*
 * Two records describe a shared voice: a listing with its status and optional rejection reason,
 * and a marketplace entry priced per use.
 */
namespace GarreLor.Shared.DTOs;

// DTOs for the shared-voice library.

public record SharedVoiceListingDto(
    int Id,
    int AuthorVoiceId,
    string DisplayName,
    string Language,
    bool HasDemo,
    string Status,
    string? RejectionReason);

public record MarketplaceVoiceDto(
    int ListingId,
    string DisplayName,
    string Language,
    bool HasDemo,
    int CreditsPerUse);
