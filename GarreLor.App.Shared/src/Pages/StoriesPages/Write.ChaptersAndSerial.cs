using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.App.Shared.Services.Assistant;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Pages.StoriesPages;

public partial class Write : ComponentBase, IAsyncDisposable
{
    private List<DraftSummaryDto> _drafts = new();
    private IReadOnlyList<CategoryDto> _categories = Array.Empty<CategoryDto>();
    private readonly HashSet<int> _unsavedChapters = new();
    private readonly object _offlineWriteGate = new();
    private Task _offlineWriteTail = Task.CompletedTask;

    private string _title = string.Empty;
    private int[] _categoryPath = new int[4];
    private string _language = "en";
    private List<string> _tags = new();
    private List<CharacterEntry> _characters = new();
    private List<LocationEntry> _locations = new();
    private string _copyright = "All Rights Reserved";
    private string _description = string.Empty;

    private string _chapterTitle = string.Empty;
    private string _chapterContent = string.Empty;
    private int _previewPage = 1;
    /// <summary>
    /// The delay is in milliseconds: after 1500 ms without an edit, a save fires.
    /// </summary>
    internal int _autosaveDebounceMs = 1500;

    private readonly HashSet<int> _deletingChapterIds = new();

    [Inject] private ILogger<Write> Logger { get; set; } = default!;
    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private IStringLocalizer<StoriesResource> L { get; set; } = default!;
    [Inject] private IAssistantToolRegistry ToolRegistry { get; set; } = default!;
    [Inject] private IGarreLorApiClient ApiClient { get; set; } = default!;
    [Inject] private IAuthState AuthState { get; set; } = default!;
    [Inject] private System.IServiceProvider Services { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;

    // ── Monetization (serial publishing) ─────────────────────────────────────
    //
    // The author-side controls for the timer-release + ad model. A draft has no
    // chapters row yet (it cannot before the story is submitted and approved),
    // so all of this is offered only once the story is already published —
    // hence "post-publish" management, reached through the story's action menu.

    /// <summary>
    /// Turn serialization off: the next chapter goes live immediately instead of
    /// hiding until its timer date. Reloads the draft so
    /// <see cref="StoryDetailDto.IsSerialized"/> and the chapters'
    /// <c>IsReleased</c> become settled in the same render.
    /// </summary>
    private async Task TurnSerializationOffAsync()
    {
        // The busy flag drops a second click while one serialization call is in flight. It is
        // shared with SetSerialDateAsync, so the two actions never overlap.
        if (_draft is null || _serialBusy) return;
        _ = AuthState.IsLoggedIn;

        var storyId = _draft.Id;
        _serialBusy = true;
        await InvokeAsync(StateHasChanged);

        try
        {
            // The boolean is how a failure is told apart — a null would read as
            // the serialized chapter having no release date and release at once.
            var ok = await ApiClient.SetStorySerializationAsync(storyId, false, null);
            // A false result means the server refused the change. The draft is not reloaded, so
            // the page keeps its last settled state.
            if (!ok)
            {
                // The client already logged the HTTP status and body at
                // Warning/Error. This adds the USER ACTION that produced it — the
                // fact ShowSerialFailedToast was reached is otherwise invisible,
                // and "which button did the author press when this failed" is the
                // first thing anyone asks about a serialization bug.
                Logger.LogWarning(
                    "Write.TurnSerializationOff failed storyId={StoryId} — SetStorySerializationAsync returned false. See the preceding GarreLorApiClient log for the HTTP status.",
                    storyId);
                ShowSerialFailedToast($"serial-off-failed-{storyId}");
            }
            else
            {
                ShowSerialToast(
                    $"serial-off-{storyId}",
                    L["Write_TurnedOffToastTitle"],
                    L["Write_TurnedOffToastBody"],
                    "system");
                // The reload runs with claimOpen false, so refreshing after the change does not
                // claim the draft again.
                await LoadDraftAsync(storyId, claimOpen: false);
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex,
                "Write.TurnSerializationOff threw storyId={StoryId}", storyId);
            ShowSerialFailedToast($"serial-off-error-{storyId}");
        }
        finally
        {
            _serialBusy = false;
            // The confirmation is closed whether the call succeeded, failed or threw, so a stale
            // dialog cannot resend the change.
            _serialConfirm = SerialConfirmKind.None;
            _serialConfirmChapterId = null;
            await InvokeAsync(StateHasChanged);
        }
    }

    private Task SaveSerialDateAsync()
        => SetSerialDateAsync(_serialNextDate);

    private Task ClearSerialDateAsync()
        => SetSerialDateAsync(null);

    /// <summary>
    /// Set (or clear) when the next hidden chapter goes live. The control only
    /// appears once a hidden chapter exists, and such a chapter means
    /// serialization is on. This is always an explicit action rather than
    /// something ticked as a checkbox. Reloads the draft on success.
    /// </summary>
    private async Task SetSerialDateAsync(DateTime? date)
    {
        if (_draft is null || _serialBusy) return;
        _ = AuthState.IsLoggedIn;

        var storyId = _draft.Id;
        _serialBusy = true;
        await InvokeAsync(StateHasChanged);

        try
        {
            // A null date still sends serialization as on; only the release date is cleared.
            var ok = await ApiClient.SetStorySerializationAsync(storyId, true, date);
            if (!ok)
            {
                Logger.LogWarning(
                    "Write.SetSerialDate failed storyId={StoryId} date={Date} — SetStorySerializationAsync returned false. See the preceding GarreLorApiClient log for the HTTP status.",
                    storyId, date);
                ShowSerialFailedToast($"serial-date-failed-{storyId}");
            }
            else
            {
                ShowSerialToast(
                    $"serial-date-{storyId}-{DateTime.UtcNow.Ticks}",
                    L["Write_SerialDateSavedTitle"],
                    date is null ? L["Write_SerialDateClearedBody"] : L["Write_SerialDateSavedBody"],
                    "system");
                await LoadDraftAsync(storyId, claimOpen: false);
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex,
                "Write.SetSerialDate threw storyId={StoryId}", storyId);
            ShowSerialFailedToast($"serial-date-error-{storyId}");
        }
        finally
        {
            _serialBusy = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Every id gets the current ticks appended, so two toasts with the same base id never collide.
    /// </summary>
    private void ShowSerialToast(string id, string title, string body,
        string type = "system")
        => Toast.Show(new ToastNotification(
            $"{id}-{DateTime.UtcNow.Ticks}", title, body, ActionUrl: null!, Type: type));

    private void ShowSerialFailedToast(string id)
        => ShowSerialToast(id,
            L["Write_SerialFailedTitle"],
            L["Write_SerialFailedBody"],
            "error");

    // ── Chapter reorder ──────────────────────────────────────────────────────
    //
    // Order decides what a reader of a serialized story sees first and what the
    // hide job treats as "chapter N", so it has to be changeable after the fact.

    private async Task MoveChapterAsync(int chapterId, int delta)
    {
        _ = AuthState.IsLoggedIn;
        if (_draft is null || _reorderBusy) return;

        var chapter = _draft.Chapters.FirstOrDefault(c => c.Id == chapterId);
        if (chapter is null) return;
        // A negative delta means up and anything else means down. Each direction has its own
        // eligibility rule.
        if (delta < 0 ? !CanMoveUp(chapter) : !CanMoveDown(chapter)) return;

        // The whole list, not just the two affected rows: the endpoint reorders
        // by replacing the ordering wholesale, so sending only the moved pair
        // would leave the others' relative order to whatever the server had.
        var chapters = _draft.Chapters.ToList();
        var from = ChapterIndex(chapterId);
        var to = from + delta;
        // ChapterIndex works on the current _draft. A missing id gives a negative index, and a
        // move past either end is dropped here as well.
        if (from < 0 || to < 0 || to >= chapters.Count) return;

        // The snapshot is a separate list, so the swap below leaves it holding the pre-move order
        // for a revert. For example, with chapters [A,B,C] and moving B up by one, the server
        // receives [B,A,C] and the snapshot stays [A,B,C].
        var snapshot = chapters.ToList();
        (chapters[from], chapters[to]) = (chapters[to], chapters[from]);

        // Optimistic: the rows move now and are put back on a refusal. A
        // failure is shown so the list that is on screen and the list on the
        // server cannot disagree silently.
        _draft = _draft with { Chapters = chapters };
        // While this is set, further moves are ignored at the top guard. Without it, a second
        // optimistic swap could be reverted onto a stale snapshot.
        _reorderBusy = true;
        _reorderFailed = false;
        StateHasChanged();

        try
        {
            // False covers a refused response; the client has already logged
            // its HTTP status, and a false here never sends the author to the
            // sign-in page as an expired session would.
            var ok = await ApiClient.ReorderDraftChaptersAsync(
                _draft.Id, new ReorderChaptersDto(chapters.Select(c => c.Id).ToList()));
            if (!ok)
            {
                Logger.LogWarning(
                    "Chapter reorder refused. storyId={StoryId} chapterId={ChapterId} delta={Delta} chapterCount={ChapterCount} — ReorderDraftChaptersAsync returned false; the optimistic move has been reverted. See the preceding GarreLorApiClient log for the HTTP status.",
                    _draft.Id, chapterId, delta, chapters.Count);
                // The revert puts back the whole pre-move list, not just the swapped pair.
                _draft = _draft with { Chapters = snapshot };
                _reorderFailed = true;
            }
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex,
                "Chapter reorder failed. storyId={StoryId} chapterId={ChapterId}", _draft.Id, chapterId);
            // A thrown call is treated like a refusal: the move is reverted and the failure is
            // flagged.
            _draft = _draft with { Chapters = snapshot };
            _reorderFailed = true;
        }
        finally
        {
            _reorderBusy = false;
            StateHasChanged();
        }
    }

    private async Task SelectChapter(int chapterId)
    {
        if (chapterId == _selectedChapterId) return;
        _ = AuthState.IsLoggedIn;

        // Flush the OUTGOING chapter BEFORE re-seeding. The pending debounce edit
        // targets chapterId == _selectedChapterId — once the selection flips,
        // ChapterSaveCoreAsync builds its UpdateDraftChapterDto from the NEW
        // selection's fields, so waiting for the debounce after the switch stamps
        // the previous chapter's HTML onto the newly-selected chapter on the
        // server. The re-seed below depends on this: it reads from _draft, which
        // must already hold the outgoing edit.
        var fromChapterId = _selectedChapterId;
        // This must run before FlushChapterAsync and before _selectedChapterId changes. The flush
        // and the re-seed below both read the outgoing text from _draft.
        SyncSelectedChapterIntoDraft();
        Logger.LogInformation(
            "Write.SelectChapter draftId={DraftId} from={FromChapterId} to={ToChapterId} outgoingContentChars={OutgoingChars} — flushing the outgoing chapter before reseeding.",
            _draft?.Id, fromChapterId, chapterId, _chapterContent.Length);
        await FlushChapterAsync();

        // Offline, an outgoing edit that has not been confirmed yet is kept on
        // the unsaved list, so selecting that chapter again re-arms its save.
        if (CanCacheOffline && fromChapterId.HasValue)
        {
            var outgoingChapterId = fromChapterId.Value;
            // An edit counter ahead of the saved counter means the outgoing chapter has an edit
            // the server has not confirmed. That chapter goes on the unsaved list, and the saved
            // counter is raised to the edit counter. Without that, the pending edit would still
            // count against the chapter being selected next.
            if (Interlocked.Read(ref _chapterSavedSeq) < Interlocked.Read(ref _chapterEditSeq))
            {
                _unsavedChapters.Add(outgoingChapterId);
                // From here on the outgoing chapter's pending state lives only in
                // _unsavedChapters, not in the counters.
                RecordSaved(ref _chapterSavedSeq, Interlocked.Read(ref _chapterEditSeq));
            }
        }

        // A failed flush leaves the DB holding the previous content for
        // fromChapterId. The re-seed below reads from _draft (in-memory), which
        // SyncSelectedChapterIntoDraft already updated, so the member can walk
        // away from a chapter that looks up to date but isn't.
        if (_saveState == SaveState.Error)
        {
            Logger.LogWarning(
                "Write.SelectChapter switching away from an UNSAVED chapter draftId={DraftId} from={FromChapterId} to={ToChapterId} outgoingContentChars={OutgoingChars} — the outgoing flush failed and the editor is reseeding anyway. The text now lives only in the in-memory draft and the browser snapshot. See the preceding Write.FlushChapter log.",
                _draft?.Id, fromChapterId, chapterId, _chapterContent.Length);
        }

        _selectedChapterId = chapterId;

        // Always reseed from _draft. A chapter that was left unsaved comes off
        // the list here and has its save re-armed below.
        if (_unsavedChapters.Remove(chapterId))
            _chapterSaveRequeued = true;

        var chapter = _draft.Chapters.FirstOrDefault(c => c.Id == chapterId);
        _chapterTitle = chapter?.Title ?? string.Empty;
        // A chapter id not in the draft seeds an empty title and body instead of failing.
        _chapterContent = chapter?.Content ?? string.Empty;
        Logger.LogInformation(
            "Write.SelectChapter seeded draftId={DraftId} chapterId={ChapterId} incomingContentChars={IncomingChars} saveState={SaveState}.",
            _draft?.Id, chapterId, _chapterContent.Length, _saveState);
        // The parked edit has nothing live behind it until this chapter is
        // selected again: the timer was dropped, it was not flushed. So
        // selecting it back must arm a save.
        if (_chapterSaveRequeued)
        {
            // The flag is cleared before scheduling, so a save is armed once per re-selection.
            _chapterSaveRequeued = false;
            ScheduleChapterSave();
        }
    }

    private void SyncSelectedChapterIntoDraft()
    {
        // With no draft or no selection there is nothing to copy back. Other chapters are left
        // untouched, and only the selected one takes the editor's title and content.
        if (_draft is null || _selectedChapterId is null) return;
        var id = _selectedChapterId.Value;
        var chapters = _draft.Chapters
            .Select(c => c.Id == id ? c with { Title = _chapterTitle, Content = _chapterContent } : c)
            .ToList();
        _draft = _draft with { Chapters = chapters };
    }

    /// <summary>
    /// This matches any single tag such as "&lt;p&gt;" or "&lt;/b&gt;"; the next pattern matches
    /// any run of whitespace.
    /// </summary>
    private static readonly Regex s_htmlTag = new(@"<[^>]+>", RegexOptions.Compiled);
    private static readonly Regex s_whitespace = new(@"\s+", RegexOptions.Compiled);


    // ── Lifecycle ─────────────────────────────────────────────────────────────

    // Save now = cancel every pending debounce and flush both layers right
    // away. A flush failure sets _saveState = Error, so the author sees the
    // failure surface immediately — the indicator is the feedback channel
    // throughout this editor, no parallel toast mechanism.
    private async Task SaveNowAsync()
    {
        if (_draft is null) return;
        // Both debounces are cancelled first, so a timer cannot fire a second save of the same
        // edit during the explicit one.
        _metaDebounce?.Cancel();
        _chapterDebounce?.Cancel();
        // The state is set to Saving before the flushes run. A failed flush then moves it to
        // Error, so the indicator always ends on the outcome.
        _saveState = SaveState.Saving;
        await InvokeAsync(StateHasChanged);
        await FlushChapterAsync();
        // Once the chapter flush has redirected to an existing draft, this page's metadata must
        // not be written over it.
        if (_redirectedToExistingDraft) return;
        await FlushMetadataAsync();
    }

    private bool IsTopLevelCategory(int id)
    {
        // A category counts as top-level only when it is loaded and has no parent. An id not found
        // in _categories yields false.
        return _categories.Any(c => c.Id == id && c.ParentCategoryId == null);
    }

    private async Task GoToPublishAsync()
    {
        if (_draft is null) return;
        _ = AuthState.IsLoggedIn;
        if (_publishBusy) return;

        _publishBusy = true;
        await InvokeAsync(StateHasChanged);
        try
        {
            await SaveNowAsync();
        }
        finally
        {
            // The busy flag is released before the outcome checks, so a held publish can be
            // retried at once.
            _publishBusy = false;
        }

        // After a redirect the draft id on this page no longer names the draft being edited, so no
        // publish route is built from it.
        if (_redirectedToExistingDraft) return;

        // Navigation is held only when the edits are not on the server and cannot be kept offline
        // either. With offline caching available, the publish page opens even with unconfirmed
        // edits.
        if (!AllEditsSavedToServer && !CanCacheOffline)
        {
            // A failed save SAYS so here and keeps the editor open, because a
            // silent bounce to the publish page can only ever read as broken.
            _saveState = SaveState.Error;
            Logger.LogInformation(
                "Write publish navigation held draftId={DraftId} — the pre-publish save failed; the editor stays open on its save-failed state.",
                _draft.Id);
            await InvokeAsync(StateHasChanged);
            return;
        }

        Navigation.NavigateTo($"/write/{_draft.Id}/publish");
    }

    public async ValueTask DisposeAsync()
    {
        if (_disposed) return;
        _openDraftClaim?.Dispose();
        _openDraftClaim = null;
        AuthState.OnAuthChanged -= HandleAuthChanged;
        // The preview listens because it tracks the live editor theme. Without
        // this unsubscribe, navigating back to /write after visiting another
        // page leaks a listener on the theme service.
        if (_theme != null)
            _theme.OnThemeChanged -= HandlePreviewThemeChanged;
        _readDraftRegistration?.Dispose();
        _proposeDraftRegistration?.Dispose();
        // This is set before the awaited flushes, so a second DisposeAsync during them returns at
        // the guard above.
        _disposed = true;

        // Last-chance flush: on in-app navigation the debounced saves would
        // otherwise die with the component, silently dropping up to
        // _autosaveDebounceMs of edits.
        var hadPendingAutosave =
            (_metaDebounce is { IsCancellationRequested: false }) ||
            (_chapterDebounce is { IsCancellationRequested: false });

        _metaDebounce?.Cancel();
        _chapterDebounce?.Cancel();
        // Each source is cancelled first and then disposed, so a pending debounce wakes as
        // cancelled. Nulling the fields keeps later code from touching a disposed source.
        _metaDebounce?.Dispose();
        _chapterDebounce?.Dispose();
        _metaDebounce = null;
        _chapterDebounce = null;

        Logger.LogInformation(
            "Write editor disposing draftId={DraftId} hadPendingAutosave={HadPending} — cancelling any debounced save and running a final best-effort flush. A 404 here is the benign published-draft race (logged at Information, see FlushMetadata/FlushChapter).",
            _draft?.Id, hadPendingAutosave);

        // The attempt-only flush below exists to catch the in-flight debounced
        // edit; when every edit is already on the server it fired one empty
        // PUT per navigation.
        if (AllEditsSavedToServer)
        {
            Logger.LogDebug(
                "Write editor teardown skipped the final flush draftId={DraftId} — every edit is already on the server.",
                _draft?.Id);
            return;
        }

        // The chapter is flushed before the metadata, the same order SaveNowAsync uses. A failure
        // (e.g. the API unreachable) is only logged: the offline copy already holds the text.
        try
        {
            await FlushChapterAsync();
            await FlushMetadataAsync();
        }
        catch (Exception ex)
        {
            Logger.LogInformation(ex, "Write editor teardown flush failed draftId={DraftId}; the offline copy keeps the edits.", _draft?.Id);
        }
    }

    // Await a prior flush without letting its failure poison the next one. FlushChapterAsync records the
    // outgoing chapter's text before launching its save and does not await it — the save settles
    // _saveState from a timer callback, BEYOND the synchronous guard — so flush #2 can queue behind
    // flush #1; #1 having failed must not veto an edit that has since recovered.
    internal static async Task RunAfterAsync(Task previous, Func<Task> run)
    {
        // A failed earlier flush is swallowed on purpose so that it never cancels the one queued
        // behind it. Only the outcome of run reaches the caller, and its exceptions still
        // propagate.
        try { await previous; } catch { }
        await run();
    }

    private sealed class DraftSnapshot
    {
        public string Title { get; set; }
        public string? Description { get; set; }
        public int CategoryId { get; set; }
        public string Language { get; set; }
        public bool? IsAiGenerated { get; set; }
        public List<string> Tags { get; set; }
        public List<MainCharacterInputDto>? MainCharacters { get; set; }
        public List<LocationInputDto>? Locations { get; set; }
        public string Copyright { get; set; }
        public List<DraftSnapshotChapter> Chapters { get; set; }
    }

    private sealed class DraftSnapshotChapter
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string ContentHtml { get; set; }
        public int OrderIndex { get; set; }
    }

    private sealed class CharacterEntry
    {
        public string Name { get; set; } = string.Empty;
        public string? Description { get; set; }
        public string? EstimatedAge { get; set; }
    }

    private sealed class LocationEntry
    {
        public string Name { get; set; } = string.Empty;
        public string? Description { get; set; }
    }
}
