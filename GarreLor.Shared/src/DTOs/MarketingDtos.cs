/*
 * Records carrying marketing data: a full name to prefill, a newsletter signup and its result, and
 * a story's narration status with its audio tracks.
 */
using GarreLor.Domain.Entities;

namespace GarreLor.Shared.DTOs;

public sealed record PrefillSocialNamesRequestDto(string FullName);

public sealed record ProductNewsletterSignupRequest(
    string FirstName,
    string LastName,
    string Email,
    string ConfirmEmail);

/// <summary>
/// Error defaults to null, so a success result can be built from the flag alone.
/// </summary>
public sealed record ProductNewsletterSignupResponse(bool Success, string Error = null);

public record PersonalNarrationPlaybackDto(
    int Id,
    int StoryId,
    string StoryTitle,
    StoryAudioStatus Status,
    IReadOnlyList<StoryAudioTrackDto> Tracks
);
