/*
 * Exercises the SQLite offline store against a temporary database. It covers cached stories, local
 * drafts with negative ids, compare-and-swap updates, chapter soft deletion, draft splits,
 * unapplied edits, downloaded audio, cached entitlements and the self-test. Each test opens a
 * fresh store on a new root, and Dispose removes the directory.
 */
using GarreLor.Offline;
using GarreLor.Offline.Abstractions;

namespace GarreLor.Tests.Offline;

public sealed class SqliteOfflineStoreTests : IDisposable
{
    private static readonly DateTimeOffset T0 = new(2025, 1, 1, 0, 0, 0, TimeSpan.Zero);
    private readonly string _root = Path.Combine(Path.GetTempPath(), "garrelor-014-" + Guid.NewGuid().ToString("N"));

    /// <summary>
    /// The test never creates the user directory, so opening relies on the factory to create it.
    /// </summary>
    private IOfflineStore Open() => new SqliteOfflineStoreFactory().Open(Path.Combine(_root, "user", "offline.db"));

    public void Dispose()
    {
        if (Directory.Exists(_root)) Directory.Delete(_root, recursive: true);
    }

    /// <summary>
    /// The payload JSON embeds the id, and the pinned flag comes from the cache policy. Saved time
    /// is T0, and last read is T0 plus the given minutes.
    /// </summary>
    private static CachedStoryRecord Story(int id, OfflineCacheSource source, int readMinutes) => new(
        id, $"s{id}", "en", $$"""{"id":{{id}}}""", source, OfflineCachePolicy.IsPinned(source), T0, T0.AddMinutes(readMinutes));

    [Fact]
    public async Task Story_written_through_the_factory_reads_back_after_reopen_then_touch_and_delete()
    {
        var story = Story(5, OfflineCacheSource.Explicit, 0);
        await using (var store = Open())
        {
            await store.UpsertStoryAsync(story);
        }

        // Reading after a dispose and reopen proves the row was persisted, not just held in
        // memory.
        await using var reopened = Open();
        Assert.Equal(story, await reopened.GetStoryAsync(5));

        await reopened.TouchLastReadAsync(5, T0.AddDays(1));
        Assert.Equal(T0.AddDays(1), (await reopened.GetStoryAsync(5))!.LastReadAtUtc);

        await reopened.DeleteStoryAsync(5);
        Assert.Null(await reopened.GetStoryAsync(5));
        Assert.Empty(await reopened.ListStoriesAsync());
    }

    [Fact]
    public async Task Eviction_over_stored_rows_spares_pinned_and_follows_last_read()
    {
        await using var store = Open();
        await store.UpsertStoryAsync(Story(1, OfflineCacheSource.Explicit, 0));
        await store.UpsertStoryAsync(Story(2, OfflineCacheSource.Bundled, 1));
        await store.UpsertStoryAsync(Story(3, OfflineCacheSource.Auto, 10));
        await store.UpsertStoryAsync(Story(4, OfflineCacheSource.Auto, 20));

        // One auto entry may stay. Story 4 was read more recently (minute 20 versus 10), so story
        // 3 is evicted.
        Assert.Equal(new[] { 3 }, OfflineCachePolicy.SelectForEviction(await store.ListStoriesAsync(), 1));

        // Reading story 3 again makes story 4 the least recently read auto entry.
        await store.TouchLastReadAsync(3, T0.AddHours(1));
        Assert.Equal(new[] { 4 }, OfflineCachePolicy.SelectForEviction(await store.ListStoriesAsync(), 1));
    }

    [Fact]
    public async Task New_local_drafts_take_negative_ids_and_resolve_by_server_id_after_remap()
    {
        await using var store = Open();
        // Local ids count down from −1, so they cannot collide with positive server ids.
        var first = await store.InsertNewLocalDraftAsync("{}", DraftSyncState.DirtyLocal, T0);
        var second = await store.InsertNewLocalDraftAsync("{}", DraftSyncState.DirtyLocal, T0);
        Assert.Equal(-1, first);
        Assert.Equal(-2, second);

        await store.RemapDraftServerIdAsync(first, 42);
        // After the remap, the draft is found both by server id 42 and by its local id.
        Assert.Equal(first, (await store.GetLocalDraftAsync(42))!.LocalId);
        Assert.Equal(42, (await store.GetLocalDraftAsync(first))!.ServerId);

        await store.DeleteLocalDraftAsync(second);
        Assert.Null(await store.GetLocalDraftAsync(second));
    }

    [Fact]
    public async Task Mark_synced_applies_only_to_the_row_read_and_keeps_payload_when_none_given()
    {
        await using var store = Open();
        var id = await store.InsertNewLocalDraftAsync("""{"v":1}""", DraftSyncState.DirtyLocal, T0);

        // The second argument must equal the stored update time, T0 from the insert, so a value
        // one tick off is refused and the draft stays unsynced.
        Assert.False(await store.TryMarkLocalDraftSyncedAsync(id, T0.AddTicks(1), T0, null!));
        Assert.Single(await store.ListUnsyncedLocalDraftsAsync());

        // A null payload keeps the stored JSON while the state and baseline update. A null
        // baseline can also be stored, which clears it.
        Assert.True(await store.TryMarkLocalDraftSyncedAsync(id, T0, T0.AddMinutes(5), null!));
        var synced = (await store.GetLocalDraftAsync(id))!;
        Assert.Equal((DraftSyncState.Synced, """{"v":1}""", T0.AddMinutes(5)), (synced.SyncState, synced.PayloadJson, synced.ServerBaselineUtc));
        Assert.Empty(await store.ListUnsyncedLocalDraftsAsync());

        await store.SetLocalDraftBaselineAsync(id, null);
        Assert.Null((await store.GetLocalDraftAsync(id))!.ServerBaselineUtc);
    }

    [Fact]
    public async Task Saving_a_draft_upserts_chapters_and_soft_deletes_only_server_backed_dropped_ones()
    {
        await using var store = Open();
        var draft = new LocalDraftRecord(-1, 9, "{}", DraftSyncState.DirtyLocal, null, T0);
        LocalDraftChapterRecord Ch(int localChapterId, int? serverId, string title) =>
            new(-1, localChapterId, serverId, title, "<p>x</p>", -localChapterId, false);

        await store.SaveLocalDraftWithChaptersAsync(draft, new[] { Ch(-1, 100, "a"), Ch(-2, null, "b"), Ch(-3, null, "c") });
        // The second save drops chapters −1 and −2. −1 has server id 100, so it is kept and marked
        // deleted. −2 never reached the server, so it is removed outright. −3 is updated in place.
        await store.SaveLocalDraftWithChaptersAsync(draft, new[] { Ch(-3, null, "c2") });

        var rows = await store.ListLocalChaptersAsync(-1);
        Assert.Equal(new[] { (-1, true, "a"), (-3, false, "c2") }, rows.Select(r => (r.LocalChapterId, r.Deleted, r.Title)));

        // Chapter remaps are keyed by draft id and local chapter id. Deleting a chapter removes
        // the row, unlike the soft delete done by a save.
        await store.RemapChapterServerIdAsync(-1, -3, 101);
        Assert.Equal(101, (await store.ListLocalChaptersAsync(-1))[1].ServerChapterId);
        await store.DeleteLocalChapterAsync(-1, -1);
        Assert.Single(await store.ListLocalChaptersAsync(-1));
    }

    [Fact]
    public async Task Chapter_replace_is_compare_and_swap_and_null_replacement_removes()
    {
        await using var store = Open();
        var row = new LocalDraftChapterRecord(-1, -1, 7, "t", "<p>a</p>", 0, false);
        await store.UpsertLocalChapterAsync(row);

        // The expected row must match the stored one, so a stale expected body fails. A null
        // replacement deletes the row.
        Assert.False(await store.TryReplaceLocalChapterAsync(row with { ContentHtml = "stale" }, row with { Title = "x" }));
        Assert.True(await store.TryReplaceLocalChapterAsync(row, row with { Title = "new" }));
        Assert.Equal("new", (await store.ListLocalChaptersAsync(-1)).Single().Title);

        Assert.True(await store.TryReplaceLocalChapterAsync(row with { Title = "new" }, null!));
        Assert.Empty(await store.ListLocalChaptersAsync(-1));
    }

    [Fact]
    public async Task Splits_and_unapplied_edits_are_remembered_per_server_draft_until_cleared()
    {
        await using var store = Open();
        await store.RecordDraftSplitAsync(10, 11, T0);
        Assert.Equal(11, await store.GetDraftSplitAsync(10));
        // A split is looked up by the original draft only, not by the draft it was split into.
        Assert.Null(await store.GetDraftSplitAsync(11));
        await store.ClearDraftSplitAsync(10);
        Assert.Null(await store.GetDraftSplitAsync(10));

        var edit = new UnappliedChapterEditRecord(10, -1, null, "t", "<p>x</p>", UnappliedChapterEditReason.AlreadyReleased, T0);
        await store.RecordUnappliedChapterEditAsync(edit);
        await store.RecordUnappliedChapterEditAsync(edit with { ServerDraftId = 20, ChapterTitle = null,
            LocalChapterId = UnappliedChapterEditRecord.StoryDetailsLocalChapterId, Reason = UnappliedChapterEditReason.StoryDetails });
        var listed = await store.ListUnappliedChapterEditsAsync();
        // The store assigns increasing positive ids in insertion order, and every other field
        // round-trips unchanged. Clearing by server draft 10 leaves draft 20's edit.
        Assert.Equal(edit with { Id = listed[0].Id }, listed[0]);
        Assert.True(listed[0].Id > 0 && listed[1].Id > listed[0].Id);

        await store.ClearUnappliedChapterEditsAsync(10);
        Assert.Equal(20, (await store.ListUnappliedChapterEditsAsync()).Single().ServerDraftId);
    }

    [Fact]
    public async Task Downloaded_audio_is_listed_per_story_and_deleted_per_story()
    {
        await using var store = Open();
        await store.UpsertDownloadedAudioAsync(new DownloadedAudioRecord(1, 2, 100, T0));
        // Rows are keyed by story and chapter, so the second upsert replaces the size instead of
        // adding a row.
        await store.UpsertDownloadedAudioAsync(new DownloadedAudioRecord(1, 2, 150, T0));
        await store.UpsertDownloadedAudioAsync(new DownloadedAudioRecord(3, 1, 50, T0));

        Assert.Equal(150, (await store.ListDownloadedAudioAsync(1)).Single().Bytes);
        await store.DeleteDownloadedAudioForStoryAsync(1);
        Assert.Empty(await store.ListDownloadedAudioAsync(1));
        Assert.Equal(3, (await store.ListAllDownloadedAudioAsync()).Single().StoryId);
    }

    [Fact]
    public async Task Entitlement_reads_back_by_sub_and_unknown_sub_is_null()
    {
        await using var store = Open();
        var record = new CachedEntitlementRecord("auth0|a", true, T0);
        await store.UpsertEntitlementAsync(record);
        // Upserting the same subject replaces its confirmation time.
        await store.UpsertEntitlementAsync(record with { LastConfirmedUtc = T0.AddDays(2) });

        Assert.Equal(record with { LastConfirmedUtc = T0.AddDays(2) }, await store.GetEntitlementAsync("auth0|a"));
        Assert.Null(await store.GetEntitlementAsync("auth0|b"));
    }

    [Fact]
    public async Task Self_test_passes_and_leaves_no_scratch_files()
    {
        var result = await OfflineStoreSelfTest.RunAsync(_root);

        Assert.True(result.Succeeded, result.Detail);
        // Only top-level files are enumerated, so the self-test must remove its scratch files from
        // the root itself.
        Assert.Empty(Directory.EnumerateFiles(_root));
    }
}
