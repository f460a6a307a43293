using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using GarreLor.App.Shared.Services.Assistant;
using GarreLor.App.Shared.Services.Offline;
using GarreLor.Offline.Abstractions;
using GarreLor.Domain.Enums;
using GarreLor.Shared.DTOs;
using GarreLor.App.Shared.Resources;

namespace GarreLor.App.Shared.Pages.StoriesPages;

public partial class Write : IAsyncDisposable
{
    private string SerializeSnapshot() =>
        JsonSerializer.Serialize(new DraftSnapshot
        {
            Title = _title,
            Description = _description,
            CategoryId = _categoryId,
            Language = _language,
            IsAiGenerated = _isAi,
            Tags = _tags.ToList(),
            MainCharacters = _characters
                .Select(c => new MainCharacterInputDto(c.Name, c.Description, c.EstimatedAge))
                .ToList(),
            Locations = _locations
                .Select(l => new LocationInputDto(l.Name, l.Description))
                .ToList(),
            Copyright = _copyright,
            Chapters = (_draft?.Chapters ?? Array.Empty<ChapterDto>())
                .Select(c => new DraftSnapshotChapter
                {
                    Id = c.Id,
                    Title = c.Id == _selectedChapterId ? _chapterTitle : c.Title,
                    ContentHtml = c.Id == _selectedChapterId ? _chapterContent : c.Content,
                    OrderIndex = c.OrderIndex,
                })
                .ToList()
        });

    /// <summary>
    /// Writes the current editor state to the browser's <c>localStorage</c> under
    /// this draft's id, so typed text has a local backstop even when the server
    /// save fails. No network, which is what makes it cheap enough to run on every
    /// metadata edit.
    /// </summary>
    /// <remarks>
    /// Failure is logged and swallowed — a broken storage backstop must never be
    /// able to break the server save that follows.
    /// </remarks>
    private async Task SaveLocalAsync()
    {
        if (_draft is null) return;
        try
        {
            await JS.InvokeVoidAsync(
                "garreLorDraftAutosave.save",
                _draft.Id,
                SerializeSnapshot());
            // Recovery LOG, never a toast: the author can do nothing about quota or a
            // storage policy. The flag makes the failure/recovery pair log once per
            // broken session rather than on every edit.
            if (_localSaveFailureReported)
            {
                _localSaveFailureReported = false;
                Logger.LogInformation("Write local draft snapshot recovered draftId={DraftId} — the browser is accepting writes again.", _draft.Id);
            }
        }
        catch (JSDisconnectedException ex)
        {
            LogLocalSnapshotTeardown(ex);
        }
        catch (OperationCanceledException ex)
        {
            LogLocalSnapshotTeardown(ex);
        }
        catch (ObjectDisposedException ex)
        {
            LogLocalSnapshotTeardown(ex);
        }
        catch (JSException ex)
        {
            // Only a JSException means the browser refused the write; the other exceptions mean
            // interop is gone and are logged as teardown.
            LogLocalSnapshotFailure(ex);
        }
        catch (InvalidOperationException ex)
        {
            LogLocalSnapshotTeardown(ex);
        }
    }

    private void LogLocalSnapshotTeardown(Exception ex)
    {
        Logger.LogDebug(ex, "Write local draft snapshot skipped draftId={DraftId} — JS interop unavailable (circuit teardown or a non-interactive render).",
            _draft?.Id);
    }

    private void LogLocalSnapshotFailure(Exception ex)
    {
        // Once a failure has been reported, later ones drop to Debug until a successful save
        // clears the flag.
        if (_localSaveFailureReported)
        {
            Logger.LogDebug(ex, "Write local draft snapshot still failing draftId={DraftId} (already reported).", _draft?.Id);
            return;
        }
        _localSaveFailureReported = true;
        Logger.LogWarning(ex, "Write local draft snapshot FAILED draftId={DraftId} chapterId={ChapterId} contentChars={ContentChars} — the browser rejected the localStorage write (quota, private mode or a storage policy). The author keeps typing with no local backstop, so a failed server save now loses the text outright. Reported once per editor; further failures log at Debug.",
            _draft?.Id, _selectedChapterId, _chapterContent.Length);
    }

    /// <summary>
    /// Saves the current editor state — the draft's metadata plus whatever chapter
    /// is selected — into the local offline store, queued for sync. No-op unless
    /// the app can cache offline (<see cref="CanCacheOffline"/>) and an offline
    /// draft store is available.
    /// </summary>
    private async Task SaveOfflineDraftAsync()
    {
        // _draft is dereferenced in BuildCurrentStoryDetailDto without a null check, so this guard
        // and the callers' state are what keep it non-null here.
        if (!CanCacheOffline || _offlineDrafts is null) return;
        try
        {
            // Stored with a pending-update sync state, not just written locally, so
            // the current state is replayed to the server later.
            var snapshot = BuildCurrentStoryDetailDto();
            // The write goes through EnqueueOfflineWriteAsync rather than straight to the store,
            // so it is ordered with the page's other offline writes.
            await EnqueueOfflineWriteAsync(store => store.SaveLocalDraftAsync(snapshot, DraftSyncState.DirtyLocal));

            // Recovery log once per broken session; further failures stay at Debug so
            // repeated retries can't flood the console.
            if (_offlineSaveFailureReported)
            {
                _offlineSaveFailureReported = false;
                Logger.LogInformation("Write offline draft save recovered draftId={DraftId} — the local store is accepting writes again.", _draft?.Id);
            }
        }
        catch (Exception ex)
        {
            if (_offlineSaveFailureReported)
            {
                Logger.LogDebug(ex, "Write offline draft save still failing draftId={DraftId} (already reported).", _draft?.Id);
            }
            else
            {
                _offlineSaveFailureReported = true;
                Logger.LogWarning(ex, "Write offline draft save FAILED draftId={DraftId} chapterId={ChapterId} contentChars={ContentChars} — the offline store rejected the write, so this edit will not survive going offline or reloading without a server save. Reported once per editor; further failures log at Debug.",
                    _draft?.Id, _selectedChapterId, _chapterContent.Length);
            }
        }
    }

    private StoryDetailDto BuildCurrentStoryDetailDto()
    {
        // Only the selected chapter is overlaid with the editor's text; every other chapter keeps
        // the draft's stored version.
        var chapters = (_draft.Chapters ?? Array.Empty<ChapterDto>()).Select(c =>
            c.Id == _selectedChapterId ? c with { Title = _chapterTitle, Content = _chapterContent } : c).ToList();
        return _draft with
        {
            Title = _title,
            Description = _description,
            CategoryId = _categoryId,
            Language = _language,
            IsAiGenerated = _isAi,
            Copyright = _copyright,
            Tags = _tags.Select(name => new TagDto(0, name, string.Empty)).ToList(),
            MainCharacters = _characters.Select(c => new MainCharacterDto(0, c.Name, c.Description, c.EstimatedAge)).ToList(),
            Locations = _locations.Select(l => new LocationDto(0, l.Name, l.Description)).ToList(),
            Chapters = chapters,
            ChapterCount = chapters.Count
        };
    }

    private async Task ClearLocalAsync()
    {
        if (_draft is null) return;
        try
        {
            await JS.InvokeVoidAsync("garreLorDraftAutosave.clear", _draft.Id);
        }
        catch (JSDisconnectedException ex)
        {
            LogLocalSnapshotClearSkipped(ex);
        }
        catch (OperationCanceledException ex)
        {
            LogLocalSnapshotClearSkipped(ex);
        }
        catch (ObjectDisposedException ex)
        {
            LogLocalSnapshotClearSkipped(ex);
        }
        catch (JSException ex)
        {
            LogLocalSnapshotClearSkipped(ex);
        }
        catch (InvalidOperationException ex)
        {
            LogLocalSnapshotClearSkipped(ex);
        }
    }

    private void LogLocalSnapshotClearSkipped(Exception ex)
    {
        Logger.LogDebug(ex, "Write local draft snapshot not cleared draftId={DraftId} — the next load may offer a stale restore banner.",
            _draft?.Id);
    }

    private async Task RestoreLocalAsync()
    {
        // Nothing to restore when no snapshot text was loaded; the banner stays as it is.
        if (_draft is null || string.IsNullOrWhiteSpace(_localSnapshotJson)) return;
        try
        {
            var snapshot = JsonSerializer.Deserialize<DraftSnapshot>(_localSnapshotJson);
            if (snapshot is null)
            {
                // Nothing restored, but logged so a schema mismatch is visible — the
                // author is left staring at a banner whose button does nothing visible.
                Logger.LogWarning("Write local restore FAILED draftId={DraftId} snapshotChars={SnapshotChars} — the stored snapshot deserialized to null, so nothing was restored and the button looks inert.",
                    _draft?.Id, _localSnapshotJson?.Length ?? 0);
                return;
            }
            _title = snapshot.Title ?? string.Empty;
            _description = snapshot.Description ?? string.Empty;
            _categoryId = snapshot.CategoryId;
            // An empty or whitespace language in the snapshot falls back to "en", the same default
            // OnLanguageChanged uses.
            _language = string.IsNullOrWhiteSpace(snapshot.Language) ? "en" : snapshot.Language;
            _isAi = snapshot.IsAiGenerated;
            _tags = snapshot.Tags?.ToList() ?? new List<string>();
            _characters = snapshot.MainCharacters?
                .Select(c => new CharacterEntry { Name = c.Name, Description = c.Description, EstimatedAge = c.EstimatedAge })
                .ToList() ?? new List<CharacterEntry>();
            _locations = snapshot.Locations?
                .Select(l => new LocationEntry { Name = l.Name, Description = l.Description })
                .ToList() ?? new List<LocationEntry>();
            _copyright = snapshot.Copyright ?? "All Rights Reserved";
            if (snapshot.Chapters is not null && _draft is not null)
            {
                foreach (var sc in snapshot.Chapters)
                {
                    // Only the selected chapter takes the snapshot's text, and only if it still
                    // exists on the server draft; other snapshot chapters are ignored, since their
                    // text is not held in editor fields.
                    if (_draft.Chapters.FirstOrDefault(c => c.Id == sc.Id) is not null
                        && sc.Id == _selectedChapterId)
                    {
                        _chapterTitle = sc.Title ?? string.Empty;
                        _chapterContent = sc.ContentHtml ?? string.Empty;
                    }
                }
            }
            Logger.LogInformation("Write local restore ACCEPTED draftId={DraftId} chapterId={ChapterId} restoredContentChars={ContentChars} snapshotChapters={SnapshotChapters} — the author took the browser copy over the server's.",
                _draft?.Id, _selectedChapterId, _chapterContent.Length, snapshot.Chapters?.Count ?? 0);
        }
        catch (JsonException ex)
        {
            Logger.LogWarning(ex, "Write local restore FAILED draftId={DraftId} snapshotChars={SnapshotChars} — the stored snapshot could not be parsed, so nothing was restored and the button looks inert.",
                _draft?.Id, _localSnapshotJson?.Length ?? 0);
        }
        // The banner is closed and saves are scheduled even when parsing failed, so a broken
        // snapshot can't keep the author stuck on the banner.
        _showRestoreBanner = false;
        // Scheduling both saves pushes the restored values to the local copy, the offline store
        // and the server, making the browser copy the new truth.
        ScheduleMetadataSave();
        ScheduleChapterSave();
        await Task.CompletedTask;
    }

    private async Task DiscardLocalAsync()
    {
        Logger.LogInformation("Write local restore DISCARDED draftId={DraftId} snapshotChars={SnapshotChars}.",
            _draft?.Id, _localSnapshotJson?.Length ?? 0);
        _showRestoreBanner = false;
        // The in-memory copy is dropped before the stored one is cleared, so a failed clear still
        // can't be restored from this page.
        _localSnapshotJson = null;
        // The author has chosen the server's copy, so the stored browser copy is
        // wiped now rather than offered again on the next load.
        await ClearLocalAsync();
    }

    private void HandleAuthChanged() => _ = InvokeAsync(StateHasChanged);

    private async Task StartNewDraftAsync()
    {
        // Stops a double click from creating two drafts while the first request is in flight.
        if (_creating) return;
        _ = AuthState.IsLoggedIn;

        _creating = true;
        try
        {
            var newId = await ApiClient.CreateDraftAsync();
            // The server could not create the draft: fall back to a local draft when
            // offline support is available.
            if (!newId.HasValue && OfflineSupported)
            {
                var localId = await _offlineDrafts!.CreateLocalDraftAsync();
                Navigation.NavigateTo($"/write/{localId}");
                return;
            }

            if (newId is int id)
            {
                Navigation.NavigateTo($"/write/{id}");
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "StartNewDraft threw unexpectedly while creating a draft.");
        }
        finally
        {
            // Reset in finally so a thrown create doesn't leave the button dead for the rest of
            // the session.
            _creating = false;
        }
    }

    private void OpenDraft(int id)
    {
        Navigation.NavigateTo($"/write/{id}");
    }

    private async Task RetryLoadAsync()
    {
        if (!Id.HasValue) return;
        await LoadDraftAsync(Id.Value, false);
        StateHasChanged();
    }

    private async Task BackToList()
    {
        // The chapter is flushed before metadata, and both before navigating, so leaving the page
        // can't drop pending debounced edits.
        await FlushChapterAsync();
        await FlushMetadataAsync();
        Navigation.NavigateTo("/my-stories/drafts");
    }

    private void OnTitleInput(ChangeEventArgs e) { _title = e.Value?.ToString() ?? string.Empty; ScheduleMetadataSave(); }

    // Description persists like every other metadata field.
    private void OnDescriptionInput(ChangeEventArgs e) { _description = e.Value?.ToString() ?? string.Empty; ScheduleMetadataSave(); }

    /// <summary>
    /// Example: leaf 42 with parent 7 and root 3 gives chain [3, 7, 42] and path [3, 7, 42, 0].
    /// Chains deeper than four keep only the top four ids.
    /// </summary>
    private int[] DeriveCategoryPath(int categoryId)
    {
        // Walk up the tree from the leaf to rebuild the path
        var path = new int[4];
        var chain = new List<int>();
        var currentId = categoryId;
        while (currentId > 0)
        {
            chain.Insert(0, currentId);
            var cat = _categories.FirstOrDefault(c => c.Id == currentId);
            // An id not in _categories ends the walk, so an unknown parent just yields a shorter
            // path.
            currentId = cat?.ParentCategoryId ?? 0;
        }
        for (var i = 0; i < Math.Min(chain.Count, 4); i++)
            path[i] = chain[i];
        return path;
    }

    private void OnCategoryLevelChanged(int level, ChangeEventArgs e)
    {
        if (!int.TryParse(e.Value?.ToString(), out var value))
            return;

        // A non-numeric value leaves the path untouched; a numeric one here clears every deeper
        // level first.
        _categoryPath[level] = value;
        // Clear deeper levels when a parent changes
        for (var i = level + 1; i < 4; i++)
            _categoryPath[i] = 0;

        // Set _categoryId to the deepest non-zero level
        _categoryId = 0;
        // Example: path [3, 7, 0, 0] gives _categoryId 7; an all-zero path leaves it 0.
        for (var i = 3; i >= 0; i--)
        {
            if (_categoryPath[i] > 0)
            {
                _categoryId = _categoryPath[i];
                break;
            }
        }

        ScheduleMetadataSave();
    }

    private void OnLanguageChanged(ChangeEventArgs e) { _language = e.Value?.ToString() ?? "en"; ScheduleMetadataSave(); }
    private void SetAi(bool value) { _isAi = value; ScheduleMetadataSave(); }

    private void HandleTagsChanged(IReadOnlyList<string> tags)
    {
        _tags = tags.ToList();
        ScheduleMetadataSave();
    }

    /// <summary>
    /// Adding an empty row does not save; the row is persisted once its first field is typed.
    /// </summary>
    private void AddCharacter() => _characters.Add(new CharacterEntry());
    private void RemoveCharacter(int index) { _characters.RemoveAt(index); ScheduleMetadataSave(); }

    private void OnCharacterNameInput(int index, ChangeEventArgs e) { _characters[index].Name = e.Value?.ToString() ?? string.Empty; ScheduleMetadataSave(); }
    private void OnCharacterDescriptionInput(int index, ChangeEventArgs e) { _characters[index].Description = e.Value?.ToString(); ScheduleMetadataSave(); }
    private void OnCharacterAgeInput(int index, ChangeEventArgs e) { _characters[index].EstimatedAge = e.Value?.ToString(); ScheduleMetadataSave(); }

    private void AddLocation() => _locations.Add(new LocationEntry());
    private void RemoveLocation(int index) { _locations.RemoveAt(index); ScheduleMetadataSave(); }

    private void OnLocationNameInput(int index, ChangeEventArgs e) { _locations[index].Name = e.Value?.ToString() ?? string.Empty; ScheduleMetadataSave(); }
    private void OnLocationDescriptionInput(int index, ChangeEventArgs e) { _locations[index].Description = e.Value?.ToString(); ScheduleMetadataSave(); }

    private void OnCopyrightChanged(ChangeEventArgs e) { _copyright = e.Value?.ToString() ?? "All Rights Reserved"; ScheduleMetadataSave(); }

    private string CopyrightDescription => _copyright switch
    {
        "All Rights Reserved" => L["Write_Copyright_AllRightsDesc"],
        "Public Domain" => L["Write_Copyright_PublicDomainDesc"],
        "CC BY" => L["Write_Copyright_CCBYDesc"],
        "CC BY-SA" => L["Write_Copyright_CCBYSADesc"],
        "CC BY-NC" => L["Write_Copyright_CCBYNCDesc"],
        "CC BY-NC-SA" => L["Write_Copyright_CCBYNCSADesc"],
        "CC BY-ND" => L["Write_Copyright_CCBYNDDesc"],
        "CC BY-NC-ND" => L["Write_Copyright_CCBYNCNDDesc"],
        _ => string.Empty
    };

    private void OnChapterTitleInput(ChangeEventArgs e) { _chapterTitle = e.Value?.ToString() ?? string.Empty; ScheduleChapterSave(); }
    private void HandleChapterContentChanged(string html) { _chapterContent = html ?? string.Empty; ScheduleChapterSave(); }

    // -------------------------------------------------------------------------
    // Assistant writing-partner tools.
    //
    //   read_draft         — hands the model the open chapter (title + body as plain
    //                        text) so questions are answered against the draft.
    //   propose_draft_text — PROPOSES text for the editor. It never edits or inserts
    //                        anything by itself: the text becomes a click-to-apply
    //                        proposal, and the writer's click is what reaches
    //                        HandleChapterContentChanged / the editor's
    //                        InsertHtmlAsync.
    // -------------------------------------------------------------------------

    private void RegisterAssistantTools()
    {
        try
        {
            _readDraftRegistration = ToolRegistry.Register("read_draft", ReadDraftAsync);
            _proposeDraftRegistration = ToolRegistry.Register("propose_draft_text", ProposeDraftTextAsync);
        }
        catch (InvalidOperationException ex)
        {
            // A registration over a name already taken is logged rather than
            // swallowed so a double mount is visible.
            Logger.LogWarning(ex, "Write: assistant writing-partner tools registration failed.");
        }
    }

    internal Task<AssistantToolResult> ReadDraftAsync(JsonElement args)
    {
        // Surface the "nothing to read" state as a tool result the model can reason
        // about rather than throwing.
        if (_draft is null || _selectedChapterId is null)
        {
            return Task.FromResult(new AssistantToolResult(
                false, "No draft chapter is open in the editor right now."));
        }
        var plain = StripHtml(_chapterContent);
        // A null separator array splits on any whitespace, so runs of spaces and newlines count as
        // one break.
        var wordCount = string.IsNullOrEmpty(plain) ? 0 : plain.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries).Length;
        var result = new
        {
            storyTitle = _draft.Title,
            chapterTitle = _chapterTitle,
            chapterText = plain,
            wordCount,
        };
        return Task.FromResult(new AssistantToolResult(
            true, $"Read {wordCount} words from the open chapter.", result));
    }

    internal async Task<AssistantToolResult> ProposeDraftTextAsync(JsonElement args)
    {
        var text = GetStringArg(args, "text");
        if (string.IsNullOrWhiteSpace(text))
        {
            return new AssistantToolResult(false, "The proposed text is empty — nothing to show.");
        }
        // A new proposal replaces any one still shown; only the latest is kept.
        _proposedText = text;
        _proposedPlacement = GetStringArg(args, "placement");
        _showProposal = true;
        // Invoked from the assistant service, not a JS event, so the render must be
        // requested explicitly.
        await InvokeAsync(StateHasChanged);
        return new AssistantToolResult(
            true, "Proposal shown to the writer — they decide whether to insert it.");
    }

    private async Task InsertProposal()
    {
        // The proposal is cleared before the insert awaits, so a second click can't insert the
        // same text twice.
        var text = _proposedText;
        var placement = _proposedPlacement;
        _proposedText = null;
        _proposedPlacement = null;
        _showProposal = false;
        if (string.IsNullOrWhiteSpace(text)) return;

        var html = ToHtmlParagraphs(text);

        // Default to the writer's caret, and fall back to an append only when the
        // editor refused the insert or the explicit ask was to place it at the end.
        var wantsEnd = string.Equals(placement, "end", StringComparison.OrdinalIgnoreCase);
        // Placement other than "end", including none, means insert at the caret.
        if (!wantsEnd && _editor is not null)
        {
            var inserted = await _editor.InsertHtmlAsync(html);
            if (inserted) return;
            Logger.LogInformation(
                "Write assistant insert fell back to append draftId={DraftId} chapterId={ChapterId} insertedChars={InsertedChars} — the editor bridge refused a caret insert.",
                _draft?.Id, _selectedChapterId, html.Length);
        }
        // Appending goes through HandleChapterContentChanged so the fallback is saved like a typed
        // edit.
        HandleChapterContentChanged(_chapterContent + html);
    }

    private void DismissProposal()
    {
        // _proposedPlacement is left as is; InsertProposal only reads it together with a new
        // proposal.
        _proposedText = null;
        _showProposal = false;
    }

    /// <summary>
    /// The model gets prose, and prose gets saved as an HTML-string body — so
    /// blank-line paragraph breaks become real <c>&lt;p&gt;</c> blocks (single
    /// newlines become <c>&lt;br&gt;</c>), everything else HTML-encoded.
    /// </summary>
    private static string ToHtmlParagraphs(string text)
    {
        var normalised = text.Replace("\r\n", "\n", StringComparison.Ordinal)
                             .Replace("\r", "\n", StringComparison.Ordinal);
        // Example: "a\n\nb\nc" becomes "<p>a</p><p>b<br>c</p>"; three or more newlines can leave a
        // blank piece, which the trim check below skips.
        var paragraphs = normalised.Split("\n\n", StringSplitOptions.RemoveEmptyEntries);
        var sb = new StringBuilder();
        foreach (var paragraph in paragraphs)
        {
            var trimmed = paragraph.Trim();
            if (trimmed.Length == 0) continue;
            // Encoding comes before the <br> swap so the model's text can never inject markup,
            // while the breaks added here stay real tags.
            var encoded = WebUtility.HtmlEncode(trimmed)
                .Replace("\n", "<br>", StringComparison.Ordinal);
            sb.Append("<p>").Append(encoded).Append("</p>");
        }
        return sb.ToString();
    }

    /// <summary>
    /// Body text for the model — tags gone, entities decoded, whitespace collapsed.
    /// It is consumed as prose, never as markup.
    /// </summary>
    private static string StripHtml(string? html)
    {
        if (string.IsNullOrEmpty(html)) return string.Empty;
        // Tags become a space rather than nothing, so words in adjacent blocks don't run together.
        var noTags = s_htmlTag.Replace(html, " ");
        var decoded = WebUtility.HtmlDecode(noTags);
        return s_whitespace.Replace(decoded, " ").Trim();
    }

    private static string? GetStringArg(JsonElement args, string name)
    {
        // A non-object args value, a missing property or a non-string value all read as null, so
        // callers only need one check.
        if (args.ValueKind != JsonValueKind.Object
            || !args.TryGetProperty(name, out var el)
            || el.ValueKind != JsonValueKind.String)
        {
            return null;
        }
        return el.GetString();
    }

    private void ScheduleMetadataSave()
    {
        // Stamp the snapshot at the actual MUTATION time, not at flush time — see
        // _metadataEditSeq's field note.
        Interlocked.Exchange(ref _metadataEditSeq, Interlocked.Increment(ref _editSeq));
        // Local backstop ahead of the paused-check — see SaveLocalAsync.
        _ = SaveLocalAsync();
        // Keep the offline copy's metadata current too — fire-and-forget, so an
        // offline-store hiccup never postpones the server save below.
        if (OfflineSupported) _ = SaveOfflineDraftAsync();
        // The local and offline copies above are written even while autosave is paused; only the
        // server round-trip waits.
        if (_autosavePaused) return;
        _saveState = SaveState.Saving;
        // Cancelling the previous source restarts the pause window, so only the last keystroke in
        // a burst triggers a server save.
        _metaDebounce?.Cancel();
        _metaDebounce = new CancellationTokenSource();
        var token = _metaDebounce.Token;
        // Fire-and-forget on the thread pool so a keystroke never blocks on a
        // round-trip. The catch(Exception) must stay broad so no failure escapes
        // to the pool unobserved.
        _ = Task.Run(async () =>
        {
            try
            {
                await Task.Delay(_autosaveDebounceMs, token);
                // Task.Delay throws on cancel, but a token cancelled right as the delay completes
                // can still get here; this check stops a superseded timer from flushing stale
                // metadata.
                if (token.IsCancellationRequested) return;   // superseded by a newer keystroke
                // The page can be disposed while the delay runs; without this check a flush would
                // run against a torn-down component.
                if (_disposed) return;                        // page left mid-wait
                // The flush is marshalled back onto the renderer's sync context because it reads
                // and writes component fields and may call StateHasChanged.
                await InvokeAsync(FlushMetadataAsync);
            }
            catch (TaskCanceledException) { }
            catch (Exception ex)
            {
                LogDebouncedFlushFault("metadata", ex);
            }
        });
    }
}
