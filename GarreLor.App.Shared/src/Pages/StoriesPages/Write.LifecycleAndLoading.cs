using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Services;
using GarreLor.App.Shared.Services.Offline;
using GarreLor.Offline.Abstractions;
using GarreLor.Shared.Configuration;
using GarreLor.Shared.Content;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Pages.StoriesPages;

/// <summary>
/// The Write Your Story page. Sections live at /write/{Id}/{section}; switching
/// sections flushes the pending chapter and metadata saves first and only
/// navigates once they are confirmed.
/// </summary>
public partial class Write : ComponentBase, IAsyncDisposable
{
    [Parameter]
    public int? Id { get; set; }

    [Parameter]
    public string? Section { get; set; }

    [Inject]
    private IFeatureFlags Flags { get; set; } = default!;

    [Inject]
    private IToastService Toast { get; set; } = default!;

    private bool IsActive(string? section)
        => string.Equals(Section ?? string.Empty, section ?? string.Empty, StringComparison.Ordinal);

    /// <summary>Switches to another section after flushing the chapter and metadata
    /// saves. The switch is blocked (and the error banner shown) when the save
    /// could not be confirmed.</summary>
    private async Task SwitchTabAsync(string? targetSection)
    {
        // Re-entry guard: a click while a switch is already flushing is ignored, and so is a click
        // on the section that is already active.
        if (_tabSwitching || IsActive(targetSection)) return;

        // Opening the preview always starts it at page 1 instead of the page last viewed.
        if (string.Equals(targetSection, "preview", StringComparison.Ordinal))
            _previewPage = 1;

        _ = AuthState.IsLoggedIn;
        var currentSection = Section;

        // With no draft loaded there is nothing to flush, so the route changes straight away.
        if (_draft is null)
        {
            var href = targetSection is null ? $"/write/{Id}" : $"/write/{Id}/{targetSection}";
            Navigation.NavigateTo(href, forceLoad: false, replace: true);
            return;
        }

        // The debounce timers are cancelled so a delayed save cannot fire in the middle of the
        // flush; the flush below writes the same pending edits itself.
        _metaDebounce?.Cancel();
        _chapterDebounce?.Cancel();
        _tabSwitching = true;
        _showTabSwitchError = false;
        // The state is set to Saving before flushing, so only a flush that actually ends in Saved
        // lets the switch through.
        _saveState = SaveState.Saving;
        StateHasChanged();

        try
        {
            // Both flushes are awaited before the state is checked, so a navigation never starts
            // while either write is still in flight.
            await FlushChapterAsync();
            await FlushMetadataAsync();

            // Only Saved navigates; Saving or Error leave the author on the current section with
            // the error banner.
            if (_saveState == SaveState.Saved)
            {
                Logger.LogInformation(
                    "Write tab switched draftId={DraftId} from={From} to={To}",
                    _draft.Id, currentSection ?? "write", targetSection ?? "write");
                // replace: true keeps section switches out of the browser history.
                var href = targetSection is null ? $"/write/{Id}" : $"/write/{Id}/{targetSection}";
                Navigation.NavigateTo(href, forceLoad: false, replace: true);
                return;
            }

            _showTabSwitchError = true;
            Logger.LogWarning(
                "Write tab switch BLOCKED draftId={DraftId} from={From} to={To} saveState={SaveState} — see preceding Flush* logs for the failing layer",
                _draft.Id, currentSection ?? "write", targetSection ?? "write", _saveState);
        }
        finally
        {
            // Runs even when a flush throws, so the tabs are never left locked.
            _tabSwitching = false;
            StateHasChanged();
        }
    }

    /// <summary>True when both the offline authoring host and the offline draft store
    /// are available on this device.</summary>
    private bool OfflineSupported => _authoring?.IsSupported == true && _offlineDrafts?.IsSupported == true;

    /// <summary>Whether the loaded draft may be snapshotted to the offline cache: only
    /// a draft that is not an already-published story.</summary>
    private bool CanCacheOffline => OfflineSupported && _draft is not null && !_loadedPublishedFromServer;

    /// <summary>True once no chapter is marked unsaved, no server write is in flight and
    /// every metadata and chapter edit has been confirmed saved.</summary>
    private bool AllEditsSavedToServer
        => _unsavedChapters.Count == 0
            && Volatile.Read(ref _serverWritesInFlight) == 0
            && Interlocked.Read(ref _metadataSavedSeq) >= Interlocked.Read(ref _metadataEditSeq)
            && Interlocked.Read(ref _chapterSavedSeq) >= Interlocked.Read(ref _chapterEditSeq);

    private IReadOnlyList<ReaderChapter> PreviewChapters =>
        _selectedChapterId is int chapterId
            ? [new ReaderChapter(chapterId, _chapterTitle, _chapterContent)]
            : [];

    /// <summary>Count of whitespace patterns the reader conversion will fix across
    /// the current preview text (see <see cref="ReaderContentConverter"/>). Memoized
    /// on the section text, so it is recomputed only when the text changes.</summary>
    private int PreviewWhitespaceFixups
    {
        get
        {
            // Ordinal comparison means any change, including whitespace or case, recomputes the
            // count; unchanged text reuses the cached value.
            if (!string.Equals(_previewFixupsSource, _chapterContent, StringComparison.Ordinal))
            {
                _previewFixupsSource = _chapterContent;
                _previewFixupsCount = ReaderContentConverter.Convert(_chapterContent).NormalizedWhitespaceCount;
            }
            return _previewFixupsCount;
        }
    }

    private void HandlePreviewPageChanged(int page)
    {
        _previewPage = page;
    }

    private void HandlePreviewThemeChanged()
    {
        _previewIsDark = _theme?.IsDarkResolved ?? false;
        // Theme events may arrive off the render thread, so the re-render is marshalled through
        // InvokeAsync.
        _ = InvokeAsync(StateHasChanged);
    }

    /// <summary>The instalment chapter to surface for hand narration: the chapter most
    /// recently released, else the selected chapter while its narration is still
    /// outstanding, else the latest released chapter with outstanding narration.</summary>
    private int? InstalmentNarrationFocusChapterId
    {
        get
        {
            if (_instalmentNarration is null) return null;
            // The chapter released most recently wins whenever it has any narration entry,
            // whatever that entry's status.
            if (_lastReleasedChapterId is { } recent
                && _instalmentNarration.For(recent) is not null)
                return recent;
            // Without narration on the instalment nothing is focused, even if a chapter is
            // selected.
            if (!_instalmentNarration.HasNarration) return null;
            if (_selectedChapterId is { } selected
                && _instalmentNarration.For(selected)?.Status
                    is ChapterNarrationStatus.NotNarrated or ChapterNarrationStatus.Failed
                    or ChapterNarrationStatus.Generating)
                return selected;
            // Among released chapters still needing narration, the one with the highest OrderIndex
            // is chosen; null when there is none.
            return _instalmentNarration.Chapters
                    .Where(c => c.IsReleased && c.Status
                        is ChapterNarrationStatus.NotNarrated or ChapterNarrationStatus.Failed
                        or ChapterNarrationStatus.Generating)
                    .OrderByDescending(c => c.OrderIndex)
                    .Select(c => (int?)c.ChapterId)
                    .FirstOrDefault();
        }
    }

    /// <summary>Re-reads the instalment's hand-narration state.</summary>
    private async Task RefreshInstalmentNarrationAsync()
    {
        // Narration status exists only for a published serial with audio generation on; anything
        // else clears it.
        if (_draft is null || !IsLiveSerial || !Flags.AudioGeneration)
        {
            _instalmentNarration = null;
            return;
        }
        _ = AuthState.IsLoggedIn;
        try { _instalmentNarration = await ApiClient.GetInstalmentNarrationAsync(_draft.Id, CancellationToken.None); }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Write: instalment narration status read failed storyId={StoryId}", _draft.Id);
            _instalmentNarration = null;
        }
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>True when this draft is a serialized story that the server reports as
    /// published.</summary>
    private bool IsLiveSerial => Flags.SerializedStories && _draft?.IsSerialized == true
        && _loadedPublishedFromServer;

    /// <summary>
    /// True when this draft is serialized, its server state is known and the server
    /// reports it as not published. Stays false while the draft was only read from
    /// the local offline cache.
    /// </summary>
    private bool IsUnpublishedSerialVersion => Flags.SerializedStories
        && _draft?.IsSerialized == true && _serverStateKnown && !_loadedPublishedFromServer;

    /// <summary>True for a saved serialized draft whose server state is not known yet,
    /// so the serial controls need a connection first.</summary>
    private bool ShowSerialNeedsConnectionNote
        => Flags.SerializedStories && _draft is { IsSerialized: true, Id: > 0 }
           && !_serverStateKnown;

    /// <summary>Reads the draft from the server and overlays its serial state on the
    /// locally loaded copy. A failed read leaves the local copy as it is.</summary>
    private async Task OverlayServerSerialStateAsync(int draftId)
    {
        if (_draft is null || draftId <= 0) return;
        _ = AuthState.IsLoggedIn;

        StoryDetailDto? remote;
        try { remote = await ApiClient.GetDraftAsync(draftId); }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            Logger.LogInformation(ex,
                "Write server-state read failed draftId={DraftId} — editing the local copy; the serial controls stay behind the needs-a-connection note.", draftId);
            return;
        }
        // A null reply leaves the local copy and keeps the server state marked unknown.
        if (remote is null) return;

        _draft = WithServerSerialState(_draft, remote);
        _loadedPublishedFromServer = remote.IsPublished;
        _serverStateKnown = true;
    }

    /// <summary>
    /// Copies the server's serial state onto the locally loaded draft: the published,
    /// latest-version and serialized flags, the next instalment date, and each known
    /// chapter's release state and publish date. A chapter the server doesn't know is
    /// treated as released only when the story is not serialized.
    /// </summary>
    internal static StoryDetailDto WithServerSerialState(StoryDetailDto local, StoryDetailDto server)
    {
        // ToDictionary throws if the server returns two chapters with the same id.
        var serverChapters = server.Chapters.ToDictionary(c => c.Id);
        var chapters = local.Chapters
            .Select(c => serverChapters.TryGetValue(c.Id, out var sc)
                ? c with { IsReleased = sc.IsReleased, PublishedAt = sc.PublishedAt }
                : c with { IsReleased = !server.IsSerialized, PublishedAt = null })
            .ToList();

        // Only serial fields are replaced; the local titles, text and metadata stay as they were
        // edited.
        return local with
        {
            IsPublished = server.IsPublished,
            IsLatestVersion = server.IsLatestVersion,
            IsSerialized = server.IsSerialized,
            NextInstallmentExpectedAt = server.NextInstallmentExpectedAt,
            Chapters = chapters,
        };
    }

    /// <summary>How many of this draft's chapters are already live.</summary>
    private int ReleasedChapterCount
        => _draft?.Chapters.Count(c => c.IsReleased) ?? 0;

    private bool CanMoveUp(ChapterDto chapter)
    {
        var i = ChapterIndex(chapter.Id);
        // A chapter cannot move above a released chapter; an unknown id gives -1 and returns
        // false.
        return i > 0 && !_draft!.Chapters[i - 1].IsReleased;
    }

    private bool CanMoveDown(ChapterDto chapter)
    {
        var i = ChapterIndex(chapter.Id);
        // The mirror rule: a chapter cannot move below a released chapter, and the last one cannot
        // move down.
        return i >= 0 && i < _draft!.Chapters.Count - 1 && !_draft.Chapters[i + 1].IsReleased;
    }

    private int ChapterIndex(int chapterId)
    {
        if (_draft is null) return -1;
        for (int i = 0; i < _draft.Chapters.Count; i++)
            if (_draft.Chapters[i].Id == chapterId) return i;
        return -1;
    }

    private string SerialConfirmTitle => _serialConfirm switch
    {
        SerialConfirmKind.Release => L["Write_ReleaseConfirmTitle"],
        SerialConfirmKind.TurnOff => L["Write_TurnOffConfirmTitle"],
        _ => string.Empty,
    };

    private string SerialConfirmMessage => _serialConfirm switch
    {
        SerialConfirmKind.Release => L["Write_ReleaseConfirmBody"],
        SerialConfirmKind.TurnOff => L["Write_TurnOffConfirmBody"],
        _ => string.Empty,
    };

    private string SerialConfirmAction => _serialConfirm switch
    {
        SerialConfirmKind.Release => L["Write_ReleaseConfirmAction"],
        SerialConfirmKind.TurnOff => L["Write_TurnOffConfirmAction"],
        _ => string.Empty,
    };

    private string SaveStateLabel => _saveState switch
    {
        SaveState.Saving => L["Write_Saving"],
        SaveState.Saved => L["Write_Saved"],
        SaveState.Error => L["Write_SaveFailed"],
        _ => string.Empty,
    };

    protected override async Task OnInitializedAsync()
    {
        // Subscribes before the login check so a later sign-in still reaches this page.
        AuthState.OnAuthChanged += HandleAuthChanged;

        if (!AuthState.IsLoggedIn)
        {
            return;
        }

        // Each service is optional; GetService returns null when it is not registered, and later
        // code checks for that.
        _authoring = Services.GetService<IOfflineAuthoring>();
        _offlineDrafts = Services.GetService<IOfflineDraftStore>();
        _openDrafts = Services.GetService<OpenDraftRegistry>();
        _culture = Services.GetService<ICultureService>();
        _theme = Services.GetService<IThemeService>();
        if (_theme is not null)
        {
            _previewIsDark = _theme.IsDarkResolved;
            _theme.OnThemeChanged += HandlePreviewThemeChanged;
        }

        if (_authoring is not null)
            await _authoring.RefreshAsync();
        _categories = await ApiClient.GetCategoriesAsync();
    }

    protected override void OnAfterRender(bool firstRender)
    {
        if (firstRender)
        {
            RegisterAssistantTools();
            // Runs after the first render so the redirect happens once the page is interactive.
            if (AuthState.IsLoggedIn && Id is null)
            {
                // No draft context (deep-link /write without an id) — bounce to the
                // drafts list.
                Navigation.NavigateTo("/my-stories/drafts", forceLoad: false, replace: true);
            }
        }
    }

    protected override async Task OnParametersSetAsync()
    {
        if (!AuthState.IsLoggedIn) return;

        // Load only when the route's draft id differs from the loaded draft.
        if (Id is not null && Id != _draft?.Id)
        {
            await LoadDraftAsync(Id.Value, checkForRestore: true);
        }
    }

    /// <param name="checkForRestore">Only a genuine draft switch applies the
    /// new-draft defaults and asks for the local-autosave restore prompt.</param>
    private async Task LoadDraftAsync(int draftId, bool checkForRestore = false, bool claimOpen = true)
    {
        _ = AuthState.IsLoggedIn;

        _loadedPublishedFromServer = false;
        _loadedFromServer = false;
        _serverStateKnown = false;
        _redirectedToExistingDraft = false;
        _draftLoadFailed = false;
        // Counts consecutive load attempts at the same draft for the load-failed log.
        _draftLoadAttempts = _lastLoadAttemptId == draftId ? _draftLoadAttempts + 1 : 1;
        _lastLoadAttemptId = draftId;
        _serialConfirm = SerialConfirmKind.None;
        _serialConfirmChapterId = null;
        _reorderFailed = false;
        // A new draft starts a clean save timeline and a clean unsaved-chapter set.
        Interlocked.Exchange(ref _metadataSavedSeq, Interlocked.Read(ref _metadataEditSeq));
        Interlocked.Exchange(ref _chapterSavedSeq, Interlocked.Read(ref _chapterEditSeq));
        _unsavedChapters.Clear();

        // Offline-capable host: a local-only draft or an offline device reads the
        // local copy; a local copy with pending or failed sync work is kept and only
        // its serial state is refreshed from the server. Everything else is read
        // from the server.
        if (OfflineSupported && (draftId < 0 || !_authoring!.IsOnline))
        {
            _draft = await _offlineDrafts!.GetLocalDraftAsync(draftId);
        }
        else
        {
            // Synced or unknown sync state falls through to a plain server read.
            var syncState = OfflineSupported && draftId > 0
                ? await _offlineDrafts!.GetSyncStateAsync(draftId)
                : (DraftSyncState?)null;
            if (syncState is DraftSyncState.DirtyLocal or DraftSyncState.Conflicted)
            {
                _draft = await _offlineDrafts!.GetLocalDraftAsync(draftId);
                if (_draft is not null)
                    await OverlayServerSerialStateAsync(draftId);
            }
            else
            {
                // A negative id with no offline store cannot be read anywhere, so the draft is
                // null and the load-failed state follows.
                _draft = draftId < 0 ? null : await ApiClient.GetDraftAsync(draftId);
                _loadedFromServer = true;
                _serverStateKnown = _draft is not null;
                _loadedPublishedFromServer = _draft?.IsPublished ?? false;

                if (CanCacheOffline)
                {
                    // Captured in a local so the queued write stores this exact draft even if
                    // _draft changes before it runs.
                    var seed = _draft!;
                    await EnqueueOfflineWriteAsync(store => store.SaveLocalDraftAsync(seed, DraftSyncState.Synced));
                }
            }
        }

        // The previous claim is released first; only a draft loaded from the server with a real id
        // is claimed. A reload with claimOpen false keeps the claim it already holds.
        if (claimOpen)
        {
            _openDraftClaim?.Dispose();
            _openDraftClaim = _loadedFromServer && _draft is { Id: > 0 }
                ? _openDrafts?.Claim(_draft.Id)
                : null;
        }

        // A saved draft shown from the local copy while online asks for a sync pass.
        if (!_loadedFromServer && _draft?.Id > 0 && OfflineSupported && _authoring!.IsOnline)
            Services.GetService<DraftSyncReconnectTrigger>()?.RequestSync();
        // A missing draft stops the load here, before any field is populated from it.
        if (_draft is null)
        {
            _draftLoadFailed = true;
            Logger.LogInformation(
                "Write draft load returned NOTHING draftId={DraftId} offlineSupported={OfflineSupported} fromServer={FromServer} online={Online} attempt={Attempt} — the editor renders its load-failed state. See the preceding GarreLorApiClient log for the HTTP status.",
                draftId, OfflineSupported, _loadedFromServer, OfflineSupported ? _authoring!.IsOnline : (bool?)null, _draftLoadAttempts);
            return;
        }
        _draftLoadFailed = false;

        _title = _draft.Title;
        _categoryId = _draft.CategoryId;
        _categoryPath = DeriveCategoryPath(_categoryId);
        // Drafts with no language fall back to "en".
        _language = string.IsNullOrWhiteSpace(_draft.Language) ? "en" : _draft.Language;
        _isAi = _draft.IsAiGenerated;
        _tags = _draft.Tags.Select(t => t.Name).ToList();
        _characters = _draft.MainCharacters
            .Select(mc => new CharacterEntry { Name = mc.Name, Description = mc.Description, EstimatedAge = mc.EstimatedAge }).ToList();
        _locations = _draft.Locations
            .Select(l => new LocationEntry { Name = l.Name, Description = l.Description }).ToList();
        _copyright = _draft.Copyright;
        _description = _draft.Description;
        _serialNextDate = _draft.NextInstallmentExpectedAt;

        // The first chapter is opened; a draft with no chapters gives no selection and empty title
        // and content.
        _selectedChapterId = _draft.Chapters.FirstOrDefault()?.Id;
        var firstChapter = _draft.Chapters.FirstOrDefault();
        _chapterTitle = firstChapter?.Title ?? string.Empty;
        _chapterContent = firstChapter?.Content ?? string.Empty;

        // Only a blank draft (no category, chapters or title) on a real draft switch gets
        // defaults.
        if (checkForRestore && _draft.CategoryId == 0 && _draft.Chapters.Count == 0 && string.IsNullOrWhiteSpace(_draft.Title))
        {
            await ApplyNewDraftDefaultsAsync();
        }

        if (checkForRestore)
        {
            await CheckForLocalRestoreAsync(draftId);
        }

        await RefreshInstalmentNarrationAsync();
    }

    /// <summary>
    /// Defaults a brand-new draft (no title, category or chapters yet) to the
    /// culture's language and the author's favourite category, and persists them
    /// through the debounced metadata save.
    /// </summary>
    private async Task ApplyNewDraftDefaultsAsync()
    {
        var cultureLanguage = _culture?.CurrentCulture;
        if (!string.IsNullOrWhiteSpace(cultureLanguage))
            _language = cultureLanguage.StartsWith("de", StringComparison.OrdinalIgnoreCase) ? "de" : "en";

        var favourite = await ResolveNewDraftCategoryIdAsync();
        // A favourite of zero or less keeps the draft's current category.
        if (favourite > 0)
        {
            _categoryId = favourite;
            _categoryPath = DeriveCategoryPath(favourite);
        }

        Logger.LogInformation(
            "Write: seeded new-draft defaults draftId={DraftId} language={Language} categoryId={CategoryId}.",
            _draft?.Id, _language, _categoryId);

        // Defaults go through the debounced save like any edit, so they count as unsaved until
        // confirmed.
        ScheduleMetadataSave();
    }

    /// <summary>Offers the restore banner when the browser's autosaved copy of this
    /// draft differs from the snapshot of what was just loaded. A torn-down circuit
    /// or interop failure offers nothing.</summary>
    private async Task CheckForLocalRestoreAsync(int draftId)
    {
        try
        {
            var localSnapshot = await JS.InvokeAsync<string>("garreLorDraftAutosave.load", draftId);
            // No stored copy means no banner, and any earlier snapshot is dropped.
            if (string.IsNullOrWhiteSpace(localSnapshot))
            {
                _showRestoreBanner = false;
                _localSnapshotJson = null;
                return;
            }

            // The comparison is an exact string match, so any difference in the serialized form
            // offers the restore.
            var serverSnapshot = SerializeSnapshot();
            if (!string.Equals(localSnapshot, serverSnapshot, StringComparison.Ordinal))
            {
                _localSnapshotJson = localSnapshot;
                _showRestoreBanner = true;
                Logger.LogInformation(
                    "Write local restore OFFERED draftId={DraftId} localSnapshotChars={LocalChars} serverSnapshotChars={ServerChars} — the browser copy differs from what the server returned.",
                    draftId, localSnapshot.Length, serverSnapshot.Length);
                return;
            }

            _showRestoreBanner = false;
            _localSnapshotJson = null;
        }
        catch (JSDisconnectedException)
        {
            // Each teardown case clears the banner so a stale offer is never shown.
            _showRestoreBanner = false;
            _localSnapshotJson = null;
            Logger.LogInformation(
                "Write local-restore check skipped draftId={DraftId} — Blazor circuit disconnected before the localStorage interop completed. No restore offered (benign teardown).",
                draftId);
        }
        catch (OperationCanceledException)
        {
            _showRestoreBanner = false;
            _localSnapshotJson = null;
            Logger.LogInformation(
                "Write local-restore check cancelled draftId={DraftId} — circuit/interop torn down mid-call. No restore offered (benign teardown).",
                draftId);
        }
        catch (ObjectDisposedException)
        {
            _showRestoreBanner = false;
            _localSnapshotJson = null;
            Logger.LogInformation(
                "Write local-restore check skipped draftId={DraftId} — JS runtime disposed with the circuit. No restore offered (benign teardown).",
                draftId);
        }
        catch (JSException)
        {
            _showRestoreBanner = false;
            _localSnapshotJson = null;
        }
        catch (InvalidOperationException)
        {
            _showRestoreBanner = false;
            _localSnapshotJson = null;
        }
    }
}
