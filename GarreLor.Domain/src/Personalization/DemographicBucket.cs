/*
 * Groups a user by age band, gender and country. CohortKey joins them with "|", writing "?" for a
 * null gender or country.
 */
using System.Text.Json.Serialization;

namespace GarreLor.Domain.Personalization;

public sealed record DemographicBucket(
    string AgeBand,
    string Gender,
    string Country)
{
    [JsonIgnore]
    public string CohortKey => $"{AgeBand}|{Gender ?? "?"}|{Country ?? "?"}";
}
