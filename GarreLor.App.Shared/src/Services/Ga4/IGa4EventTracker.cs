namespace GarreLor.App.Shared.Services.Ga4;

public interface IGa4EventTracker
{
    /// <summary>
    /// Only eventName is required. parameters and dedupeKey default to null.
    /// </summary>
    Task TrackAsync(string eventName, IReadOnlyDictionary<string, object?>? parameters = null, string? dedupeKey = null);
}
