/*
 * Immutable record of read and listen minutes and audio chapters completed, with update time.
 */
namespace GarreLor.Shared.DTOs;

public sealed record PersonalDataReadingActivityDto(
    int ReadMinutes,
    int ListenMinutes,
    int AudioChaptersCompleted,
    DateTime UpdatedAt);
