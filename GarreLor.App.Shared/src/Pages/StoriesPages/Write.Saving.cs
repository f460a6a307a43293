/*
 * Handles the saving side of the story editor: autosave of chapter text and story metadata to the
 * server, the browser and offline copies, chapter add and delete, and releasing serial
 * installments. Every chapter edit bumps a shared edit counter. Each server write captures that
 * counter before it is sent, so a later success can tell whether newer edits arrived while it was
 * in flight. Consecutive failures feed a breaker that pauses debounced saves until a save succeeds
 * or the author clicks Retry. Offline-store writes are chained into one ordered queue. The offline
 * copy is re-marked Synced only after a fresh server read confirms the local state matches.
 */
#pragma warning disable CA1002, CA1819, S1199

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.App.Shared.Services.Offline;
using GarreLor.Offline.Abstractions;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Pages.StoriesPages;

public partial class Write : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Records a chapter edit: writes the browser snapshot (and the offline copy where supported)
    /// on every call, then schedules a debounced server flush unless autosave is paused.
    /// </summary>
    private void ScheduleChapterSave()
    {
        // Takes the next value of the shared edit counter and records it as the newest chapter
        // edit; for example, the counter goes from 4 to 5 and the chapter edit mark becomes 5,
        // which a flush later compares against its own captured value.
        Interlocked.Exchange(ref _chapterEditSeq, Interlocked.Increment(ref _editSeq));
        // The browser and offline snapshots are written on every keystroke, even while autosave is
        // paused, so typed text survives a reload whatever the server state.
        _ = SaveLocalAsync();
        if (OfflineSupported)
        {
            _ = SaveOfflineDraftAsync();
        }

        if (_autosavePaused)
        {
            return;
        }

        // Cancelling the previous token restarts the wait, so a burst of typing produces one flush
        // after the last keystroke instead of one per keystroke.
        _saveState = SaveState.Saving;
        _chapterDebounce?.Cancel();
        _chapterDebounce = new CancellationTokenSource();
        var token = _chapterDebounce.Token;
        _ = Task.Run(async () =>
        {
            try
            {
                await Task.Delay(_autosaveDebounceMs, token);
                // Task.Delay throws when cancelled during the wait; this check catches a cancel
                // that lands just after the delay has finished.
                if (token.IsCancellationRequested)
                {
                    return;
                }

                if (_disposed)
                {
                    return;
                }

                // The flush is marshalled back onto the component's dispatcher, because the delay
                // ran on a thread-pool thread and the flush touches component state and triggers
                // rendering.
                await InvokeAsync(FlushChapterAsync);
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception ex)
            {
                // Nothing awaits this task, so any exception is logged here rather than lost.
                LogDebouncedFlushFault("chapter", ex);
            }
        });
    }

    /// <summary>
    /// Splits a debounced-flush exception into two cases: expected teardown noise, logged at
    /// Information, and a real save failure, logged as a warning.
    /// </summary>
    private void LogDebouncedFlushFault(string layer, Exception ex)
    {
        // Treats the fault as teardown if the component is already disposed, or if the exception
        // is the kind raised when the JS circuit or component goes away mid-call.
        var duringTeardown = _disposed
            || ex is ObjectDisposedException
            || ex is JSDisconnectedException
            || ex is OperationCanceledException;

        if (duringTeardown)
        {
            Logger.LogInformation(ex,
                "Write debounced {Layer} autosave abandoned during teardown draftId={DraftId} — the circuit was gone before the flush ran. The browser snapshot still holds the text; not a failure.",
                layer, _draft?.Id);
            return;
        }

        Logger.LogWarning(ex,
            "Write debounced {Layer} autosave THREW draftId={DraftId} — the save did not happen, the breaker did not count it, and the editor is still showing whatever the save-state label last said. Nothing awaits this task, so without this line the failure is invisible.",
            layer, _draft?.Id);
    }

    private async Task FlushMetadataAsync()
    {
        if (_draft is null)
        {
            return;
        }

        // Once a chapter save has redirected the editor to another existing draft, metadata for
        // this page is not written at all.
        if (_redirectedToExistingDraft)
        {
            return;
        }

        _ = AuthState.IsLoggedIn;

        // Characters with blank names are dropped from both the plain name list and the detailed
        // character list, and the same rule applies to locations.
        var characterNames = _characters
            .Select(c => c.Name)
            .Where(n => !string.IsNullOrWhiteSpace(n))
            .ToList();
        var characters = _characters
            .Where(c => !string.IsNullOrWhiteSpace(c.Name))
            .Select(c => new MainCharacterInputDto(c.Name, c.Description, c.EstimatedAge))
            .ToList();
        var locations = _locations
            .Where(l => !string.IsNullOrWhiteSpace(l.Name))
            .Select(l => new LocationInputDto(l.Name, l.Description))
            .ToList();

        // A category id of 0 is sent as null. The last argument is true exactly when _isAi has no
        // value.
        var dto = new UpdateDraftMetadataDto(
            _title,
            _description,
            _categoryId != 0 ? _categoryId : null,
            _language,
            _isAi,
            _tags,
            characterNames,
            _copyright,
            null,
            null,
            null,
            null,
            characters,
            locations,
            !_isAi.HasValue);

        // The edit counter is captured before the request, so a success only credits edits made up
        // to this point; typing during the await stays counted as unsaved.
        long builtAt = Interlocked.Read(ref _editSeq);
        // The in-flight count is lowered in finally, so a thrown request cannot leave it raised.
        Interlocked.Increment(ref _serverWritesInFlight);
        bool saved;
        try
        {
            saved = await ApiClient.UpdateDraftMetadataAsync(_draft.Id, dto, CancellationToken.None);
        }
        finally
        {
            Interlocked.Decrement(ref _serverWritesInFlight);
        }

        // A false result after disposal is logged as a teardown no-op and is not counted against
        // the breaker; only a false result while the page is live increments the failure streak.
        _saveState = saved ? SaveState.Saved : SaveState.Error;
        if (saved)
        {
            RecordSaved(ref _metadataSavedSeq, builtAt);
            RegisterSaveSuccess();
            // On success the browser snapshot is cleared, and the offline copy may be re-marked
            // Synced if no other edits are pending.
            await ClearLocalAsync();
            await TryMarkOfflineCopySyncedAsync();
        }
        else if (_disposed)
        {
            Logger.LogInformation(
                "Write.FlushMetadata no-op during teardown draftId={DraftId} — update returned false (draft likely already published). Not a failure.",
                _draft.Id);
        }
        else
        {
            Logger.LogWarning(
                "Write.FlushMetadata failed draftId={DraftId} — UpdateDraftMetadataAsync returned false. See preceding GarreLorApiClient log for the HTTP status.",
                _draft.Id);
            RegisterSaveFailure("metadata");
        }

        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Sends the selected chapter's current title and text. There are three outcomes: a redirect to
    /// another existing draft, a save that may have created a new draft version, and a plain
    /// success or failure.
    /// </summary>
    private async Task FlushChapterAsync()
    {
        if (_draft is null || !_selectedChapterId.HasValue)
        {
            return;
        }

        _ = AuthState.IsLoggedIn;

        var dto = new UpdateDraftChapterDto(_chapterTitle, _chapterContent);
        // The chapter id is captured before the await, so a chapter switch during the request does
        // not change which chapter is cleared from the unsaved set.
        int savedChapterId = _selectedChapterId.Value;
        long builtAt = Interlocked.Read(ref _editSeq);
        Interlocked.Increment(ref _serverWritesInFlight);
        ChapterSaveResult saved;
        try
        {
            saved = await ApiClient.UpdateDraftChapterAsync(_draft.Id, _selectedChapterId.Value, dto, CancellationToken.None);
        }
        finally
        {
            Interlocked.Decrement(ref _serverWritesInFlight);
        }

        // Redirect outcome: nothing was saved. The flag set here stops later metadata flushes and
        // chapter adds, and the editor navigates to the existing draft.
        if (saved.Outcome == ChapterSaveOutcome.RedirectedToExistingDraft && saved.StoryId > 0)
        {
            _saveState = SaveState.Idle;
            _redirectedToExistingDraft = true;
            // The toast id includes the current tick count, so repeated redirects each show a
            // fresh toast rather than reusing one id.
            Toast.Show(new ToastNotification(
                $"draft-version-exists-{saved.StoryId}-{DateTime.UtcNow.Ticks}",
                L["Write_DraftVersionExistsTitle"],
                L["Write_DraftVersionExistsBody"],
                null,
                "system"));
            Logger.LogInformation(
                "Write.FlushChapter redirected draftId={DraftId} → existing draftId={ExistingDraftId} chapterId={ExistingChapterId}; nothing was saved, navigating to the draft.",
                _draft.Id, saved.StoryId, saved.ChapterId);
            await InvokeAsync(StateHasChanged);
            Navigation.NavigateTo($"/write/{saved.StoryId}", false, false);
            return;
        }

        var success = saved.Success;
        _saveState = success ? SaveState.Saved : SaveState.Error;
        if (success)
        {
            RegisterSaveSuccess();
            await ClearLocalAsync();
            // A different story id means the server saved into a new draft version; the page
            // navigates there and skips the sequence bookkeeping for this draft.
            if (saved.StoryId != _draft.Id)
            {
                Logger.LogInformation(
                    "Write.FlushChapter auto-versioned draftId={DraftId} → newDraftId={NewDraftId} newChapterId={NewChapterId}; navigating to the new version.",
                    _draft.Id, saved.StoryId, saved.ChapterId);
                Navigation.NavigateTo($"/write/{saved.StoryId}", false, false);
                return;
            }

            RecordSaved(ref _chapterSavedSeq, builtAt);
            // The chapter leaves the unsaved set only if no newer chapter edit came in during the
            // request. For example, if builtAt is 5 but the author typed again and the chapter
            // edit mark is now 6, the saved mark of 5 is less than 6 and the chapter stays queued.
            if (Interlocked.Read(ref _chapterSavedSeq) >= Interlocked.Read(ref _chapterEditSeq))
            {
                _unsavedChapters.Remove(savedChapterId);
            }

            await TryMarkOfflineCopySyncedAsync();
        }
        else if (_disposed)
        {
            Logger.LogInformation(
                "Write.FlushChapter no-op during teardown draftId={DraftId} selectedChapterId={SelectedChapterId} — update returned false (draft likely already published). Not a failure.",
                _draft.Id, _selectedChapterId);
        }
        else
        {
            Logger.LogWarning(
                "Write.FlushChapter failed draftId={DraftId} selectedChapterId={SelectedChapterId} — UpdateDraftChapterAsync returned false. See preceding GarreLorApiClient log for the HTTP status.",
                _draft.Id, _selectedChapterId);
            RegisterSaveFailure("chapter");
        }

        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Re-pushes every queued chapter other than the selected one. Stops at the first failure,
    /// leaving the rest queued.
    /// </summary>
    private async Task FlushUnsavedChaptersAsync()
    {
        if (_draft is null || _unsavedChapters.Count == 0)
        {
            return;
        }

        // Copies the pending ids into a list first, because the loop removes entries from the set
        // it would otherwise be enumerating.
        var pending = _unsavedChapters.Where(id => id != _selectedChapterId).ToList();
        foreach (var chapterId in pending)
        {
            var chapter = _draft.Chapters.FirstOrDefault(c => c.Id == chapterId);
            // A queued chapter that no longer exists in the draft has nothing to push and is
            // dropped from the queue.
            if (chapter is null)
            {
                _unsavedChapters.Remove(chapterId);
                continue;
            }

            ChapterSaveResult result;
            Interlocked.Increment(ref _serverWritesInFlight);
            try
            {
                result = await ApiClient.UpdateDraftChapterAsync(
                    _draft.Id, chapterId, new UpdateDraftChapterDto(chapter.Title, chapter.Content), CancellationToken.None);
            }
            catch (Exception ex)
            {
                Logger.LogDebug(ex,
                    "Write re-push of unsaved chapter failed draftId={DraftId} chapterId={ChapterId}; kept queued.",
                    _draft.Id, chapterId);
                // Returning on the first failure keeps this chapter and every later one queued for
                // the next attempt.
                return;
            }
            finally
            {
                Interlocked.Decrement(ref _serverWritesInFlight);
            }

            // A success that lands in a different story id is not treated as saved for this draft,
            // so the chapter stays queued and the loop stops.
            if (!result.Success || result.StoryId != _draft.Id)
            {
                return;
            }

            _unsavedChapters.Remove(chapterId);
        }
    }

    /// <summary>Raises <paramref name="savedSeq"/> to <paramref name="builtAt"/> unless it is already at or past it.</summary>
    private static void RecordSaved(ref long savedSeq, long builtAt)
    {
        // A lock-free monotonic maximum: the saved mark only ever rises. Example: with a mark of 3
        // and builtAt of 5, the mark is swapped to 5. If another thread set it to 6 between the
        // read and the swap, the compare-exchange fails, the loop re-reads 6, and since 5 ≤ 6 it
        // returns without change.
        long current;
        do
        {
            current = Interlocked.Read(ref savedSeq);
            if (builtAt <= current)
            {
                return;
            }
        }
        while (Interlocked.CompareExchange(ref savedSeq, builtAt, current) != current);
    }

    /// <summary>
    /// Re-marks the offline copy Synced once every edit is on the server, stamped with the
    /// server's UpdatedAt and chapter list.
    /// </summary>
    private async Task TryMarkOfflineCopySyncedAsync()
    {
        // Only drafts that allow offline caching, were loaded from the server and have a real
        // positive id are re-marked.
        if (!CanCacheOffline || !_loadedFromServer || _draft is null || _draft.Id <= 0)
        {
            return;
        }

        if (_disposed)
        {
            return;
        }

        // Other queued chapters are pushed first, because the Synced mark is only written when
        // every edit is on the server.
        await FlushUnsavedChaptersAsync();
        if (!AllEditsSavedToServer)
        {
            return;
        }

        int draftId = _draft.Id;
        // The draft id and edit counter are captured before the server read, so the check after
        // the await can tell if anything changed meanwhile.
        long seq = Interlocked.Read(ref _editSeq);
        StoryDetailDto? server;
        try
        {
            server = await ApiClient.GetDraftAsync(draftId, CancellationToken.None);
        }
        catch (Exception ex)
        {
            Logger.LogDebug(ex,
                "Write offline copy left DirtyLocal draftId={DraftId} — re-reading the server stamp failed; the sync engine will reconcile it.",
                draftId);
            return;
        }

        // A missing UpdatedAt stamp, or a draft the server now reports as published, leaves the
        // offline copy as it is.
        if (server?.UpdatedAt is not { } serverUpdatedAt || server.IsPublished)
        {
            return;
        }

        // If the draft changed, a new edit arrived, or something became unsaved during the server
        // read, the fresh stamp no longer describes local state, so nothing is written.
        if (_draft?.Id != draftId || Interlocked.Read(ref _editSeq) != seq || !AllEditsSavedToServer)
        {
            return;
        }

        var serverChapters = server.Chapters ?? Array.Empty<ChapterDto>();
        // The chapter ids must match the local list in the same order; any added, removed or
        // reordered chapter means the two copies differ.
        if (!serverChapters.Select(c => c.Id).SequenceEqual(_draft.Chapters.Select(c => c.Id)))
        {
            return;
        }

        // Local chapters are replaced by the server's copies, so the snapshot and the in-memory
        // draft carry the same server data under the server's UpdatedAt.
        _draft = _draft with { Chapters = serverChapters.ToList() };
        var snapshot = BuildCurrentStoryDetailDto() with
        {
            Chapters = serverChapters.ToList(),
            ChapterCount = serverChapters.Count,
            UpdatedAt = serverUpdatedAt,
        };

        try
        {
            await EnqueueOfflineWriteAsync(store => store.SaveLocalDraftAsync(snapshot, DraftSyncState.Synced, CancellationToken.None));
        }
        catch (Exception ex)
        {
            Logger.LogDebug(ex, "Write offline copy could not be re-marked Synced draftId={DraftId}.", draftId);
        }
    }

    /// <summary>
    /// Runs <paramref name="next"/> once <paramref name="previous"/> has finished, whether it
    /// succeeded or failed, so one failed write does not stop the writes queued behind it.
    /// </summary>
    private async Task ChainAfter(Task previous, Func<Task> next)
    {
        // A failure of the earlier write is logged and swallowed, so the chain continues instead
        // of every later write failing with it.
        try { await previous; }
        catch (Exception ex)
        {
            Logger.LogDebug(ex, "Write: an earlier offline-store write failed; running the next one.");
        }
        await next();
    }

    /// <summary>
    /// Saves a chapter's local text to the server before it is released; the live editor text is
    /// used for the chapter being edited. True when the server took the text.
    /// </summary>
    private async Task<bool> PushLocalChapterBeforeReleaseAsync(int storyId, int chapterId)
    {
        // Returns false without calling the server when the chapter is not in the loaded draft.
        var chapter = _draft?.Chapters.FirstOrDefault(c => c.Id == chapterId);
        if (chapter is null) return false;
        // The selected chapter uses the live editor fields, which can be newer than the copy in
        // _draft.Chapters.
        var dto = chapterId == _selectedChapterId
            ? new UpdateDraftChapterDto(_chapterTitle, _chapterContent)
            : new UpdateDraftChapterDto(chapter.Title, chapter.Content);
        Interlocked.Increment(ref _serverWritesInFlight);
        try
        {
            var result = await ApiClient.UpdateDraftChapterAsync(storyId, chapterId, dto, CancellationToken.None);
            if (result.Success) _unsavedChapters.Remove(chapterId);
            return result.Success;
        }
        catch (Exception ex) when (ex is not ObjectDisposedException)
        {
            Logger.LogWarning(ex, "Write: pre-release save failed storyId={StoryId} chapterId={ChapterId}.", storyId, chapterId);
            return false;
        }
        finally
        {
            Interlocked.Decrement(ref _serverWritesInFlight);
        }
    }

    /// <summary>Queues an offline-store write behind the previous one so they run in order.</summary>
    private Task EnqueueOfflineWriteAsync(Func<IOfflineDraftStore, Task> write)
    {
        // The store reference is read once, so the queued write uses the store that was current
        // when it was enqueued.
        var store = _offlineDrafts;
        // The lock makes reading and replacing the tail one step, so two callers cannot chain onto
        // the same tail and run out of order.
        lock (_offlineWriteGate)
        {
            var next = ChainAfter(_offlineWriteTail, () => write(store));
            _offlineWriteTail = next;
            return next;
        }
    }

    /// <summary>
    /// Any success resets the failure streak to zero and lifts a pause, so autosave resumes without
    /// the author clicking Retry.
    /// </summary>
    private void RegisterSaveSuccess()
    {
        _consecutiveSaveFailures = 0;
        if (_autosavePaused)
        {
            _autosavePaused = false;
            Logger.LogInformation("Write autosave resumed draftId={DraftId} after a successful save.", _draft?.Id);
        }
    }

    private void RegisterSaveFailure(string layer)
    {
        _consecutiveSaveFailures++;
        Logger.LogInformation(
            "Write autosave attempt failed draftId={DraftId} attempt={Attempt}/{Limit} layer={Layer} alreadyPaused={Paused}.",
            _draft?.Id, _consecutiveSaveFailures, AutosaveFailureLimit, layer, _autosavePaused);

        // The pause is switched on once, when the streak first reaches the limit, so the warning
        // is logged only at that transition; later failures only log the attempt.
        if (!_autosavePaused && _consecutiveSaveFailures >= AutosaveFailureLimit)
        {
            _autosavePaused = true;
            Logger.LogWarning(
                "Write autosave PAUSED draftId={DraftId} after {Failures} consecutive failures (last layer={Layer}). Further debounced saves are suppressed until the user retries or reloads — this caps the runaway 401 storm seen in Sentry GARRELOR-WEB-2/-56/-57 (387 events from one editing session). Local draft state is still persisted to the browser, so nothing is lost on reload.",
                _draft?.Id, _consecutiveSaveFailures, layer);
        }
    }

    /// <summary>The inline "Retry" link: resets the breaker and forces a save; re-pauses if it fails again.</summary>
    private async Task RetryAutosaveAsync()
    {
        // The streak is saved before it is reset so the re-pause log can report it.
        int failuresBeforeRetry = _consecutiveSaveFailures;
        _autosavePaused = false;
        _consecutiveSaveFailures = 0;
        Logger.LogInformation(
            "Write autosave retry requested draftId={DraftId} afterFailures={Failures}.",
            _draft?.Id, failuresBeforeRetry);

        await SaveNowAsync();

        // The forced save's result is read back from _saveState. Because the breaker was reset
        // first, one more failure would not reach the limit on its own, so the pause is set again
        // directly here.
        if (_saveState == SaveState.Error)
        {
            _autosavePaused = true;
            Logger.LogWarning(
                "Write autosave RE-PAUSED draftId={DraftId} — the author clicked Retry and the forced save failed again (previous streak {Failures}). Debounced saves stay suppressed; the browser snapshot is still the only copy of anything typed since the last good save.",
                _draft?.Id, failuresBeforeRetry);
            await InvokeAsync(StateHasChanged);
        }
    }

    private async Task AddChapterAsync()
    {
        if (_draft is null)
        {
            return;
        }

        _ = AuthState.IsLoggedIn;
        // The current chapter is flushed before the draft is reloaded, since the reload would
        // replace the unsaved editor text. If that flush redirected to another draft, no chapter
        // is added.
        await FlushChapterAsync();
        if (_redirectedToExistingDraft)
        {
            return;
        }

        await FlushMetadataAsync();
        _ = AuthState.IsLoggedIn;

        // The redirect handling below mirrors the chapter flush: nothing is appended, the editor
        // is flagged as redirected, and it navigates to the existing draft.
        var appended = await ApiClient.AddDraftChapterAsync(_draft.Id, CancellationToken.None);
        if (appended.Outcome == ChapterSaveOutcome.RedirectedToExistingDraft && appended.StoryId > 0)
        {
            _saveState = SaveState.Idle;
            _redirectedToExistingDraft = true;
            Toast.Show(new ToastNotification(
                $"draft-version-exists-{appended.StoryId}-{DateTime.UtcNow.Ticks}",
                L["Write_DraftVersionExistsTitle"],
                L["Write_DraftVersionExistsBody"],
                null,
                "system"));
            Logger.LogInformation(
                "Write.AddChapter redirected draftId={DraftId} → existing draftId={ExistingDraftId} lastChapterId={ExistingChapterId}; nothing was appended, navigating to the draft.",
                _draft.Id, appended.StoryId, appended.ChapterId);
            await InvokeAsync(StateHasChanged);
            Navigation.NavigateTo($"/write/{appended.StoryId}", false, false);
            return;
        }

        if (appended.Success)
        {
            // The new chapter id is taken from the result before the reload; after reloading, the
            // editor selects that chapter and falls back to empty title and text if it is not in
            // the list.
            int chapterId = appended.ChapterId;
            await LoadDraftAsync(_draft.Id, false);
            _selectedChapterId = chapterId;
            var chapter = _draft.Chapters.FirstOrDefault(c => c.Id == chapterId);
            _chapterTitle = chapter?.Title ?? string.Empty;
            _chapterContent = chapter?.Content ?? string.Empty;
        }
        else
        {
            _saveState = SaveState.Error;
            Logger.LogWarning(
                "Write.AddChapter failed draftId={DraftId} selectedChapterId={SelectedChapterId} outcome={Outcome} — see preceding GarreLorApiClient log for the HTTP status",
                _draft.Id, _selectedChapterId, appended.Outcome);
            await InvokeAsync(StateHasChanged);
        }
    }

    private async Task DeleteChapterAsync(int chapterId)
    {
        _ = AuthState.IsLoggedIn;
        if (_draft is null)
        {
            return;
        }

        // HashSet.Add returns false for an id already present, so a second click while that
        // chapter's delete is running is ignored.
        if (!_deletingChapterIds.Add(chapterId))
        {
            Logger.LogInformation(
                "Write.DeleteChapter ignored a repeat click while the delete is in flight draftId={DraftId} chapterId={ChapterId}",
                _draft.Id, chapterId);
            return;
        }

        int draftId = _draft.Id;
        try
        {
            bool deleted;
            try
            {
                deleted = await ApiClient.DeleteDraftChapterAsync(draftId, chapterId, CancellationToken.None);
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex,
                    "Write.DeleteChapter threw draftId={DraftId} chapterId={ChapterId} — showing the failure state and reloading the chapter list.",
                    draftId, chapterId);
                // A thrown delete is handled the same way as a false result, so both paths set the
                // error state and reload.
                deleted = false;
            }

            if (!deleted)
            {
                _saveState = SaveState.Error;
                Logger.LogWarning(
                    "Write.DeleteChapter failed draftId={DraftId} chapterId={ChapterId} — DeleteDraftChapterAsync returned false. See preceding GarreLorApiClient log for the HTTP status.",
                    draftId, chapterId);
                await InvokeAsync(StateHasChanged);
            }

            try
            {
                // The chapter list is reloaded whether or not the delete succeeded, so the editor
                // shows what the server actually holds.
                await LoadDraftAsync(draftId, false);
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex,
                    "Write.DeleteChapter could not reload the chapter list draftId={DraftId} chapterId={ChapterId}.",
                    draftId, chapterId);
            }
        }
        finally
        {
            // The id is released in finally, so a later delete of the same chapter is possible
            // even after an exception.
            _deletingChapterIds.Remove(chapterId);
        }
    }

    private void OpenSerialConfirm(SerialConfirmKind kind, int? chapterId)
    {
        _ = AuthState.IsLoggedIn;
        // While a serial action is running, the confirmation prompt can be neither opened nor
        // dismissed.
        if (_serialBusy)
        {
            return;
        }

        _serialConfirm = kind;
        _serialConfirmChapterId = chapterId;
    }

    private void CancelSerialConfirm()
    {
        if (_serialBusy)
        {
            return;
        }

        _serialConfirm = SerialConfirmKind.None;
        _serialConfirmChapterId = null;
    }

    private async Task ConfirmSerialActionAsync()
    {
        // The pending kind and chapter id are copied first, because ReleaseInstallmentAsync clears
        // both fields in its finally block. A Release with no chapter id does nothing, and any
        // other kind does nothing.
        var kind = _serialConfirm;
        var chapterId = _serialConfirmChapterId;
        switch (kind)
        {
            case SerialConfirmKind.Release:
                if (chapterId is { } id)
                {
                    await ReleaseInstallmentAsync(id);
                }
                break;
            case SerialConfirmKind.TurnOff:
                await TurnSerializationOffAsync();
                break;
        }
    }

    private async Task ReleaseInstallmentAsync(int chapterId)
    {
        if (_draft is null || _serialBusy)
        {
            return;
        }

        _ = AuthState.IsLoggedIn;
        int storyId = _draft.Id;
        // The busy flag is set and rendered before any await, so the confirm and cancel handlers
        // refuse new actions while this release runs.
        _serialBusy = true;
        await InvokeAsync(StateHasChanged);
        try
        {
            try
            {
                // A draft not loaded from the server may hold local text the server lacks, so that
                // chapter's text is pushed first. Release only goes ahead if the push succeeded; a
                // draft loaded from the server skips the push.
                var held = !_loadedFromServer;
                if (held)
                {
                    held = !await PushLocalChapterBeforeReleaseAsync(storyId, chapterId);
                }

                if (held)
                {
                    Logger.LogWarning(
                        "Write.ReleaseInstallment held storyId={StoryId} chapterId={ChapterId} — the local copy's text for this chapter could not be saved first, so nothing was released.",
                        storyId, chapterId);
                    ShowSerialFailedToast($"chapter-release-presave-failed-{storyId}-{chapterId}");
                    return;
                }

                if (await ApiClient.ReleaseChapterAsync(storyId, chapterId, CancellationToken.None))
                {
                    ShowSerialToast(
                        $"chapter-released-{storyId}-{chapterId}",
                        L["Write_ReleasedToastTitle"],
                        L["Write_ReleasedToastBody"],
                        "system");
                    // After a successful release the draft is reloaded so the chapter list shows
                    // the released state.
                    _lastReleasedChapterId = chapterId;
                    await LoadDraftAsync(storyId, false);
                    return;
                }

                Logger.LogWarning(
                    "Write.ReleaseInstallment failed storyId={StoryId} chapterId={ChapterId} — ReleaseChapterAsync returned false. See the preceding GarreLorApiClient log for the HTTP status.",
                    storyId, chapterId);
                ShowSerialFailedToast($"chapter-release-failed-{storyId}-{chapterId}");
            }
            catch (Exception ex)
            {
                Logger.LogError(ex,
                    "Write.ReleaseInstallment threw storyId={StoryId} chapterId={ChapterId}",
                    storyId, chapterId);
                ShowSerialFailedToast($"chapter-release-error-{storyId}-{chapterId}");
            }
        }
        finally
        {
            // Busy state and the pending confirmation are cleared on every exit path, including
            // the early return when the pre-save fails.
            _serialBusy = false;
            _serialConfirm = SerialConfirmKind.None;
            _serialConfirmChapterId = null;
            await InvokeAsync(StateHasChanged);
        }
    }
}
