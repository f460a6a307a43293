using GarreLor.Offline.Abstractions;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Services.Offline;

/// <summary>
/// Default <see cref="IOfflineDraftStore"/> registered when no platform backend is wired (the
/// Blazor Server host). Reports unsupported and no-ops, so the app keeps its existing
/// authenticated-only authoring path with zero behaviour change.
/// </summary>
public sealed class NoOpOfflineDraftStore : IOfflineDraftStore
{
    /// <inheritdoc />
    public bool IsSupported => false;

    /// <inheritdoc />
    public Task<int> CreateLocalDraftAsync(CancellationToken ct = default)
        => throw new NotSupportedException("Offline authoring is not supported on the Web host.");

    /// <inheritdoc />
    public Task<StoryDetailDto?> GetLocalDraftAsync(int localOrServerId, CancellationToken ct = default)
        => Task.FromResult<StoryDetailDto?>(null);

    /// <inheritdoc />
    public Task SaveLocalDraftAsync(StoryDetailDto draft, DraftSyncState syncState, CancellationToken ct = default)
        => Task.CompletedTask;

    /// <inheritdoc />
    public Task<IReadOnlyList<DraftSummaryDto>> ListLocalDraftSummariesAsync(CancellationToken ct = default)
        => Task.FromResult<IReadOnlyList<DraftSummaryDto>>(Array.Empty<DraftSummaryDto>());

    /// <inheritdoc />
    public Task<IReadOnlyDictionary<int, DraftSyncState>> ListLocalSyncStatesAsync(CancellationToken ct = default)
        => Task.FromResult<IReadOnlyDictionary<int, DraftSyncState>>(new Dictionary<int, DraftSyncState>());

    /// <inheritdoc />
    public Task<DraftSyncState?> GetSyncStateAsync(int localOrServerId, CancellationToken ct = default)
        => Task.FromResult<DraftSyncState?>(null);

    /// <inheritdoc />
    public Task<bool> HasUnsyncedAsync(CancellationToken ct = default) => Task.FromResult(false);

    /// <inheritdoc />
    public Task<int?> GetSplitCopyIdAsync(int serverDraftId, CancellationToken ct = default)
        => Task.FromResult<int?>(null);

    /// <inheritdoc />
    public Task AcknowledgeSplitAsync(int serverDraftId, CancellationToken ct = default)
        => Task.CompletedTask;

    /// <inheritdoc />
    public Task<IReadOnlyList<UnappliedChapterEditRecord>> ListUnappliedChapterEditsAsync(CancellationToken ct = default)
        => Task.FromResult<IReadOnlyList<UnappliedChapterEditRecord>>(Array.Empty<UnappliedChapterEditRecord>());

    /// <inheritdoc />
    public Task AcknowledgeUnappliedChapterEditsAsync(int serverDraftId, CancellationToken ct = default)
        => Task.CompletedTask;
}
