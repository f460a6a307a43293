using Microsoft.Extensions.Logging;

using GarreLor.Ads.Abstractions;
using GarreLor.Ads.Google.Mobile;
using GarreLor.Shared.DTOs.Ads;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// The admin board's behaviour toggles and ad-unit IDs (/management/ads), handed to
/// <see cref="GoogleAdMobAdService"/>. The live copies come from the shared caches
/// (<see cref="IAdsRuntimeConfigState"/> for the behaviour toggles, <see cref="IAdMobUnitState"/>
/// for the unit IDs). <see cref="OptionsAdMobRuntimeSource"/> remains the fallback for anything the
/// cache cannot answer: before a live snapshot exists, and when the served snapshot has no usable
/// row for a platform/placement. Cold reads are logged: the first per process as Information, a later
/// one past <see cref="EscalationGrace"/> once as a Warning.
/// </summary>
public sealed class DbAdMobRuntimeSource : IAdMobRuntimeSource
{
    private readonly IAdMobUnitState _units;
    private readonly IAdsRuntimeConfigState _runtimeConfig;
    private readonly OptionsAdMobRuntimeSource _fallback;
    private readonly ILogger<DbAdMobRuntimeSource> _logger;
    /// <summary>
    /// These counters are static, so the once-per-process logging rules hold across every instance
    /// the container creates.
    /// </summary>
    private static int s_coldTestUnitsReads;
    private static int s_coldUnitIdReads;
    /// <summary>
    /// Timestamps come from TimeProvider.GetTimestamp; 0 means "first cold read not yet stamped".
    /// </summary>
    private static long s_firstColdTestUnitsReadAt;
    private static long s_firstColdUnitIdReadAt;
    private static int s_coldTestUnitsEscalated;
    private static int s_coldUnitIdEscalated;

    /// <summary>
    /// How long after the first cold read a later cold read must come before it escalates to a Warning.
    /// Escalation happens at most once per process.
    /// </summary>
    internal static readonly TimeSpan EscalationGrace = TimeSpan.FromSeconds(5);

    /// <summary>
    /// The first cold read is always Information, so only read #2 or later may escalate.
    /// </summary>
    private const int MinimumEscalatingColdRead = 2;
    private readonly TimeProvider _clock;

    public DbAdMobRuntimeSource(
        IAdMobUnitState units,
        IAdsRuntimeConfigState runtimeConfig,
        OptionsAdMobRuntimeSource fallback,
        ILogger<DbAdMobRuntimeSource> logger,
        TimeProvider? clock = null)
    {
        _units = units;
        _runtimeConfig = runtimeConfig;
        _fallback = fallback;
        _logger = logger;
        // Tests inject a fake TimeProvider to move past EscalationGrace without waiting.
        _clock = clock ?? TimeProvider.System;
    }

    /// <summary>
    /// Rewinds the per-process cold-read counters and grace-period markers, for tests only. They
    /// are process-wide statics, so without this a test cannot know which read trips an escalation.
    /// </summary>
    internal static void ResetColdReadDiagnosticsForTests()
    {
        Interlocked.Exchange(ref s_coldTestUnitsReads, 0);
        Interlocked.Exchange(ref s_coldUnitIdReads, 0);
        Interlocked.Exchange(ref s_firstColdTestUnitsReadAt, 0);
        Interlocked.Exchange(ref s_firstColdUnitIdReadAt, 0);
        Interlocked.Exchange(ref s_coldTestUnitsEscalated, 0);
        Interlocked.Exchange(ref s_coldUnitIdEscalated, 0);
    }

    /// <summary>
    /// A null result tells the caller to use its configured UseTestUnits; any platform other than
    /// iOS reads the Android toggle.
    /// </summary>
    public bool? GetUseTestUnitsOverride(string platform)
    {
        var config = _runtimeConfig.Current;
        if (config is null)
        {
            LogColdTestUnitsRead(platform);
            return null;
        }

        return string.Equals(platform, "iOS", StringComparison.OrdinalIgnoreCase)
            ? config.IosTestMode
            : config.AndroidTestMode;
    }

    public string? GetUnitId(string platform, AdPlacement placement)
    {
        if (!_units.HasLiveSnapshot)
        {
            // The fallback is fetched before logging so the log line can name the unit ID actually
            // served, or say that none renders.
            var fallbackUnitId = _fallback.GetUnitId(platform, placement);
            LogColdUnitIdRead(platform, placement, fallbackUnitId);
            return fallbackUnitId;
        }

        // Rows are keyed by the enum member name.
        var placementName = placement.ToString();
        // Only the first matching row decides; later duplicates for the same platform and
        // placement are never consulted.
        foreach (var unit in _units.Current)
        {
            if (!string.Equals(unit.Platform, platform, StringComparison.OrdinalIgnoreCase)
                || !string.Equals(unit.Placement, placementName, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            // A disabled row means no ad for this placement; a blank enabled unit uses the configured fallback.
            if (!unit.Enabled)
            {
                return null;
            }

            if (string.IsNullOrWhiteSpace(unit.UnitId))
            {
                // Break rather than continue: a blank enabled row still drops to the configured
                // fallback without checking later duplicates.
                break;
            }

            return unit.UnitId.Trim();
        }

        // Reached both when no row matches and when the matching row is blank.
        return _fallback.GetUnitId(platform, placement);
    }

    private void LogColdTestUnitsRead(string platform)
    {
        var reads = Interlocked.Increment(ref s_coldTestUnitsReads);
        if (reads == 1)
        {
            // CompareExchange stamps only an unset marker, so a racing caller cannot overwrite the
            // first timestamp.
            Interlocked.CompareExchange(ref s_firstColdTestUnitsReadAt, _clock.GetTimestamp(), 0);
            _logger.LogInformation(
                "AdMobColdCache: IAdsRuntimeConfigState has no live snapshot yet. GetUseTestUnitsOverride({Platform}) is returning null, so GoogleAdMobAdService falls back to the configured Ads:Google:Mobile:UseTestUnits={ConfiguredUseTestUnits} for this request instead of the operator's /management/ads TestMode toggle. This is the FIRST cold read of this process — expected during the brief window before App.xaml.cs's launch-time GetAsync() prime completes, which is why it is not an Issue. A later cold read, once that window has demonstrably passed, escalates to a Warning breadcrumb; ColdCachePrimer's round report is the Issue.",
                platform,
                _fallback.ConfiguredUseTestUnits);
            return;
        }

        if (!ShouldEscalate(reads, ref s_firstColdTestUnitsReadAt, ref s_coldTestUnitsEscalated, out var sinceFirstColdRead))
        {
            return;
        }

        _logger.LogWarning(
            "AdMobColdCache: IAdsRuntimeConfigState STILL has no live snapshot. This is cold read #{ColdReadCount} of this process, {SinceFirstColdRead} after the first one — past the {EscalationGrace} priming grace, so the launch-time prime has failed at least twice and GetUseTestUnitsOverride({Platform}) keeps falling back to the configured Ads:Google:Mobile:UseTestUnits={ConfiguredUseTestUnits} for every ad request this session. Logged once per process, as context: ColdCachePrimer's round report is the single record of this failure, naming the attempt count, the last failure the cache recorded and the network at the time — read that line, this one only corroborates it.",
            reads,
            Describe(sinceFirstColdRead),
            Describe(EscalationGrace),
            platform,
            _fallback.ConfiguredUseTestUnits);
    }

    private void LogColdUnitIdRead(string platform, AdPlacement placement, string? fallbackUnitId)
    {
        var reads = Interlocked.Increment(ref s_coldUnitIdReads);
        if (reads == 1)
        {
            Interlocked.CompareExchange(ref s_firstColdUnitIdReadAt, _clock.GetTimestamp(), 0);
            _logger.LogInformation(
                "AdMobColdCache: IAdMobUnitState has no live snapshot yet. GetUnitId({Platform}, {Placement}) is falling back to the configured Ads:Google:Mobile:*UnitIds value ({FallbackUnitId}) instead of the operator's /management/ads ad-unit table. This is the FIRST cold read of this process — expected during the brief window before App.xaml.cs's launch-time GetAsync() prime completes, which is why it is not an Issue. A later cold read, once that window has demonstrably passed, escalates to a Warning breadcrumb; ColdCachePrimer's round report is the Issue.",
                platform,
                placement,
                fallbackUnitId ?? "(none — no ad renders)");
            return;
        }

        if (!ShouldEscalate(reads, ref s_firstColdUnitIdReadAt, ref s_coldUnitIdEscalated, out var sinceFirstColdRead))
        {
            return;
        }

        _logger.LogWarning(
            "AdMobColdCache: IAdMobUnitState STILL has no live snapshot. This is cold read #{ColdReadCount} of this process, {SinceFirstColdRead} after the first one — past the {EscalationGrace} priming grace, so the launch-time prime has failed at least twice and GetUnitId({Platform}, {Placement}) keeps falling back to the configured Ads:Google:Mobile:*UnitIds value ({FallbackUnitId}) for every ad request this session, so the operator's /management/ads ad-unit table is not in effect at all. Logged once per process, as context: ColdCachePrimer's round report is the single record of this failure, naming the attempt count, the last failure the cache recorded and the network at the time — read that line, this one only corroborates it.",
            reads,
            Describe(sinceFirstColdRead),
            Describe(EscalationGrace),
            platform,
            placement,
            fallbackUnitId ?? "(none — no ad renders)");
    }

    /// <summary>
    /// True exactly once per process, on the first read that is both past the grace period and not already
    /// escalated.
    /// </summary>
    private bool ShouldEscalate(int reads, ref long firstColdReadAt, ref int escalated, out TimeSpan sinceFirstColdRead)
    {
        sinceFirstColdRead = TimeSpan.Zero;
        // Checked before the clock read so later reads after escalation skip the timestamp work.
        if (reads < MinimumEscalatingColdRead || Volatile.Read(ref escalated) != 0)
        {
            return false;
        }

        var firstColdRead = Interlocked.Read(ref firstColdReadAt);
        // A second read can arrive before the first reader has stamped the time; it is simply not
        // escalated.
        if (firstColdRead == 0)
        {
            return false;
        }

        sinceFirstColdRead = _clock.GetElapsedTime(firstColdRead);
        if (sinceFirstColdRead < EscalationGrace)
        {
            return false;
        }

        // Only the thread that flips 0 to 1 logs, even when several reads pass the grace at once.
        return Interlocked.CompareExchange(ref escalated, 1, 0) == 0;
    }

    private static string Describe(TimeSpan elapsed)
        => FormattableString.Invariant($"{elapsed.TotalMilliseconds:F0} ms");
}
