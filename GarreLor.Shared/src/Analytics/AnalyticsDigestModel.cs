namespace GarreLor.Shared.Analytics;

using GarreLor.Shared.DTOs;

/// <summary>
/// Social-channel snapshots for the digest; SnapshotsSince is null when no snapshot date is known.
/// </summary>
public sealed record AnalyticsDigestSocial(
    IReadOnlyList<SocialChannelAnalyticsDto> Channels,
    DateOnly? SnapshotsSince);

/// <summary>
/// One referrer channel and its session count for the digest window.
/// </summary>
public sealed record AnalyticsDigestChannelRow(
    string Channel,
    int Sessions);

/// <summary>Referrer-channel traffic for the digest window: per-channel session counts, the slice of
/// sessions whose referrer was never stored (<see cref="UnrecordedSessions"/>), which already-recorded
/// channels fell silent for the browsing window being compared (<see cref="SilentChannels"/>), and
/// whether the deploy has any unrecorded history at all (<see cref="HasUnrecordedHistory"/>).</summary>
public sealed record AnalyticsDigestChannels(
    IReadOnlyList<AnalyticsDigestChannelRow> Channels,
    int UnrecordedSessions,
    IReadOnlyList<string> SilentChannels,
    bool HasUnrecordedHistory)
{
    /// <summary>
    /// Sessions whose referrer was never stored are added in, so the total covers every session in
    /// the window, not only the attributed channels.
    /// </summary>
    public int TotalSessions => Channels.Sum(c => c.Sessions) + UnrecordedSessions;
}

/// <summary>
/// One metric row of the digest; Key is one of <see cref="AnalyticsDigestModel.Keys"/>.
/// </summary>
public sealed record AnalyticsDigestRow(
    string Key,
    long Value);

/// <summary>
/// Everything one traffic digest renders for a single window: the metric rows, the chart series,
/// top stories and bot share, plus the optional verification, social and channel sections, which
/// stay null when not supplied.
/// </summary>
public sealed record AnalyticsDigestModel(
    DateTime GeneratedAtUtc,
    DateTime WindowStartUtc,
    DateTime WindowEndUtc,
    IReadOnlyList<AnalyticsDigestRow> Rows,
    IReadOnlyList<AnalyticsDailyPointDto> Chart,
    IReadOnlyList<AnalyticsTopStoryDto> TopStories,
    double BotSharePercent,
    AnalyticsVerificationDto? Verification = null,
    AnalyticsDigestSocial? Social = null,
    AnalyticsDigestChannels? Channels = null
)
{
    /// <summary>
    /// Metric keys that identify the rows of the digest; a renamed key no longer matches rows
    /// stored or read under the old name.
    /// </summary>
    public static class Keys
    {
        public const string Visits = "visits";
        public const string Sessions = "sessions";
        public const string Users = "users";
        public const string PagesRead = "pagesRead";
        public const string FinishedStories = "finishedStories";
        public const string DwellMs = "dwellMs";
        public const string PremiumSessions = "premiumSessions";
        public const string StaffSessions = "staffSessions";
    }
}
