namespace GarreLor.Offline.Abstractions;

public enum ConnectivityStatus
{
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
