/*
 * Holds a user's affinity scores by category, author and length bucket, plus the time they were
 * generated. IsSparse is true when there are neither category nor author scores.
 */
namespace GarreLor.Domain.Personalization;

public sealed class InterestProfile
{
    public Dictionary<int, double> CategoryAffinity { get; init; } = new();

    public Dictionary<int, double> AuthorAffinity { get; init; } = new();

    public Dictionary<LengthBucket, double> LengthPreference { get; init; } = new();

    public DateTime GeneratedAt { get; init; }

    public bool IsSparse => CategoryAffinity.Count == 0 && AuthorAffinity.Count == 0;
}
