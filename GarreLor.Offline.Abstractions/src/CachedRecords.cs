namespace GarreLor.Offline.Abstractions;

public enum ConnectivityStatus
{
    Loading,
    Online,
    Offline,
}

public enum OfflineCacheSource
{
    /// <summary>Bundled offline library shipped with the app.</summary>
    Bundled,

    /// <summary>Auto-cached as a side effect of reading or library sync.</summary>
    Auto,

    /// <summary>User explicitly pinned for offline via downloads UI.</summary>
    Explicit,
}

/// <summary>
/// One cached story: the whole <c>StoryDetailDto</c> as JSON, keyed by StoryId, with the source
/// that put it there and the last-read time LRU eviction ranks auto entries by.
/// </summary>
public sealed record CachedStoryRecord(
    int StoryId,
    string Slug,
    string Language,
    string PayloadJson,
    OfflineCacheSource Source,
    bool IsPinned,
    DateTimeOffset StoredAt,
    DateTimeOffset LastReadAtUtc);

/// <summary>
/// One chapter row of a local draft. LocalChapterId is negative for chapters created offline;
/// ServerChapterId is null until the chapter exists on the server. Deleted marks a soft delete
/// still to be replayed against the server.
/// </summary>
public sealed record LocalDraftChapterRecord(
    int LocalId,
    int LocalChapterId,
    int? ServerChapterId,
    string Title,
    string ContentHtml,
    int OrderIndex,
    bool Deleted);

/// <summary>
/// One downloaded chapter's audio; the bytes sit at <see cref="OfflineAudioPolicy.BlobPathFor"/>,
/// Bytes is their size on disk.
/// </summary>
public sealed record DownloadedAudioRecord(
    int StoryId,
    int ChapterId,
    long Bytes,
    DateTimeOffset DownloadedAtUtc);

/// <summary>
/// The last confirmed premium status for an account, keyed by Sub.
/// </summary>
public sealed record CachedEntitlementRecord(
    string Sub,
    bool IsPremium,
    DateTimeOffset LastConfirmedUtc);

/// <summary>
/// ServerId is null until the draft has been created on the server and remapped via
/// RemapDraftServerIdAsync.
/// </summary>
public sealed record LocalDraftRecord(
    int LocalId,
    int? ServerId,
    string PayloadJson,
    DraftSyncState SyncState,
    DateTimeOffset? ServerBaselineUtc,
    DateTimeOffset UpdatedAtUtc);

public sealed record UnappliedChapterEditRecord(
    int ServerDraftId,
    int LocalChapterId,
    int? ServerChapterId,
    string? ChapterTitle,
    string? ContentHtml,
    UnappliedChapterEditReason Reason,
    DateTimeOffset RecordedAtUtc)
{
    /// <summary>
    /// Story details have no client chapter id; this LocalChapterId marks their row.
    /// </summary>
    public const int StoryDetailsLocalChapterId = 0;

    /// <summary>
    /// Id is outside the positional parameters and is set by init; it defaults to 0 until the store
    /// assigns one.
    /// </summary>
    public long Id { get; init; }
}

public enum UnappliedChapterEditReason
{
    AlreadyReleased,
    MissingOnServer,
    DraftVersionInFlight,
    StoryDetails,
    NotAppendable,
    SavedOnNewVersion,
    OtherStoryDetails,
}
