using Microsoft.Extensions.DependencyInjection;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// One cache the primer can warm. It consists of a name, a liveness probe, a refresh that accepts a
/// bounded budget, an invalidation and an optional failure diagnostic.
/// </summary>
/// <remarks>
/// The primer works with these delegates instead of the concrete cache types, so it never has to
/// resolve those types itself.
/// </remarks>
public sealed class ColdCacheTarget
{
    readonly Func<TimeSpan, CancellationToken, Task> _refreshAsync;
    readonly Func<bool> _isLive;
    readonly Action _invalidate;
    readonly Func<ColdCacheFailure?> _lastFailure;

    /// <param name="name">
    /// The cache's stable name, used in logs and on the QA panel.
    /// </param>
    /// <param name="refreshAsync">
    /// The refresh, given a per-round timeout and a cancellation token. The token it gets is expected
    /// to flow into the fetch itself.
    /// </param>
    /// <param name="isLive">
    /// Whether the cache currently holds a snapshot.
    /// </param>
    /// <param name="invalidate">
    /// The cache's inverse operation: its way of ceasing to hold a snapshot.
    /// </param>
    /// <param name="lastFailure">
    /// The cache's last recorded cold-fetch failure, when it has one. Optional. A cache without such
    /// a diagnostic reads as "nothing recorded", which is never a reason to treat it as populated.
    /// </param>
    public ColdCacheTarget(string name, Func<TimeSpan, CancellationToken, Task> refreshAsync, Func<bool> isLive, Action invalidate, Func<ColdCacheFailure?>? lastFailure = null)
    {
        // Name is checked first so a blank name fails before the delegates are examined.
        ArgumentException.ThrowIfNullOrWhiteSpace(name);
        Name = name;
        _refreshAsync = refreshAsync ?? throw new ArgumentNullException(nameof(refreshAsync));
        _isLive = isLive ?? throw new ArgumentNullException(nameof(isLive));
        _invalidate = invalidate ?? throw new ArgumentNullException(nameof(invalidate));
        // Left null on purpose; the LastFailure getter treats a missing delegate the same as one
        // that reports nothing.
        _lastFailure = lastFailure;
    }

    /// <summary>The cache's stable name.</summary>
    public string Name { get; }

    /// <summary>Whether the cache already holds a snapshot.</summary>
    public bool IsLive => _isLive();

    /// <summary>
    /// The cache's last failure diagnostic. A delegate that throws reads as <c>null</c>, and so does
    /// a target with no diagnostic at all. Neither means the fetch succeeded.
    /// </summary>
    public ColdCacheFailure? LastFailure
    {
        get
        {
            // A target built without a diagnostic reports null without calling anything.
            if (_lastFailure is null) return null;
            try
            {
                return _lastFailure();
            }
            catch
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Refreshes the cache, bounded by <paramref name="apiTimeout"/>.
    /// </summary>
    public Task RefreshAsync(TimeSpan apiTimeout, CancellationToken ct) => _refreshAsync(apiTimeout, ct);

    /// <summary>The cache's inverse operation: drops its snapshot.</summary>
    public void Invalidate() => _invalidate();
}
