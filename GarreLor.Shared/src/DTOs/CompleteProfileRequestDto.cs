/*
 * Immutable request record for completing a profile: names, email and both acceptance flags are
 * required; newsletter defaults to true, everything else to null.
 */
using GarreLor.Domain.Profile;

namespace GarreLor.Shared.DTOs;

public sealed record CompleteProfileRequestDto(
    string FirstName,
    string LastName,
    string Email,
    bool AcceptTerms,
    bool AcceptPrivacy,
    bool SubscribeToNewsletter = true,
    DateOnly? BirthDate = null,
    Gender? Gender = null,
    string? AddressLine1 = null,
    string? AddressLine2 = null,
    string? PostalCode = null,
    string? City = null,
    string? Country = null,
    IReadOnlyList<int>? FavoriteCategoryIds = null,
    string? MiddleName = null);
