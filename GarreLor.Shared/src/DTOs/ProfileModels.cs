/*
 * Immutable request records for profile edits: one carries the three name parts, the other
 * extended personal details.
 */
using GarreLor.Domain.Profile;

namespace GarreLor.Shared.DTOs;

public sealed record UpdateNamesRequestDto(
    string? FirstName,
    string? MiddleName,
    string? LastName);

/// <summary>
/// Every parameter defaults to null, so callers pass only the fields they choose, by name; the
/// three lists hold integer ids.
/// </summary>
public sealed record UpdateExtendedProfileRequestDto(
    DateOnly? BirthDate = null,
    Gender? Gender = null,
    string? AddressLine1 = null,
    string? AddressLine2 = null,
    string? PostalCode = null,
    string? City = null,
    string? Country = null,
    MaritalStatus? MaritalStatus = null,
    IReadOnlyList<int>? MusicGenreIds = null,
    IReadOnlyList<int>? HobbyIds = null,
    IReadOnlyList<int>? ProfessionGroupIds = null);
