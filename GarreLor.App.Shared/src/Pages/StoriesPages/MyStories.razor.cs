/*
 * Backs the page that lists the signed-in author's published stories and drafts; the
 * /my-stories/drafts route shows the same page in drafts-only mode. On initialization it
 * subscribes to auth, navigation and sync-status events and resolves the optional offline
 * services. It then loads the lists from the API client, appending local-only drafts that have
 * negative ids, reads unapplied offline edits, and starts a background loop that polls
 * audio-generation progress. User actions such as creating drafts, converting, restoring, deleting
 * and toggling narration call the API while per-story busy state is kept in fields, then either
 * reload the lists or patch them in place before re-rendering. Dispose undoes the subscriptions,
 * cancels the poll loop and disposes every pending delete timer.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.App.Shared.Services.Ga4;
using GarreLor.App.Shared.Services.Offline;
using GarreLor.Offline.Abstractions;
using GarreLor.Shared.DTOs;
using GarreLor.Domain.Entities;
using GarreLor.Shared.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace GarreLor.App.Shared.Pages.StoriesPages;

[Route("/my-stories")]
[Route("/my-stories/drafts")]
public partial class MyStories : ComponentBase, IDisposable
{
    [Inject] private Microsoft.Extensions.Localization.IStringLocalizer<ComponentsResource> LComponents { get; set; } = default!;
    /// <summary>
    /// Used only when a draft is created on the server; local offline drafts are not tracked.
    /// </summary>
    [Inject] private IGa4EventTracker Ga4 { get; set; } = default!;

    // GA4 source reported when a draft is created from this page.
    private const string Ga4SourceMyStories = "my-stories";

    /// <summary>
    /// Always replaced with a new list, never mutated in place. The audio poll loop reads it on
    /// every pass, and the narration toggle swaps in an edited copy.
    /// </summary>
    private IReadOnlyList<StoryDto> _publishedStories = Array.Empty<StoryDto>();
    /// <summary>
    /// Server drafts, plus local-only drafts with negative ids when offline storage is supported.
    /// </summary>
    private IReadOnlyList<DraftSummaryDto> _draftStories = Array.Empty<DraftSummaryDto>();
    /// <summary>
    /// Starts true so the first render shows the loading state. LoadStoriesAsync clears it in its
    /// finally block, or right away when the user is signed out.
    /// </summary>
    private bool _isLoading = true;

    // Legacy entry: /my-stories?tab=drafts → /my-stories/drafts while preserving ?new=1.
    [SupplyParameterFromQuery(Name = "tab")]
    public string? QueryTab { get; set; }

    // Optional query intent: /my-stories/drafts?new=1 auto-creates a draft on first load.
    [SupplyParameterFromQuery(Name = "new")]
    public string? QueryNewDraft { get; set; }

    /// <summary>
    /// Set before the draft is created, so a ?new=1 URL creates at most one draft per component
    /// instance.
    /// </summary>
    private bool _newDraftIntentHandled;
    /// <summary>
    /// Guards CreateDraftAndOpenEditorAsync against overlapping calls. It is cleared in that
    /// method's finally block.
    /// </summary>
    private bool _creatingDraft;
    /// <summary>
    /// Holds the localized error from the last failed draft or next-version attempt. Only
    /// CreateDraftAndOpenEditorAsync clears it before a new attempt.
    /// </summary>
    private string? _createError;

    /// <summary>/my-stories/drafts renders the same My Stories skin in drafts-only mode.</summary>
    private bool IsDraftsRoute =>
        string.Equals(CurrentPath(), "/my-stories/drafts", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Evaluated on each access from the current URI, so the heading follows route switches without
    /// any stored state.
    /// </summary>
    private string PageHeading => IsDraftsRoute
        ? L["MyStoriesDrafts_Title"]
        : L["MyStories_Title"];

    /// <summary>
    /// Example: a relative path of "my-stories/drafts/?new=1" is cut at '?' or '#' to
    /// "my-stories/drafts/", the trailing slash is trimmed, and the result is "/my-stories/drafts".
    /// The app's base URI itself yields "/".
    /// </summary>
    private string CurrentPath() =>
        "/" + Navigation.ToBaseRelativePath(Navigation.Uri).Split(['?', '#'])[0].TrimEnd('/');

    /// <summary>
    /// Stays null when no implementation is registered. Assigned once in OnInitializedAsync.
    /// </summary>
    private IOfflineAuthoring? _authoring;
    /// <summary>
    /// Null when not registered. Every use behind a null-forgiving operator depends on
    /// OfflineSupported having been checked first.
    /// </summary>
    private IOfflineDraftStore? _offlineDrafts;
    /// <summary>
    /// Optional. When present, its Changed event is subscribed in OnInitializedAsync and
    /// unsubscribed in Dispose.
    /// </summary>
    private IDraftSyncStatus? _syncStatus;
    /// <summary>
    /// Replaced only by LoadUnappliedEditsAsync. It is empty when offline storage is unsupported or
    /// the read fails.
    /// </summary>
    private IReadOnlyList<UnappliedChapterEditRecord> _unappliedEdits =
        Array.Empty<UnappliedChapterEditRecord>();

    /// <summary>
    /// Keyed by draft id and refreshed on every LoadStoriesAsync pass while offline storage is
    /// supported. Before the first load it is empty, so no positive-id draft gets a badge.
    /// </summary>
    private IReadOnlyDictionary<int, DraftSyncState> _draftSyncStates =
        new Dictionary<int, DraftSyncState>();

    /// <summary>Resolved from the provider rather than injected, since the offline
    ///  services may not be registered.</summary>
    private bool OfflineSupported =>
        _authoring is { IsSupported: true } && _offlineDrafts is { IsSupported: true };

    /// <summary>Dismissible banner when the last sync pass failed — kept in
    ///  <see cref="IDraftSyncStatus"/> so it survives navigation.</summary>
    private bool ShowSyncFailedNotice => OfflineSupported && _syncStatus?.FailedCount > 0;

    /// <summary>Sync badge text for a draft row, or null when none applies.</summary>
    private string? GetDraftBadge(int id)
    {
        // When offline storage is unsupported, no draft gets a badge, not even a negative-id one.
        if (!OfflineSupported)
            return null;
        // A negative id marks a draft that exists only on the device, so it always reads as not
        // synced, whatever the state map holds.
        if (id < 0)
            return L["MyStories_NotSyncedBadge"].Value;
        // Ids of zero or more are looked up in the map filled by LoadStoriesAsync.
        if (!_draftSyncStates.TryGetValue(id, out var state))
            return null;
        // Only DirtyLocal and Conflicted get a badge; any other state, or a draft with no entry, shows
        // none.
        return state switch
        {
            DraftSyncState.DirtyLocal => L["MyStories_NotSyncedBadge"].Value,
            DraftSyncState.Conflicted => L["MyStories_ConflictBadge"].Value,
            _ => null,
        };
    }

    // Re-route the bare /my-stories?tab=drafts entry to the drafts route before the
    // first render.
    private void TryRedirectLegacyDraftsTab()
    {
        // Does nothing when already on the drafts route or when tab is not "drafts" (compared
        // case-insensitively). For example, /my-stories?tab=Drafts&new=1 is redirected to
        // /my-stories/drafts?new=1.
        if (IsDraftsRoute ||
            !string.Equals(QueryTab, "drafts", StringComparison.OrdinalIgnoreCase))
            return;
        // Only the exact value "1" carries the create intent across the redirect; values such as
        // "true" are dropped.
        var target = string.Equals(QueryNewDraft, "1", StringComparison.Ordinal)
            ? "/my-stories/drafts?new=1"
            : "/my-stories/drafts";
        // replace: true swaps the history entry, so Back does not return to the legacy URL.
        // forceLoad: false keeps the redirect in-app.
        Navigation.NavigateTo(target, forceLoad: false, replace: true);
    }

    /// <summary>
    /// Checked on initialization and again on every parameter set, so a later change of query
    /// values on the same instance is also redirected.
    /// </summary>
    protected override void OnInitialized() => TryRedirectLegacyDraftsTab();
    protected override void OnParametersSet() => TryRedirectLegacyDraftsTab();

    // Audio-dialog options, captured once in OnInitializedAsync from the feature
    // flags and the user's plan.
    private bool _myVoiceAvailable;
    /// <summary>
    /// Depends on the two flags only, not on the user's plan.
    /// </summary>
    private bool _marketplaceAvailable;

    /// <summary>
    /// Order matters: the lists must be loaded before polling starts, because the poll loop picks
    /// stories from _publishedStories.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // Each subscription made here is removed in Dispose. Without that, the handlers would keep
        // a disposed component alive and re-render it.
        AuthState.OnAuthChanged += HandleAuthChanged;
        // /my-stories and /my-stories/drafts share this instance, so a switch between them re-renders.
        Navigation.LocationChanged += HandleLocationChanged;
        // Requires both voice-cloning flags and a premium user. A missing user counts as not
        // premium. The value is not recomputed when auth changes.
        _myVoiceAvailable = Flags.VoiceCloningEnabled
            && Flags.VoiceCloningIvcEnabled
            && (AuthState.CurrentUser?.IsPremium ?? false);
        _marketplaceAvailable = Flags.VoiceSharingEnabled && Flags.CreditsEnabled;
        // Offline services are optional; the page works without them when offline
        // storage is unsupported.
        _authoring = Services.GetService<IOfflineAuthoring>();
        // GetService returns null for an unregistered service instead of throwing, which is how
        // the offline features stay optional.
        _offlineDrafts = Services.GetService<IOfflineDraftStore>();
        _syncStatus = Services.GetService<IDraftSyncStatus>();
        // Subscribes only when the service exists; Dispose checks the same condition before
        // unsubscribing.
        if (_syncStatus != null) _syncStatus.Changed += HandleSyncStatusChanged;
        // Awaited before the lists load, and only when signed in and the authoring service is
        // registered.
        if (AuthState.IsLoggedIn && _authoring != null) await _authoring.RefreshAsync();
        await LoadStoriesAsync();
        await LoadUnappliedEditsAsync();
        StartAudioPolling();
    }

    /// <summary>
    /// After the first render, this can trigger a second load and handle the ?new=1 create intent.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Reloads once when the first render finds a signed-in user, no published stories and
        // loading already finished. An author who really has no published stories causes one extra
        // fetch.
        if (firstRender
            && AuthState.IsLoggedIn
            && _publishedStories.Count == 0
            && !_isLoading)
        {
            await LoadStoriesAsync(showSkeleton: true);
            StateHasChanged();
        }

        // The flag is set before the await, so a later render entering this method cannot start a
        // second creation.
        if (firstRender
            && !_newDraftIntentHandled
            && AuthState.IsLoggedIn
            && string.Equals(QueryNewDraft, "1", StringComparison.Ordinal))
        {
            _newDraftIntentHandled = true;
            // Reports the "start-writing" source instead of the page's own constant used by the
            // new-story tile.
            await CreateDraftAndOpenEditorAsync("start-writing");
        }
    }

    /// <summary>
    /// Every call in this file passes showSkeleton: true, and the default is also true, so every
    /// load shows the loading state.
    /// </summary>
    private async Task LoadStoriesAsync(bool showSkeleton = true)
    {
        // When signed out, only the loading flag is cleared. The existing lists are left as they
        // are; HandleAuthChanged is what empties them.
        if (!AuthState.IsLoggedIn)
        {
            _isLoading = false;
            return;
        }

        // Renders immediately so the loading state is visible before the network calls.
        if (showSkeleton)
        {
            _isLoading = true;
            StateHasChanged();
        }

        // There is no catch block: API exceptions propagate to the caller, but the finally still
        // clears the loading flag.
        try
        {
            _ = AuthState.IsLoggedIn;
            // Published stories and drafts are fetched one after the other. A failure in the first
            // call means the drafts list is not refreshed.
            _publishedStories = await ApiClient.GetMyStoriesAsync();
            _ = AuthState.IsLoggedIn;
            _draftStories = await ApiClient.GetMyDraftsAsync();
            if (OfflineSupported)
            {
                // Offline-created drafts (no server counterpart yet) are fetched
                // from the local store and shown in the same list with an explicit
                // "not synced" badge.
                _draftSyncStates = await _offlineDrafts!.ListLocalSyncStatesAsync();
                // Only summaries from the local store are merged; local sync states were already
                // read into _draftSyncStates above.
                var offlineDrafts = await _offlineDrafts!.ListLocalDraftSummariesAsync();
                // Example: server drafts 5 and 7 with local drafts -1 and 7 give the list 5, 7,
                // -1. Local entries with ids of zero or more are never appended, so the server
                // copy stands for them.
                var onlineIds = _draftStories.Select(d => d.Id).ToHashSet();
                var merged = _draftStories.ToList();
                foreach (var local in offlineDrafts)
                {
                    if (local.Id < 0 && !onlineIds.Contains(local.Id))
                        merged.Add(local);
                }
                // Replaces the server list with the merged copy, with local-only drafts at the
                // end.
                _draftStories = merged;
            }
        }
        finally
        {
            _isLoading = false;
        }
    }

    /// <summary>
    /// Holds the story whose next-version request is in flight, or null. Only one such request runs
    /// at a time.
    /// </summary>
    private int? _creatingNextVersionForStoryId;

    /// <summary>Start adding the next version to a published story — opens Write on a
    /// brand-new draft created from the published source.</summary>
    private async Task StartEditNextVersionAsync(int sourceStoryId, string storyTitle)
    {
        if (_creatingNextVersionForStoryId is not null)
            return; // re-entrancy guard — disabled button can still race a click.

        // Captured before the await so the log level on a null result reflects the session as it
        // was when the request started.
        var wasLoggedInAtStart = AuthState.IsLoggedIn;
        _creatingNextVersionForStoryId = sourceStoryId;
        // Renders the busy state before the network call. InvokeAsync keeps the render on the
        // renderer's context.
        await InvokeAsync(StateHasChanged);
        try
        {
            Logger.LogInformation(
                "MyStories: requesting next-version draft sourceStoryId={SourceStoryId} title={Title} signedIn={SignedIn}",
                sourceStoryId, storyTitle, wasLoggedInAtStart);

            // A null result means no draft was created; the branches below only pick the log
            // level, and the user sees the same message either way.
            var newDraftId = await ApiClient.CreateNextDraftVersionAsync(sourceStoryId);
            if (newDraftId is int id)
            {
                Logger.LogInformation(
                    "MyStories: next-version draft created sourceStoryId={SourceStoryId} draftId={DraftId}",
                    sourceStoryId, id);
                // After navigating, the finally block still runs and clears the busy id.
                Navigation.NavigateTo($"/write/{id}");
            }
            else if (wasLoggedInAtStart)
            {
                Logger.LogError(
                    "MyStories: next-version draft creation returned null for signed-in user sourceStoryId={SourceStoryId} — see preceding GarreLorApiClient log for HTTP status and disambiguation hint. UI shows generic 'try again' toast.",
                    sourceStoryId);
                _createError = L["MyStories_EditNextVersionFailed"];
            }
            else
            {
                Logger.LogWarning(
                    "MyStories: next-version draft creation returned null for anonymous user sourceStoryId={SourceStoryId} — expected.",
                    sourceStoryId);
                _createError = L["MyStories_EditNextVersionFailed"];
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex,
                "MyStories: next-version draft threw sourceStoryId={SourceStoryId}",
                sourceStoryId);
            _createError = L["MyStories_EditNextVersionFailed"];
        }
        finally
        {
            // Cleared on every path, including exceptions, so the button is re-enabled.
            _creatingNextVersionForStoryId = null;
            await InvokeAsync(StateHasChanged);
        }
    }

    // "+ New Story" tile / "Start Writing" empty-state — same create → navigate.
    private Task StartNewDraftAsync() => CreateDraftAndOpenEditorAsync(Ga4SourceMyStories);

    /// <summary>
    /// Tries a server draft first. When that returns null and offline storage is supported, it
    /// creates a local draft instead. Either kind of draft opens in /write/{id}.
    /// </summary>
    private async Task CreateDraftAndOpenEditorAsync(string ga4Source)
    {
        // Silently ignores a second call while one is running, such as a double tap or the ?new=1
        // intent racing a click.
        if (_creatingDraft)
            return;

        var wasLoggedInAtStart = AuthState.IsLoggedIn;
        Logger.LogInformation(
            "StartNewDraft source={Ga4Source} signedIn={SignedIn} userSub={Sub}",
            ga4Source, wasLoggedInAtStart, AuthState.CurrentUser?.Sub);
        _creatingDraft = true;
        // Clears the previous failure message so it is not shown during the new attempt.
        _createError = null;
        await InvokeAsync(StateHasChanged);

        try
        {
            var newDraftId = await ApiClient.CreateDraftAsync();
            // The offline fallback applies only to a null result. An exception from
            // CreateDraftAsync goes to the catch block and shows the failure message instead.
            if (newDraftId is null && OfflineSupported)
            {
                // Offline: create the draft on-device. Same /write/{id} route —
                // the negative id makes it local-first.
                var localId = await _offlineDrafts!.CreateLocalDraftAsync();
                Logger.LogInformation(
                    "StartNewDraft offline — navigating to /write/{LocalId}", localId);
                Navigation.NavigateTo($"/write/{localId}");
                // Returning from inside try still runs the finally block, but skips the render
                // after it, because the page is navigating away.
                return;
            }
            else if (newDraftId is int newId)
            {
                Logger.LogInformation(
                    "StartNewDraft success — navigating to /write/{NewDraftId}", newId);
                // Tracking is awaited before navigating; if it throws, the catch block shows the
                // failure message even though the draft exists.
                await Ga4.TrackDraftCreatedAsync(ga4Source);
                Navigation.NavigateTo($"/write/{newId}");
                return;
            }
            else if (wasLoggedInAtStart)
            {
                // Failure on an authenticated session — see preceding
                // GarreLorApiClient log for HTTP status + cause.
                Logger.LogError(
                    "StartNewDraft returned null for signed-in user — see preceding GarreLorApiClient log for HTTP status. UI shows generic 'try again' toast.");
                _createError = L["MyStories_StartWritingFailed"];
            }
            else
            {
                // The anonymous path sets the same message but logs nothing.
                _createError = L["MyStories_StartWritingFailed"];
            }
        }
        catch (Exception ex)
        {
            // Also catches failures from the local store, the tracker and navigation.
            _createError = L["MyStories_StartWritingFailed"];
            Logger.LogError(ex, "StartNewDraft threw unexpectedly signedIn={SignedIn}", wasLoggedInAtStart);
        }
        finally
        {
            _creatingDraft = false;
        }

        // Reached only on the failure paths, so the error message and the re-enabled button
        // appear.
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Local (negative) and server draft ids use the same editor route.
    /// </summary>
    private void OpenDraft(int id)
    {
        Navigation.NavigateTo($"/write/{id}");
    }

    /// <summary>Story whose convert-to-serial request is in flight; drives the
    /// convert button's busy state.</summary>
    private int? _convertingSerialForStoryId;

    private async Task ConvertToSerialAsync(int storyId)
    {
        // A single shared busy id means only one conversion can run at a time across all stories.
        if (_convertingSerialForStoryId is not null) return;
        _ = AuthState.IsLoggedIn;

        _convertingSerialForStoryId = storyId;
        // Called directly, without InvokeAsync, because this runs from a UI event on the
        // renderer's context.
        StateHasChanged();

        try
        {
            var converted = await ApiClient.ConvertStoryToSerialAsync(storyId);
            if (converted)
            {
                // The id includes the current ticks, so repeated conversions of the same story
                // produce separate toasts.
                Toast.Show(new ToastNotification(
                    Id: $"story-serial-converted-{storyId}-{DateTime.UtcNow.Ticks}",
                    Title: L["MyStories_ConvertSerialToastTitle"],
                    Body: L["MyStories_ConvertSerialToastBody"],
                    ActionUrl: null,
                    Type: "system"));
                // Reloads the list so the row reflects its converted state.
                await LoadStoriesAsync(showSkeleton: true);
            }
            else
            {
                // A false result and a thrown exception show the same failure title; only the
                // exception is logged.
                Toast.Show(new ToastNotification(
                    Id: $"story-serial-convert-failed-{storyId}-{DateTime.UtcNow.Ticks}",
                    Title: L["MyStories_ConvertSerialFailed"],
                    Body: string.Empty,
                    ActionUrl: null,
                    Type: "error"));
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "MyStories: convert-to-serial threw storyId={StoryId}", storyId);
            Toast.Show(new ToastNotification(
                Id: $"story-serial-convert-err-{storyId}-{DateTime.UtcNow.Ticks}",
                Title: L["MyStories_ConvertSerialFailed"],
                Body: string.Empty,
                ActionUrl: null,
                Type: "error"));
        }
        finally
        {
            // Clears the busy id on every outcome and re-renders to re-enable the button.
            _convertingSerialForStoryId = null;
            StateHasChanged();
        }
    }

    private void OpenLiveSerial(int storyId)
    {
        _ = AuthState.IsLoggedIn;
        // Opens the editor with the story id itself, not a draft id.
        Navigation.NavigateTo($"/write/{storyId}");
    }

    private void ViewStory(string? slug, int id)
    {
        // A non-blank slug is preferred. Example: slug "  " with id 42 gives /stories/42.
        Navigation.NavigateTo(string.IsNullOrWhiteSpace(slug) ? $"/stories/{id}" : $"/stories/{slug}");
    }

    /// <summary>
    /// The event can fire outside the renderer's context, so the render is marshalled through
    /// InvokeAsync.
    /// </summary>
    private void HandleLocationChanged(object? sender, Microsoft.AspNetCore.Components.Routing.LocationChangedEventArgs e) =>
        InvokeAsync(StateHasChanged);

    /// <summary>
    /// async void because the auth event expects a void handler.
    /// </summary>
    private async void HandleAuthChanged()
    {
        // On sign-in the lists are reloaded with the loading state. On sign-out both lists are
        // emptied so no previous account's stories stay visible.
        if (AuthState.IsLoggedIn)
            await InvokeAsync(() => LoadStoriesAsync(showSkeleton: true));
        else
        {
            _publishedStories = Array.Empty<StoryDto>();
            _draftStories = Array.Empty<DraftSummaryDto>();
        }
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>Sync/unapplied state changed (e.g. the background worker applied a
    ///  deferred edit) — refresh the unapplied notice without a full reload.</summary>
    private void HandleSyncStatusChanged()
    {
        // The result is discarded so the event handler returns immediately. InvokeAsync runs the
        // reload and render on the renderer's context.
        _ = InvokeAsync(async () =>
        {
            await LoadUnappliedEditsAsync();
            StateHasChanged();
        });
    }

    /// <summary>Fresh local unapplied markers. A failed read only drops the
    ///  notice — never drafting.</summary>
    private async Task LoadUnappliedEditsAsync()
    {
        // When offline storage is unsupported, the notice is always empty and the store is never
        // touched.
        if (!OfflineSupported)
        {
            _unappliedEdits = Array.Empty<UnappliedChapterEditRecord>();
            return;
        }
        try
        {
            // A null result from the store is treated as no edits.
            _unappliedEdits = await _offlineDrafts!.ListUnappliedChapterEditsAsync()
                              ?? Array.Empty<UnappliedChapterEditRecord>();
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "MyStories could not read the unapplied offline chapter edits.");
            _unappliedEdits = Array.Empty<UnappliedChapterEditRecord>();
        }
    }

    /// <summary>The reason-specific sentence the author sees for one
    ///  unapplied edit.</summary>
    private string UnappliedMessage(UnappliedChapterEditRecord edit)
    {
        // A "keep the old kept story" marker: the proposal was about keeping the
        // published version's details, not changing a chapter.
        if (edit.Reason == UnappliedChapterEditReason.OtherStoryDetails)
        {
            // If the marker does not parse, control falls through to the switch below. There,
            // OtherStoryDetails matches no case and gets the generic "other" sentence.
            var details = KeptStoryDetails.TryParse(edit.ContentHtml);
            if (details != null)
            {
                // Example: fields "tags" and "foo" give the Tags label and then "foo" unchanged,
                // joined with ", ".
                var fields = string.Join(", ", details.Fields.Select(DetailsFieldLabel));
                return L["MyStories_UnappliedOtherDetails", edit.ChapterTitle, fields];
            }
        }
        // Each known reason maps to its own sentence with the chapter title; any other reason gets
        // the generic one.
        return edit.Reason switch
        {
            UnappliedChapterEditReason.AlreadyReleased =>
                L["MyStories_UnappliedReleased", edit.ChapterTitle],
            UnappliedChapterEditReason.StoryDetails =>
                L["MyStories_UnappliedDetails", edit.ChapterTitle],
            UnappliedChapterEditReason.NotAppendable =>
                L["MyStories_UnappliedNotAppendable", edit.ChapterTitle],
            UnappliedChapterEditReason.SavedOnNewVersion =>
                L["MyStories_UnappliedNewVersion", edit.ChapterTitle],
            _ => L["MyStories_UnappliedOther", edit.ChapterTitle],
        };
    }

    /// <summary>The author-readable text of an unapplied edit — for a
    ///  "keep the old story" marker, the details *as proposed* (with the
    ///  field labels localized), otherwise the converted chapter text.</summary>
    private string UnappliedText(UnappliedChapterEditRecord edit)
    {
        // Uses the same parse as UnappliedMessage, so a marker that fails to parse is shown as
        // converted chapter text instead.
        if (edit.Reason == UnappliedChapterEditReason.OtherStoryDetails)
        {
            var details = KeptStoryDetails.TryParse(edit.ContentHtml);
            // DetailsFieldLabel is passed so that field names appear localized in the plain text.
            if (details != null) return details.ToPlainText(DetailsFieldLabel);
        }
        return UnappliedChapterEditText.ToPlainText(edit.ContentHtml);
    }

    /// <summary>The localized label of one offered-details field token.</summary>
    private string DetailsFieldLabel(string field) => field switch
    {
        "category" => L["MyStories_DetailsField_Category"],
        "tags" => L["MyStories_DetailsField_Tags"],
        "characters" => L["MyStories_DetailsField_Characters"],
        "locations" => L["MyStories_DetailsField_Locations"],
        "copyright" => L["MyStories_DetailsField_Copyright"],
        "chapterOrder" => L["MyStories_DetailsField_ChapterOrder"],
        _ => field,
    };

    /// <summary>Two-step inline confirm: discarding preserved unapplied edits is
    ///  always an explicit author action.</summary>
    private int? _discardArmedStoryId;

    /// <summary>
    /// Disarms the inline confirm, marks the story's unapplied edits as acknowledged, then re-reads
    /// the list so the notice disappears. It dereferences _offlineDrafts unchecked, so it must only
    /// run while OfflineSupported holds.
    /// </summary>
    private async Task DiscardUnappliedAsync(int storyId)
    {
        _ = AuthState.IsLoggedIn;
        _discardArmedStoryId = null;
        await _offlineDrafts!.AcknowledgeUnappliedChapterEditsAsync(storyId);
        await LoadUnappliedEditsAsync();
    }

    /// <summary>
    /// Does nothing when the sync status service is not registered.
    /// </summary>
    private void DismissSyncFailedNotice() => _syncStatus?.Dismiss();

    /// <summary>
    /// Must mirror every subscription and resource created during the page's life: event handlers,
    /// the poll token and the delete timers.
    /// </summary>
    public void Dispose()
    {
        AuthState.OnAuthChanged -= HandleAuthChanged;
        Navigation.LocationChanged -= HandleLocationChanged;
        if (_syncStatus != null)
            _syncStatus.Changed -= HandleSyncStatusChanged;
        // Cancelling ends the poll loop at its next delay or request, where the
        // OperationCanceledException is swallowed.
        _pollCts?.Cancel();
        _pollCts?.Dispose();
        // Disposing each pending timer stops its callback from touching a disposed component.
        foreach (var t in _deleteArmTimers.Values)
            t.Dispose();
        _deleteArmTimers.Clear();
    }

    [Inject] private IToastService Toast { get; set; } = default!;
    [Inject] private GarreLor.Shared.Configuration.IFeatureFlags Flags { get; set; } = default!;

    // -------------------------------------------------------------------------
    // Audio badge polling
    // -------------------------------------------------------------------------

    private HashSet<int> _audioQueued = new();
    /// <summary>
    /// Ids whose last polled status was Failed; OpenAddAudioDialog uses this to open in regenerate
    /// mode.
    /// </summary>
    private HashSet<int> _audioFailed = new();
    /// <summary>
    /// The latest progress per story while generating, pending or failed. Removed once any other
    /// status is seen.
    /// </summary>
    private Dictionary<int, StoryAudioDto> _audioProgress = new();
    /// <summary>
    /// Owned by this component: replaced by StartAudioPolling, then cancelled and disposed in
    /// Dispose.
    /// </summary>
    private CancellationTokenSource? _pollCts;

    /// <summary>
    /// Cancels any earlier loop before starting a new one, so at most one loop runs per token
    /// source.
    /// </summary>
    private void StartAudioPolling()
    {
        _pollCts?.Cancel();
        _pollCts = new CancellationTokenSource();
        // The task is not awaited. PollAudioProgressAsync catches its own exceptions, so nothing
        // goes unobserved.
        _ = PollAudioProgressAsync(_pollCts.Token);
    }

    private async Task PollAudioProgressAsync(CancellationToken ct)
    {
        try
        {
            while (!ct.IsCancellationRequested)
            {
                // Polls stories that are not soft-deleted and either have no audio yet or are
                // queued. Example: a story with HasAudio true is skipped unless HandleAudioQueued
                // put its id in _audioQueued.
                var published = _publishedStories.Where(s => !s.DeletedAtUtc.HasValue &&
                    (!s.HasAudio || _audioQueued.Contains(s.Id))).Select(s => s.Id).ToList();
                if (published.Count == 0)
                {
                    // With nothing to poll, the loop waits 3 s and re-checks, because the list may
                    // have been reloaded meanwhile.
                    await Task.Delay(3000, ct);
                    continue;
                }

                var changed = false;
                foreach (var id in published)
                {
                    _ = AuthState.IsLoggedIn;
                    // Requests run one story at a time. Passing the token lets Dispose abort a
                    // request in flight.
                    var audio = await ApiClient.GetMyStoryAudioAsync(id, ct: ct);
                    if (audio is null) continue;

                    // Generating and Pending both count as queued, so the story stays in the
                    // polling set even after HasAudio becomes true.
                    if (audio.Status == StoryAudioStatus.Generating || audio.Status == StoryAudioStatus.Pending)
                    {
                        _audioProgress[id] = audio;
                        _audioQueued.Add(id);
                        if (_audioFailed.Remove(id)) changed = true;
                        // Always marks a change so the progress text re-renders on every pass
                        // while generation runs.
                        changed = true;
                    }
                    else if (audio.Status == StoryAudioStatus.Failed)
                    {
                        // A failed story leaves the queue but keeps its progress entry, so the
                        // failure text can still be shown.
                        _audioProgress[id] = audio;
                        if (_audioQueued.Remove(id)) changed = true;
                        if (_audioFailed.Add(id)) changed = true;
                    }
                    else
                    {
                        // Any other status clears all tracking for the story, reporting a change
                        // only if something was actually removed.
                        if (_audioProgress.Remove(id)) changed = true;
                        if (_audioQueued.Remove(id)) changed = true;
                        if (_audioFailed.Remove(id)) changed = true;
                        if (audio.Status == StoryAudioStatus.Available)
                        {
                            // Available triggers a full reload so HasAudio becomes true and the
                            // story drops out of the polling set on the next pass.
                            await LoadStoriesAsync(showSkeleton: true);
                            changed = true;
                        }
                    }
                }

                // Renders only when something changed, through InvokeAsync because this loop runs
                // off the UI event path.
                if (changed)
                    await InvokeAsync(StateHasChanged);

                await Task.Delay(3000, ct);
            }
        }
        catch (OperationCanceledException)
        {
            // Normal: component disposed or navigated away.
        }
        catch (Exception ex)
        {
            // Any other exception ends the loop for good; it is written to standard error and
            // polling is not restarted.
            Console.Error.WriteLine($"[MyStories] audio polling error: {ex.Message}");
        }
    }

    /// <summary>
    /// Only the five known ratings have their own label; null or any other value, such as 14, gets
    /// the 18 label.
    /// </summary>
    private string AgeBadgeLabel(int? minAge) => minAge switch
    {
        0 => L["Publish_AgeRating_0"],
        6 => L["Publish_AgeRating_6"],
        12 => L["Publish_AgeRating_12"],
        16 => L["Publish_AgeRating_16"],
        18 => L["Publish_AgeRating_18"],
        _ => L["Publish_AgeRating_18"],
    };

    /// <summary>
    /// Example: four tracks with one Ok give percent 25. The first non-Ok track in list order, say
    /// one that is Rendering with OrderIndex 2, produces the synthesizing text with 2 and 25.
    /// </summary>
    private string FormatAudioProgress(StoryAudioDto dto)
    {
        var tracks = dto.Tracks;
        var total = tracks.Count;
        // With no tracks yet, the pending text shows 0.
        if (total == 0)
            return string.Format(L["MyStories_AudioProgressPending"].Value, 0);

        var okCount = tracks.Count(t => t.Status == StoryAudioTrackStatus.Ok);
        var percent = (int)Math.Floor(okCount * 100.0 / total);

        // Takes the first non-Ok track in list order; the tracks are not sorted by OrderIndex
        // here.
        var current = tracks.FirstOrDefault(t =>
            t.Status != StoryAudioTrackStatus.Ok);
        // When every track is Ok, the pending text is shown at 100.
        if (current is null)
            return string.Format(L["MyStories_AudioProgressPending"].Value, 100);

        var index = current.OrderIndex;

        return current.Status switch
        {
            StoryAudioTrackStatus.GeneratingSsml =>
                string.Format(L["MyStories_AudioProgressGeneratingSsml"].Value, index, percent),
            StoryAudioTrackStatus.Rendering =>
                string.Format(L["MyStories_AudioProgressSynthesizing"].Value, index, percent),
            StoryAudioTrackStatus.Failed =>
                string.Format(L["MyStories_AudioProgressFailed"].Value, index, current.ErrorMessage ?? ""),
            _ =>
                string.Format(L["MyStories_AudioProgressPending"].Value, percent),
        };
    }

    // -------------------------------------------------------------------------
    // Add-audio dialog orchestration
    // -------------------------------------------------------------------------

    private int? _audioDialogStoryId;
    /// <summary>
    /// Shown in the dialog; copied from the story when the dialog opens.
    /// </summary>
    private string _audioDialogTitle = string.Empty;
    /// <summary>
    /// Falls back to "en" when the story has no language.
    /// </summary>
    private string _audioDialogLanguage = "en";
    /// <summary>
    /// The dialog is shown only while this is true.
    /// </summary>
    private bool _audioDialogVisible;
    /// <summary>
    /// True when the story's last polled audio status was Failed, so the dialog reopens as a
    /// regeneration.
    /// </summary>
    private bool _audioDialogIsRegen;

    /// <summary>
    /// Does nothing if the id is not in the published list.
    /// </summary>
    private void OpenAddAudioDialog(int storyId)
    {
        var story = _publishedStories.FirstOrDefault(s => s.Id == storyId);
        if (story is null) return;

        _audioDialogStoryId = storyId;
        _audioDialogTitle = story.Title;
        _audioDialogLanguage = story.Language ?? "en";
        _audioDialogIsRegen = _audioFailed.Contains(storyId);
        _audioDialogVisible = true;
    }

    /// <summary>
    /// Puts the story into the queued set and clears its failed and progress entries, so the poll
    /// loop checks it again even if HasAudio is already true.
    /// </summary>
    private void HandleAudioQueued(int storyId)
    {
        _audioFailed.Remove(storyId);
        _audioProgress.Remove(storyId);
        _audioQueued.Add(storyId);
    }

    // -------------------------------------------------------------------------
    // Inline delete (two-tap confirm + 3s timeout) for drafts.
    // -------------------------------------------------------------------------

    private enum DeleteRowState
    {
        /// <summary>
        /// Also what GetDeleteState returns for a draft with no entry.
        /// </summary>
        Idle,
        /// <summary>
        /// Set by the first tap; reverts to Idle after s_deleteArmWindow unless confirmed or
        /// cancelled.
        /// </summary>
        ConfirmArmed,
        /// <summary>
        /// Set while the delete request is in flight.
        /// </summary>
        Deleting,
        /// <summary>
        /// Shows a row message from _deleteBlockedMessages.
        /// </summary>
        Blocked,
    }

    /// <summary>
    /// No entry counts as Idle. Successful and not-found deletions remove the entry.
    /// </summary>
    private readonly Dictionary<int, DeleteRowState> _deleteStates = new();
    /// <summary>
    /// Holds a message only while a row is Blocked; cleared on re-arm, cancel or auto-dismiss.
    /// </summary>
    private readonly Dictionary<int, string> _deleteBlockedMessages = new();
    /// <summary>
    /// At most one timer per draft, used either for the arm window or for the blocked auto-dismiss.
    /// Every replacement disposes the old one first.
    /// </summary>
    private readonly Dictionary<int, System.Threading.Timer> _deleteArmTimers = new();

    /// <summary>
    /// How long a row stays armed for its confirming second tap.
    /// </summary>
    private static readonly TimeSpan s_deleteArmWindow = TimeSpan.FromSeconds(3);
    /// <summary>
    /// How long a Blocked row from the server stays before reverting to Idle.
    /// </summary>
    private static readonly TimeSpan s_deleteBlockedAutoDismissWindow = TimeSpan.FromSeconds(8);

    /// <summary>
    /// The first tap arms the row; a second tap while still armed deletes the draft. Tapping a
    /// Blocked row arms it again.
    /// </summary>
    private async Task OnDeleteClickedAsync(int draftId)
    {
        _ = AuthState.IsLoggedIn;

        if (_deleteStates.TryGetValue(draftId, out var state)
            && state == DeleteRowState.ConfirmArmed)
        {
            // Second tap — confirm.
            await ConfirmDeleteAsync(draftId);
            return;
        }

        // First tap — arm.
        _deleteStates[draftId] = DeleteRowState.ConfirmArmed;
        // Re-arming from Blocked clears the old message.
        _deleteBlockedMessages.Remove(draftId);

        // The old timer may be a blocked auto-dismiss timer; disposing it keeps a single live
        // timer per draft.
        if (_deleteArmTimers.TryGetValue(draftId, out var existingArmTimer))
            existingArmTimer.Dispose();

        // A one-shot timer whose callback runs on a thread-pool thread, so its state changes go
        // through InvokeAsync.
        _deleteArmTimers[draftId] = new System.Threading.Timer(_ =>
        {
            _ = InvokeAsync(() =>
            {
                // Reverts only if the row is still armed; if it was confirmed or cancelled
                // meanwhile, the callback does nothing.
                if (_deleteStates.TryGetValue(draftId, out var current)
                    && current == DeleteRowState.ConfirmArmed)
                {
                    _deleteStates[draftId] = DeleteRowState.Idle;
                    if (_deleteArmTimers.TryGetValue(draftId, out var t))
                    {
                        t.Dispose();
                        _deleteArmTimers.Remove(draftId);
                    }
                    StateHasChanged();
                }
            });
        }, state: null, dueTime: s_deleteArmWindow, period: Timeout.InfiniteTimeSpan);
    }

    /// <summary>
    /// Returns the row to Idle from any state and drops its timer and message.
    /// </summary>
    private void CancelDelete(int draftId)
    {
        _deleteStates[draftId] = DeleteRowState.Idle;
        if (_deleteArmTimers.TryGetValue(draftId, out var t))
        {
            t.Dispose();
            _deleteArmTimers.Remove(draftId);
        }
        _deleteBlockedMessages.Remove(draftId);
    }

    /// <summary>
    /// Disposes the arm timer first so its pending callback cannot act, then shows the Deleting
    /// state before the request.
    /// </summary>
    private async Task ConfirmDeleteAsync(int draftId)
    {
        _deleteStates[draftId] = DeleteRowState.Deleting;
        if (_deleteArmTimers.TryGetValue(draftId, out var t))
        {
            t.Dispose();
            _deleteArmTimers.Remove(draftId);
        }
        StateHasChanged();

        _ = AuthState.IsLoggedIn;
        // There is no try around this call, so an exception leaves the row in the Deleting state.
        var result = await ApiClient.DeleteDraftAsync(draftId);

        switch (result)
        {
            case DeleteDraftClientResult.Deleted:
                // Removes the draft locally instead of reloading the whole list.
                _draftStories = _draftStories.Where(d => d.Id != draftId).ToList();
                _deleteStates.Remove(draftId);
                break;

            case DeleteDraftClientResult.Blocked blocked:
                _deleteStates[draftId] = DeleteRowState.Blocked;
                // Known reason codes get localized text; any other reason shows the server's
                // message as is.
                _deleteBlockedMessages[draftId] = blocked.Reason switch
                {
                    "in_flight_job" => L["MyStories_DeleteBlockedInFlightJob"],
                    "contest_tag_active" => L["MyStories_DeleteBlockedContestTagActive"],
                    _ => blocked.Message,
                };

                // Auto-dismiss the blocked affordance after 8s.
                _deleteArmTimers[draftId] = new System.Threading.Timer(_ =>
                {
                    _ = InvokeAsync(() =>
                    {
                        if (_deleteStates.TryGetValue(draftId, out var current)
                            && current == DeleteRowState.Blocked)
                        {
                            _deleteStates[draftId] = DeleteRowState.Idle;
                            _deleteBlockedMessages.Remove(draftId);
                            if (_deleteArmTimers.TryGetValue(draftId, out var bt))
                            {
                                bt.Dispose();
                                _deleteArmTimers.Remove(draftId);
                            }
                            StateHasChanged();
                        }
                    });
                }, state: null, dueTime: s_deleteBlockedAutoDismissWindow, period: Timeout.InfiniteTimeSpan);
                // Breaking here leaves the auto-dismiss timer stored in _deleteArmTimers, so
                // Dispose, cancel or re-arm can dispose it.
                break;

            case DeleteDraftClientResult.NotFound:
                // Stale UI state — something else already removed it. Drop from
                // the list quietly (no error toast).
                _draftStories = _draftStories.Where(d => d.Id != draftId).ToList();
                _deleteStates.Remove(draftId);
                break;

            case DeleteDraftClientResult.Failed failed:
                // Any other failure — surface as the blocked-state message.
                Logger.LogWarning("DeleteDraft failed draftId={DraftId} message={Message} — showing generic toast",
                    draftId, failed.Message);
                // Unlike a server block, no auto-dismiss timer is set, so the message stays until
                // the row is cancelled or tapped again.
                _deleteStates[draftId] = DeleteRowState.Blocked;
                _deleteBlockedMessages[draftId] = L["MyStories_DeleteFailed"];
                break;
        }

        StateHasChanged();
    }

    /// <summary>
    /// Drafts with no entry read as Idle.
    /// </summary>
    private DeleteRowState GetDeleteState(int draftId) =>
        _deleteStates.TryGetValue(draftId, out var state) ? state : DeleteRowState.Idle;

    // -------------------------------------------------------------------------
    // Delete-from-catalog — opens StoryDeleteDialog in author (non-admin) mode.
    // -------------------------------------------------------------------------

    private int _deleteDialogStoryId;
    private string _deleteDialogTitle = string.Empty;
    private bool _deleteDialogVisible;

    /// <summary>
    /// Sets the id and title before showing the dialog so it opens with the right story.
    /// </summary>
    private void OpenDeletePublishedDialog(int storyId, string storyTitle)
    {
        _ = AuthState.IsLoggedIn;
        _deleteDialogStoryId = storyId;
        _deleteDialogTitle = storyTitle;
        _deleteDialogVisible = true;
        StateHasChanged();
    }

    /// <summary>Per-story restore spinner state — drives the Restore button's
    /// disabled / busy state. Cleared in the finally() regardless of outcome.</summary>
    private readonly HashSet<int> _restoringIds = new();

    /// <summary>
    /// Hides the dialog and reloads the list with the loading state.
    /// </summary>
    private async Task HandlePublishedDeletedAsync(DateTime? graceEndsUtc)
    {
        _deleteDialogVisible = false;
        await LoadStoriesAsync(showSkeleton: true);
        StateHasChanged();
    }

    /// <summary>Reverts a soft-deleted story. On success the list is re-fetched
    /// so the row's Deleted badge and Restore button swap back to Delete; on any
    /// failure a generic failed toast is shown.</summary>
    private async Task RestorePublishedAsync(int storyId, string storyTitle)
    {
        // A set rather than a single id, so several stories can be restored at once, each with its
        // own spinner.
        _ = AuthState.IsLoggedIn;
        _restoringIds.Add(storyId);
        StateHasChanged();

        try
        {
            var success = await ApiClient.RestoreStoryAsync(storyId);
            if (success)
            {
                Toast.Show(new ToastNotification(
                    Id: $"story-restored-{storyId}-{DateTime.UtcNow.Ticks}",
                    Title: L["StoryDelete_RestoreToastTitle"],
                    Body: L["StoryDelete_RestoreToastBody"],
                    ActionUrl: null,
                    Type: "system"));

                // Re-fetch the list so the row's Deleted badge + Restore button
                // swap back to Delete.
                await LoadStoriesAsync(showSkeleton: true);
            }
            else
            {
                Toast.Show(new ToastNotification(
                    Id: $"story-restore-failed-{storyId}-{DateTime.UtcNow.Ticks}",
                    Title: L["MyStories_RestorePublishedFailed"],
                    Body: string.Empty,
                    ActionUrl: null,
                    Type: "error"));
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "MyStories: restore threw storyId={StoryId}", storyId);
            Toast.Show(new ToastNotification(
                Id: $"story-restore-err-{storyId}-{DateTime.UtcNow.Ticks}",
                Title: L["MyStories_RestorePublishedFailed"],
                Body: string.Empty,
                ActionUrl: null,
                Type: "error"));
        }
        finally
        {
            // Removed on every outcome so the Restore button is enabled again.
            _restoringIds.Remove(storyId);
            StateHasChanged();
        }
    }

    /// <summary>Switches the per-listener narration allow-toggle on the author's
    ///  own story, optimistically updating the row before the request resolves so
    ///  the toggle feels instant on tap. Reverts on failure with an error toast.</summary>
    private async Task ToggleAllowPersonalNarrationsAsync(int storyId, bool allow)
    {
        _ = AuthState.IsLoggedIn;

        // Optimistic update: locate the row and swap the DTO with a record
        // `with` so the toggle's checked state sees the new value immediately.
        var current = _publishedStories.ToList();
        // If the story is not in the list, nothing changes and no request is sent.
        var index = current.FindIndex(x => x.Id == storyId);
        if (index < 0)
        {
            return;
        }

        // Kept so a failure can put the exact previous row back.
        var previous = current[index];
        current[index] = previous with { AllowPersonalNarrations = allow };
        _publishedStories = current;
        StateHasChanged();

        // Starts false, so both a false result and a thrown exception take the revert path below.
        bool succeeded = false;
        try
        {
            succeeded = await ApiClient.SetAllowPersonalNarrationsAsync(storyId, allow);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "ToggleAllowPersonalNarrationsAsync threw storyId={StoryId} allow={Allow}", storyId, allow);
        }

        if (!succeeded)
        {
            // Revert: restore the previous DTO + show error toast.
            Logger.LogWarning("SetAllowPersonalNarrationsAsync failed storyId={StoryId} allow={Allow} — reverting the toggle", storyId, allow);
            var revert = _publishedStories.ToList();
            // Looks the row up again because the list may have been replaced during the await; if
            // the story is gone, only the toast is shown.
            var i = revert.FindIndex(x => x.Id == storyId);
            if (i >= 0)
            {
                revert[i] = previous;
                _publishedStories = revert;
            }

            Toast.Show(new ToastNotification(
                Id: $"story-allow-narrations-failed-{storyId}-{DateTime.UtcNow.Ticks}",
                Title: L["MyStories_AllowPersonalNarrationsFailed"],
                Body: string.Empty,
                ActionUrl: null,
                Type: "error"));
            // Re-renders after the revert. On success no render happens here, because the
            // optimistic value is already shown.
            StateHasChanged();
        }
    }
}
