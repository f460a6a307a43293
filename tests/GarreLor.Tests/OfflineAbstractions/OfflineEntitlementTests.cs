/*
 * Tests the offline entitlement decision from connectivity, the live plan, the last confirmation
 * time and a fixed clock.
 */
using GarreLor.Offline.Abstractions;

namespace GarreLor.Tests.OfflineAbstractions;

public class OfflineEntitlementTests
{
    private static readonly DateTimeOffset Now = new(2025, 6, 1, 12, 0, 0, TimeSpan.Zero);

    /// <summary>
    /// Wind-down is set exactly when playback is refused. Offline, the live plan is ignored, so a
    /// fresh confirmation plays even when it reports non-premium.
    /// </summary>
    [Theory]
    // Online: live truth wins whatever the cache says.
    [InlineData(true, true, null, true, true, false)]
    [InlineData(true, false, 0L, false, false, true)]
    // Offline: never downloads; plays only inside the inclusive 30-day grace.
    [InlineData(false, true, null, false, false, true)]
    [InlineData(false, false, 0L, false, true, false)]
    [InlineData(false, true, 30L * TimeSpan.TicksPerDay, false, true, false)]
    [InlineData(false, true, 30L * TimeSpan.TicksPerDay + 1, false, false, true)]
    public void Evaluate_applies_plan_gating_and_offline_grace(
        bool isOnline, bool liveIsPremium, long? confirmedTicksAgo,
        bool canDownload, bool canPlay, bool windDown)
    {
        // A null tick count stands for a subscriber with no cached confirmation.
        DateTimeOffset? confirmed = confirmedTicksAgo is { } ago ? Now - TimeSpan.FromTicks(ago) : null;

        var decision = OfflineEntitlement.Evaluate(isOnline, liveIsPremium, confirmed, Now);

        Assert.Equal(new OfflineEntitlementDecision(canDownload, canPlay, windDown), decision);
    }
}
