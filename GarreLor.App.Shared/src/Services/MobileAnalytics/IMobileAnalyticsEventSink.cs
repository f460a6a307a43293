/*
 * Reports availability and logs a named analytics event with optional, nullable-valued parameters.
 */
using GarreLor.Domain.Age;

namespace GarreLor.App.Shared.Services.MobileAnalytics;

public interface IMobileAnalyticsEventSink
{
    bool IsAvailable { get; }
    Task LogEventAsync(string eventName, IReadOnlyDictionary<string, object?>? parameters);
}
