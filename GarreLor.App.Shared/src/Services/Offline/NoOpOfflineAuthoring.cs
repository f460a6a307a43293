namespace GarreLor.App.Shared.Services.Offline;

/// <summary>
/// Default <see cref="IOfflineAuthoring"/> not supported, so the Blazor Server host
/// keeps behaviour unchanged (Create/Edit visible and fully online-capable).
/// </summary>
public sealed class NoOpOfflineAuthoring : IOfflineAuthoring
{
    /// <inheritdoc />
    public bool IsSupported => false;

    /// <inheritdoc />
    // Irrelevant when IsSupported is false; report online so nothing hides or degrades.
    public bool IsOnline => true;

    /// <inheritdoc />
    public Task RefreshAsync(CancellationToken ct = default) => Task.CompletedTask;
}
