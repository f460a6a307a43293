/*
 * Local draft store for offline authoring: creates, reads and saves drafts with their
 * DraftSyncState, lists summaries and sync states, and tracks split copies and unapplied chapter
 * edits, which are acknowledged for each server draft.
 */
using GarreLor.App.Shared.Services;
using GarreLor.Offline.Abstractions;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Services.Offline;

public interface IOfflineDraftStore
{
    bool IsSupported { get; }
    Task<int> CreateLocalDraftAsync(CancellationToken ct = default);
    /// <summary>
    /// The id parameter is named localOrServerId; GetSyncStateAsync takes the same kind of id.
    /// </summary>
    Task<StoryDetailDto?> GetLocalDraftAsync(int localOrServerId, CancellationToken ct = default);
    Task SaveLocalDraftAsync(StoryDetailDto draft, DraftSyncState syncState, CancellationToken ct = default);
    Task<IReadOnlyList<DraftSummaryDto>> ListLocalDraftSummariesAsync(CancellationToken ct = default);
    Task<IReadOnlyDictionary<int, DraftSyncState>> ListLocalSyncStatesAsync(CancellationToken ct = default);
    /// <summary>
    /// The result is nullable, so a server draft may have no split copy id.
    /// </summary>
    Task<int?> GetSplitCopyIdAsync(int serverDraftId, CancellationToken ct = default);
    Task AcknowledgeSplitAsync(int serverDraftId, CancellationToken ct = default);
    Task<IReadOnlyList<UnappliedChapterEditRecord>> ListUnappliedChapterEditsAsync(CancellationToken ct = default);
    Task AcknowledgeUnappliedChapterEditsAsync(int serverDraftId, CancellationToken ct = default);
    Task<bool> HasUnsyncedAsync(CancellationToken ct = default);
    Task<DraftSyncState?> GetSyncStateAsync(int localOrServerId, CancellationToken ct = default);
}
