/*
 * Backs the first publish step for a draft: it loads categories, pen names and the draft, maps the
 * draft onto form fields, and autosaves each edit through PersistAsync before ContinueToCoverAsync
 * validates and moves to the cover step. When both optional offline services are registered and
 * supported, a PublishSyncGate is started for the draft and PublishBlocked stops live saves until
 * the gate reports Ready. Gate Changed events are moved onto the component dispatcher, and the
 * draft is reloaded once the gate leaves a blocking phase. AI description generation runs a
 * background PeriodicTimer loop that polls the draft. Slug checks use a sequence counter so that
 * only the newest response is applied.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.App.Shared.Services.Offline;
using GarreLor.Shared.Configuration;
using GarreLor.Shared.DTOs;
using GarreLor.Domain.Stories;

namespace GarreLor.App.Shared.Pages.StoriesPages;

public partial class Publish : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Route draft id, used for loading, for navigation and for matching the pen-name choice stored
    /// in PublishState.
    /// </summary>
    [Parameter] public int Id { get; set; }
    [Inject] private IStringLocalizer<StoriesResource> L { get; set; } = default!;
    [Inject] private ILogger<Publish> Logger { get; set; } = default!;
    [Inject] private IFeatureFlags Flags { get; set; } = default!;
    [Inject] private IDraftPublishState PublishState { get; set; } = default!;
    [Inject] private IGarreLorApiClient ApiClient { get; set; } = default!;
    [Inject] private IAuthState AuthState { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    /// <summary>
    /// Used with GetService so that offline services which are not registered resolve to null
    /// instead of throwing.
    /// </summary>
    [Inject] private IServiceProvider Services { get; set; } = default!;

    private StoryDetailDto? _draft;
    private IReadOnlyList<CategoryDto> _categories = Array.Empty<CategoryDto>();
    private IReadOnlyList<PseudonymDto> _myPseudonyms = Array.Empty<PseudonymDto>();
    /// <summary>
    /// Null means no pen name is selected. It is restored from PublishState only when the stored
    /// draft id equals Id.
    /// </summary>
    private int? _publishAsPseudonymId;
    private IOfflineAuthoring? _authoring;
    private IOfflineDraftStore? _offlineDrafts;
    private PublishSyncGate? _syncGate;
    private PublishSyncPhase _syncPhase = PublishSyncPhase.Ready;
    /// <summary>
    /// Stays false until InitializeAsync finishes. PublishBlocked treats a gate that is not ready
    /// as blocking.
    /// </summary>
    private bool _syncGateReady;
    /// <summary>Set while Offline/Syncing/SyncFailed so unblocking reloads once server wins.</summary>
    private bool _reloadWhenUnblocked;
    /// <summary>
    /// Set only after the first LoadDraftAsync, so gate changes that arrive earlier are ignored
    /// rather than starting a reload mid-initialization.
    /// </summary>
    private bool _formLoaded;

    private string _title = string.Empty;
    private string _description = string.Empty;
    private int _categoryId;
    /// <summary>
    /// Four selector levels, index 0 being the root. A zero means nothing is selected at that level
    /// or any deeper level.
    /// </summary>
    private int[] _categoryPath = new int[4];
    private string _language = "en";
    private bool? _isAi;
    private int? _minAge;
    private List<string> _tags = new();
    private List<string> _characters = new();
    private string _copyright = "All Rights Reserved";
    /// <summary>
    /// Keyed by field name ("title", "description", "category", "isAiGenerated", "chapters",
    /// "minAge", "slug", "_general").
    /// </summary>
    private Dictionary<string, string> _errors = new();
    private bool _savingField;
    private bool _savedOnce;
    private bool _adsEnabled = true;
    /// <summary>
    /// The serial choice is not sent by PersistAsync. It travels to later steps through
    /// PublishState in ContinueToCoverAsync.
    /// </summary>
    private bool _isSerialized;
    private DateTime? _nextInstallmentExpectedAt;
    private string _tone = string.Empty;
    private bool _isGeneratingDescription;
    private string? _descriptionGenerationError;
    private CancellationTokenSource? _pollCts;
    /// <summary>
    /// Polls every 2 s and gives up after 90 s, which comes to roughly 45 polls.
    /// </summary>
    private const int PollIntervalMs = 2000;
    private const int PollMaxSeconds = 90;

    private string _slug = string.Empty;
    private bool? _slugAvailable;
    private string? _slugMessage;
    private bool _slugChecking;
    /// <summary>
    /// Incremented on each server slug check. A response whose number no longer matches is
    /// discarded as stale.
    /// </summary>
    private int _slugCheckSeq;
    /// <summary>
    /// The canonical slug is immutable after version 1 is published.
    /// </summary>
    private bool _isSlugLockedToVersion1;
    /// <summary>
    /// Set in a finally block, so the page can tell a failed load (true with _draft null) from one
    /// that has not yet run.
    /// </summary>
    private bool _draftLoadAttempted;

    private bool OfflineSupported =>
        (_authoring?.IsSupported ?? false) && (_offlineDrafts?.IsSupported ?? false);

    /// <summary>
    /// Never true without offline support. With it, for example, phase Offline or a gate still
    /// initializing blocks, and only an initialized gate in Ready unblocks.
    /// </summary>
    private bool PublishBlocked =>
        OfflineSupported && (!_syncGateReady || _syncPhase != PublishSyncPhase.Ready);

    private bool PublishSyncing => PublishBlocked && _syncPhase == PublishSyncPhase.Syncing;
    private bool PublishSyncFailed => PublishBlocked && _syncPhase == PublishSyncPhase.SyncFailed;
    private bool PublishSyncConflict => PublishBlocked && _syncPhase == PublishSyncPhase.ConflictCopied;

    /// <summary>
    /// Returns null when nothing blocks or while the gate is still initializing. Syncing, and any
    /// phase not listed, fall through to the generic syncing message.
    /// </summary>
    private string? PublishBlockedReason => !PublishBlocked || !_syncGateReady
        ? null
        : _syncPhase switch
        {
            PublishSyncPhase.Offline => L["Publish_BlockedOffline"].Value,
            PublishSyncPhase.SyncFailed => L["Publish_SyncFailed"].Value,
            PublishSyncPhase.ConflictCopied => L["Publish_SyncConflict"].Value,
            _ => L["Publish_BlockedSyncing"].Value,
        };

    protected override async Task OnInitializedAsync()
    {
        // Logged-out users get no data at all. _draft stays null, so PersistAsync and
        // ContinueToCoverAsync do nothing.
        if (!AuthState.IsLoggedIn) return;

        // Offline/degraded Publish: the offline services are optional.
        _authoring = Services.GetService<IOfflineAuthoring>();
        _offlineDrafts = Services.GetService<IOfflineDraftStore>();
        if (_authoring is not null)
            await _authoring.RefreshAsync();

        // Categories must be loaded before the draft, because LoadDraftAsync maps the draft's
        // category name to an id and builds the selector path from this list.
        _categories = await ApiClient.GetCategoriesAsync();

        // Gate authoritative writes until the local draft has synced.
        if (OfflineSupported && Id > 0)
            await StartSyncGateAsync(Id);

        await LoadDraftAsync();
        _formLoaded = true;
        // Applies any phase that arrived while _formLoaded was still false, and reloads the draft
        // if the gate has already returned to Ready after starting in a blocking phase.
        await ApplySyncGatePhaseAsync();

        // Pen names are created on the pen-name pages; names pending deletion
        // are not offered here.
        var pseudonyms = await ApiClient.GetMyPseudonymsAsync();
        // Drafts can only be published under pen names that are not pending deletion.
        _myPseudonyms = pseudonyms.Where(p => p.DeletionRequestedAt is null).ToList();

        if (PublishState.DraftId == Id)
            _publishAsPseudonymId = PublishState.PseudonymId;
    }

    /// <summary>
    /// Subscribes before InitializeAsync, but ApplySyncGatePhaseAsync ignores events until both
    /// _syncGateReady and _formLoaded are true. If the initial phase is not Ready, the reload flag
    /// makes the draft refetch once the gate reaches Ready or ConflictCopied.
    /// </summary>
    private async Task StartSyncGateAsync(int draftId)
    {
        _syncGate = new PublishSyncGate(
            _authoring!,
            _offlineDrafts!,
            Services.GetService<DraftSyncReconnectTrigger>(),
            connectivity: Services.GetService<IConnectivityState>());
        _syncGate.Changed += OnSyncGateChanged;
        await _syncGate.InitializeAsync(draftId);
        _syncPhase = _syncGate.Phase;
        _syncGateReady = true;
        _reloadWhenUnblocked = _syncPhase != PublishSyncPhase.Ready;
    }

    private void OnSyncGateChanged()
    {
        // Fire-and-forget, because an event handler cannot await. Exceptions are handled inside
        // the wrapper.
        _ = ApplySyncGatePhaseSafelyAsync();
    }

    private async Task ApplySyncGatePhaseSafelyAsync()
    {
        try
        {
            // StateHasChanged must run on the component dispatcher. A disposal race is swallowed,
            // since the page is already gone.
            await InvokeAsync(ApplySyncGatePhaseAsync);
        }
        catch (ObjectDisposedException)
        {
        }
    }

    private async Task ApplySyncGatePhaseAsync()
    {
        // Without these guards a reload could run before initialization has finished or after the
        // gate is gone.
        if (_syncGate is null || !_syncGateReady || !_formLoaded)
            return;

        var phase = _syncGate.Phase;
        // Any phase other than Synced or ConflictCopied means the pull/apply path
        // was skipped. Remember that so a later Synced or ConflictCopied reloads
        // the draft.
        if (phase is not (PublishSyncPhase.Ready or PublishSyncPhase.ConflictCopied))
        {
            _reloadWhenUnblocked = true;
        }
        else if (_reloadWhenUnblocked)
        {
            // A failed reload shows SyncFailed and keeps _reloadWhenUnblocked true, so the next
            // unblocking phase tries again.
            try
            {
                await LoadDraftAsync();
                _reloadWhenUnblocked = false;
            }
            catch (Exception e) when (e is not ObjectDisposedException)
            {
                _syncPhase = PublishSyncPhase.SyncFailed;
                StateHasChanged();
                return;
            }

            // Re-reads the phase because the gate may have moved on during the awaited reload.
            phase = _syncGate?.Phase ?? phase;
        }

        _syncPhase = phase;
        StateHasChanged();
    }

    /// <summary>
    /// Copies the phase immediately for the button state. Later transitions arrive through
    /// OnSyncGateChanged.
    /// </summary>
    private void RetrySync()
    {
        _syncGate?.RetryNow();
        if (_syncGate is not null)
            _syncPhase = _syncGate.Phase;
    }

    private async Task AcknowledgeSyncConflictAsync()
    {
        if (_syncGate is null)
            return;
        // Any resulting phase change also raises Changed, which triggers the pending reload when
        // it unblocks.
        await _syncGate.AcknowledgeConflictAsync();
        _syncPhase = _syncGate.Phase;
    }

    // Gate helpers
    private bool IsAgeRatingAllowedForCategory =>
        _minAge is not int r || StoryAgeRating.IsAllowedInCategory(r, ResolveLockedMinAge());
    /// <summary>
    /// A slug that is unchecked or whose check failed (_slugAvailable null) fails, unless the slug
    /// is locked or empty.
    /// </summary>
    private bool IsSlugValidOrEmpty => _isSlugLockedToVersion1 || string.IsNullOrEmpty(_slug) || (_slugAvailable == true);
    /// <summary>
    /// Stricter than the checks in ContinueToCoverAsync: it also requires a valid, category-allowed
    /// age and an acceptable slug.
    /// </summary>
    private bool IsFormComplete =>
        !string.IsNullOrWhiteSpace(_title) &&
        !string.IsNullOrWhiteSpace(_description) &&
        _categoryId > 0 &&
        _isAi is not null &&
        _minAge is not null &&
        StoryAgeRating.IsValid(_minAge.Value) &&
        IsAgeRatingAllowedForCategory &&
        (_draft?.Chapters.Count ?? 0) > 0 &&
        IsSlugValidOrEmpty;

    private string SaveStatus => _savingField
        ? L["Write_Saving"]
        : _savedOnce ? L["Write_Saved"] : string.Empty;

    /// <summary>Draft load failed (null response), not an empty chapter list.</summary>
    private async Task RetryLoadDraftAsync()
    {
        // Resetting the flag and rendering lets the page show the loading state again before the
        // retry.
        _draftLoadAttempted = false;
        StateHasChanged();
        await LoadDraftAsync();
        await ApplySyncGatePhaseAsync();
    }

    private async Task LoadDraftAsync()
    {
        try
        {
            _draft = await ApiClient.GetDraftAsync(Id);
        }
        catch (Exception exn) when (exn is not ObjectDisposedException)
        {
            // Any failure other than disposal is treated as a missing draft, so the retry path is
            // offered.
            Logger.LogWarning(exn, "Publish: draft load threw draftId={DraftId}.", Id);
            _draft = null;
        }
        finally
        {
            _draftLoadAttempted = true;
        }
        // On failure the form fields keep whatever values they already had.
        if (_draft is null) return;

        // Once version 1 is published the slug is frozen.
        _isSlugLockedToVersion1 = _draft.Version > 1;

        _title = _draft.Title ?? string.Empty;
        _description = _draft.Description ?? string.Empty;
        // The draft carries a category name, not an id. It is matched case-insensitively, and no
        // match gives id 0 and an all-zero path.
        var category = _categories.FirstOrDefault(c =>
            string.Equals(c.Name, _draft.Category, StringComparison.OrdinalIgnoreCase));
        _categoryId = category?.Id ?? 0;
        _categoryPath = DeriveCategoryPath(_categoryId);
        _language = string.IsNullOrWhiteSpace(_draft.Language) ? "en" : _draft.Language;
        _isAi = _draft.IsAiGenerated;
        _minAge = _draft.MinAge;
        // Pre-fills an unset age from the category chain. For example, if the parent category
        // recommends 13 and the draft has none, _minAge becomes 13. A stored age is never replaced
        // here.
        if (_minAge is null)
        {
            var lockedMinAge = ResolveLockedMinAge();
            if (lockedMinAge is int preset)
            {
                _minAge = preset;
                Logger.LogInformation(
                    "Publish: draft {DraftId} had no MinAge; pre-filled {MinAge} from category {CategoryId}.",
                    _draft.Id, preset, _categoryId);
            }
        }

        Logger.LogInformation(
            "Publish: loaded draft {DraftId} title={HasTitle} chapters={Chapters} categoryId={CategoryId} minAge={MinAge} language={Language} isAi={IsAi} version={Version}.",
            _draft.Id,
            !string.IsNullOrWhiteSpace(_title),
            _draft.Chapters.Count,
            _categoryId,
            _minAge,
            _language,
            _isAi,
            _draft.Version);

        _tags = _draft.Tags?.Select(t => t.Name).ToList() ?? new List<string>();
        _characters = _draft.MainCharacters?.Select(mc => mc.Name).ToList() ?? new List<string>();
        _copyright = _draft.Copyright;
        _adsEnabled = _draft.AdsEnabled;

        // Slugs beginning with "draft-" are treated as placeholders and replaced by a suggestion
        // based on the title. A suggested slug is marked available without a separate check.
        if (!string.IsNullOrWhiteSpace(_draft.Slug) && !_draft.Slug.StartsWith("draft-", StringComparison.Ordinal))
        {
            _slug = _draft.Slug;
            _slugAvailable = true;
            _slugMessage = null;
        }
        else if (!string.IsNullOrWhiteSpace(_draft.Title))
        {
            var suggested = await ApiClient.SuggestStorySlugAsync(_draft.Title);
            if (!string.IsNullOrWhiteSpace(suggested))
            {
                _slug = suggested;
                _slugAvailable = true;
                _slugMessage = null;
            }
        }

        // Resumes polling when a generation started earlier is still running on the server.
        if (_draft.IsGeneratingDescription)
        {
            _isGeneratingDescription = true;
            _ = StartPollingAsync();
        }
    }

    private void OnSlugInput(ChangeEventArgs e)
    {
        // Input is trimmed and lowercased. Clearing availability means PersistAsync stops sending
        // the slug until a blur check confirms it.
        _slug = (e.Value as string ?? string.Empty).Trim().ToLowerInvariant();
        _slugAvailable = null;
        _slugMessage = null;
        _errors.Remove("slug");
    }

    private async Task OnSlugBlur(FocusEventArgs _)
    {
        // Saves only after the server confirms the slug, so a taken slug is never sent.
        await CheckSlugAsync();
        if (_slugAvailable == true)
        {
            await PersistAsync();
        }
    }

    private async Task CheckSlugAsync()
    {
        if (string.IsNullOrWhiteSpace(_slug))
        {
            _slugAvailable = null;
            _slugMessage = null;
            _slugChecking = false;
            return;
        }
        // A locked slug counts as available without a server call.
        if (_isSlugLockedToVersion1)
        {
            _slugAvailable = true;
            _slugMessage = null;
            _slugChecking = false;
            return;
        }

        // For example, check 1 starts and then check 2 starts. When check 1 returns, seq 1 differs
        // from 2, so its result and its finally block change nothing.
        var seq = ++_slugCheckSeq;
        _slugChecking = true;
        _slugMessage = null;
        _slugAvailable = null;
        await InvokeAsync(StateHasChanged);
        try
        {
            var result = await ApiClient.IsStorySlugAvailableAsync(_slug, _draft?.Id);
            if (seq != _slugCheckSeq) return;
            _slugAvailable = result.IsAvailable;
            _slugMessage = result.IsAvailable ? null : result.ValidationError;
        }
        catch
        {
            // A failed call leaves availability unknown rather than rejected, which keeps the slug
            // out of saves and fails IsSlugValidOrEmpty.
            if (seq != _slugCheckSeq) return;
            _slugAvailable = null;
            _slugMessage = null;
        }
        finally
        {
            if (seq == _slugCheckSeq)
                _slugChecking = false;
        }
    }

    private void OnTitleInput(ChangeEventArgs e)
    {
        _title = e.Value?.ToString() ?? string.Empty;
        _errors.Remove("title");
        // Each input event starts its own PersistAsync without awaiting it.
        _ = PersistAsync();
    }

    private void OnDescriptionInput(ChangeEventArgs e)
    {
        _description = e.Value?.ToString() ?? string.Empty;
        _errors.Remove("description");
        _ = PersistAsync();
    }

    /// <summary>
    /// Walks parent links from the leaf, inserting each id at the front. For example, 9 (parent 7),
    /// 7 (parent 3), 3 (no parent) gives chain [3,7,9] and path [3,7,9,0]. An id missing from the
    /// list ends the walk, and only the top four levels are kept.
    /// </summary>
    private int[] DeriveCategoryPath(int categoryId)
    {
        var path = new int[4];
        if (categoryId <= 0) return path;
        var chain = new List<int>();
        var id = categoryId;
        while (id > 0)
        {
            chain.Insert(0, id);
            var node = _categories.FirstOrDefault(c => c.Id == id);
            id = node?.ParentCategoryId ?? 0;
        }

        for (var i = 0; i < Math.Min(chain.Count, 4); i++)
            path[i] = chain[i];
        return path;
    }

    private void OnCategoryLevelChanged(int level, ChangeEventArgs e)
    {
        // Values that are not numeric are ignored and leave the selection unchanged.
        if (!int.TryParse(e.Value?.ToString(), out var selectedId)) return;

        // For example, path [3,7,9,0] with 5 chosen at level 1 becomes [3,5,0,0], and the deepest
        // nonzero entry, 5, becomes _categoryId. Choosing 0 at level 1 gives [3,0,0,0] and
        // category 3.
        _categoryPath[level] = selectedId;
        for (var i = level + 1; i < 4; i++)
            _categoryPath[i] = 0;

        _categoryId = 0;
        for (var i = 3; i >= 0; i--)
        {
            if (_categoryPath[i] <= 0) continue;
            _categoryId = _categoryPath[i];
            break;
        }

        _errors.Remove("category");

        // When the selected category (or any ancestor) carries a
        // RecommendedMinAge, set the age rating to that recommendation so the
        // publish gate can pass immediately.
        var lockedMinAge = ResolveLockedMinAge();
        if (lockedMinAge is int preset)
        {
            var current = _minAge;
            // The recommendation overrides an age the user picked earlier, whenever the two
            // differ.
            if (current != preset)
            {
                _minAge = preset;
                _errors.Remove("minAge");
            }
        }

        _ = PersistAsync();
    }

    /// <summary>
    /// Walk up the leaf-first category path until we find an ancestor with a
    /// <c>RecommendedMinAge</c>. Returns null when none of the selected (or
    /// inherited) categories declare a recommendation.
    /// </summary>
    private int? ResolveLockedMinAge()
    {
        // With no category selected, there is no recommendation to apply.
        if (_categoryId <= 0) return null;
        var current = _categories.FirstOrDefault(c => c.Id == _categoryId);
        while (current is not null)
        {
            // The nearest recommendation wins. For example, a leaf with none under a parent
            // recommending 16 returns 16. A parent id missing from the list ends the search with
            // null.
            if (current.RecommendedMinAge is int floor)
                return floor;
            if (current.ParentCategoryId is not int parentId)
                break;
            current = _categories.FirstOrDefault(c => c.Id == parentId);
        }
        return null;
    }

    private void OnLanguageChanged(ChangeEventArgs e)
    {
        // A null value falls back to "en". An empty string is kept as it is.
        _language = e.Value?.ToString() ?? "en";
        _ = PersistAsync();
    }

    private void OnMinAgeChanged(ChangeEventArgs e)
    {
        var raw = e.Value?.ToString();
        // Non-numeric or invalid ratings become null, which IsFormComplete rejects.
        _minAge = int.TryParse(raw, out var parsed) && StoryAgeRating.IsValid(parsed)
            ? parsed
            : null;
        _errors.Remove("minAge");
        _ = PersistAsync();
    }

    private void SetAi(bool value)
    {
        _isAi = value;
        _errors.Remove("isAiGenerated");
        _ = PersistAsync();
    }

    private void OnAdsEnabledChanged(ChangeEventArgs e)
    {
        // Only a boxed true enables ads. Any other value, including null, disables them.
        _adsEnabled = e.Value is bool b && b;
        _ = PersistAsync();
    }

    private void OnIsSerializedChanged(ChangeEventArgs e)
    {
        _isSerialized = e.Value is bool b && b;
        // Turning serialization off discards the expected date, so a stale date cannot be carried
        // forward.
        if (!_isSerialized)
            _nextInstallmentExpectedAt = null;
    }

    private void HandleTagsChanged(IReadOnlyList<string> tags)
    {
        _tags = tags.ToList();
        _ = PersistAsync();
    }

    private async Task<bool> PersistAsync()
    {
        // Skipped saves report success, so callers treat them as saved.
        if (_draft is null) return true;
        // Once the gate has deferred an authoritative write, further edits must
        // not attempt another live PATCH.
        if (PublishBlocked) return true;

        _savingField = true;
        await InvokeAsync(StateHasChanged);

        // The slug is sent only once confirmed available. Otherwise null is sent in its place.
        var slugToSend = _slugAvailable == true ? _slug : null;

        var request = new UpdateDraftMetadataDto(
            Title: _title,
            Description: _description,
            CategoryId: _categoryId != 0 ? _categoryId : null,
            Language: _language,
            IsAiGenerated: _isAi,
            TagNames: _tags,
            MainCharacterNames: _characters,
            Copyright: _copyright,
            MinAge: _minAge,
            Slug: slugToSend,
            AdsEnabled: _adsEnabled,
            null,
            null,
            null,
            _isAi is null);

        var ok = false;
        try
        {
            ok = await ApiClient.UpdateDraftMetadataAsync(_draft.Id, request);
        }
        catch (Exception exn) when (exn is not ObjectDisposedException)
        {
            Logger.LogWarning(exn, "Publish.PersistAsync: UpdateDraftMetadataAsync threw for draft {DraftId}.", _draft.Id);
            ok = false;
        }
        // The saving indicator is cleared whether the save succeeded or failed.
        _savingField = false;
        if (ok) _savedOnce = true;
        else
        {
            Logger.LogWarning(
                "Publish.PersistAsync: UpdateDraftMetadataAsync returned false for draft {DraftId} " +
                "— the draft metadata did NOT persist (check WebBearerTokenHandler for a 401 / " +
                "token-attachment failure). The publish gate will block on missing fields.",
                _draft.Id);
        }
        await InvokeAsync(StateHasChanged);
        return ok;
    }

    private void OnPublishAsChanged(ChangeEventArgs e)
    {
        var raw = e.Value?.ToString();
        _publishAsPseudonymId = int.TryParse(raw, out var id) ? id : null;
    }

    private void BackToEditor()
    {
        Navigation.NavigateTo($"/write/{Id}");
    }

    /// <summary>
    /// Step 1 → step 2: checks the fields the publish endpoint requires, saves the details,
    /// carries the pen-name and serial choices forward and opens the cover step.
    /// </summary>
    private async Task ContinueToCoverAsync()
    {
        // Both the missing-draft and blocked cases leave the page without any message from this
        // method.
        if (_draft is null || PublishBlocked) return;

        _errors.Clear();
        if (string.IsNullOrWhiteSpace(_title)) _errors["title"] = L["Publish_Error_TitleRequired"];
        if (string.IsNullOrWhiteSpace(_description)) _errors["description"] = L["Publish_Error_DescriptionRequired"];
        if (_categoryId == 0) _errors["category"] = L["Publish_Error_CategoryRequired"];
        if (_isAi is null) _errors["isAiGenerated"] = L["Publish_Error_AiRequired"];
        if (_draft.Chapters.Count == 0) _errors["chapters"] = L["Publish_Error_ChaptersRequired"];
        // Validation errors stop the method before any save or navigation.
        if (_errors.Count > 0) return;

        // The details must save before moving on. A failure shows the general error and keeps the
        // user on this step.
        if (!await PersistAsync())
        {
            _errors["_general"] = L["Publish_Error_Generic"];
            return;
        }

        PublishState.SetPseudonym(_publishAsPseudonymId);
        // The expected date is dropped unless the story is serialized.
        PublishState.SetSerialization(_isSerialized, _isSerialized ? _nextInstallmentExpectedAt : null);
        Navigation.NavigateTo($"/write/{Id}/publish/cover");
    }

    private void OnToneInput(ChangeEventArgs e)
    {
        _tone = e.Value?.ToString() ?? string.Empty;
    }

    private async Task GenerateDescriptionAsync()
    {
        // Generation needs at least one chapter. Otherwise nothing happens and no message is
        // shown.
        if (_draft is null || _draft.Chapters.Count == 0) return;
        _descriptionGenerationError = null;
        _isGeneratingDescription = true;
        await InvokeAsync(StateHasChanged);

        var accepted = await ApiClient.GenerateDraftDescriptionAsync(
            _draft.Id,
            string.IsNullOrWhiteSpace(_tone) ? null : _tone);
        // A rejected request shows the error immediately and starts no polling.
        if (!accepted)
        {
            _isGeneratingDescription = false;
            _descriptionGenerationError = L["Publish_AiError"];
            Logger.LogWarning(
                "Publish.GenerateDescriptionAsync: GenerateDraftDescriptionAsync returned false for draft {DraftId} (check WebBearerTokenHandler for a 401).",
                _draft.Id);
            await InvokeAsync(StateHasChanged);
            return;
        }

        await StartPollingAsync();
    }

    private Task StartPollingAsync()
    {
        // Cancels any loop that is already running, so at most one poll loop owns _pollCts.
        StopPolling();
        var cts = new CancellationTokenSource();
        _pollCts = cts;
        // The loop runs in the background, and the returned task completes immediately, so
        // awaiting StartPollingAsync does not wait for the description.
        _ = Task.Run(async () =>
        {
            var startedUtc = DateTime.UtcNow;
            using var timer = new PeriodicTimer(TimeSpan.FromMilliseconds(PollIntervalMs));
            try
            {
                while (await timer.WaitForNextTickAsync(cts.Token))
                {
                    // Guards against a cancellation that lands right after a tick.
                    if (cts.IsCancellationRequested) return;

                    StoryDetailDto? newDraft = null;
                    try
                    {
                        // Fetch errors are ignored, and the next tick simply tries again.
                        newDraft = await ApiClient.GetDraftAsync(_draft!.Id);
                    }
                    catch
                    {
                        // Keep polling.
                    }

                    // Completion is detected when the server no longer reports generation in
                    // progress. The fetched draft then replaces the local one.
                    if (newDraft is not null && !newDraft.IsGeneratingDescription)
                    {
                        _draft = newDraft;
                        _description = newDraft.Description ?? string.Empty;
                        _isGeneratingDescription = false;
                        if (!string.IsNullOrEmpty(newDraft.LastDescriptionGenerationError))
                            _descriptionGenerationError = string.Format(L["Publish_AiError_WithMessage"].Value, newDraft.LastDescriptionGenerationError);
                        else
                        {
                            _descriptionGenerationError = null;
                            _errors.Remove("description");
                        }
                        // The loop returns straight after stopping, so the disposed token is not
                        // used again.
                        StopPolling();
                        await InvokeAsync(StateHasChanged);
                        return;
                    }

                    // Checked only after a tick without completion, so the timeout fires on the
                    // first tick past 90 s.
                    if ((DateTime.UtcNow - startedUtc).TotalSeconds > PollMaxSeconds)
                    {
                        _isGeneratingDescription = false;
                        _descriptionGenerationError = L["Publish_AiTimeout"];
                        StopPolling();
                        await InvokeAsync(StateHasChanged);
                        return;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // normal shutdown
            }
        });
        return Task.CompletedTask;
    }

    private void StopPolling()
    {
        // Taking and clearing the field first makes a second call a no-op. Cancel exceptions are
        // ignored so that Dispose still runs.
        var cts = _pollCts;
        _pollCts = null;
        if (cts is not null)
        {
            try { cts.Cancel(); } catch { }
            cts.Dispose();
        }
    }

    public ValueTask DisposeAsync()
    {
        // Stops the poll loop and detaches from the gate before disposing it, so gate events
        // cannot reach the disposed component.
        StopPolling();
        if (_syncGate is not null)
        {
            _syncGate.Changed -= OnSyncGateChanged;
            _syncGate.Dispose();
        }

        return ValueTask.CompletedTask;
    }
}
