/*
 * Builds a search-index admin page by hand in BuildRenderTree, inside an AuthGate given the
 * Platform.Staff policy. The page shows index and source counts, starts reindex, purge-orphans and
 * full-rebuild operations through the API client, and follows the running operation until it ends.
 * Loading stats on init or refresh may adopt the server's active operation, and a start response
 * adopts the operation it returns. Adopting cancels any earlier poll loop and starts a new
 * PeriodicTimer loop driven by the injected TimeProvider. When a polled snapshot turns terminal,
 * the matching panel's result line is set from its state and counts, and both stats and the
 * operations table are reloaded. The two confirm prompts are native dialog elements: a pair of
 * flags per dialog is synced to the browser after each render through JS interop.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs.Admin;

namespace GarreLor.App.Shared.Pages.AdminPages;

/// <summary>Platform-staff search-index admin page (<c>/admin/search</c>,
/// shown only to the <c>Platform.Staff</c> policy).
///
/// <para><b>Purpose.</b> Operator visibility and one-click recovery for the
/// search index: a per-kind stats panel, a reindex button, a delete-orphans
/// button, a Full rebuild button, progress polling of the running operation
/// and a table of the last operations.</para>
///
/// <para><b>Reattach.</b> On every stats reload the page checks the
/// response's <c>ActiveOperation</c> and starts tracking it when it is still
/// running and not already tracked, so a reload picks up an operation that
/// another page instance started.</para>
///
/// <para><b>Confirm dialogs.</b> Purge orphans and Full rebuild each open a
/// modal <c>&lt;dialog&gt;</c> with Confirm / Cancel; Confirm fires the
/// request, Cancel and Escape close it.</para>
///
/// <para><b>Progress polling.</b> A single <see cref="PeriodicTimer"/>
/// (<see cref="PollInterval"/>) fetches the tracked operation until it reaches
/// a terminal state, is superseded, or the component is disposed.</para>
///
/// <para><b>Localisation.</b> Every user-visible string goes through
/// <see cref="IStringLocalizer{TResource}"/> over
/// <see cref="SearchIndexResource"/>.</para> </summary>
[Route("/admin/search")]
public class SearchIndex : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Api carries every server call the page makes: stats, the operations list, single-operation
    /// snapshots and the three start requests.
    /// </summary>
    [Inject] private IGarreLorApiClient Api { get; set; } = null!;
    /// <summary>
    /// L resolves every resource key used below; Text and the label helpers read it, and keys such
    /// as OperationRunningBody are format strings filled with string.Format.
    /// </summary>
    [Inject] private IStringLocalizer<SearchIndexResource> L { get; set; } = null!;
    [Inject] private IAuthState AuthState { get; set; } = null!;
    /// <summary>
    /// JS is used only to show and close the two dialog elements, through the garrelorDialog.show
    /// and garrelorDialog.close functions.
    /// </summary>
    [Inject] private IJSRuntime JS { get; set; } = null!;

    /// <summary>Clock for the polling timer; injectable so tests can supply
    /// a fake one.</summary>
    [Inject] private TimeProvider Clock { get; set; } = null!;

    /// <summary>Delay between two polls of the tracked operation.</summary>
    internal static readonly TimeSpan PollInterval = TimeSpan.FromSeconds(3);

    /// <summary>
    /// Added with AddMarkupContent, so it is inserted as raw HTML rather than text; it appears in
    /// the running banner and inside a busy Confirm button.
    /// </summary>
    private const string SpinnerMarkup = "<span class=\"os-spinner os-spinner-inline\" aria-hidden=\"true\"></span>";

    /// <summary>
    /// Resource keys for the stats table headers, in the same order as the cells each row writes:
    /// kind, index count, source count, delta.
    /// </summary>
    private static readonly string[] StatsColumnKeys =
    {
        "StatsColKind", "StatsColIndex", "StatsColSource", "StatsColDelta",
    };

    /// <summary>
    /// Header keys for the operations table, matching the seven cells each row writes: kind, state,
    /// started, finished, indexed, orphans and detail.
    /// </summary>
    private static readonly string[] OperationColumnKeys =
    {
        "OperationsColKind", "OperationsColState", "OperationsColStarted", "OperationsColFinished",
        "OperationsColIndexed", "OperationsColOrphans", "OperationsColDetail",
    };

    // ---------------- State ----------------

    private SearchIndexStatsDto? _stats;
    /// <summary>
    /// True only while RefreshStatsAsync awaits the API; it disables the refresh button and takes
    /// precedence over the error and content views.
    /// </summary>
    private bool _statsLoading;
    /// <summary>
    /// Set when the stats call returns null and cleared at the start of the next refresh; _stats
    /// keeps its last good value meanwhile.
    /// </summary>
    private bool _statsError;

    /// <summary>The operation the page is currently tracking -- the one it
    /// started itself or the one the stats response reported as active.
    /// Drives the Running banner and the polling timer.</summary>
    private SearchIndexOperationDto? _trackedOperation;

    /// <summary>Cancellation source for the polling timer. Cancelled and
    /// replaced when a new operation is adopted (the previous one was
    /// superseded) and cancelled when the component is disposed. Null while
    /// nothing is being polled.</summary>
    private CancellationTokenSource? _pollCts;

    /// <summary>Consecutive-miss cap: after this many polls in a row return
    /// no operation, the polling loop drops the tracked operation so a
    /// phantom operation doesn't keep the page busy forever.</summary>
    internal const int MaxConsecutivePollMisses = 20;

    // Reindex result line.
    private bool _reindexBusy;
    /// <summary>
    /// Each action keeps its own style and message; a null message hides that panel's result line
    /// entirely.
    /// </summary>
    private ResultStyle _reindexStyle = ResultStyle.Ok;
    private string? _reindexMessage;

    // ---- Purge dialog (purge-orphans confirm) ----
    private ElementReference _purgeDialogRef;
    /// <summary>
    /// _purgeConfirmOpen is what the page wants, while _purgeDialogModalOpen records whether the
    /// browser dialog has actually been shown; SyncDialogAsync compares the two after each render
    /// and calls JS only when they differ.
    /// </summary>
    private bool _purgeConfirmOpen;
    private bool _purgeDialogModalOpen;
    /// <summary>
    /// True while the purge start request is in flight; it disables the panel button and both
    /// dialog buttons and turns Cancel into a no-op.
    /// </summary>
    private bool _purgeBusy;
    private ResultStyle _purgeStyle = ResultStyle.Ok;
    private string? _purgeMessage;

    // ---- Rebuild dialog (Full rebuild confirm) -- a second dialog with its
    // own open state, busy flag and result line. ----
    private ElementReference _rebuildDialogRef;
    /// <summary>
    /// Same desired-versus-shown pair as the purge dialog, reconciled by its own SyncDialogAsync
    /// call.
    /// </summary>
    private bool _rebuildConfirmOpen;
    private bool _rebuildDialogModalOpen;
    private bool _rebuildBusy;
    private ResultStyle _rebuildStyle = ResultStyle.Ok;
    private string? _rebuildMessage;

    // Last operations table content.
    private IReadOnlyList<SearchIndexOperationDto> _operations = Array.Empty<SearchIndexOperationDto>();

    /// <summary>
    /// True while a non-terminal operation is tracked. It disables all three action buttons and
    /// switches their labels to the running text, so no second operation can be started from this
    /// page while one is followed.
    /// </summary>
    private bool AnyOperationRunning => _trackedOperation is not null && !_trackedOperation.IsTerminal;

    /// <summary>
    /// Maps ResultStyle to the modifier class placed after search-admin__result; any value other
    /// than Warn or Error, Ok included, gets the ok class.
    /// </summary>
    private static string CssClassFor(ResultStyle style) => style switch
    {
        ResultStyle.Warn => "search-admin__result--warn",
        ResultStyle.Error => "search-admin__result--error",
        _ => "search-admin__result--ok",
    };

    /// <summary>
    /// Returns the localized value for key; helpers that return L[key] directly rely on
    /// LocalizedString's implicit conversion to string instead.
    /// </summary>
    private string Text(string key) => L[key].Value;

    // ------------- Rendering -------------

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The whole page is handed to AuthGate as ChildContent, together with the policy name and
        // a test id for its denied view, so BuildPageContent runs only when AuthGate renders that
        // fragment.
        builder.OpenComponent<AuthGate>(0);
        builder.AddComponentParameter(1, "Policy", "Platform.Staff");
        builder.AddComponentParameter(2, "DeniedTestId", "management-gate-denied");
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)BuildPageContent);
        builder.CloseComponent();
    }

    private void BuildPageContent(RenderTreeBuilder builder)
    {
        // The PageTitle resource feeds both the document title and the h1 below.
        builder.OpenComponent<PageTitle>(0);
        builder.AddComponentParameter(1, "ChildContent",
            (RenderFragment)(title => title.AddContent(0, Text("PageTitle"))));
        builder.CloseComponent();

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "search-admin");
        builder.AddAttribute(4, "data-testid", "admin-search-page");

        builder.OpenElement(5, "header");
        builder.AddAttribute(6, "class", "search-admin__head");
        builder.OpenElement(7, "h1");
        builder.AddContent(8, Text("PageTitle"));
        builder.CloseElement();
        builder.OpenElement(9, "p");
        builder.AddAttribute(10, "class", "search-admin__lede");
        builder.AddContent(11, Text("PageDescription"));
        builder.CloseElement();
        builder.CloseElement();

        // Each helper numbers its own frames from 0. Wrapping each call in a region keeps those
        // sequence numbers from colliding with the ones around it, which the render tree diff
        // depends on.
        builder.OpenRegion(12);
        BuildRunningBanner(builder);
        builder.CloseRegion();

        builder.OpenRegion(13);
        BuildStatsPanel(builder);
        builder.CloseRegion();

        builder.OpenRegion(14);
        BuildReindexPanel(builder);
        builder.CloseRegion();

        builder.OpenRegion(15);
        BuildPurgePanel(builder);
        builder.CloseRegion();

        builder.OpenRegion(16);
        BuildRebuildPanel(builder);
        builder.CloseRegion();

        builder.OpenRegion(17);
        BuildOperationsPanel(builder);
        builder.CloseRegion();

        builder.CloseElement();

        builder.OpenRegion(18);
        // The dialogs sit outside the page div. Each call passes a lambda that stores the captured
        // ElementReference in the field later used by SyncDialogAsync and DisposeAsync, plus the
        // native close, Cancel and Confirm handlers.
        BuildConfirmDialog(builder, "purge", "Purge", "search-admin-confirm", _purgeBusy,
            value => _purgeDialogRef = value,
            HandlePurgeDialogClosed, ClosePurgeConfirmAsync, ConfirmPurgeAsync);
        builder.CloseRegion();

        builder.OpenRegion(19);
        BuildConfirmDialog(builder, "rebuild", "Rebuild", "search-admin-confirm search-admin-confirm--danger", _rebuildBusy,
            value => _rebuildDialogRef = value,
            HandleRebuildDialogClosed, CloseRebuildConfirmAsync, ConfirmRebuildAsync);
        builder.CloseRegion();
    }

    private void BuildRunningBanner(RenderTreeBuilder builder)
    {
        // Nothing is rendered unless a non-terminal operation is tracked, the same test as
        // AnyOperationRunning.
        var running = _trackedOperation;
        if (running is null || running.IsTerminal) { return; }

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "search-admin__running-banner");
        builder.AddAttribute(2, "role", "status");
        builder.AddAttribute(3, "data-testid", "admin-search-operation-running");
        builder.AddMarkupContent(4, SpinnerMarkup);
        builder.OpenElement(5, "div");
        builder.OpenElement(6, "strong");
        builder.AddContent(7, Text("OperationRunningHeading"));
        builder.CloseElement();
        builder.OpenElement(8, "p");
        // OperationRunningBody takes four arguments: kind label, replica, local start time and
        // elapsed time. Elapsed is computed from the clock at render time, so it only advances
        // when the page re-renders, as it does after each poll that returns a snapshot.
        builder.AddContent(9, string.Format(L["OperationRunningBody"].Value,
            OperationKindLabel(running.Kind),
            running.Replica,
            running.StartedAtUtc.ToLocalTime(),
            FormatElapsed(DateTime.UtcNow - running.StartedAtUtc)));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    private void BuildStatsPanel(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "search-admin__panel");
        builder.AddAttribute(2, "data-testid", "admin-search-stats");
        builder.OpenElement(3, "section");
        builder.AddAttribute(4, "class", "search-admin__section");

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "search-admin__section-head");
        builder.OpenElement(7, "h2");
        builder.AddAttribute(8, "class", "search-admin__section-title");
        builder.AddContent(9, Text("StatsHeading"));
        builder.CloseElement();
        builder.OpenElement(10, "button");
        builder.AddAttribute(11, "type", "button");
        builder.AddAttribute(12, "class", "os-btn os-btn-outline os-btn-sm");
        // Disabled while a load is pending, so this button cannot start a second stats request on
        // top of it.
        builder.AddAttribute(13, "disabled", _statsLoading);
        builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RefreshStatsAsync));
        builder.AddAttribute(15, "data-testid", "admin-search-stats-refresh");
        builder.AddContent(16, Text("StatsRefreshButton"));
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(17, "p");
        builder.AddAttribute(18, "class", "search-admin__section-body");
        builder.AddContent(19, Text("StatsBody"));
        builder.CloseElement();

        // Only one state is shown, in this order: loading, error, not configured, then the stats.
        // With no stats yet and no error, nothing appears below the body text.
        if (_statsLoading)
        {
            builder.OpenElement(20, "p");
            builder.AddAttribute(21, "class", "search-admin__hint");
            builder.AddAttribute(22, "data-testid", "admin-search-stats-loading");
            builder.AddContent(23, Text("StatsLoading"));
            builder.CloseElement();
        }
        else if (_statsError)
        {
            builder.OpenElement(24, "p");
            builder.AddAttribute(25, "class", "search-admin__result search-admin__result--error");
            builder.AddAttribute(26, "role", "alert");
            builder.AddAttribute(27, "data-testid", "admin-search-stats-error");
            builder.AddContent(28, Text("StatsError"));
            builder.CloseElement();
        }
        else if (_stats is { Configured: false })
        {
            // A response with Configured false shows only this hint and none of the counts.
            builder.OpenElement(29, "p");
            builder.AddAttribute(30, "class", "search-admin__hint");
            builder.AddAttribute(31, "data-testid", "admin-search-stats-not-configured");
            builder.AddContent(32, Text("StatsNotConfigured"));
            builder.CloseElement();
        }
        else if (_stats is not null)
        {
            builder.OpenRegion(33);
            BuildStatsContent(builder, _stats);
            builder.CloseRegion();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    private void BuildStatsContent(RenderTreeBuilder builder, SearchIndexStatsDto stats)
    {
        // A positive delta means the index holds more entries than the source. For example, 105
        // indexed against 100 source gives +5 and the warn card, while 95 against 100 gives -5
        // with no warn class.
        var totalDelta = stats.TotalIndexCount - stats.TotalSourceCount;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "search-admin__stat-cards");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "search-admin__stat-card");
        builder.OpenElement(4, "span");
        builder.AddContent(5, Text("StatsTotalIndexLabel"));
        builder.CloseElement();
        builder.OpenElement(6, "strong");
        builder.AddContent(7, stats.TotalIndexCount);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "search-admin__stat-card");
        builder.OpenElement(10, "span");
        builder.AddContent(11, Text("StatsTotalSourceLabel"));
        builder.CloseElement();
        builder.OpenElement(12, "strong");
        builder.AddContent(13, stats.TotalSourceCount);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "search-admin__stat-card " + (totalDelta > 0 ? "search-admin__stat-card--warn" : ""));
        builder.OpenElement(16, "span");
        builder.AddContent(17, Text("StatsTotalDeltaLabel"));
        builder.CloseElement();
        builder.OpenElement(18, "strong");
        builder.AddContent(19, FormatDelta(totalDelta));
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();

        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "search-admin__stats-table-wrap");
        builder.OpenElement(22, "table");
        builder.AddAttribute(23, "class", "search-admin__stats-table");
        builder.AddAttribute(24, "data-testid", "admin-search-stats-table");
        builder.OpenElement(25, "thead");
        builder.OpenElement(26, "tr");
        // Header cells come from StatsColumnKeys; the loop reuses the same sequence numbers on
        // each iteration, as Blazor expects for repeated siblings.
        foreach (var key in StatsColumnKeys)
        {
            builder.OpenElement(27, "th");
            builder.AddContent(28, Text(key));
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(29, "tbody");
        // One row per ByKind entry in response order; the row test id carries the raw kind, while
        // the first cell shows KindLabel's localized name.
        foreach (var row in stats.ByKind)
        {
            // Same delta rule as the total: only a positive value gets the warn class.
            var delta = row.IndexCount - row.SourceCount;
            builder.OpenElement(30, "tr");
            builder.AddAttribute(31, "data-testid", "admin-search-stats-row-" + row.Kind);
            builder.OpenElement(32, "td");
            builder.AddContent(33, KindLabel(row.Kind));
            builder.CloseElement();
            builder.OpenElement(34, "td");
            builder.AddContent(35, row.IndexCount);
            builder.CloseElement();
            builder.OpenElement(36, "td");
            builder.AddContent(37, row.SourceCount);
            builder.CloseElement();
            builder.OpenElement(38, "td");
            builder.AddAttribute(39, "class", delta > 0 ? "search-admin__delta--warn" : "");
            builder.AddContent(40, FormatDelta(delta));
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    private void BuildReindexPanel(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "search-admin__panel");

        builder.OpenRegion(2);
        BuildTextSection(builder, "InfoHeading", "InfoBody");
        builder.CloseRegion();

        builder.OpenRegion(3);
        BuildTextSection(builder, "WhenHeading", "WhenBody");
        builder.CloseRegion();

        builder.OpenRegion(4);
        // busy combines this button's own request with any tracked operation, so the button is
        // disabled and labelled ReindexRunning while the page follows an operation of any kind.
        BuildActionButton(builder, "os-btn os-btn--primary", _reindexBusy || AnyOperationRunning,
            ReindexAsync, "admin-search-reindex", "ReindexButton", "ReindexRunning");
        builder.CloseRegion();

        builder.OpenRegion(5);
        BuildResultLine(builder, _reindexMessage, _reindexStyle, "admin-search-result");
        builder.CloseRegion();

        builder.CloseElement();
    }

    private void BuildPurgePanel(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "search-admin__panel");

        builder.OpenRegion(2);
        BuildTextSection(builder, "PurgeHeading", "PurgeBody");
        builder.CloseRegion();

        builder.OpenRegion(3);
        // This button only opens the confirm dialog; the purge request itself is sent from
        // ConfirmPurgeAsync.
        BuildActionButton(builder, "os-btn os-btn-danger", _purgeBusy || AnyOperationRunning,
            OpenPurgeConfirmAsync, "admin-search-purge-open", "PurgeButton", "PurgeRunning");
        builder.CloseRegion();

        builder.OpenRegion(4);
        BuildResultLine(builder, _purgeMessage, _purgeStyle, "admin-search-purge-result");
        builder.CloseRegion();

        builder.CloseElement();
    }

    private void BuildRebuildPanel(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "search-admin__panel search-admin__panel--danger");

        builder.OpenRegion(2);
        BuildTextSection(builder, "RebuildHeading", "RebuildBody");
        builder.CloseRegion();

        builder.OpenRegion(3);
        // As with purge, this opens the rebuild confirm dialog, and ConfirmRebuildAsync sends the
        // actual request.
        BuildActionButton(builder, "os-btn os-btn-danger", _rebuildBusy || AnyOperationRunning,
            OpenRebuildConfirmAsync, "admin-search-rebuild-open", "RebuildButton", "RebuildRunning");
        builder.CloseRegion();

        builder.OpenRegion(4);
        BuildResultLine(builder, _rebuildMessage, _rebuildStyle, "admin-search-rebuild-result");
        builder.CloseRegion();

        builder.CloseElement();
    }

    private void BuildOperationsPanel(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "search-admin__panel");
        builder.AddAttribute(2, "data-testid", "admin-search-operations");
        builder.OpenElement(3, "section");
        builder.AddAttribute(4, "class", "search-admin__section");
        builder.OpenElement(5, "h2");
        builder.AddAttribute(6, "class", "search-admin__section-title");
        builder.AddContent(7, Text("OperationsHeading"));
        builder.CloseElement();
        builder.OpenElement(8, "p");
        builder.AddAttribute(9, "class", "search-admin__section-body");
        builder.AddContent(10, Text("OperationsBody"));
        builder.CloseElement();

        // An empty list, including the initial empty array shown before the first load completes,
        // renders the OperationsEmpty hint instead of the table.
        if (_operations.Count == 0)
        {
            builder.OpenElement(11, "p");
            builder.AddAttribute(12, "class", "search-admin__hint");
            builder.AddAttribute(13, "data-testid", "admin-search-operations-empty");
            builder.AddContent(14, Text("OperationsEmpty"));
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "search-admin__stats-table-wrap");
            builder.OpenElement(17, "table");
            builder.AddAttribute(18, "class", "search-admin__stats-table");
            builder.AddAttribute(19, "data-testid", "admin-search-operations-table");
            builder.OpenElement(20, "thead");
            builder.OpenElement(21, "tr");
            foreach (var key in OperationColumnKeys)
            {
                builder.OpenElement(22, "th");
                builder.AddContent(23, Text(key));
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(24, "tbody");
            foreach (var op in _operations)
            {
                builder.OpenElement(25, "tr");
                // Each row's test id carries the operation Id; start times are converted to local
                // time for display.
                builder.AddAttribute(26, "data-testid", "admin-search-operation-row-" + op.Id);
                builder.OpenElement(27, "td");
                builder.AddContent(28, OperationKindLabel(op.Kind));
                builder.CloseElement();
                builder.OpenElement(29, "td");
                builder.AddContent(30, OperationStateLabel(op));
                builder.CloseElement();
                builder.OpenElement(31, "td");
                builder.AddContent(32, op.StartedAtUtc.ToLocalTime());
                builder.CloseElement();
                builder.OpenElement(33, "td");
                // A missing finish time, indexed count or orphan count renders as an em dash
                // rather than an empty cell.
                builder.AddContent(34, op.FinishedAtUtc?.ToLocalTime().ToString() ?? "—");
                builder.CloseElement();
                builder.OpenElement(35, "td");
                builder.AddContent(36, op.Indexed?.ToString() ?? "—");
                builder.CloseElement();
                builder.OpenElement(37, "td");
                builder.AddContent(38, op.OrphansRemoved?.ToString() ?? "—");
                builder.CloseElement();
                builder.OpenElement(39, "td");
                builder.AddAttribute(40, "class", "search-admin__detail-cell");
                // The title attribute holds the full detail text, and the cell shows at most 120
                // characters of it.
                builder.AddAttribute(41, "title", OperationDetailFull(op));
                builder.AddContent(42, OperationDetailTruncated(op));
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    private void BuildTextSection(RenderTreeBuilder builder, string headingKey, string bodyKey)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "search-admin__section");
        builder.OpenElement(2, "h2");
        builder.AddAttribute(3, "class", "search-admin__section-title");
        builder.AddContent(4, Text(headingKey));
        builder.CloseElement();
        builder.OpenElement(5, "p");
        builder.AddAttribute(6, "class", "search-admin__section-body");
        builder.AddContent(7, Text(bodyKey));
        builder.CloseElement();
        builder.CloseElement();
    }

    private void BuildActionButton(
        RenderTreeBuilder builder,
        string cssClass,
        bool busy,
        Func<Task> onClick,
        string testId,
        string idleKey,
        string busyKey)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "search-admin__actions");
        builder.OpenElement(2, "button");
        builder.AddAttribute(3, "type", "button");
        builder.AddAttribute(4, "class", cssClass);
        // busy both disables the button and picks the label key. The click is bound through
        // EventCallback.Factory with this component as receiver, so the component re-renders after
        // the handler's task completes.
        builder.AddAttribute(5, "disabled", busy);
        builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        builder.AddAttribute(7, "data-testid", testId);
        builder.AddContent(8, Text(busy ? busyKey : idleKey));
        builder.CloseElement();
        builder.CloseElement();
    }

    private static void BuildResultLine(RenderTreeBuilder builder, string? message, ResultStyle style, string testId)
    {
        // No message means no element at all, so a cleared result line leaves no empty paragraph
        // behind.
        if (message is null) { return; }

        builder.OpenElement(0, "p");
        builder.AddAttribute(1, "class", "search-admin__result " + CssClassFor(style));
        builder.AddAttribute(2, "role", "status");
        builder.AddAttribute(3, "data-testid", testId);
        builder.AddContent(4, message);
        builder.CloseElement();
    }

    private void BuildConfirmDialog(
        RenderTreeBuilder builder,
        string name,
        string keyPrefix,
        string cssClass,
        bool busy,
        Action<ElementReference> captureRef,
        Func<Task> onClosed,
        Func<Task> onCancel,
        Func<Task> onConfirm)
    {
        // The title id ties aria-labelledby to the h2 below; the name part keeps the purge and
        // rebuild ids distinct.
        var titleId = $"admin-search-{name}-confirm-title";

        builder.OpenElement(0, "dialog");
        builder.AddAttribute(1, "class", cssClass);
        builder.AddAttribute(2, "aria-labelledby", titleId);
        // onclose is the native dialog close event, raised for Escape as well as for a scripted
        // close; its handler resets both open flags.
        builder.AddAttribute(3, "onclose", EventCallback.Factory.Create<EventArgs>(this, onClosed));
        builder.AddAttribute(4, "data-testid", $"admin-search-{name}-confirm-dialog");
        // Captures the dialog element so SyncDialogAsync can pass it to JS; the reference is only
        // usable after the element has been rendered.
        builder.AddElementReferenceCapture(5, captureRef);

        builder.OpenElement(6, "h2");
        builder.AddAttribute(7, "id", titleId);
        builder.AddContent(8, Text(keyPrefix + "ConfirmTitle"));
        builder.CloseElement();
        builder.OpenElement(9, "p");
        builder.AddContent(10, Text(keyPrefix + "ConfirmBody"));
        builder.CloseElement();

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "search-admin-confirm__actions");

        builder.OpenElement(13, "button");
        builder.AddAttribute(14, "type", "button");
        builder.AddAttribute(15, "class", "os-btn os-btn-outline");
        // Both buttons are disabled while the request is in flight, and the Confirm button also
        // shows the spinner during that time.
        builder.AddAttribute(16, "disabled", busy);
        builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onCancel));
        builder.AddAttribute(18, "data-testid", $"admin-search-{name}-cancel");
        builder.AddContent(19, Text(keyPrefix + "ConfirmCancel"));
        builder.CloseElement();

        builder.OpenElement(20, "button");
        builder.AddAttribute(21, "type", "button");
        builder.AddAttribute(22, "class", "os-btn os-btn-danger");
        builder.AddAttribute(23, "disabled", busy);
        builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onConfirm));
        builder.AddAttribute(25, "data-testid", $"admin-search-{name}-confirm");
        if (busy)
        {
            builder.AddMarkupContent(26, SpinnerMarkup);
        }
        builder.AddContent(27, Text(keyPrefix + "ConfirmConfirm"));
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    // ------------- Lifecycle -------------

    protected override async Task OnInitializedAsync()
    {
        // Stats are awaited before the operations list. The stats call may already adopt an active
        // operation and start polling it.
        await RefreshStatsAsync();
        await RefreshOperationsAsync();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Runs after every render, not only the first, because click handlers change the desired
        // flags; each call does nothing when the desired and shown states already match.
        await SyncDialogAsync(_purgeDialogRef, _purgeConfirmOpen,
            isOpen => _purgeDialogModalOpen = isOpen, _purgeDialogModalOpen);
        await SyncDialogAsync(_rebuildDialogRef, _rebuildConfirmOpen,
            isOpen => _rebuildDialogModalOpen = isOpen, _rebuildDialogModalOpen);
    }

    private async Task SyncDialogAsync(ElementReference dialogRef, bool shouldBeOpen, Action<bool> setOpen, bool currentlyOpen)
    {
        // Example: after OpenPurgeConfirmAsync sets the desired flag true while the shown flag is
        // false, this branch calls garrelorDialog.show and then records the dialog as shown.
        if (shouldBeOpen && !currentlyOpen)
        {
            // setOpen(true) runs only if the show call returns, so a failed show leaves the shown
            // flag false and the next render tries again.
            try { await JS.InvokeVoidAsync("garrelorDialog.show", dialogRef); setOpen(true); }
            catch (JSException) { /* dialog could not be shown; state stays closed. */ }
        }
        else if (!shouldBeOpen && currentlyOpen)
        {
            try { await JS.InvokeVoidAsync("garrelorDialog.close", dialogRef); }
            catch (JSException) { /* dialog already closed or element gone. */ }
            // The shown flag is cleared even when the close call throws, so later renders stop
            // trying to close the dialog.
            setOpen(false);
        }
    }

    /// <summary>Reloads the stats panel. Honours the reattach contract by
    /// adopting the response's <c>ActiveOperation</c> when a running
    /// operation is in flight, so a reload highlights it.</summary>
    private async Task RefreshStatsAsync()
    {
        _ = AuthState.IsLoggedIn;

        // Loading is set and rendered before the await, so the hint and the disabled refresh
        // button appear while the request is pending.
        _statsLoading = true;
        _statsError = false;
        StateHasChanged();
        try
        {
            // A null result only sets the error flag and leaves _stats as it was. If the call
            // throws, finally still clears the loading flag, and the exception skips the reattach
            // step below.
            var result = await Api.GetSearchStatsAsync();
            if (result is null) { _statsError = true; }
            else { _stats = result; }
        }
        finally
        {
            _statsLoading = false;
            StateHasChanged();
        }

        // Reattach contract -- the response's ActiveOperation is how a fresh
        // page instance sees a running operation another instance started.
        var active = _stats?.ActiveOperation;
        // Reattach example: a response whose ActiveOperation is running with Id 7 leads to
        // AdoptOperation when the page tracks nothing, a terminal operation, or Id 5; if it
        // already tracks running Id 7, nothing changes.
        if (active is not null && !active.IsTerminal)
        {
            var tracked = _trackedOperation;
            // If the page already tracks THIS op, don't re-adopt and re-spawn
            // a duplicate poll loop.
            if (tracked is null || tracked.IsTerminal || tracked.Id != active.Id)
            {
                AdoptOperation(active);
            }
        }
    }

    /// <summary>Loads the last-10-operations table. Fires on init and after
    /// each terminal state.</summary>
    private async Task RefreshOperationsAsync()
    {
        _ = AuthState.IsLoggedIn;
        // The returned list replaces _operations as it is, and the page re-renders to show it.
        var ops = await Api.ListSearchOperationsAsync(10);
        _operations = ops;
        StateHasChanged();
    }

    /// <summary>
    /// Kinds other than story, author and category fall back to the raw kind string.
    /// </summary>
    private string KindLabel(string kind) => kind switch
    {
        "story" => L["StatsKindStory"],
        "author" => L["StatsKindAuthor"],
        "category" => L["StatsKindCategory"],
        _ => kind,
    };

    /// <summary>
    /// Wire kind names map to localized labels, and any other value is shown raw; these are also
    /// the three kinds HandleOperationTerminalAsync switches on.
    /// </summary>
    private string OperationKindLabel(string kind) => kind switch
    {
        "Reindex" => L["KindReindex"],
        "PurgeOrphans" => L["KindPurgeOrphans"],
        "FullRebuild" => L["KindFullRebuild"],
        _ => kind,
    };

    /// <summary>Translates the wire <c>State</c> value plus the
    /// <c>Refused</c> flag into a localised label. Refused is its own
    /// state visually, distinct from Succeeded, so the operator can tell
    /// them apart at a glance.</summary>
    private string OperationStateLabel(SearchIndexOperationDto op) => op.State switch
    {
        "Running" => L["StateRunning"],
        "Succeeded" => op.Refused ? L["StateRefused"] : L["StateSucceeded"],
        "Failed" => L["StateFailed"],
        "Cancelled" => L["StateCancelled"],
        "Abandoned" => L["StateAbandoned"],
        _ => op.State,
    };

    /// <summary>
    /// Adds a plus sign only to positive values: 3 gives "+3", 0 gives "0" and -2 gives "-2".
    /// </summary>
    private static string FormatDelta(int delta) => delta > 0 ? $"+{delta}" : delta.ToString();

    /// <summary>Renders elapsed time "<c>Xm Ys</c>" (or "<c>Ys</c>" under a
    /// minute) for the running banner.</summary>
    private static string FormatElapsed(TimeSpan elapsed)
    {
        // A start time later than now would give a negative span, so it is clamped to zero and
        // shown as "0s".
        if (elapsed < TimeSpan.Zero) { elapsed = TimeSpan.Zero; }
        // TotalMinutes includes hours and is truncated. For example, 125 seconds gives "2m 5s", 45
        // seconds gives "45s", and 3725 seconds gives "62m 5s".
        var totalMinutes = (int)elapsed.TotalMinutes;
        return totalMinutes > 0 ? $"{totalMinutes}m {elapsed.Seconds}s" : $"{elapsed.Seconds}s";
    }

    private string OperationDetailFull(SearchIndexOperationDto op)
    {
        // Error text takes precedence over any refusal reason; with neither, the detail is empty.
        if (!string.IsNullOrEmpty(op.Error)) { return op.Error; }
        if (op.Refused)
        {
            // Any refusal reason other than EmptyKeepSet, null included, shows the
            // PurgeRefusedImplausiblySmall text.
            return op.RefusalReason == "EmptyKeepSet"
                ? L["PurgeRefusedEmptyKeepSet"]
                : L["PurgeRefusedImplausiblySmall"];
        }
        return string.Empty;
    }

    /// <summary>Truncates the full detail to 120 chars with an ellipsis.
    /// The native <c>title</c> attribute carries the full text on hover.</summary>
    private string OperationDetailTruncated(SearchIndexOperationDto op)
    {
        var full = OperationDetailFull(op);
        // Example: a 150-character error becomes its first 120 characters plus an ellipsis, 121
        // characters in all; text of 120 characters or fewer is returned unchanged.
        return full.Length <= 120 ? full : full[..120] + "…";
    }

    /// <summary>Whether the search backend is configured, per the last stats
    /// response; true while no stats are loaded. Picks the zero-result
    /// copy of the result lines.</summary>
    private bool SearchConfigured => _stats?.Configured ?? true;

    // ------------- Operation accept / attach -------------

    /// <summary>Common accept handling for start responses.
    /// <c>null</c> is a generic error line; <c>AlreadyRunning</c> surfaces
    /// the "already running" note AND attaches; otherwise an "Accepted" line
    /// + tracks.</summary>
    private void ApplyStartResult(
        SearchIndexOperationStartDto? start,
        string errorKey,
        Action<ResultStyle> setStyle,
        Action<string> setMessage)
    {
        // A null start response gets the per-action error key (ResultError, PurgeResultError or
        // RebuildResultError), and nothing is adopted.
        if (start is null)
        {
            setStyle(ResultStyle.Error);
            setMessage(L[errorKey]);
            return;
        }

        // The warn message names the kind and local start time of start.Operation, and that
        // operation is adopted below in both branches.
        if (start.AlreadyRunning)
        {
            setStyle(ResultStyle.Warn);
            setMessage(string.Format(L["OperationAlreadyRunning"].Value,
                OperationKindLabel(start.Operation.Kind),
                start.Operation.StartedAtUtc.ToLocalTime()));
        }
        else
        {
            setStyle(ResultStyle.Ok);
            // OperationAccepted is formatted with the adopted operation's Id.
            setMessage(string.Format(L["OperationAccepted"].Value, start.Operation.Id));
        }

        AdoptOperation(start.Operation);
    }

    /// <summary>Adopt an operation as the page's tracked subject and start
    /// polling -- unless the snapshot is already terminal, in which case the
    /// UI just renders it (no timer needed). Any prior poll loop is
    /// cancelled and replaced (supersede contract).</summary>
    private void AdoptOperation(SearchIndexOperationDto operation)
    {
        // Tear down any prior timer; we always own the cancellation token and
        // dispose it on supersede.
        StopPolling();

        // The snapshot is stored and rendered before the terminal check, so an already finished
        // operation still replaces the tracked one.
        _trackedOperation = operation;
        StateHasChanged();

        if (operation.IsTerminal)
        {
            // Already finished: nothing to poll.
            return;
        }

        // Each loop gets a fresh source and receives this instance rather than reading _pollCts,
        // so a later StopPolling that detaches the field cancels exactly this loop. The returned
        // task is not awaited; the loop ends when cancelled, on a terminal snapshot, or after too
        // many misses.
        var cts = new CancellationTokenSource();
        _pollCts = cts;
        _ = PollTrackedOperationAsync(operation.Id, cts);
    }

    private void StopPolling()
    {
        // Detaching the field first leaves _pollCts null, the not-polling state, whether or not a
        // source existed.
        var cts = _pollCts;
        _pollCts = null;
        if (cts is not null)
        {
            try { cts.Cancel(); } catch { /* disposed underneath us, fine. */ }
            cts.Dispose();
        }
    }

    /// <summary>The polling loop. Fetches the tracked operation every
    /// <see cref="PollInterval"/> until it reaches a terminal state or the
    /// loop is cancelled.</summary>
    private async Task PollTrackedOperationAsync(int operationId, CancellationTokenSource cts)
    {
        // Counts null snapshots in a row, and any real snapshot resets it to zero. With the
        // 3-second interval and a cap of 20, an unbroken run of misses drops the operation after
        // about 60 seconds of ticks.
        var consecutiveMisses = 0;
        try
        {
            // The timer runs on the injected clock, so ticks follow that TimeProvider. The first
            // fetch happens one interval after adoption, not immediately.
            using var timer = new PeriodicTimer(PollInterval, Clock);
            while (await timer.WaitForNextTickAsync(cts.Token))
            {
                // Cancellation is checked again after the tick and after the fetch, because
                // StopPolling can run while either await is pending; a cancelled loop returns
                // without touching _trackedOperation.
                if (cts.IsCancellationRequested) { return; }
                _ = AuthState.IsLoggedIn;

                var snapshot = await Api.GetSearchOperationAsync(operationId, cts.Token);

                if (cts.IsCancellationRequested) { return; }

                if (snapshot is null)
                {
                    // After too many consecutive misses, drop the tracked
                    // operation so the banner disappears and the buttons
                    // re-enable.
                    consecutiveMisses++;
                    if (consecutiveMisses >= MaxConsecutivePollMisses)
                    {
                        _trackedOperation = null;
                        StateHasChanged();
                        return;
                    }
                    continue;
                }

                // Each real snapshot replaces the tracked operation, so the banner and button
                // states follow the server's view.
                consecutiveMisses = 0;
                _trackedOperation = snapshot;
                StateHasChanged();

                if (snapshot.IsTerminal)
                {
                    // Terminal handling runs inside this loop before it returns. The refreshes it
                    // triggers may adopt another active operation, which cancels and replaces this
                    // loop's source.
                    await HandleOperationTerminalAsync(snapshot);
                    return;
                }
            }
        }
        catch (OperationCanceledException)
        {
            // Expected when polling is stopped or the component is disposed.
        }
    }

    /// <summary>Apply per-kind result lines from a terminal snapshot, then
    /// refresh stats + operations. Reindex and FullRebuild set their own
    /// panel result lines; PurgeOrphans sets the purge result line.</summary>
    private async Task HandleOperationTerminalAsync(SearchIndexOperationDto op)
    {
        // Kinds outside the three cases set no result line, but the page still re-renders and
        // refreshes stats and the operations table.
        switch (op.Kind)
        {
            case "Reindex":
                ApplyTerminalResult(op,
                    style => _reindexStyle = style,
                    msg => _reindexMessage = msg,
                    successKey: "ResultSuccess",
                    zeroKey: "ResultZero",
                    zeroConfiguredKey: "ResultZeroConfigured");
                break;

            case "FullRebuild":
                ApplyTerminalResult(op,
                    style => _rebuildStyle = style,
                    msg => _rebuildMessage = msg,
                    successKey: "RebuildResultSuccess",
                    zeroKey: "RebuildResultZero",
                    zeroConfiguredKey: "RebuildResultZeroConfigured");
                break;

            case "PurgeOrphans":
                ApplyPurgeTerminalResult(op);
                break;
        }

        StateHasChanged();
        // Reloading stats updates the counts and may reattach to another running operation; the
        // operations table is reloaded afterwards so it shows this operation's final row.
        await RefreshStatsAsync();
        await RefreshOperationsAsync();
    }

    /// <summary>The Reindex / Rebuild shape: failed (error + message),
    /// cancelled or abandoned (warn), succeeded with zero entries (zero or
    /// zero-configured copy), succeeded non-zero (success + <c>{n}</c>
    /// formatted in).</summary>
    private void ApplyTerminalResult(
        SearchIndexOperationDto op,
        Action<ResultStyle> setStyle,
        Action<string> setMessage,
        string successKey,
        string zeroKey,
        string zeroConfiguredKey)
    {
        // Only Failed, Cancelled and Abandoned are handled here; any other state, such as
        // Succeeded, falls through to the count check.
        switch (op.State)
        {
            case "Failed":
                setStyle(ResultStyle.Error);
                // OperationFailed receives the error text as its single argument, which may be
                // null.
                setMessage(string.Format(L["OperationFailed"].Value, op.Error));
                return;

            case "Cancelled":
                setStyle(ResultStyle.Warn);
                setMessage(L["OperationCancelled"]);
                return;

            case "Abandoned":
                setStyle(ResultStyle.Warn);
                setMessage(L["OperationAbandoned"]);
                return;
        }

        // A missing Indexed count counts as zero. For example, Indexed 0 with the backend
        // configured shows the zero-configured text, while Indexed 42 shows the success text with
        // 42 formatted in.
        var indexed = op.Indexed ?? 0;
        if (indexed == 0)
        {
            // Success with zero entries; the copy depends on whether the
            // search backend is configured.
            setStyle(ResultStyle.Ok);
            setMessage(L[SearchConfigured ? zeroConfiguredKey : zeroKey]);
            return;
        }

        setStyle(ResultStyle.Ok);
        setMessage(string.Format(L[successKey].Value, indexed));
    }

    private void ApplyPurgeTerminalResult(SearchIndexOperationDto op)
    {
        // Same three failure states as ApplyTerminalResult, but this writes the purge fields
        // directly instead of going through delegates.
        switch (op.State)
        {
            case "Failed":
                _purgeStyle = ResultStyle.Error;
                _purgeMessage = string.Format(L["OperationFailed"].Value, op.Error);
                return;

            case "Cancelled":
                _purgeStyle = ResultStyle.Warn;
                _purgeMessage = L["OperationCancelled"];
                return;

            case "Abandoned":
                _purgeStyle = ResultStyle.Warn;
                _purgeMessage = L["OperationAbandoned"];
                return;
        }

        // Refusal is checked only after the failure states, so a failed operation shows its error
        // even if Refused is also set.
        if (op.Refused)
        {
            _purgeStyle = ResultStyle.Warn;
            // Same reason mapping as OperationDetailFull: EmptyKeepSet has its own text, and every
            // other reason gets the implausibly-small one.
            _purgeMessage = op.RefusalReason == "EmptyKeepSet"
                ? L["PurgeRefusedEmptyKeepSet"]
                : L["PurgeRefusedImplausiblySmall"];
            return;
        }

        var indexed = op.Indexed ?? 0;
        var removed = op.OrphansRemoved ?? 0;
        // Both counts must be zero for the zero text, so indexed 0 with 3 orphans removed still
        // gives the success line. The success key takes indexed, then removed, and the best-effort
        // note is appended after a space.
        if (indexed == 0 && removed == 0)
        {
            _purgeStyle = ResultStyle.Ok;
            _purgeMessage = SearchConfigured
                ? L["PurgeResultZeroConfigured"]
                : L["PurgeResultZero"];
            return;
        }

        _purgeStyle = ResultStyle.Ok;
        _purgeMessage = string.Format(L["PurgeResultSuccess"].Value, indexed, removed) + " "
            + L["PurgeResultBestEffortNote"];
    }

    // ------------- Reindex button -------------

    private async Task ReindexAsync()
    {
        _ = AuthState.IsLoggedIn;

        // Clears the previous result and marks the button busy before the request, so the old line
        // disappears while the start call is pending.
        _reindexBusy = true;
        _reindexStyle = ResultStyle.Ok;
        _reindexMessage = null;
        StateHasChanged();

        try
        {
            var start = await Api.ReindexSearchAsync();
            ApplyStartResult(start, "ResultError",
                style => _reindexStyle = style,
                msg => _reindexMessage = msg);
        }
        finally
        {
            // Busy ends once the start response has been handled; from then on the button stays
            // disabled through AnyOperationRunning if an operation was adopted.
            _reindexBusy = false;
            StateHasChanged();
        }
    }

    // ------------- Purge-orphans confirm dialog -------------

    private Task OpenPurgeConfirmAsync()
    {
        _ = AuthState.IsLoggedIn;
        // Opening the dialog clears the purge panel's previous result; the dialog itself is shown
        // by SyncDialogAsync after the render that follows.
        _purgeMessage = null;
        _purgeStyle = ResultStyle.Ok;
        _purgeConfirmOpen = true;
        StateHasChanged();
        return Task.CompletedTask;
    }

    private Task ClosePurgeConfirmAsync()
    {
        // Cancel is ignored while the purge request is in flight, in line with the disabled dialog
        // buttons.
        if (_purgeBusy) { return Task.CompletedTask; }
        _purgeConfirmOpen = false;
        StateHasChanged();
        return Task.CompletedTask;
    }

    private Task HandlePurgeDialogClosed()
    {
        // Runs on the native close event and sets both flags false, so the next sync sees no
        // difference and makes no JS close call. The event callback re-renders the component, so
        // no StateHasChanged is needed here.
        _purgeDialogModalOpen = false;
        _purgeConfirmOpen = false;
        return Task.CompletedTask;
    }

    private async Task ConfirmPurgeAsync()
    {
        // Ignores a second confirm while the first request is still pending.
        if (_purgeBusy) { return; }
        _ = AuthState.IsLoggedIn;

        _purgeBusy = true;
        _purgeStyle = ResultStyle.Ok;
        _purgeMessage = null;
        StateHasChanged();

        try
        {
            var start = await Api.PurgeSearchOrphansAsync();
            ApplyStartResult(start, "PurgeResultError",
                style => _purgeStyle = style,
                msg => _purgeMessage = msg);
        }
        finally
        {
            _purgeBusy = false;
            // Close regardless: the result line surfaces on the panel; the
            // operator can re-open if they want to retry.
            _purgeConfirmOpen = false;
            StateHasChanged();
        }
    }

    // ------------- Rebuild confirm dialog --------------

    private Task OpenRebuildConfirmAsync()
    {
        // Mirrors OpenPurgeConfirmAsync for the rebuild panel: it clears that panel's result line
        // and requests the dialog.
        _ = AuthState.IsLoggedIn;
        _rebuildMessage = null;
        _rebuildStyle = ResultStyle.Ok;
        _rebuildConfirmOpen = true;
        StateHasChanged();
        return Task.CompletedTask;
    }

    private Task CloseRebuildConfirmAsync()
    {
        // Ignored while the rebuild request is pending, as for purge.
        if (_rebuildBusy) { return Task.CompletedTask; }
        _rebuildConfirmOpen = false;
        StateHasChanged();
        return Task.CompletedTask;
    }

    private Task HandleRebuildDialogClosed()
    {
        // Native close handler for the rebuild dialog, resetting both flags as the purge handler
        // does.
        _rebuildDialogModalOpen = false;
        _rebuildConfirmOpen = false;
        return Task.CompletedTask;
    }

    private async Task ConfirmRebuildAsync()
    {
        // Ignores a second confirm while the first rebuild request is still pending.
        if (_rebuildBusy) { return; }
        _ = AuthState.IsLoggedIn;

        _rebuildBusy = true;
        _rebuildStyle = ResultStyle.Ok;
        _rebuildMessage = null;
        StateHasChanged();

        try
        {
            var start = await Api.RebuildSearchIndexAsync();
            ApplyStartResult(start, "RebuildResultError",
                style => _rebuildStyle = style,
                msg => _rebuildMessage = msg);
        }
        finally
        {
            // The dialog is closed whatever the outcome, as for purge; the result appears on the
            // rebuild panel instead.
            _rebuildBusy = false;
            _rebuildConfirmOpen = false;
            StateHasChanged();
        }
    }

    // ------------- Cleanup -------------

    public async ValueTask DisposeAsync()
    {
        // Stopping the poll loop first cancels any pending tick or fetch, so the loop no longer
        // updates the component.
        StopPolling();

        // Close each open dialog separately so one failure doesn't skip the other.
        if (_purgeDialogModalOpen)
        {
            // Only a dialog recorded as shown gets a JS close call here.
            try { await JS.InvokeVoidAsync("garrelorDialog.close", _purgeDialogRef); }
            catch { /* circuit disposed under us / element gone; nothing to clean. */ }
        }
        if (_rebuildDialogModalOpen)
        {
            try { await JS.InvokeVoidAsync("garrelorDialog.close", _rebuildDialogRef); }
            catch { /* as above. */ }
        }
    }

    /// <summary>
    /// Selects the CSS modifier for a result line through CssClassFor; Ok is the starting value of
    /// every result style field.
    /// </summary>
    private enum ResultStyle
    {
        Ok,
        Warn,
        Error,
    }
}
