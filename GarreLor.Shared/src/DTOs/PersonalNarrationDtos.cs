/*
 * Records for requesting, acknowledging and listing personal story narrations, reusing the
 * domain's audio provider and status enums.
 */
using GarreLor.Domain.Entities;

namespace GarreLor.Shared.DTOs;

public record CreatePersonalNarrationRequest(string IdempotencyKey);

public record PersonalNarrationDto(
    int Id,
    int StoryId,
    string StoryTitle,
    StoryAudioProvider Provider,
    StoryAudioStatus Status,
    string ShareToken,
    bool IsShared,
    DateTime CreatedAt);

/// <summary>
/// Status here is a plain string, not the StoryAudioStatus enum.
/// </summary>
public record CreatePersonalNarrationResponse(int PersonalNarrationId, string Status);
