/*
 * Mutable classes that carry client analytics to the server: a batch holds one session token,
 * shared request context such as device, geography and traffic source, and a list of individual
 * events.
 */
namespace GarreLor.Shared.DTOs;

public sealed class AnalyticsEventDto
{
    /// <summary>
    /// Defaults to an empty string rather than null, so an unset kind is an empty string.
    /// </summary>
    public string EventKind { get; set; } = string.Empty;
    public int? StoryId { get; set; }
    public int? StoryVersionId { get; set; }
    public int? ChapterId { get; set; }
    public int? CategoryId { get; set; }
    public int? PageNumber { get; set; }
    public int? DurationMs { get; set; }
    public int? ScrollDepthPct { get; set; }
    public int? WordCount { get; set; }
    public string? Metadata { get; set; }
}

public sealed class SubmitAnalyticsBatchDto
{
    public string SessionToken { get; set; } = string.Empty;
    /// <summary>
    /// Starts as an empty list, so callers can add events without checking for null first.
    /// </summary>
    public List<AnalyticsEventDto> Events { get; set; } = [];
    public string? ClientIpHash { get; set; }
    public string? UserAgent { get; set; }
    public string? Locale { get; set; }
    public string? DeviceClass { get; set; }
    public string? Channel { get; set; }
    public string? UserSub { get; set; }
    public string? DescendedFromUserId { get; set; }
    public string? FingerprintHash { get; set; }
    public string? CountryCode { get; set; }
    public string? Region { get; set; }
    public string? City { get; set; }
    public bool GeoResolvedByWeb { get; set; }
    public string? TrafficSource { get; set; }
    public bool IsClientOriginated { get; set; }
}
