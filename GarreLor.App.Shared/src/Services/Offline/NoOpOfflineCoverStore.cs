namespace GarreLor.App.Shared.Services.Offline;

/// <summary>
/// Default <see cref="IOfflineCoverStore"/> backend for hosts with no native/offline capability
/// (Blazor Server). A download/retention no-op whose resolve returns null, so every consumer
/// falls back to the remote URL.
/// </summary>
public sealed class NoOpOfflineCoverStore : IOfflineCoverStore
{
    public Task SaveCoverAsync(int storyId, string coverUrl, CancellationToken ct = default)
        => Task.CompletedTask;

    /// <summary>
    /// Always null, so every caller falls back to the remote cover URL.
    /// </summary>
    public Task<string?> TryResolveAsync(int storyId, CancellationToken ct = default)
        => Task.FromResult<string?>(null);

    /// <summary>
    /// Nothing was saved, so there is nothing to release.
    /// </summary>
    public ValueTask ReleaseAsync(int storyId) => ValueTask.CompletedTask;
}
