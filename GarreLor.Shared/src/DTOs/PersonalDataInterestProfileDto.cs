/*
 * Immutable record holding four JSON text fields plus the time it was generated.
 */
using System;

namespace GarreLor.Shared.DTOs
{
    public sealed record PersonalDataInterestProfileDto(
        string CategoryAffinityJson,
        string AuthorAffinityJson,
        string LengthPreferenceJson,
        string DemographicBucketJson,
        DateTime GeneratedAt);
}
