/*
 * Holds a tour key and version with completion and skip timestamps, either of which may be null.
 */
using System;

namespace GarreLor.Shared.DTOs
{
    public sealed record PersonalDataTourProgressDto(
        string TourKey,
        DateTime? CompletedAt,
        DateTime? SkippedAt,
        int TourVersion);
}
