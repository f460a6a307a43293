namespace GarreLor.Shared.DTOs;

/// <summary>One follower-count observation per refresh for a given connection.</summary>
/// <param name="ConnectionId">Id of the <c>SocialAccountConnection</c> the data point belongs to.</param>
/// <param name="Network">Network name (<c>telegram</c>, <c>instagram</c>, …).</param>
/// <param name="Locale">Locale the connection is anchored to.</param>
/// <param name="Points">Time-ordered observations.</param>
public sealed record SocialFollowerSeriesDto(
    int ConnectionId,
    string Network,
    string Locale,
    IReadOnlyList<SocialFollowerPointDto> Points);

/// <summary>One day of post activity for a given network.</summary>
/// <param name="Day">UTC day.</param>
/// <param name="Network">Network name.</param>
/// <param name="Posted">Successful posts that fired on this day.</param>
/// <param name="Failed">Failed posts that fired on this day.</param>
/// <param name="Skipped">Posts the orchestrator skipped before reaching their <c>PublishAt</c>.</param>
public sealed record SocialPostActivityDayDto(
    DateOnly Day,
    string Network,
    int Posted,
    int Failed,
    int Skipped);

/// <summary>Failure-reason aggregate for a window — drives the per-reason module donut chart and
/// the top-5 failure-reason tile.</summary>
/// <param name="Network">Network name.</param>
/// <param name="Reason">Failure reason ("codeExpired", "rateLimited", …) or "skipped" / "pending"
/// for non-failure buckets.</param>
/// <param name="Count">Number of outbox rows in the window with this reason.</param>
public sealed record SocialPostFailureReasonDto(
    string Network,
    string Reason,
    int Count);

/// <summary>Inbound traffic per network — sourced from the existing analytics session aggregate,
/// filtered to the configured per-network referrer hostnames.</summary>
/// <param name="Network">Network name.</param>
/// <param name="Sessions">Total analytics sessions whose <c>ReferrerHost</c> matches the network's
/// configured hostname(s) in the selected window.</param>
public sealed record SocialInboundTrafficDto(
    string Network,
    int Sessions);

/// <summary>Combined post-activity analytics over a window: per-day posted vs failed counts plus
/// the failure-reason breakdown plus per-network inbound traffic. The activity dashboard on the
/// Marketing → Social page consumes this in a single round-trip.</summary>
public sealed record SocialPostActivityDto(
    IReadOnlyList<SocialPostActivityDayDto> Days,
    IReadOnlyList<SocialPostFailureReasonDto> FailureReasons,
    IReadOnlyList<SocialInboundTrafficDto> InboundByNetwork);
