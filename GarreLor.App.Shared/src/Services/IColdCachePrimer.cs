using GarreLor.Offline.Abstractions;

namespace GarreLor.App.Shared.Services;

public interface IColdCachePrimer
{
    TimeSpan ReadinessBudget { get; }
    void Add(ColdCacheTarget target);
    void Start();
    int Rearm(string trigger);
    bool IsLive(string name);
    /// <summary>
    /// The budget is passed on each call, independent of the ReadinessBudget property.
    /// </summary>
    Task<bool> WaitUntilLiveAsync(IReadOnlyCollection<string> names, TimeSpan budget, CancellationToken ct = default);
}
