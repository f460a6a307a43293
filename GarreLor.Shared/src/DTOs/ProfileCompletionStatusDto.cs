using GarreLor.Domain.Profile;

namespace GarreLor.Shared.DTOs;

/// <summary>
/// Tells a freshly-onboarded profile whether the couple of NOT NULL columns
/// the DOMAIN invariants insist on are actually populated. Surfaces during
/// the single setup flow as a "what's missing?" gate so a user who joined
/// before those columns existed (or skipped them on a previous attempt)
/// can fill them in before retrying setup.
///
/// Only the columns the domain refuses to construct without are tracked
/// here — purely informational fields stay nullable end-to-end and don't
/// trigger a gate.
/// </summary>
public sealed record ProfileCompletionStatusDto(
    bool IsComplete,
    IReadOnlyList<string> MissingFields,
    string? FirstName,
    string? LastName,
    string? Email,
    DateOnly? BirthDate = null,
    Gender? Gender = null,
    string? AddressLine1 = null,
    string? AddressLine2 = null,
    string? PostalCode = null,
    string? City = null,
    string? Country = null,
    IReadOnlyList<int>? FavoriteCategoryIds = null,
    MaritalStatus? MaritalStatus = null,
    IReadOnlyList<int>? MusicGenreIds = null,
    IReadOnlyList<int>? HobbyIds = null,
    IReadOnlyList<int>? ProfessionGroupIds = null,
    string? AvatarUrl = null,
    string? TimeZoneId = null,
    string? MiddleName = null,
    bool IsExtendedComplete = false,
    IReadOnlyList<string>? ExtendedMissingFields = null);
