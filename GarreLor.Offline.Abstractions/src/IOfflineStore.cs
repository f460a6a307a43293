namespace GarreLor.Offline.Abstractions;

public enum DraftSyncState
{
    Synced,
    DirtyLocal,
    Conflicted,
}

public interface IOfflineStore : IAsyncDisposable
{
    // Stories
    Task UpsertStoryAsync(CachedStoryRecord record, CancellationToken cancellationToken = default);
    Task<CachedStoryRecord?> GetStoryAsync(int storyId, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<CachedStoryRecord>> ListStoriesAsync(CancellationToken cancellationToken = default);
    Task DeleteStoryAsync(int storyId, CancellationToken cancellationToken = default);
    Task TouchLastReadAsync(int storyId, DateTimeOffset lastReadAtUtc, CancellationToken cancellationToken = default);

    // Drafts
    Task UpsertLocalDraftAsync(LocalDraftRecord record, CancellationToken cancellationToken = default);
    /// <summary>
    /// The parameter may be matched against either the local id or the server id, so the two id
    /// spaces must not be confused by callers.
    /// </summary>
    Task<LocalDraftRecord?> GetLocalDraftAsync(int localOrServerId, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<LocalDraftRecord>> ListLocalDraftsAsync(CancellationToken cancellationToken = default);
    Task DeleteLocalDraftAsync(int localId, CancellationToken cancellationToken = default);

    // Draft chapters
    Task UpsertLocalChapterAsync(LocalDraftChapterRecord record, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<LocalDraftChapterRecord>> ListLocalChaptersAsync(int localDraftId, CancellationToken cancellationToken = default);
    Task DeleteLocalChapterAsync(int localDraftId, int localChapterId, CancellationToken cancellationToken = default);
    /// <summary>Writes payload + sync state only when row matches expected UpdatedAtUtc (optimistic guard). Returns false on stale read.</summary>
    Task<bool> TryMarkLocalDraftSyncedAsync(
        int localId,
        DateTimeOffset expectedUpdatedAtUtc,
        DateTimeOffset? baselineUtc,
        string payloadJson,
        CancellationToken cancellationToken = default);
    /// <summary>Update the server baseline without changing payload or sync state.</summary>
    Task SetLocalDraftBaselineAsync(int localId, DateTimeOffset? baselineUtc, CancellationToken cancellationToken = default);
    /// <summary>Remember that the server split serverDraftId into copyServerDraftId.</summary>
    Task RecordDraftSplitAsync(int serverDraftId, int copyServerDraftId, DateTimeOffset splitAtUtc, CancellationToken cancellationToken = default);
    /// <summary>Returns the remembered copyServerDraftId for a split original draft,
    /// or null if this draft was not produced by a split.</summary>
    Task<int?> GetDraftSplitAsync(int serverDraftId, CancellationToken cancellationToken = default);
    Task ClearDraftSplitAsync(int serverDraftId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Park a chapter edit the server could not apply so it stays visible to the author.
    /// </summary>
    Task RecordUnappliedChapterEditAsync(UnappliedChapterEditRecord record, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<UnappliedChapterEditRecord>> ListUnappliedChapterEditsAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// Clears every parked edit for that server draft, including story-details rows.
    /// </summary>
    Task ClearUnappliedChapterEditsAsync(int serverDraftId, CancellationToken cancellationToken = default);
    /// <summary>CAS-replace a chapter row only if its current payload still matches the caller's snapshot.</summary>
    Task<bool> TryReplaceLocalChapterAsync(
        LocalDraftChapterRecord expected,
        LocalDraftChapterRecord replacement,
        CancellationToken cancellationToken = default);
    Task RemapDraftServerIdAsync(int localId, int serverId, CancellationToken cancellationToken = default);
    Task RemapChapterServerIdAsync(
        int localDraftId,
        int localChapterId,
        int serverChapterId,
        CancellationToken cancellationToken = default);
    /// <summary>Upsert draft row + chapter rows atomically (offline edit persist).</summary>
    Task SaveLocalDraftWithChaptersAsync(
        LocalDraftRecord draft,
        IReadOnlyList<LocalDraftChapterRecord> chapters,
        CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns the new local id, which callers use as localDraftId for chapter rows.
    /// </summary>
    Task<int> InsertNewLocalDraftAsync(
        string payloadJson,
        DraftSyncState syncState,
        DateTimeOffset updatedAtUtc,
        CancellationToken cancellationToken = default);
    Task<IReadOnlyList<LocalDraftRecord>> ListUnsyncedLocalDraftsAsync(CancellationToken cancellationToken = default);

    // Downloaded audio
    Task UpsertDownloadedAudioAsync(DownloadedAudioRecord record, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<DownloadedAudioRecord>> ListDownloadedAudioAsync(int storyId, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<DownloadedAudioRecord>> ListAllDownloadedAudioAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// Removes audio rows for the story only; blobs under StoryAudioDirFor are a separate path.
    /// </summary>
    Task DeleteDownloadedAudioForStoryAsync(int storyId, CancellationToken cancellationToken = default);

    // Entitlement
    Task UpsertEntitlementAsync(CachedEntitlementRecord record, CancellationToken cancellationToken = default);
    /// <summary>
    /// Entitlements are keyed by the sub string; returns null when nothing is cached for it.
    /// </summary>
    Task<CachedEntitlementRecord?> GetEntitlementAsync(string sub, CancellationToken cancellationToken = default);
}
