/*
 * Renders a developer page that lists the cover-upgrade log in pages of fifty rows and lets the
 * user queue either a full run or a regeneration for a single story. The first render and each
 * page change go through LoadAsync. LoadAsync fetches one page from the API client into _entries
 * and _total. The render tree then shows one of four things: an error strip, a loading line, an
 * empty note, or the table with its pager. RunNowAsync and RegenerateAsync share the _runStatus
 * and _runFailed strip state, and RegenerateAsync also copies its message into a note on the
 * story's row. Each async path has its own cancellation source, and Dispose cancels all three.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.Configuration;
using GarreLor.Shared.DTOs;
using GarreLor.Shared.Media;

namespace GarreLor.App.Shared.Pages.DeveloperPages;

/// <summary>
/// Developer-only triage view of the catalogue cover-upgrade log. Each row is
/// one story a run attempted: the before/after cover thumbnails, the outcome,
/// the template used, when it was attempted and how long the attempt took.
///
/// The log table is read-only. The run-now button queues a full cover-upgrade
/// run, and the per-row regenerate button queues a new cover for exactly one
/// story at a time.
/// </summary>
[Route("/developer/cover-upgrades")]
public class CoverUpgrades : ComponentBase, IDisposable
{
    [Inject] private IStringLocalizer<DeveloperResource> L { get; set; } = default!;
    [Inject] private ILogger<CoverUpgrades> Logger { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private IAuthState AuthState { get; set; } = default!;
    [Inject] private IFeatureFlags Flags { get; set; } = default!;
    [Inject] private IGarreLorApiClient ApiClient { get; set; } = default!;

    /// <summary>
    /// Sets both the number of rows per request and the step the pager moves _skip by, so changing
    /// it changes the fetch size and the page boundaries together.
    /// </summary>
    private const int PageSize = 50;

    /// <summary>
    /// Starts true so that a render before the first fetch finishes shows the loading line rather
    /// than the empty-log note.
    /// </summary>
    private bool _loading = true;
    private bool _loadFailed;
    private bool _running;
    private bool _runFailed;
    /// <summary>
    /// Holds the message for the run strip. RegenerateAsync writes here too, so the strip shows the
    /// result of whichever queue request finished most recently.
    /// </summary>
    private string? _runStatus;
    /// <summary>
    /// Total row count reported by the server; used with _skip to bound the pager.
    /// </summary>
    private int _total;
    /// <summary>
    /// Zero-based offset of the first shown row. Only the pager handlers change it, and they do so
    /// before reloading.
    /// </summary>
    private int _skip;
    /// <summary>
    /// Story whose regenerate request is in flight, or null. While it is set, every row's
    /// regenerate button is disabled, not only this one.
    /// </summary>
    private int? _regeneratingStoryId;
    /// <summary>
    /// Starts as an empty array so the table and range code never see null before the first page
    /// arrives.
    /// </summary>
    private IReadOnlyList<CoverUpgradeLogEntryDto> _entries = Array.Empty<CoverUpgradeLogEntryDto>();

    /// <summary>
    /// Cancellation sources for the log fetch, the run-now request and the regenerate request. Each
    /// is replaced when its path starts again, and all are cancelled in Dispose.
    /// </summary>
    private CancellationTokenSource? _cts;
    private CancellationTokenSource? _runCts;
    private CancellationTokenSource? _regenCts;

    // Per-row inline status after the most recent regenerate attempt:
    // keyed by story, cleared when the affordance is used again, drives the row's
    // inline success/failure note. Mirrors the run-now strip above the table.
    private readonly Dictionary<int, RowNote> _rowNotes = new();

    // Stories already queued for regeneration since the last load of the log.
    // Their buttons stay disabled so the same story is not queued twice from
    // this view. Held in memory only and cleared on every load.
    private readonly HashSet<int> _queuedFromThisView = new();

    /// <summary>
    /// Message and error flag for one row's note; the flag selects the error CSS modifier.
    /// </summary>
    private readonly record struct RowNote(string Message, bool Failed);

    /// <summary>
    /// One-based index of the first shown row, or 0 when the page is empty. With _skip 50 and 50
    /// entries it gives 51.
    /// </summary>
    private int RangeFrom => _entries.Count != 0 ? _skip + 1 : 0;

    /// <summary>
    /// One-based index of the last shown row. _skip 50 plus 50 entries gives 100, so the pager
    /// reads 51 to 100.
    /// </summary>
    private int RangeTo => _skip + _entries.Count;

    /// <summary>
    /// Builds the document title from two localized strings joined by a dash. It then passes
    /// BuildPageContent to AuthGate as child content, together with the developer policy name and
    /// the test id for the denied state.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
        {
            title.AddContent(2, L["Developer_CoverUpgradesTitle"].Value);
            title.AddContent(3, " — ");
            title.AddContent(4, L["Developer_Title"].Value);
        }));
        builder.CloseComponent();

        builder.OpenComponent<AuthGate>(5);
        builder.AddComponentParameter(6, "Policy", "Platform.Developer");
        builder.AddComponentParameter(7, "DeniedTestId", "developer-gate-denied");
        builder.AddAttribute(8, "ChildContent", (RenderFragment)BuildPageContent);
        builder.CloseComponent();
    }

    private void BuildPageContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "os-page cover-upgrades-page");
        builder.AddAttribute(2, "data-testid", "developer-cover-upgrades");

        // Header with back button, title and description.
        builder.OpenElement(3, "header");
        builder.AddAttribute(4, "class", "os-page__header");
        builder.OpenElement(5, "button");
        builder.AddAttribute(6, "class", "os-page__back-btn");
        builder.AddAttribute(7, "type", "button");
        // Returns to the developer index route.
        builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Navigation.NavigateTo("/developer")));
        builder.AddAttribute(9, "aria-label", L["Developer_BackToProfile"].Value);
        builder.AddMarkupContent(10, "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\"><path d=\"M19 12H5M12 5l-7 7 7 7\"></path></svg>");
        builder.CloseElement();
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "os-page__header-text");
        builder.OpenElement(13, "h1");
        builder.AddAttribute(14, "class", "os-page__title");
        builder.AddContent(15, L["Developer_CoverUpgrades_Heading"].Value);
        builder.CloseElement();
        builder.OpenElement(16, "p");
        builder.AddAttribute(17, "class", "os-page__subtitle");
        builder.AddContent(18, L["Developer_CoverUpgrades_Description"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "os-page__content");
        builder.OpenElement(21, "section");
        builder.AddAttribute(22, "class", "os-page__section");
        builder.AddAttribute(23, "aria-labelledby", "developer-cover-upgrades-heading");
        builder.OpenElement(24, "h2");
        builder.AddAttribute(25, "id", "developer-cover-upgrades-heading");
        builder.AddAttribute(26, "class", "os-page__section-heading");
        builder.AddContent(27, L["Developer_CoverUpgrades_Heading"].Value);
        builder.CloseElement();

        // Run-now strip.
        builder.OpenElement(28, "div");
        builder.AddAttribute(29, "class", "cover-upgrades-page__run");
        builder.OpenElement(30, "button");
        builder.AddAttribute(31, "class", "os-btn os-btn-primary");
        builder.AddAttribute(32, "type", "button");
        builder.AddAttribute(33, "data-testid", "cover-upgrade-run-now");
        // Disabled while a run request is pending or when the cover-upgrade flag is off.
        // RunNowAsync re-checks both conditions.
        builder.AddAttribute(34, "disabled", _running || !Flags.CatalogueCoverUpgradeEnabled);
        builder.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RunNowAsync));
        builder.AddContent(36, _running ? L["Developer_CoverUpgrades_RunQueueing"].Value : L["Developer_CoverUpgrades_RunNow"].Value);
        builder.CloseElement();
        if (!Flags.CatalogueCoverUpgradeEnabled)
        {
            builder.OpenElement(37, "p");
            builder.AddAttribute(38, "class", "cover-upgrades-page__run-note");
            builder.AddAttribute(39, "data-testid", "cover-upgrade-run-disabled-note");
            builder.AddContent(40, L["Developer_CoverUpgrades_RunDisabledNote"].Value);
            builder.CloseElement();
        }
        builder.OpenElement(41, "p");
        // When the run has not failed, the concatenation appends null, which leaves only the base
        // class with a trailing space.
        builder.AddAttribute(42, "class", "cover-upgrades-page__run-note " + (_runFailed ? "cover-upgrades-page__run-note--error" : null));
        builder.AddAttribute(43, "data-testid", "cover-upgrade-run-status");
        builder.AddAttribute(44, "aria-live", "polite");
        // Null before any request, so the paragraph renders empty but stays in the DOM as a polite
        // live region for later messages.
        builder.AddContent(45, _runStatus);
        builder.CloseElement();
        builder.CloseElement();

        // Failure takes precedence over loading and emptiness, so a failed load shows the retry
        // strip even while an older page is still held in _entries.
        if (_loadFailed)
        {
            builder.OpenElement(46, "div");
            builder.AddAttribute(47, "class", "cover-upgrades-page__error-strip");
            builder.AddAttribute(48, "aria-live", "polite");
            builder.OpenElement(49, "h3");
            builder.AddContent(50, L["Developer_CoverUpgrades_LoadFailed_Title"].Value);
            builder.CloseElement();
            builder.OpenElement(51, "p");
            builder.AddContent(52, L["Developer_CoverUpgrades_LoadFailed_Body"].Value);
            builder.CloseElement();
            builder.OpenElement(53, "button");
            builder.AddAttribute(54, "class", "os-btn os-btn-outline");
            builder.AddAttribute(55, "type", "button");
            // Retry reloads the same offset, because _skip is not reset.
            builder.AddAttribute(56, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ReloadAsync));
            builder.AddContent(57, L["Admin_RetryButton"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (_loading)
        {
            builder.OpenElement(58, "p");
            builder.AddAttribute(59, "data-testid", "developer-cover-upgrades-loading");
            builder.AddContent(60, L["Developer_CoverUpgrades_Loading"].Value);
            builder.CloseElement();
        }
        else if (_entries.Count == 0)
        {
            builder.OpenElement(61, "p");
            builder.AddAttribute(62, "data-testid", "cover-upgrade-empty");
            builder.AddContent(63, L["Developer_CoverUpgrades_Empty"].Value);
            builder.CloseElement();
        }
        else
        {
            BuildTable(builder);
            BuildPager(builder);
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    private void BuildTable(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "cover-upgrades-page__table-wrap");
        builder.OpenElement(2, "table");
        builder.AddAttribute(3, "class", "cover-upgrades-page__table");
        builder.AddAttribute(4, "data-testid", "cover-upgrade-table");

        builder.OpenElement(5, "thead");
        builder.OpenElement(6, "tr");
        builder.OpenElement(7, "th");
        builder.AddContent(8, L["Developer_CoverUpgrades_TableStory"].Value);
        builder.CloseElement();
        builder.OpenElement(9, "th");
        builder.AddContent(10, L["Developer_CoverUpgrades_TableBefore"].Value);
        builder.CloseElement();
        builder.OpenElement(11, "th");
        builder.AddContent(12, L["Developer_CoverUpgrades_TableAfter"].Value);
        builder.CloseElement();
        builder.OpenElement(13, "th");
        builder.AddContent(14, L["Developer_CoverUpgrades_TableOutcome"].Value);
        builder.CloseElement();
        builder.OpenElement(15, "th");
        builder.AddContent(16, L["Developer_CoverUpgrades_TableTemplate"].Value);
        builder.CloseElement();
        builder.OpenElement(17, "th");
        builder.AddContent(18, L["Developer_CoverUpgrades_TableAttempted"].Value);
        builder.CloseElement();
        builder.OpenElement(19, "th");
        builder.AddContent(20, L["Developer_CoverUpgrades_TableDuration"].Value);
        builder.CloseElement();
        builder.OpenElement(21, "th");
        builder.AddContent(22, L["Developer_CoverUpgrades_TableActions"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(23, "tbody");
        foreach (var entry in _entries)
        {
            builder.OpenElement(24, "tr");
            builder.AddAttribute(25, "data-testid", "cover-upgrade-row");

            builder.OpenElement(26, "td");
            builder.OpenElement(27, "a");
            builder.AddAttribute(28, "data-testid", "cover-upgrade-story-link");
            // The story link is built from the slug alone.
            builder.AddAttribute(29, "href", "/stories/" + entry.StorySlug);
            builder.AddContent(30, entry.StoryTitle);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(31, "td");
            builder.OpenElement(32, "img");
            builder.AddAttribute(33, "data-testid", "cover-upgrade-before");
            builder.AddAttribute(34, "class", "cover-upgrades-page__thumb");
            builder.AddAttribute(35, "src", CoverUrlResolver.ResolveRelative(entry.BeforeCoverUrl));
            builder.AddAttribute(36, "alt", "");
            builder.AddAttribute(37, "loading", "lazy");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(38, "td");
            // With no after URL, the cell shows the failure reason instead, and a dash when that
            // is null too.
            if (!string.IsNullOrWhiteSpace(entry.AfterCoverUrl))
            {
                builder.OpenElement(39, "img");
                builder.AddAttribute(40, "data-testid", "cover-upgrade-after");
                builder.AddAttribute(41, "class", "cover-upgrades-page__thumb");
                builder.AddAttribute(42, "src", CoverUrlResolver.ResolveRelative(entry.AfterCoverUrl));
                builder.AddAttribute(43, "alt", "");
                builder.AddAttribute(44, "loading", "lazy");
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(45, "span");
                builder.AddAttribute(46, "class", "cover-upgrades-page__failure-reason");
                builder.AddContent(47, entry.FailureReason ?? "—");
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(48, "td");
            builder.OpenElement(49, "span");
            builder.AddAttribute(50, "data-testid", "cover-upgrade-outcome");
            // The badge class and the label come from the same outcome string. An unknown outcome
            // gets the warning badge and its raw text.
            builder.AddAttribute(51, "class", "os-badge " + OutcomeBadgeClass(entry.Outcome));
            builder.AddContent(52, OutcomeLabel(entry.Outcome));
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(53, "td");
            builder.AddContent(54, entry.TemplateId ?? "—");
            builder.CloseElement();

            builder.OpenElement(55, "td");
            // Minute precision with a literal UTC suffix. In a .NET custom format the ':' is the
            // current culture's time separator, so the text can vary by culture.
            builder.AddContent(56, entry.AttemptedAtUtc.ToString("yyyy-MM-dd HH:mm 'UTC'"));
            builder.CloseElement();

            builder.OpenElement(57, "td");
            builder.AddContent(58, entry.DurationMs);
            builder.AddContent(59, " ms");
            builder.CloseElement();

            builder.OpenElement(60, "td");
            builder.OpenElement(61, "button");
            builder.AddAttribute(62, "class", "os-btn os-btn-outline os-btn-sm");
            builder.AddAttribute(63, "type", "button");
            builder.AddAttribute(64, "data-testid", "cover-upgrade-regenerate");
            // Disabled during a run, during any row's regeneration, once this story has been
            // queued since the last load, or when the flag is off. RegenerateAsync repeats this
            // test before doing anything.
            builder.AddAttribute(65, "disabled", _running || _regeneratingStoryId is not null || _queuedFromThisView.Contains(entry.StoryId) || !Flags.CatalogueCoverUpgradeEnabled);
            // Each foreach iteration captures its own entry, so the click passes this row's story
            // id and title.
            builder.AddAttribute(66, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RegenerateAsync(entry.StoryId, entry.StoryTitle)));
            // Only the row in flight shows the queueing label; the other rows are just disabled.
            builder.AddContent(67, _regeneratingStoryId == entry.StoryId
                ? L["Developer_CoverUpgrades_RegenerateQueueing"].Value
                : L["Developer_CoverUpgrades_Regenerate"].Value);
            builder.CloseElement();
            // A note appears only after this view regenerated the story. It disappears on the next
            // load, because LoadAsync clears the map.
            if (_rowNotes.TryGetValue(entry.StoryId, out var note))
            {
                builder.OpenElement(68, "p");
                builder.AddAttribute(69, "class", "cover-upgrades-page__row-note " + (note.Failed ? "cover-upgrades-page__row-note--error" : null));
                builder.AddAttribute(70, "data-testid", "cover-upgrade-row-status");
                builder.AddContent(71, note.Message);
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    private void BuildPager(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "cover-upgrades-page__pager");
        builder.OpenElement(2, "span");
        builder.AddAttribute(3, "class", "cover-upgrades-page__pager-range");
        // The localized pattern receives from, to and total as placeholders 0, 1 and 2. A last
        // page of 30 rows after skip 100, with total 130, gives 101, 130 and 130.
        builder.AddContent(4, string.Format(L["Developer_CoverUpgrades_PageRange"].Value, RangeFrom, RangeTo, _total));
        builder.CloseElement();
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "cover-upgrades-page__pager-buttons");
        builder.OpenElement(7, "button");
        builder.AddAttribute(8, "class", "os-btn os-btn-outline");
        builder.AddAttribute(9, "type", "button");
        builder.AddAttribute(10, "data-testid", "cover-upgrade-prev-page");
        // Previous is disabled on the first page.
        builder.AddAttribute(11, "disabled", _skip <= 0);
        builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GoToPreviousPageAsync));
        builder.AddContent(13, L["Developer_CoverUpgrades_PrevPage"].Value);
        builder.CloseElement();
        builder.OpenElement(14, "button");
        builder.AddAttribute(15, "class", "os-btn os-btn-outline");
        builder.AddAttribute(16, "type", "button");
        builder.AddAttribute(17, "data-testid", "cover-upgrade-next-page");
        // Next is disabled once the shown rows reach the server total. For example, skip 50 with
        // 50 entries and total 100 gives 100 >= 100.
        builder.AddAttribute(18, "disabled", _skip + _entries.Count >= _total);
        builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GoToNextPageAsync));
        builder.AddContent(20, L["Developer_CoverUpgrades_NextPage"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The first load runs at offset 0, since _skip starts at its default.
    /// </summary>
    protected override Task OnInitializedAsync() => LoadAsync();

    private async Task LoadAsync()
    {
        // Consume the auth state read-only — the role gate already ran in the
        // page's auth gate before this load.
        _ = AuthState.IsLoggedIn;

        // Cancels the token given to any earlier fetch. A client that honours it ends that fetch
        // with OperationCanceledException, which is caught below and returns before _entries is
        // assigned.
        _cts?.Cancel();
        _cts = new CancellationTokenSource();
        var cancellationToken = _cts.Token;

        _loading = true;
        _loadFailed = false;
        // Row notes are dropped along with the queued set, so a note never outlives the page it
        // was written on.
        _rowNotes.Clear();
        _queuedFromThisView.Clear();
        // Renders the loading line before the await.
        StateHasChanged();

        try
        {
            var page = await ApiClient.GetCoverUpgradeLogAsync(_skip, PageSize, cancellationToken);
            // A null page counts as a failed load. The previous _entries and _total stay, but the
            // failure strip hides them.
            if (page is null)
            {
                _loadFailed = true;
                return;
            }

            _entries = page.Entries;
            _total = page.Total;
        }
        catch (OperationCanceledException) { return; }
        catch (Exception ex)
        {
            // Any other exception is logged and turned into the failure strip instead of escaping
            // the handler.
            Logger.LogError(ex, "Catalogue cover upgrade log load failed.");
            _loadFailed = true;
        }
        finally
        {
            // Runs on every exit, including the null-page and cancelled returns, so the loading
            // flag is cleared and a render follows.
            _loading = false;
            StateHasChanged();
        }
    }

    private Task ReloadAsync() => LoadAsync();

    /// <summary>
    /// Queues an immediate cover-upgrade run. The button is disabled while the
    /// request is in flight and re-enabled as soon as the server answers.
    /// </summary>
    private async Task RunNowAsync()
    {
        _ = AuthState.IsLoggedIn;

        // Repeats the button's disabled test, so a call while a run is pending or with the flag
        // off does nothing.
        if (_running || !Flags.CatalogueCoverUpgradeEnabled)
            return;

        _running = true;
        _runFailed = false;
        _runStatus = null;
        // Renders the queueing label and the disabled button before the request starts.
        StateHasChanged();

        try
        {
            // The previous run source is cancelled and disposed before a new one is created for
            // this request.
            _runCts?.Cancel();
            _runCts?.Dispose();
            _runCts = new CancellationTokenSource();
            var queued = await ApiClient.QueueCoverUpgradeRunAsync(_runCts.Token);

            // A null reply counts as a failure and gets the generic message.
            if (queued is null)
            {
                _runFailed = true;
                // The localized value converts implicitly to string when assigned.
                _runStatus = L["Developer_CoverUpgrades_RunFailed"];
            }
            else if (queued.Queued)
            {
                _runStatus = L["Developer_CoverUpgrades_RunQueued"];
            }
            else if (queued.Reason == "flag_off")
            {
                _runFailed = true;
                _runStatus = L["Developer_CoverUpgrades_RunFlagOff"];
            }
            else
            {
                _runFailed = true;
                _runStatus = L["Developer_CoverUpgrades_RunFailed"];
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Queueing a catalogue cover upgrade run failed.");
            _runFailed = true;
            _runStatus = L["Developer_CoverUpgrades_RunFailed"];
        }
        finally
        {
            // Clears the pending flag on success and on failure, which re-enables the button.
            _running = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Queues a cover regeneration for one row's story
    /// (<paramref name="storyId"/>). Only one regeneration request is in flight
    /// at a time, and a story queued from this view is not queued again until
    /// the log is reloaded.
    /// </summary>
    private async Task RegenerateAsync(int storyId, string storyTitle)
    {
        _ = AuthState.IsLoggedIn;

        // Same test as the row button's disabled attribute, so a blocked call returns without
        // changing any state.
        if (_running || _regeneratingStoryId is not null || _queuedFromThisView.Contains(storyId) || !Flags.CatalogueCoverUpgradeEnabled)
            return;

        _regeneratingStoryId = storyId;
        // Resets the shared strip, so a run-now message is replaced by this request's outcome.
        _runFailed = false;
        _runStatus = null;
        // Removes the story's old note so that it is hidden while the new request is pending.
        _rowNotes.Remove(storyId);
        StateHasChanged();

        try
        {
            // As with the run path, the previous regenerate source is cancelled and disposed
            // before a fresh one is created.
            _regenCts?.Cancel();
            _regenCts?.Dispose();
            _regenCts = new CancellationTokenSource();
            var queued = await ApiClient.QueueCoverUpgradeRegenerationAsync(storyId, _regenCts.Token);

            if (queued is null)
            {
                _runFailed = true;
                _runStatus = L["Developer_CoverUpgrades_RegenerateFailed"];
            }
            else if (queued.Queued)
            {
                // Remember the queue so the row's button stays disabled instead
                // of inviting a duplicate queue.
                _queuedFromThisView.Add(storyId);
                // Passes the story title as the format argument of the localized queued message.
                _runStatus = L["Developer_CoverUpgrades_RegenerateQueued", storyTitle];
            }
            else if (queued.Reason == "flag_off")
            {
                _runFailed = true;
                _runStatus = L["Developer_CoverUpgrades_RegenerateFlagOff"];
            }
            else if (queued.Reason == "not_eligible")
            {
                _runFailed = true;
                _runStatus = L["Developer_CoverUpgrades_RegenerateNotEligible"];
            }
            else
            {
                _runFailed = true;
                _runStatus = L["Developer_CoverUpgrades_RegenerateFailed"];
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Queueing a cover regeneration for story {StoryId} failed.", storyId);
            _runFailed = true;
            _runStatus = L["Developer_CoverUpgrades_RegenerateFailed"];
        }
        finally
        {
            // Releases the single in-flight slot, so the other rows' buttons enable again. A story
            // just queued stays disabled through _queuedFromThisView.
            _regeneratingStoryId = null;
            // Copies the strip message into the row note. Every branch above sets a message, so
            // the row gets a note unless the localized text is empty. For example, a story queued
            // successfully gets a non-error note.
            if (!string.IsNullOrEmpty(_runStatus))
                _rowNotes[storyId] = new RowNote(_runStatus, _runFailed);
            StateHasChanged();
        }
    }

    private Task GoToPreviousPageAsync()
    {
        // Consume the auth state — the role gate already ran before this
        // handler, nothing re-fetches it from here.
        _ = AuthState.IsLoggedIn;

        // Does nothing on the first page.
        if (_skip <= 0) return Task.CompletedTask;
        // Math.Max keeps the offset from dropping below zero.
        _skip = Math.Max(0, _skip - PageSize);
        return LoadAsync();
    }

    private Task GoToNextPageAsync()
    {
        _ = AuthState.IsLoggedIn;

        // Stops when the current page already reaches the total, matching the next button's
        // disabled test.
        if (_skip + _entries.Count >= _total) return Task.CompletedTask;
        // Advances by PageSize, not by _entries.Count.
        _skip += PageSize;
        return LoadAsync();
    }

    /// <summary>Label for the Succeeded/Failed outcome badge.</summary>
    private string OutcomeLabel(string outcome) => outcome switch
    {
        "Succeeded" => L["Developer_CoverUpgrades_Outcome_Succeeded"],
        "Failed" => L["Developer_CoverUpgrades_Outcome_Failed"],
        _ => outcome,
    };

    /// <summary>
    /// Badge modifier for the outcome: success, error, or a warning for any
    /// other value.
    /// </summary>
    private static string OutcomeBadgeClass(string outcome) => outcome switch
    {
        "Succeeded" => "os-badge-success",
        "Failed" => "os-badge-error",
        _ => "os-badge-warning",
    };

    /// <summary>
    /// Cancels and disposes all three sources when the component is disposed, so any request still
    /// awaiting sees a cancelled token. The null-conditional calls skip sources that were never
    /// created.
    /// </summary>
    public void Dispose()
    {
        _cts?.Cancel();
        _cts?.Dispose();
        _runCts?.Cancel();
        _runCts?.Dispose();
        _regenCts?.Cancel();
        _regenCts?.Dispose();
    }
}
