/*
 * Immutable record holding a story's cover candidate design for one round as JSON text.
 */
namespace GarreLor.Shared.DTOs;

public sealed record PersonalDataCoverCandidateDesignDto(
    int StoryId,
    int Round,
    string DocumentJson,
    DateTime CreatedAt);
