namespace GarreLor.Offline.Abstractions;

/// <summary>
/// Result of evaluating plan gating and the offline grace window.
/// </summary>
public readonly record struct OfflineEntitlementDecision(
    bool CanDownload,
    bool CanPlayLibrary,
    bool ShouldWindDown);

public static class OfflineEntitlement
{
    /// <summary>
    /// WindDownDays is not read by Evaluate; the grace check uses GraceDays alone.
    /// </summary>
    public const int GraceDays = 30;
    public const int WindDownDays = 30;

    /// <summary>
    /// Online: live truth wins outright (a lapse means no library even once
    /// back online). Offline: cached premium holds inside the grace window,
    /// measured from when live truth was last confirmed.
    /// </summary>
    public static OfflineEntitlementDecision Evaluate(
        bool isOnline,
        bool liveIsPremium,
        DateTimeOffset? lastConfirmedUtc,
        DateTimeOffset nowUtc)
    {
        if (isOnline)
        {
            // While online the cached confirmation time is ignored; a lapsed live plan blocks
            // downloads and playback at once.
            return liveIsPremium
                ? new OfflineEntitlementDecision(true, true, false)
                : new OfflineEntitlementDecision(false, false, true);
        }

        // With no recorded confirmation, offline playback is denied straight away.
        if (lastConfirmedUtc is not { } confirmed)
        {
            return new OfflineEntitlementDecision(false, false, true);
        }

        // The boundary is inclusive: exactly 30 days after confirmation still plays. Offline,
        // downloading is never allowed, even inside the grace window.
        var withinGrace = (nowUtc - confirmed) <= TimeSpan.FromDays(GraceDays);
        return withinGrace
            ? new OfflineEntitlementDecision(false, true, false)
            : new OfflineEntitlementDecision(false, false, true);
    }
}
