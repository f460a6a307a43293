/*
 * A per-user interest profile whose affinity and length-preference data is stored as JSON text,
 * each defaulting to an empty object, together with the time it was generated.
 */
using System;

namespace GarreLor.Domain.Entities;

public class UserInterestProfile : BaseEntity
{
    public string UserId { get; set; } = string.Empty;

    public string CategoryAffinityJson { get; set; } = "{}";

    public string AuthorAffinityJson { get; set; } = "{}";

    public string LengthPreferenceJson { get; set; } = "{}";

    /// <summary>
    /// Unlike the other JSON fields, this one has no default and can be null.
    /// </summary>
    public string DemographicBucketJson { get; set; }

    public DateTime GeneratedAt { get; set; }
}
