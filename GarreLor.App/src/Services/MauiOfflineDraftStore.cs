/*
 * Caches story drafts for offline editing in a per-account store chosen from the signed-in user's
 * sub. Each async method opens its own store, does its work and disposes it before returning, so
 * nothing is shared between calls. A draft is stored as a JSON payload with its chapter list
 * emptied, plus separate chapter rows. Reads rebuild the chapter list from the non-deleted rows.
 * Drafts are addressed by server id when they have one, otherwise by local id. Saving matches
 * incoming chapters to stored rows so local chapter ids stay stable from one save to the next.
 */
using System.Text.Json;
using System.Text.RegularExpressions;
using GarreLor.App.Shared.Services;
using GarreLor.App.Shared.Services.Offline;
using GarreLor.Offline.Abstractions;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Services;

/// <summary>MAUI draft cache, partitioned per account via <see cref="IOfflineStorePaths"/>.</summary>
public sealed class MauiOfflineDraftStore : IOfflineDraftStore
{
    /// <summary>
    /// Matches any run from '&lt;' to the next '&gt;'. CountWords uses it to strip tags, and the
    /// one static compiled instance serves every call.
    /// </summary>
    private static readonly Regex s_htmlTag = new("<[^>]+>", RegexOptions.Compiled);

    private readonly IAuthState _authState;
    private readonly IOfflineStorePaths _paths;
    private readonly IOfflineStoreFactory _factory;

    public MauiOfflineDraftStore(IAuthState authState, IOfflineStorePaths paths, IOfflineStoreFactory factory)
    {
        _authState = authState;
        _paths = paths;
        _factory = factory;
    }

    public bool IsSupported => true;

    /// <summary>
    /// Opens a new store on every call, and the caller must dispose it. When nobody is signed in, a
    /// null sub goes to the paths service, which then decides which database is opened.
    /// </summary>
    private IOfflineStore OpenStore()
        => _factory.Open(_paths.DatabasePathFor(_authState.CurrentUser?.Sub));

    public async Task<int> CreateLocalDraftAsync(CancellationToken ct = default)
    {
        // Persist an empty StoryDetailDto payload so the local draft is visible on the next cold start; the store
        // assigns the local row id that is returned to the caller.
        await using var store = OpenStore();
        var emptyDto = new StoryDetailDto(
            Id: 0,
            Title: string.Empty,
            Slug: string.Empty,
            AuthorName: string.Empty,
            AuthorId: 0,
            CoverUrl: string.Empty,
            Description: string.Empty,
            Category: string.Empty,
            CategoryId: 0,
            Rating: 0d,
            ReviewCount: 0,
            ChapterCount: 0,
            PublishedDate: default,
            IsComplete: false,
            Language: "en",
            Chapters: Array.Empty<ChapterDto>())
        {
            UpdatedAt = DateTime.UtcNow,
        };
        var payloadJson = JsonSerializer.Serialize(emptyDto);
        // The returned id is the row id that the store assigns, not the payload's Id of 0. The
        // draft is DirtyLocal from the moment it is created.
        return await store.InsertNewLocalDraftAsync(payloadJson, DraftSyncState.DirtyLocal, DateTimeOffset.UtcNow, ct).ConfigureAwait(false);
    }

    public async Task<StoryDetailDto?> GetLocalDraftAsync(int localOrServerId, CancellationToken ct = default)
    {
        await using var store = OpenStore();
        var record = await store.GetLocalDraftAsync(localOrServerId, ct).ConfigureAwait(false);
        if (record is null) return null;
        // The payload carries no chapters, because SaveLocalDraftAsync strips them. A payload of
        // JSON null yields a null result here, the same as a missing row.
        var dto = JsonSerializer.Deserialize<StoryDetailDto>(record.PayloadJson);
        if (dto is null) return null;
        var chapters = await store.ListLocalChaptersAsync(record.LocalId, ct).ConfigureAwait(false);
        // Rows flagged Deleted are dropped and the rest are sorted by OrderIndex. Each chapter's
        // Id is its server chapter id once it has one, otherwise its local chapter id. StoryId
        // follows the same rule as the draft. Word counts are recomputed on every read.
        var projected = chapters
            .Where(c => !c.Deleted)
            .OrderBy(c => c.OrderIndex)
            .Select(c => new ChapterDto(
                Id: c.ServerChapterId ?? c.LocalChapterId,
                StoryId: record.ServerId ?? record.LocalId,
                Title: c.Title,
                Content: c.ContentHtml,
                OrderIndex: c.OrderIndex,
                WordCount: CountWords(c.ContentHtml)))
            .ToList();
        // Replaces the payload's Id and ChapterCount with stored values. For example, LocalId -3,
        // no ServerId and three rows of which one is deleted gives Id -3 and ChapterCount 2.
        return dto with { Id = record.ServerId ?? record.LocalId, Chapters = projected, ChapterCount = projected.Count };
    }

    public async Task SaveLocalDraftAsync(StoryDetailDto draft, DraftSyncState syncState, CancellationToken ct = default)
    {
        await using var store = OpenStore();

        // Resolve the existing local row keyed by the DTO's id. Negative ids are local-onlys (matching
        // CreateLocalDraftAsync); positive ids match a server-backed draft already merged into this cache.
        var existing = await store.GetLocalDraftAsync(draft.Id, ct).ConfigureAwait(false);
        // With no stored row, the DTO's own id becomes the local id. For example, draft 42 not yet
        // cached gives localId 42 and serverId 42, while draft -5 gives localId -5 and no server
        // id.
        var localId = existing?.LocalId ?? draft.Id;
        var serverId = existing?.ServerId ?? (draft.Id > 0 ? draft.Id : (int?)null);

        // Reconcile incoming chapters against the existing local rows BEFORE resave so local chapter ids
        // (negative LocalChapterId) stay stable across saves.
        var existingRows = await store.ListLocalChaptersAsync(localId, ct).ConfigureAwait(false);
        // The reconciled rows come only from the incoming chapters and all carry Deleted false.
        var rows = ReconcileChapters(existingRows, localId, draft.Chapters);

        var localDraft = new LocalDraftRecord(
            LocalId: localId,
            ServerId: serverId,
            PayloadJson: JsonSerializer.Serialize(draft with { Chapters = Array.Empty<ChapterDto>() }),
            SyncState: syncState,
            ServerBaselineUtc: DraftSyncBaseline.ForSave(syncState, draft.UpdatedAt, existing?.ServerBaselineUtc),
            UpdatedAtUtc: DateTimeOffset.UtcNow);
        // The draft row and its chapter rows go to the store in a single call.
        await store.SaveLocalDraftWithChaptersAsync(localDraft, rows, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Maps each incoming chapter to a local chapter id and a server chapter id, reusing stored ids
    /// where they match.
    /// </summary>
    private static IReadOnlyList<LocalDraftChapterRecord> ReconcileChapters(
        IReadOnlyList<LocalDraftChapterRecord> existingRows,
        int localId,
        IReadOnlyList<ChapterDto> chapters)
    {
        // The existing rows must have distinct server chapter ids and distinct local chapter ids,
        // or ToDictionary throws.
        var existingByServerId = existingRows
            .Where(r => r.ServerChapterId.HasValue)
            .ToDictionary(r => r.ServerChapterId!.Value, r => r);
        var existingByLocalChapterId = existingRows.ToDictionary(r => r.LocalChapterId, r => r);
        // New ids are handed out downward from this value. If it returns -4, the first unmatched
        // chapter gets -4 and the next gets -5.
        var nextNewId = LocalDraftIdAllocator.NextId(existingRows.Select(r => r.LocalChapterId));

        var rows = new List<LocalDraftChapterRecord>(chapters.Count);
        foreach (var c in chapters)
        {
            int localChapterId;
            int? serverChapterId;

            // A negative id found among the stored local ids keeps that id and its server link. A
            // positive id found among the stored server ids keeps its stored local id. Anything
            // else, such as an id of 0, an unknown negative id or a new server chapter like 17,
            // gets a fresh local id, and only a positive id is kept as the server id.
            if (c.Id < 0 && existingByLocalChapterId.TryGetValue(c.Id, out var priorByLocal))
            {
                localChapterId = c.Id;
                serverChapterId = priorByLocal.ServerChapterId;
            }
            else if (c.Id > 0 && existingByServerId.TryGetValue(c.Id, out var priorByServer))
            {
                localChapterId = priorByServer.LocalChapterId;
                serverChapterId = c.Id;
            }
            else
            {
                localChapterId = nextNewId--;
                serverChapterId = c.Id > 0 ? c.Id : null;
            }

            // OrderIndex is copied from the DTO, not taken from the chapter's position in the
            // list.
            rows.Add(new LocalDraftChapterRecord(
                LocalId: localId,
                LocalChapterId: localChapterId,
                ServerChapterId: serverChapterId,
                Title: c.Title,
                ContentHtml: c.Content,
                OrderIndex: c.OrderIndex,
                Deleted: false));
        }
        return rows;
    }

    /// <summary>
    /// Builds one summary per stored draft and skips drafts whose payload deserializes to null. It
    /// runs one chapter query per draft and counts only non-deleted rows. Version comes from the
    /// payload.
    /// </summary>
    public async Task<IReadOnlyList<DraftSummaryDto>> ListLocalDraftSummariesAsync(CancellationToken ct = default)
    {
        await using var store = OpenStore();
        var drafts = await store.ListLocalDraftsAsync(ct).ConfigureAwait(false);
        var summaries = new List<DraftSummaryDto>(drafts.Count);
        foreach (var record in drafts)
        {
            var dto = JsonSerializer.Deserialize<StoryDetailDto>(record.PayloadJson);
            if (dto is null) continue;
            var chapters = await store.ListLocalChaptersAsync(record.LocalId, ct).ConfigureAwait(false);
            summaries.Add(new DraftSummaryDto(
                Id: record.ServerId ?? record.LocalId,
                Title: dto.Title,
                UpdatedAt: record.UpdatedAtUtc.UtcDateTime,
                ChapterCount: chapters.Count(c => !c.Deleted),
                Version: dto.Version));
        }
        return summaries;
    }

    public async Task<IReadOnlyDictionary<int, DraftSyncState>> ListLocalSyncStatesAsync(CancellationToken ct = default)
    {
        await using var store = OpenStore();
        var drafts = await store.ListLocalDraftsAsync(ct).ConfigureAwait(false);
        var states = new Dictionary<int, DraftSyncState>(drafts.Count);
        foreach (var record in drafts)
        {
            // Keyed by server id when the draft has one, otherwise by its local id.
            states[record.ServerId ?? record.LocalId] = record.SyncState;
        }
        return states;
    }

    public async Task<int?> GetSplitCopyIdAsync(int serverDraftId, CancellationToken ct = default)
    {
        await using var store = OpenStore();
        return await store.GetDraftSplitAsync(serverDraftId, ct).ConfigureAwait(false);
    }

    public async Task AcknowledgeSplitAsync(int serverDraftId, CancellationToken ct = default)
    {
        await using var store = OpenStore();
        await store.ClearDraftSplitAsync(serverDraftId, ct).ConfigureAwait(false);
    }

    public async Task<IReadOnlyList<UnappliedChapterEditRecord>> ListUnappliedChapterEditsAsync(CancellationToken ct = default)
    {
        await using var store = OpenStore();
        return await store.ListUnappliedChapterEditsAsync(ct).ConfigureAwait(false);
    }

    public async Task AcknowledgeUnappliedChapterEditsAsync(int serverDraftId, CancellationToken ct = default)
    {
        await using var store = OpenStore();
        await store.ClearUnappliedChapterEditsAsync(serverDraftId, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Loads the full unsynced list only to test whether it has any entries.
    /// </summary>
    public async Task<bool> HasUnsyncedAsync(CancellationToken ct = default)
    {
        await using var store = OpenStore();
        var unsynced = await store.ListUnsyncedLocalDraftsAsync(ct).ConfigureAwait(false);
        return unsynced.Count > 0;
    }

    /// <summary>
    /// Returns null when no draft row matches the id.
    /// </summary>
    public async Task<DraftSyncState?> GetSyncStateAsync(int localOrServerId, CancellationToken ct = default)
    {
        await using var store = OpenStore();
        var record = await store.GetLocalDraftAsync(localOrServerId, ct).ConfigureAwait(false);
        return record?.SyncState;
    }

    /// <summary>
    /// Tags are replaced with a space so that words in adjacent elements stay apart. For example,
    /// "&lt;p&gt;a&lt;/p&gt;&lt;p&gt;b&lt;/p&gt;" becomes " a  b ", and splitting on whitespace
    /// with empty entries removed gives 2.
    /// </summary>
    private static int CountWords(string? html)
    {
        if (string.IsNullOrWhiteSpace(html)) return 0;
        var text = s_htmlTag.Replace(html, " ");
        return text.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries).Length;
    }
}
