/*
 * Tracks a named analytics event with optional parameters and an optional dedupe key.
 */
using GarreLor.App.Shared.Services.Ga4;
using GarreLor.Domain.Age;

namespace GarreLor.App.Shared.Services.MobileAnalytics;

public interface IMobileAnalyticsTracker
{
    Task TrackAsync(string eventName, IReadOnlyDictionary<string, object?>? parameters = null, string? dedupeKey = null);
}
