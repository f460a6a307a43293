using Microsoft.Extensions.Logging;
using GarreLor.Offline.Abstractions;
using GarreLor.Shared.DTOs;
using GarreLor.Shared.Content;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Text.Json;

namespace GarreLor.App.Shared.Services.Offline;

/// <summary>
/// Syncs each unsynced offline draft with the server, one draft at a time, and returns a per-draft
/// outcome. Drafts open in the editor and those that hit a transient failure are deferred to a
/// later pass. Other failures leave the draft dirty.
/// </summary>
public sealed class DraftSyncEngine : IDraftSyncEngine
{
    private readonly IGarreLorApiClient _api;
    private readonly IOfflineStoreFactory _factory;
    private readonly IOfflineStorePaths _paths;
    private readonly IAuthState _authState;
    private readonly ILogger<DraftSyncEngine> _logger;
    private readonly OpenDraftRegistry? _openDrafts;

    public DraftSyncEngine(
        IGarreLorApiClient api,
        IOfflineStoreFactory factory,
        IOfflineStorePaths paths,
        IAuthState authState,
        ILogger<DraftSyncEngine> logger,
        OpenDraftRegistry? openDrafts = null)
    {
        _api = api;
        _factory = factory;
        _paths = paths;
        _authState = authState;
        _logger = logger;
        _openDrafts = openDrafts;
    }

    /// <summary>
    /// Opens the signed-in user's offline store for the whole pass. An exception in one draft is
    /// caught and recorded so the remaining drafts still sync. Cancellation reaches only the calls
    /// that take the token.
    /// </summary>
    public async Task<DraftSyncReport> SyncAllAsync(CancellationToken ct = default)
    {
        var items = new List<DraftSyncItem>();

        await using var store = _factory.Open(_paths.DatabasePathFor(_authState.CurrentUser?.Sub));

        foreach (var draft in await store.ListUnsyncedLocalDraftsAsync(ct))
        {
            // Both ids are checked because the editor may hold the draft by its local id or by its
            // server id once it has one.
            if (_openDrafts is not null && (_openDrafts.IsOpen(draft.LocalId)
                    || (draft.ServerId is { } sid && _openDrafts.IsOpen(sid))))
            {
                _logger.LogInformation(
                    "DraftSync skipped localId={LocalId} serverId={ServerId} — open in the editor.",
                    draft.LocalId, draft.ServerId);
                // A deferred draft is not marked synced, so it is listed again on the next pass.
                items.Add(new DraftSyncItem(draft.LocalId, draft.ServerId,
                    DraftSyncOutcome.Deferred, null, 0, false));
                continue;
            }

            try
            {
                items.Add(await SyncOneAsync(store, draft, ct));
            }
            catch (Exception ex)
            {
                // Transient failures become Deferred and others become Failed. Either way the row
                // stays unsynced and is retried.
                if (TransientNetworkFailure.IsTransient(ex))
                {
                    _logger.LogInformation(ex,
                        "DraftSync deferred localId={LocalId} (transient).", draft.LocalId);
                    items.Add(new DraftSyncItem(draft.LocalId, draft.ServerId,
                        DraftSyncOutcome.Deferred, null, 0, false));
                }
                else
                {
                    _logger.LogWarning(ex,
                        "DraftSync failed localId={LocalId} (non-transient — left dirty).", draft.LocalId);
                    items.Add(new DraftSyncItem(draft.LocalId, draft.ServerId,
                        DraftSyncOutcome.Failed, null, 0, false));
                }
            }
        }

        return new DraftSyncReport(items);
    }

    /// <summary>
    /// Plans and executes one draft. Published stories bypass the planner entirely, so the planner
    /// only ever sees unpublished server copies.
    /// </summary>
    private async Task<DraftSyncItem> SyncOneAsync(
        IOfflineStore store, LocalDraftRecord draft, CancellationToken ct)
    {
        var chapters = await store.ListLocalChaptersAsync(draft.LocalId, ct);

        StoryDetailDto? server = null;
        // A draft with no ServerId has never reached the server. The planner then gets a null
        // server copy.
        if (draft.ServerId is int existingId)
        {
            EnsurePositive(existingId);
            server = await _api.GetDraftAsync(existingId, ct);
            // An unreadable server copy stops the draft here, because planning against nothing
            // could overwrite server edits.
            if (server is null)
            {
                _logger.LogWarning(
                    "DraftSync could not read serverId={ServerId} for localId={LocalId}; nothing pushed (fail closed), retried next pass.",
                    existingId, draft.LocalId);
                return new DraftSyncItem(draft.LocalId, existingId, DraftSyncOutcome.Failed, null, 0, false);
            }

            // Published stories cannot simply take the offline copy, so they get per-chapter
            // handling instead of a plan.
            if (server.IsPublished)
            {
                return await ExecutePublishedAsync(store, draft, existingId, chapters, server, ct);
            }
        }

        // The stored baseline lets the planner tell device edits from server edits.
        var plan = DraftSyncPlanner.Plan(draft, chapters, server, draft.ServerBaselineUtc);

        return plan.Kind switch
        {
            DraftSyncKind.CreateOnServer => await ExecuteCreateAsync(store, draft, plan, ct),
            DraftSyncKind.PushUpdate => await ExecutePushAsync(store, draft, plan, ct),
            DraftSyncKind.Conflict => await ExecuteKeepBothAsync(store, draft, plan, ct),
            DraftSyncKind.Rebaseline => await ExecuteRebaselineAsync(store, draft, server!, ct),
            _ => new DraftSyncItem(draft.LocalId, draft.ServerId, DraftSyncOutcome.Ok, null, 0, false),
        };
    }

    /// <summary>
    /// Used when the content already matches and only the stored baseline needs advancing. No
    /// server write happens here.
    /// </summary>
    private async Task<DraftSyncItem> ExecuteRebaselineAsync(
        IOfflineStore store, LocalDraftRecord draft, StoryDetailDto server, CancellationToken ct)
    {
        if (draft.ServerId is not int serverId)
        {
            throw new InvalidOperationException("Rebaseline requires a server id.");
        }

        var baseline = ResolveBaseline(server);

        // The row may have been edited since it was read; the guarded write puts the check back.
        if (await store.TryMarkLocalDraftSyncedAsync(draft.LocalId, draft.UpdatedAtUtc, baseline, payloadJson: null, ct))
        {
            return new DraftSyncItem(draft.LocalId, serverId, DraftSyncOutcome.Ok, null, 0, false);
        }

        // Edited mid-pass. Still advance the baseline — the server did not change, so the
        // planner must not relitigate this again on the next pass.
        await store.SetLocalDraftBaselineAsync(draft.LocalId, baseline, ct);
        return new DraftSyncItem(draft.LocalId, serverId, DraftSyncOutcome.Deferred, null, 0, false);
    }

    /// <summary>
    /// Creates a new server draft for a device-only draft, fills it, and marks the local row
    /// synced.
    /// </summary>
    private async Task<DraftSyncItem> ExecuteCreateAsync(
        IOfflineStore store, LocalDraftRecord draft, DraftSyncPlan plan, CancellationToken ct)
    {
        // A null id throws. The draft is then recorded as failed, and nothing has been remapped
        // yet.
        int? created = await _api.CreateDraftAsync(ct);
        if (created is not int newId)
        {
            throw new InvalidOperationException($"CreateDraftAsync returned no id for localId={draft.LocalId}.");
        }

        EnsurePositive(newId);

        // Remap first, so a failure while pushing chapters leaves no orphan server_id = null rows.
        await store.RemapDraftServerIdAsync(draft.LocalId, newId, ct);
        // Runs after the remap, so chapter remaps inside the push attach to a draft row that
        // already carries the new server id.
        await PushIntoServerDraftAsync(store, draft.LocalId, newId, plan, ct);
        await MarkSyncedAsync(store, draft, newId, ct);

        return new DraftSyncItem(draft.LocalId, newId, DraftSyncOutcome.Synced, null, 0, false);
    }

    /// <summary>
    /// Overwrites an existing unpublished server draft with the offline content.
    /// </summary>
    private async Task<DraftSyncItem> ExecutePushAsync(
        IOfflineStore store, LocalDraftRecord draft, DraftSyncPlan plan, CancellationToken ct)
    {
        if (draft.ServerId is not int serverId)
        {
            throw new InvalidOperationException("PushUpdate requires a server id.");
        }

        EnsurePositive(serverId);
        await PushIntoServerDraftAsync(store, draft.LocalId, serverId, plan, ct);
        var marked = await MarkSyncedAsync(store, draft, serverId, ct);

        // 2B. If the draft was written again after the push started, this pass saved an older copy.
        return new DraftSyncItem(draft.LocalId, serverId,
            marked ? DraftSyncOutcome.Ok : DraftSyncOutcome.Deferred, null, 0, false);
    }

    /// <summary>
    /// Handles a conflict. The server draft is left as it is, and the offline content goes into a
    /// new server draft titled as the offline copy.
    /// </summary>
    private async Task<DraftSyncItem> ExecuteKeepBothAsync(
        IOfflineStore store, LocalDraftRecord draft, DraftSyncPlan plan, CancellationToken ct)
    {
        // Both writes land before anything else: the origin remembers the server copy, the copy
        // carries the offline text.
        int? created = await _api.CreateDraftAsync(ct);
        if (created is not int copyId)
        {
            throw new InvalidOperationException(
                $"CreateDraftAsync returned no id for the offline copy of localId={draft.LocalId}.");
        }

        EnsurePositive(copyId);
        await PushCopyAsync(copyId, plan, ct);

        if (draft.ServerId is not int serverId)
        {
            throw new InvalidOperationException("Conflict requires a server id.");
        }

        // Records the split before the local row is marked synced. The link between origin and
        // copy then exists even if marking defers.
        await store.RecordDraftSplitAsync(serverId, copyId, DateTimeOffset.UtcNow, ct);
        // Refreshing from the server replaces the local payload with the server's version of the
        // origin. The offline text now lives only in the copy.
        await MarkSyncedAsync(store, draft, serverId, ct, refreshPayloadFromServer: true);

        // The item's server id is the copy; the origin id travels in the conflict slot.
        return new DraftSyncItem(draft.LocalId, copyId, DraftSyncOutcome.Conflicted, serverId, 0, false);
    }

    /// <summary>
    ///     The story is published but the offline payload still holds its working copy. Chapter
    ///     text is applied only where the server still allows it; the rest goes to Unapplied Edits.
    ///
    ///     <para>Which ones become copies is decided per chapter, against the server chapter's
    ///     state at push time:</para>
    ///     <list type="bullet">
    ///       <item>released and changed or removed here → Unapplied Edits</item>
    ///       <item>unreleased and not changed here → nothing; the server already holds it</item>
    ///       <item>unreleased and changed → written back under the same id</item>
    ///       <item>unreleased and removed here → deleted on the server</item>
    ///       <item>gone from the server → Unapplied Edits</item>
    ///     </list>
    /// </summary>
    private async Task<DraftSyncItem> ExecutePublishedAsync(
        IOfflineStore store,
        LocalDraftRecord draft,
        int storyId,
        IReadOnlyList<LocalDraftChapterRecord> chapters,
        StoryDetailDto server,
        CancellationToken ct)
    {
        // ToDictionary throws if the server lists the same chapter id twice.
        var serverChapters = (server.Chapters ?? Array.Empty<ChapterDto>())
            .ToDictionary(c => c.Id);

        var pushed = 0;
        var skippedReleased = 0;
        var skippedOther = 0;

        // Walking in OrderIndex order means chapters appended to the server arrive in the device's
        // order.
        foreach (var local in chapters.OrderBy(c => c.OrderIndex))
        {
            // A chapter added while the story was being worked on has no server id yet.
            if (local.ServerChapterId is not int serverChapterId)
            {
                // Deleted before it ever reached the server, so nothing exists to delete or
                // shelve.
                if (local.Deleted)
                {
                    continue;
                }

                if (!server.IsSerialized)
                {
                    // Added to a finished work — there is nowhere to put it.
                    await KeepUnappliedAsync(store, draft.LocalId, storyId, local, null,
                        UnappliedChapterEditReason.NotAppendable, ct);
                    skippedOther++;
                    continue;
                }

                // Appending is only reached for serialized stories, which can still take new
                // chapters.
                var appended = await _api.AddDraftChapterAsync(storyId, ct);
                if (appended.Outcome == ChapterSaveOutcome.RedirectedToExistingDraft)
                {
                    // The server redirected the chapter to another draft; the chapter goes to
                    // Unapplied Edits rather than surfacing as a raw API error.
                    await KeepUnappliedAsync(store, draft.LocalId, storyId, local, null,
                        UnappliedChapterEditReason.DraftVersionInFlight, ct);
                    skippedOther++;
                    continue;
                }

                if (!appended.Success)
                {
                    throw new InvalidOperationException(
                        $"AddDraftChapterAsync returned no id (story={storyId}, outcome={appended.Outcome}).");
                }

                EnsurePositive(appended.ChapterId);
                // The remap is stored before the text is written. If the update then fails, the
                // next pass updates this chapter instead of appending another.
                await store.RemapChapterServerIdAsync(draft.LocalId, local.LocalChapterId, appended.ChapterId, ct);

                // The copy carries the new server id, so a shelved edit records which server
                // chapter it was meant for.
                if (await TryUpdateInPlaceAsync(store, draft.LocalId, storyId, appended.ChapterId,
                    local with { ServerChapterId = appended.ChapterId }, null, ct))
                {
                    pushed++;
                }
                else
                {
                    skippedOther++;
                }

                continue;
            }

            EnsurePositive(serverChapterId);

            if (!serverChapters.TryGetValue(serverChapterId, out var serverChapter))
            {
                // Gone from the server too — nothing to apply the text to.
                if (local.Deleted)
                {
                    // Both sides agree the chapter is gone, so only the local row is dropped and
                    // nothing is shelved.
                    await store.TryReplaceLocalChapterAsync(local, null, ct);
                }
                else
                {
                    await KeepUnappliedAsync(store, draft.LocalId, storyId, local, null,
                        UnappliedChapterEditReason.MissingOnServer, ct);
                    skippedOther++;
                }

                continue;
            }

            // Released chapters are never written. An unchanged one needs nothing, and a changed
            // or deleted one is shelved.
            if (serverChapter.IsReleased)
            {
                if (local.Deleted || !SameAsServer(local, serverChapter))
                {
                    await KeepUnappliedAsync(store, draft.LocalId, storyId, local, serverChapter,
                        UnappliedChapterEditReason.AlreadyReleased, ct);
                    skippedReleased++;
                }

                continue;
            }

            if (local.Deleted)
            {
                // The server delete runs first, so a failure there leaves the local deletion to
                // retry next pass.
                await _api.DeleteDraftChapterAsync(storyId, serverChapterId, ct);
                await store.TryReplaceLocalChapterAsync(local, null, ct);
                pushed++;
                continue;
            }

            // Unchanged unreleased chapters send no request.
            if (!SameAsServer(local, serverChapter))
            {
                if (await TryUpdateInPlaceAsync(store, draft.LocalId, storyId, serverChapterId,
                    local, serverChapter, ct))
                {
                    pushed++;
                }
                else
                {
                    skippedOther++;
                }
            }
        }

        // The title and description get the same non-destructive treatment as chapter text:
        // when the offline copy differs from the server's, they are shelved as an Unapplied Edit
        // rather than replayed.
        var titleNotApplied = await KeepUnappliedStoryDetailsAsync(store, draft, storyId, server, ct);

        // R245: every other story-level field (category, tags, characters, locations,
        // copyright, chapter order) gets the same shelve-unless-unchanged treatment.
        var otherDetailsNotApplied = await KeepUnappliedOtherStoryDetailsAsync(
            store, draft, storyId, chapters, server, ct);

        var detailsNotApplied = titleNotApplied || otherDetailsNotApplied;
        // The payload is refreshed from the server so that shelved title, detail and order
        // differences are not found again on the next pass.
        var marked = await MarkSyncedAsync(store, draft, storyId, ct, refreshPayloadFromServer: true);

        _logger.LogInformation(
            "DraftSync published-story copy storyId={StoryId} localId={LocalId} isSerialized={IsSerialized} pushedUnreleased={PushedUnreleased} skippedReleased={SkippedReleased} skippedOther={SkippedOther} titleNotApplied={TitleNotApplied} otherDetailsNotApplied={OtherDetailsNotApplied} outcome={Outcome}",
            storyId, draft.LocalId, server.IsSerialized, pushed, skippedReleased,
            skippedOther, titleNotApplied, otherDetailsNotApplied,
            marked ? DraftSyncOutcome.Ok : DraftSyncOutcome.Deferred);

        // The count covers every shelved chapter, whether released or shelved for another reason.
        // The flag says whether any story-level field was shelved.
        return new DraftSyncItem(draft.LocalId, storyId, marked ? DraftSyncOutcome.Ok : DraftSyncOutcome.Deferred,
            null, skippedReleased + skippedOther, detailsNotApplied);
    }

    /// <summary>
    ///     Shelves the offline payload's title and description when either differs from the
    ///     server's copy.
    ///
    ///     <para>The exact offline values are kept as a copyable Unapplied Edit and the server is
    ///     left alone.</para>
    /// </summary>
    private static async Task<bool> KeepUnappliedStoryDetailsAsync(
        IOfflineStore store,
        LocalDraftRecord draft,
        int storyId,
        StoryDetailDto server,
        CancellationToken ct)
    {
        StoryDetailDto? payload;
        try
        {
            payload = JsonSerializer.Deserialize<StoryDetailDto>(draft.PayloadJson);
        }
        catch (JsonException)
        {
            // No shelved record is written for an unreadable payload, and the caller treats it as
            // unchanged.
            return false; // unreadable payload — nothing trustworthy to shelve
        }

        // Null and empty compare equal, so a cleared field on one side does not count as a change.
        if (payload is null || (SameText(payload.Title, server.Title) && SameText(payload.Description, server.Description)))
        {
            return false;
        }

        // Both values are HTML-encoded so that stored text cannot become markup. For example, a
        // title "A<b>" is stored as "<p>A&lt;b&gt;</p>". A missing value yields an empty
        // paragraph.
        var context = $"<p>{System.Net.WebUtility.HtmlEncode(payload.Title ?? string.Empty)}</p><p>{System.Net.WebUtility.HtmlEncode(payload.Description ?? string.Empty)}</p>";
        await store.RecordUnappliedChapterEditAsync(new UnappliedChapterEditRecord(
            storyId, 0, null,
            string.IsNullOrWhiteSpace(server.Title) ? payload.Title ?? string.Empty : server.Title,
            context,
            UnappliedChapterEditReason.StoryDetails,
            DateTimeOffset.UtcNow), ct);
        return true;
    }

    /// <summary>
    ///     R245's story-level field handler, in the same shape as
    ///     <see cref="KeepUnappliedStoryDetailsAsync"/>: each other story-level field (category,
    ///     tags, characters, locations, copyright, chapter order) of the offline payload is
    ///     compared with the server's copy, and the offline values of the ones that differ are
    ///     shelved together as a single copyable Unapplied Edit.
    /// </summary>
    private static async Task<bool> KeepUnappliedOtherStoryDetailsAsync(
        IOfflineStore store,
        LocalDraftRecord draft,
        int storyId,
        IReadOnlyList<LocalDraftChapterRecord> chapters,
        StoryDetailDto server,
        CancellationToken ct)
    {
        StoryDetailDto? payload;
        try
        {
            payload = JsonSerializer.Deserialize<StoryDetailDto>(draft.PayloadJson);
        }
        catch (JsonException)
        {
            return false;
        }

        if (payload is null)
        {
            return false;
        }

        var changed = new List<string>();

        // A category id of 0 counts as no category. A 0 on one side and a 0 on the other therefore
        // match, while 0 against 3 is a change.
        if ((payload.CategoryId == 0 ? (int?)null : payload.CategoryId) != (server.CategoryId == 0 ? (int?)null : server.CategoryId))
        {
            changed.Add("category");
        }

        // Tags are compared as an ordinal set, so order and duplicates are ignored but case
        // differences count. Characters and locations are compared in order.
        if (!(payload.Tags ?? Array.Empty<TagDto>()).Select(t => t.Name).ToHashSet(StringComparer.Ordinal)
                .SetEquals((server.Tags ?? Array.Empty<TagDto>()).Select(t => t.Name)))
        {
            changed.Add("tags");
        }

        if (!((payload.MainCharacters ?? Array.Empty<MainCharacterDto>())
                .Select(c => CharacterKey(c.Name, c.Description, c.EstimatedAge))
                .SequenceEqual((server.MainCharacters ?? Array.Empty<MainCharacterDto>())
                .Select(c => CharacterKey(c.Name, c.Description, c.EstimatedAge)))))
        {
            changed.Add("characters");
        }

        if (!((payload.Locations ?? Array.Empty<LocationDto>())
                .Select(l => (l.Name ?? string.Empty, l.Description ?? string.Empty))
                .SequenceEqual((server.Locations ?? Array.Empty<LocationDto>())
                .Select(l => (l.Name ?? string.Empty, l.Description ?? string.Empty)))))
        {
            changed.Add("locations");
        }

        if (!string.Equals(payload.Copyright ?? string.Empty, server.Copyright ?? string.Empty,
                StringComparison.Ordinal))
        {
            changed.Add("copyright");
        }

        // Only the chapters the device replays and the server still holds are in scope; the
        // rest do not count as order drift.
        var payloadOrder = chapters
            .Where(c => !c.Deleted && c.ServerChapterId is not null)
            .OrderBy(c => c.OrderIndex)
            .Select(c => c.ServerChapterId!.Value)
            .ToList();

        // Both orders are cut down to chapters present on both sides. For example, a device order
        // of 5,7,9 against a server order of 7,5,12 compares 5,7 with 7,5. That counts as drift,
        // while 9 and 12 are ignored.
        var scoped = payloadOrder.ToHashSet();
        var serverOrder = (server.Chapters ?? Array.Empty<ChapterDto>()).OrderBy(c => c.OrderIndex).Select(c => c.Id).Where(scoped.Contains).ToList();
        if (!payloadOrder.Where(serverOrder.Contains).SequenceEqual(serverOrder))
        {
            changed.Add("chapterOrder");
        }

        if (changed.Count == 0)
        {
            return false;
        }

        // Only the changed fields are filled, and the rest stay null. The chapter order is listed
        // in Fields but carries no values.
        var kept = new KeptStoryDetails
        {
            Fields = changed,
            CategoryName = changed.Contains("category") ? payload.Category : null,
            TagNames = changed.Contains("tags") ? (payload.Tags ?? Array.Empty<TagDto>()).Select(t => t.Name).ToList() : null,
            MainCharacters = changed.Contains("characters")
                ? (payload.MainCharacters ?? Array.Empty<MainCharacterDto>()).Select(c => new MainCharacterInputDto(c.Name, c.Description, c.EstimatedAge)).ToList()
                : null,
            LocationList = changed.Contains("locations")
                ? (payload.Locations ?? Array.Empty<LocationDto>()).Select(l => new LocationInputDto(l.Name, l.Description)).ToList()
                : null,
            CopyrightLine = changed.Contains("copyright") ? payload.Copyright : null,
        };

        await store.RecordUnappliedChapterEditAsync(new UnappliedChapterEditRecord(
            storyId, 0, null,
            string.IsNullOrWhiteSpace(server.Title) ? payload.Title ?? string.Empty : server.Title,
            kept.Serialize(),
            UnappliedChapterEditReason.OtherStoryDetails,
            DateTimeOffset.UtcNow), ct);
        return true;
    }

    /// <summary>
    ///     Applies a working edit to a still-unreleased published chapter, and keeps it for
    ///     copying when the server turns out to disagree about the target.
    /// </summary>
    /// <remarks>
    ///     A save the server redirected to an existing draft, or one it stored on a different
    ///     story than the one this pass was pushing, is shelved instead of counted as applied.
    /// </remarks>
    /// <returns>
    ///     true when the text really landed on the chapter; false when it was shelved as an
    ///     Unapplied Edit.
    /// </returns>
    private async Task<bool> TryUpdateInPlaceAsync(
        IOfflineStore store,
        int localId,
        int storyId,
        int serverChapterId,
        LocalDraftChapterRecord local,
        ChapterDto? serverChapter,
        CancellationToken ct)
    {
        var result = await _api.UpdateDraftChapterAsync(
            storyId, serverChapterId, new UpdateDraftChapterDto(local.Title, local.ContentHtml), ct);

        // A redirected save is shelved instead of counted, because the text did not land on this
        // chapter.
        if (result.Outcome == ChapterSaveOutcome.RedirectedToExistingDraft)
        {
            await KeepUnappliedAsync(store, localId, storyId, local, serverChapter,
                UnappliedChapterEditReason.DraftVersionInFlight, ct);
            return false;
        }

        if (!result.Success)
        {
            throw new InvalidOperationException(
                $"UpdateDraftChapterAsync rejected story={storyId} chapter={serverChapterId}.");
        }

        // A successful save on another story means the text did not reach this chapter. It is
        // recorded, but the local chapter row is left unchanged.
        if (result.StoryId != storyId)
        {
            // R242's redirect case: the chapter has released under the server's own rules, so
            // the text landed on a different published draft. It is shelved, and the pass does
            // not count it as applied.
            _logger.LogWarning(
                "DraftSync wrote an unreleased chapter of storyId={StoryId} chapterId={ChapterId} but the server saved it on storyId={SavedStoryId}; it was released meanwhile.",
                storyId, serverChapterId, result.StoryId);

            await store.RecordUnappliedChapterEditAsync(new UnappliedChapterEditRecord(
                storyId, local.LocalChapterId, serverChapterId,
                ChapterTitleFor(local, serverChapter), local.ContentHtml,
                UnappliedChapterEditReason.SavedOnNewVersion,
                DateTimeOffset.UtcNow), ct);
            return false;
        }

        return true;
    }

    /// <summary>
    ///     Keeps a chapter's offline text outside the aggregate it can no longer be applied to,
    ///     then replaces it in the story's offline payload with the server's version, or removes
    ///     it when there is none.
    /// </summary>
    /// <remarks>
    ///     Taking it out of the payload is what stops the sync from retrying the same text
    ///     forever.
    /// </remarks>
    private static async Task KeepUnappliedAsync(
        IOfflineStore store,
        int localId,
        int storyId,
        LocalDraftChapterRecord local,
        ChapterDto? serverChapter,
        UnappliedChapterEditReason reason,
        CancellationToken ct)
    {
        await store.RecordUnappliedChapterEditAsync(new UnappliedChapterEditRecord(
            storyId, local.LocalChapterId, local.ServerChapterId,
            ChapterTitleFor(local, serverChapter), local.ContentHtml, reason,
            DateTimeOffset.UtcNow), ct);

        var replacement = serverChapter is null
            ? null
            : local with
            {
                ServerChapterId = serverChapter.Id,
                Title = serverChapter.Title,
                ContentHtml = serverChapter.Content ?? string.Empty,
                Deleted = false,
            };

        // The row is addressed under the draft's local id. Passing a null replacement removes it.
        await store.TryReplaceLocalChapterAsync(local with { LocalId = localId }, replacement, ct);
    }

    /// <summary>
    /// Uses the server title when it is not blank and falls back to the local title otherwise.
    /// </summary>
    private static string ChapterTitleFor(LocalDraftChapterRecord local, ChapterDto? serverChapter) =>
        string.IsNullOrWhiteSpace(serverChapter?.Title) ? local.Title : serverChapter.Title;

    /// <summary>
    /// Titles are compared ordinally with null treated as empty. Content equality is left to the
    /// sanitizer's comparison with the saved form.
    /// </summary>
    private static bool SameAsServer(LocalDraftChapterRecord local, ChapterDto server) =>
        string.Equals(local.Title ?? string.Empty, server.Title ?? string.Empty, StringComparison.Ordinal)
        && GarreLor.Shared.Content.ChapterHtmlSanitizer.SameAsSaved(local.ContentHtml, server.Content);

    /// <summary>
    /// Writes metadata, then applies each planned chapter step, then reorders. Any rejected call
    /// throws and leaves the row unsynced.
    /// </summary>
    private async Task PushIntoServerDraftAsync(IOfflineStore store, int localId, int serverDraftId,
        DraftSyncPlan plan, CancellationToken ct)
    {
        EnsurePositive(serverDraftId);

        await UpdateMetadataAsync(serverDraftId, plan, plan.Title, ct);

        foreach (var step in plan.Chapters)
        {
            switch (step.Action)
            {
                case ChapterSyncAction.Create:
                    var added = await _api.AddDraftChapterAsync(serverDraftId, ct);
                    if (!added.Success) // a redirect here would add the chapter elsewhere
                    {
                        throw new InvalidOperationException(
                            $"AddDraftChapterAsync returned no id (draft={serverDraftId}, outcome={added.Outcome}).");
                    }
                    var newChapterId = added.ChapterId;
                    EnsurePositive(newChapterId);

                    await store.RemapChapterServerIdAsync(localId, step.LocalChapterId, newChapterId, ct);
                    await UpdateChapterAsync(serverDraftId, newChapterId, step, ct);
                    break;

                case ChapterSyncAction.Update:
                    if (step.ServerChapterId is not int updateId)
                    {
                        throw new InvalidOperationException("Update step is missing its server chapter id.");
                    }
                    EnsurePositive(updateId);
                    await UpdateChapterAsync(serverDraftId, updateId, step, ct);
                    break;

                case ChapterSyncAction.Delete:
                    if (step.ServerChapterId is not int deleteId)
                    {
                        throw new InvalidOperationException("Delete step is missing its server chapter id.");
                    }
                    EnsurePositive(deleteId);
                    await _api.DeleteDraftChapterAsync(serverDraftId, deleteId, ct);
                    // The local row is removed only after the server delete returns.
                    await store.DeleteLocalChapterAsync(localId, step.LocalChapterId, ct);
                    break;
            }
        }

        // Reorder only the surviving, server-backed chapters. Skipped when none survive.
        var surviving = (await store.ListLocalChaptersAsync(localId, ct))
            .Where(c => !c.Deleted && c.ServerChapterId is not null)
            .OrderBy(c => c.OrderIndex)
            .Select(c => c.ServerChapterId!.Value)
            .ToList();

        // No reorder request is sent for a draft left with no server-backed chapters.
        if (surviving.Count > 0)
        {
            await _api.ReorderDraftChaptersAsync(
                serverDraftId, new ReorderChaptersDto(surviving), ct);
        }
    }

    /// <summary>
    ///     2D. Push the offline content into a freshly created draft with no local mirror.
    ///
    ///     <para>Unlike <see cref="PushIntoServerDraftAsync"/> this touches no offline store rows:
    ///     the origin draft must keep its server copy untouched. Update and Delete requests are
    ///     never issued here — every local chapter is created on the copy.</para>
    ///
    ///     <para>Every answer is checked. A redirect or a failed outcome here would leave the
    ///     "two copies" with the server content on both sides, which is worse than stopping.</para>
    /// </summary>
    private async Task PushCopyAsync(int copyId, DraftSyncPlan plan, CancellationToken ct)
    {
        EnsurePositive(copyId);

        await UpdateMetadataAsync(copyId, plan, plan.OfflineCopyTitle, ct);

        // The ids are collected in plan order, which becomes the copy's chapter order.
        var createdIds = new List<int>();

        // Deleted chapters need no request at all — a new server-side draft holds nothing to remove.
        foreach (var step in plan.Chapters)
        {
            if (step.Action == ChapterSyncAction.Delete)
            {
                continue;
            }

            var added = await _api.AddDraftChapterAsync(copyId, ct);
            if (!added.Success)
            {
                throw new InvalidOperationException(
                    $"AddDraftChapterAsync returned no id for the offline copy (draft={copyId}, outcome={added.Outcome}).");
            }

            var newChapterId = added.ChapterId;
            EnsurePositive(newChapterId);

            await UpdateChapterAsync(copyId, newChapterId, step, ct);
            createdIds.Add(newChapterId);
        }

        // An empty copy gets no reorder request.
        if (createdIds.Count > 0)
        {
            await _api.ReorderDraftChaptersAsync(copyId, new ReorderChaptersDto(createdIds), ct);
        }
    }

    /// <summary>
    /// Sends the plan's story-level fields under the given title. Any rejection throws.
    /// </summary>
    private async Task UpdateMetadataAsync(int serverDraftId, DraftSyncPlan plan, string title, CancellationToken ct)
    {
        var dto = new UpdateDraftMetadataDto(
            Title: title,
            Description: plan.Description,
            CategoryId: plan.CategoryId,
            Language: plan.Language,
            IsAiGenerated: plan.IsAiGenerated,
            TagNames: plan.TagNames,
            MainCharacterNames: plan.MainCharacterNames,
            Copyright: plan.Copyright,
            null,
            null,
            null,
            null,
            // R245: also replays the character details and locations alongside
            // title/description/category.
            plan.MainCharacterDetails,
            plan.Locations,
            plan.IsAiGenerated is null);

        var saved = await _api.UpdateDraftMetadataAsync(serverDraftId, dto, ct);
        if (!saved)
        {
            throw new InvalidOperationException($"UpdateDraftMetadataAsync rejected draft={serverDraftId}.");
        }
    }

    /// <summary>
    /// Writes one chapter's title and content, and throws on any unsuccessful result.
    /// </summary>
    private async Task UpdateChapterAsync(int serverDraftId, int chapterId, ChapterSyncStep step, CancellationToken ct)
    {
        var result = await _api.UpdateDraftChapterAsync(
            serverDraftId, chapterId, new UpdateDraftChapterDto(step.Title, step.ContentHtml), ct);

        // A redirect must never pass for a save into this draft.
        if (!result.Success)
        {
            throw new InvalidOperationException(
                $"UpdateDraftChapterAsync rejected draft={serverDraftId} chapter={chapterId}.");
        }
    }

    /// <summary>
    ///     Re-reads the server's updatedAt into the last-synced column so the next pass can tell
    ///     "this device edited it" from "someone else edited it". When the re-read fails the
    ///     current time is stored instead.
    ///
    ///     <para>The mark is guarded on the row's version (2B): if anything wrote the draft while
    ///     this pass ran, that copy stays dirty for the next pass, while the baseline still
    ///     advances — the server matches what this pass sent, only not the newest local
    ///     version.</para>
    /// </summary>
    /// <returns>
    ///     true when the row was marked synced; false when it was written again mid-pass
    ///     (a deferral).
    /// </returns>
    private async Task<bool> MarkSyncedAsync(IOfflineStore store, LocalDraftRecord readAtStart,
        int serverDraftId, CancellationToken ct, bool refreshPayloadFromServer = false)
    {
        // A failed re-read yields a null copy. The baseline then falls back to the current time,
        // and no payload refresh happens.
        var serverAfter = await _api.GetDraftAsync(serverDraftId, ct);
        var serverNow = ResolveBaseline(serverAfter);

        // The server's copy replaces the stored payload only when the caller asks for it.
        var payloadJson = refreshPayloadFromServer && serverAfter is not null
            ? JsonSerializer.Serialize(serverAfter)
            : null;

        // The mark only applies if the row's UpdatedAtUtc still equals the value read at the start
        // of the pass.
        var marked = await store.TryMarkLocalDraftSyncedAsync(
            readAtStart.LocalId, readAtStart.UpdatedAtUtc, serverNow, payloadJson, ct);

        if (marked)
        {
            return true;
        }

        _logger.LogInformation(
            "DraftSync left localId={LocalId} dirty — it was written again while this pass pushed it; the next pass pushes the newer copy.",
            readAtStart.LocalId);

        // Still a baseline refresh: this pass's pushed content is what the server holds, so
        // the planner must not call itself "Changed on device" for what it just wrote.
        await store.SetLocalDraftBaselineAsync(readAtStart.LocalId, serverNow, ct);
        return false;
    }

    /// <summary>
    ///     Maps the server's updatedAt to the baseline stamp (2A). Without one — the re-read
    ///     failed — the current time is used.
    /// </summary>
    private static DateTimeOffset ResolveBaseline(StoryDetailDto? server) => server?.UpdatedAt is DateTime stamp
        ? DraftSyncBaseline.FromServerStamp(stamp)
        : DateTimeOffset.UtcNow;

    /// <summary>
    /// Rejects ids of 0 or below before they reach the draft API, so a default or unset id is never
    /// sent.
    /// </summary>
    private static void EnsurePositive(int id)
    {
        if (id <= 0)
        {
            throw new InvalidOperationException($"Refusing to call the draft API with a non-positive id ({id}).");
        }
    }

    /// <summary>
    /// Treats null as empty and compares ordinally, so null and "" are equal but "a" and "A" are
    /// not.
    /// </summary>
    internal static bool SameText(string? a, string? b) =>
        string.Equals(a ?? string.Empty, b ?? string.Empty, StringComparison.Ordinal);

    /// <summary>
    /// Builds a comparison key with null parts turned into empty strings, so a missing description
    /// equals an empty one.
    /// </summary>
    internal static (string, string, string) CharacterKey(string? name, string? description, string? age) =>
        (name ?? string.Empty, description ?? string.Empty, age ?? string.Empty);
}
