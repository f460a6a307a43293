/*
 * Renders a management page listing platform audit events. After the first render it loads the
 * dropdown option lists and then the first page of events, and it queries again whenever filters
 * are applied, reset, or more rows are requested. Every filter input binds to a private field, and
 * LoadAsync is the one path that turns those fields into an AuditLogQueryDto, calls the API with a
 * fresh cancellation token, and either replaces or extends _rows. Paging state is the cursor
 * returned by the previous page, which is sent back as BeforeId. Markup is built by hand against
 * RenderTreeBuilder, and the whole page body is handed to an AuthGate for the Community.Manage
 * policy.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs.Audit;

namespace GarreLor.App.Shared.Pages.Management;

/// <summary>
/// Platform Audit Log viewer scoped to the Community Moderator's moderation
/// surface. Server-side filtering by category, event type, actor, subject id,
/// occurred date range, role, and an E2E test classification flag.
///
/// Pagination is keyset (cursor) backed: each page request carries the
/// cursor of the previous response and the platform API returns up to
/// 50 rows.
/// </summary>
[Route("/management/audit-log")]
public class PlatformAuditLog : ComponentBase, IDisposable
{
    /// <summary>
    /// Category forced on the rendered subset when the viewer is the
    /// Community Moderator-only role (no Admin / Developer).
    /// </summary>
    private const string ModerationCategory = "moderation";

    /// <summary>
    /// Added as a valueless attribute to every element this component emits, including the path
    /// inside the back-button SVG, so any styling keyed on it reaches all of the page's markup.
    /// </summary>
    private const string ScopeId = "b-2kncvf9mvn";
    /// <summary>
    /// Newline emitted between sibling elements so the rendered whitespace stays stable between
    /// siblings.
    /// </summary>
    private const string Gap = "\n";
    /// <summary>
    /// Invariant format used both to write and to parse the date inputs' values, so reading and
    /// writing stay consistent whatever the user's culture.
    /// </summary>
    private const string DateFormat = "yyyy-MM-dd";

    /// <summary>
    /// Raw markup emitted through AddMarkupContent, so the scope attribute is spliced into the
    /// string itself rather than added with AddAttribute.
    /// </summary>
    private const string BackIconSvg =
        "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" " +
        "stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\" " +
        ScopeId + "><path d=\"M19 12H5M12 5l-7 7 7 7\" " + ScopeId + "></path></svg>";

    /// <summary>
    /// Fixed role list for the role dropdown; unlike categories and event types, these values are
    /// not fetched from the API.
    /// </summary>
    private static readonly string[] RoleOptions = ["Admin", "Developer", "Moderator", "Writer", "Member", "System", "Anonymous"];

    /// <summary>
    /// Localizer keys for the header cells, in column order; the count also has to match the
    /// colspan of the expanded details row in RenderRow.
    /// </summary>
    private static readonly string[] TableColumns =
        ["Table_When", "Table_Actor", "Table_Category", "Table_Event", "Table_Subject", "Table_Target", "Table_Details"];

    [Inject] private IStringLocalizer<PlatformAuditLogResource> L { get; set; } = default!;
    [Inject] private ILogger<PlatformAuditLog> Logger { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private IAuthState AuthState { get; set; } = default!;
    [Inject] private IGarreLorApiClient Api { get; set; } = default!;

    /// <summary>
    /// Filter state bound to the inputs. Blank strings mean "no filter" and are turned into nulls
    /// only when the query is built, so the inputs never have to handle null.
    /// </summary>
    private string _category = string.Empty;
    private string _eventType = string.Empty;
    private string _actor = string.Empty;
    private string _subjectId = string.Empty;
    private DateTime? _fromDate;
    private DateTime? _toDate;
    private string _role = string.Empty;
    /// <summary>
    /// Passed to the API unchanged; the dropdown offers only "all", "only" and "hide".
    /// </summary>
    private string _e2e = "all";

    /// <summary>
    /// Starts with two empty lists so the dropdowns render before, or without, a successful options
    /// call.
    /// </summary>
    private AuditLogFilterOptionsDto _filterOptions = new(Array.Empty<string>(), Array.Empty<string>());
    private List<AuditEventDto> _rows = [];
    /// <summary>
    /// Ids of rows whose metadata panel is open. It is cleared on every reset so that ids from an
    /// earlier result set do not reopen panels.
    /// </summary>
    private readonly HashSet<long> _expandedIds = [];
    /// <summary>
    /// Keyset cursor from the last page. Null means either that nothing is loaded yet or that the
    /// server reported no further page, and in both cases the Load more button is hidden.
    /// </summary>
    private long? _nextCursor;

    /// <summary>
    /// Starts true so the first render, which happens before any data is requested, shows the
    /// loading text instead of the empty-state message.
    /// </summary>
    private bool _loading = true;
    private bool _loadingMore;
    private bool _loadFailed;
    /// <summary>
    /// Guards OnAfterRenderAsync so the initial loads run only once.
    /// </summary>
    private bool _loaded;
    /// <summary>
    /// Belongs to the most recent LoadAsync call. Starting a new load cancels the previous token,
    /// so a slow earlier response cannot overwrite newer results.
    /// </summary>
    private CancellationTokenSource? _cts;

    /// <summary>
    /// Initial category forwarded by an entry point as
    /// <c>?category=moderation</c>.
    /// </summary>
    [SupplyParameterFromQuery(Name = "category")]
    public string? InitialCategory { get; set; }

    /// <summary>
    /// True when the signed-in user holds a Community-Management role that
    /// scopes them to the <c>moderation</c> category only — i.e. a
    /// Moderator account that is not also an Admin or Developer. The
    /// Admin/Developer accounts see every category.
    /// </summary>
    private bool IsModeratorOnly
    {
        get
        {
            // A missing user or role list yields false. Such a viewer is therefore not pinned to
            // the moderation category.
            var roles = AuthState.CurrentUser?.Roles;
            if (roles is null)
            {
                return false;
            }

            // Role names are compared ordinally, so they must match case exactly. For example,
            // roles {"Moderator"} give true, while {"Moderator", "Admin"} give false.
            return roles.Contains("Moderator", StringComparer.Ordinal)
                && !roles.Contains("Admin", StringComparer.Ordinal)
                && !roles.Contains("Developer", StringComparer.Ordinal);
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Data loads after the first render rather than during initialization. _loaded stops a
        // repeated first-render call from loading twice.
        if (!firstRender || _loaded)
        {
            return;
        }

        _loaded = true;

        // The query-string category only seeds the filter field once. For moderator-only viewers
        // LoadAsync still replaces it with the moderation category.
        if (!string.IsNullOrWhiteSpace(InitialCategory))
        {
            _category = InitialCategory!;
        }

        _ = AuthState.IsLoggedIn;

        // Options are awaited before the first page, but their failure is swallowed inside, so the
        // table load always follows.
        await LoadFilterOptionsAsync();
        await LoadAsync(reset: true);
    }

    /// <summary>Loads the option lists for the category / event-type dropdowns from the platform API.</summary>
    private async Task LoadFilterOptionsAsync()
    {
        _ = AuthState.IsLoggedIn;
        try
        {
            // On success the returned DTO replaces both option lists at once. On failure the
            // previous, initially empty, lists stay in place.
            var options = await Api.GetAuditLogFilterOptionsAsync();
            _filterOptions = options;
        }
        catch (Exception ex)
        {
            // Non-fatal: the dropdowns keep their empty option lists and the
            // audit log table still loads.
            Logger.LogWarning(ex, "Failed to load audit log filter options.");
        }
    }

    /// <summary>
    /// Applying filters always restarts from the first page, because a cursor from the old filter
    /// set would not match the new one.
    /// </summary>
    private Task ApplyFiltersAsync() => LoadAsync(reset: true);

    /// <summary>
    /// Restores every field to its initial value, including "all" for the E2E flag, and then
    /// reloads from the first page.
    /// </summary>
    private Task ResetFiltersAsync()
    {
        _category = string.Empty;
        _eventType = string.Empty;
        _actor = string.Empty;
        _subjectId = string.Empty;
        _fromDate = null;
        _toDate = null;
        _role = string.Empty;
        _e2e = "all";
        return LoadAsync(reset: true);
    }

    /// <summary>
    /// Keeps the current rows and cursor; LoadAsync appends the next page to them.
    /// </summary>
    private Task LoadMoreAsync() => LoadAsync(reset: false);

    private async Task LoadAsync(bool reset)
    {
        _ = AuthState.IsLoggedIn;
        // Cancelling the previous source makes any pending GetAuditLogAsync call end in
        // OperationCanceledException, which the catch below ignores.
        _cts?.Cancel();
        _cts = new System.Threading.CancellationTokenSource();
        var cancellationToken = _cts.Token;

        // A reset drops rows, cursor and expanded panels before the request, so the loading text
        // replaces the old table right away.
        if (reset)
        {
            _loading = true;
            _rows = [];
            _nextCursor = null;
            _expandedIds.Clear();
        }
        else
        {
            // A load-more keeps the table visible and only switches the Load more button into its
            // busy state.
            _loadingMore = true;
        }

        // The failure flag is cleared and a render is forced before the await, so the spinner or
        // busy button appears while the request is in flight.
        _loadFailed = false;
        StateHasChanged();

        try
        {
            // The moderation-only role pins the category filter to
            // "moderation" — the operator cannot page outside the
            // moderation subset even by editing the URL. Admin /
            // Developer accounts honour the selected category value (or no
            // filter at all when the dropdown is empty).
            var dateFrom = _fromDate.HasValue
                ? DateTime.SpecifyKind(_fromDate.Value.Date, DateTimeKind.Utc)
                : (DateTime?)null;
            // The end date is stretched to the last tick of the chosen day, so picking day D as
            // both From and To covers D 00:00:00 through D 23:59:59.9999999, tagged UTC without
            // any conversion.
            var dateTo = _toDate.HasValue
                ? DateTime.SpecifyKind(_toDate.Value.Date.AddDays(1).AddTicks(-1), DateTimeKind.Utc)
                : (DateTime?)null;

            // Moderator-only viewers always get the moderation category whatever _category holds.
            // Other viewers send null when nothing is selected.
            var category = IsModeratorOnly
                ? ModerationCategory
                : (string.IsNullOrWhiteSpace(_category) ? null : _category);
            var eventType = string.IsNullOrWhiteSpace(_eventType) ? null : _eventType;
            var actor = string.IsNullOrWhiteSpace(_actor) ? null : _actor;
            var subjectId = string.IsNullOrWhiteSpace(_subjectId) ? null : _subjectId;
            var from = dateFrom;
            var to = dateTo;
            var role = string.IsNullOrWhiteSpace(_role) ? null : _role;
            var e2e = _e2e;
            // A reset always sends a null cursor, so the server starts from its first page.
            // Load-more sends the cursor from the previous response.
            var cursor = reset ? null : _nextCursor;

            // Page size is fixed at 50. The server's NextCursor decides whether another page
            // exists.
            var query = new AuditLogQueryDto(
                Category: category,
                EventType: eventType,
                Actor: actor,
                SubjectId: subjectId,
                FromUtc: from,
                ToUtc: to,
                Role: role,
                E2e: e2e,
                BeforeId: cursor,
                Take: 50);

            // Passes the token of this call's own source, so a later LoadAsync or Dispose can
            // abort it.
            var page = await Api.GetAuditLogAsync(query, cancellationToken);

            // A null page counts as a failure. The finally block still clears the loading flags
            // and re-renders, showing the error strip.
            if (page is null)
            {
                _loadFailed = true;
                return;
            }

            // A reset copies the page's rows into a new list. Load-more appends to the existing
            // list, so the rows keep the order the server returned them in.
            if (reset)
            {
                _rows = [.. page.Rows];
                _nextCursor = page.NextCursor;
            }
            else
            {
                // The cursor is overwritten with each response. A null NextCursor hides the Load
                // more button on the next render.
                _rows.AddRange(page.Rows);
                _nextCursor = page.NextCursor;
            }
        }
        catch (OperationCanceledException)
        {
            // Filter changed mid-flight; the next request owns the spinner.
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Platform audit-log load failed.");
            _loadFailed = true;
        }
        finally
        {
            // Runs for success, failure and cancellation alike, so neither busy flag can stay set.
            _loading = false;
            _loadingMore = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Remove returns false when the id was absent, and in that case it is added. This flips the
    /// panel state with a single set lookup.
    /// </summary>
    private void ToggleDetails(long id)
    {
        if (!_expandedIds.Remove(id))
        {
            _expandedIds.Add(id);
        }
    }

    /// <summary>
    /// Reformats metadata as indented JSON for the details panel. Any parse failure falls back to
    /// the original text.
    /// </summary>
    private static string PrettyJson(string json)
    {
        try
        {
            // The JsonDocument is disposed once serialization has finished.
            using var doc = JsonDocument.Parse(json);
            return JsonSerializer.Serialize(doc.RootElement, new JsonSerializerOptions { WriteIndented = true });
        }
        catch
        {
            // Metadata is nullable and free-form; returning the raw string
            // keeps the inspector useful even when the value isn't strict
            // JSON.
            return json;
        }
    }

    /// <summary>
    /// Links are produced only when the subject type matches case-insensitively and SubjectId
    /// parses as an int. A story with id "abc" falls through to plain text.
    /// </summary>
    private RenderFragment SubjectMarkup(AuditEventDto e) => builder =>
    {
        // Story → /stories/<id>, author → /authors/<id>. Other subject
        // types render as plain text rather than linked.
        if (string.Equals(e.SubjectType, "story", StringComparison.OrdinalIgnoreCase) &&
            int.TryParse(e.SubjectId, out var storyId))
        {
            builder.OpenElement(0, "a");
            builder.AddAttribute(1, "href", $"/stories/{storyId}");
            builder.AddAttribute(2, "data-testid", "audit-subject-link");
            builder.AddContent(3, string.IsNullOrEmpty(e.SubjectDisplayName) ? $"story #{storyId}" : e.SubjectDisplayName);
            builder.CloseElement();
        }
        else if (string.Equals(e.SubjectType, "author", StringComparison.OrdinalIgnoreCase) &&
            int.TryParse(e.SubjectId, out var authorId))
        {
            builder.OpenElement(0, "a");
            builder.AddAttribute(1, "href", $"/authors/{authorId}");
            builder.AddAttribute(2, "data-testid", "audit-subject-link");
            builder.AddContent(3, string.IsNullOrEmpty(e.SubjectDisplayName) ? $"author #{authorId}" : e.SubjectDisplayName);
            builder.CloseElement();
        }
        else if (!string.IsNullOrEmpty(e.SubjectDisplayName) || !string.IsNullOrEmpty(e.SubjectId))
        {
            // Prefers the display name and falls back to the raw id. The NoValue text is used only
            // when both are null or empty.
            builder.AddContent(0, e.SubjectDisplayName ?? e.SubjectId);
        }
        else
        {
            builder.AddContent(0, L["NoValue"].Value);
        }
    };

    /// <summary>
    /// Renders the target cell from the nullable TargetAuthorId. The link text is the numeric id,
    /// for example "#42".
    /// </summary>
    private RenderFragment TargetMarkup(AuditEventDto e) => builder =>
    {
        // Author target → /authors/<id>. No target -> "—".
        if (e.TargetAuthorId is { } authorId)
        {
            builder.OpenElement(0, "a");
            builder.AddAttribute(1, "href", $"/authors/{authorId}");
            builder.AddAttribute(2, "data-testid", "audit-target-link");
            builder.AddContent(3, $"#{authorId}");
            builder.CloseElement();
        }
        else
        {
            builder.AddContent(0, L["NoValue"].Value);
        }
    };

    /// <summary>
    /// The page title and the gated body are separate. Everything from sequence 9 onward is
    /// produced inside the AuthGate's child content through RenderPage.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
        {
            title.AddContent(2, L["PageTitle"].Value);
            title.AddMarkupContent(3, " — GarreLor");
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(4, Gap);

        // Passes the policy name and a test id for the denied state; RenderPage is passed as the
        // child content.
        builder.OpenComponent<AuthGate>(5);
        builder.AddComponentParameter(6, "Policy", "Community.Manage");
        builder.AddComponentParameter(7, "DeniedTestId", "moderation-gate-denied");
        builder.AddAttribute(8, "ChildContent", (RenderFragment)RenderPage);
        builder.CloseComponent();
    }

    /// <summary>
    /// Lays out header, optional moderator note, filters, error strip and then exactly one of
    /// loading text, empty state or table. Each helper uses its own fixed range of sequence
    /// numbers.
    /// </summary>
    private void RenderPage(RenderTreeBuilder b)
    {
        b.OpenElement(9, "div");
        b.AddAttribute(10, "class", "platform-audit-log os-page");
        b.AddAttribute(11, "data-testid", "platform-audit-log-page");
        b.AddAttribute(12, ScopeId);

        RenderHeader(b);
        b.AddMarkupContent(36, Gap);

        b.OpenElement(37, "div");
        b.AddAttribute(38, "class", "os-page__content");
        b.AddAttribute(39, ScopeId);

        // Shown only to moderator-only viewers, whose category dropdown RenderFilters also hides.
        if (IsModeratorOnly)
        {
            b.OpenElement(40, "p");
            b.AddAttribute(41, "class", "platform-audit-log__moderator-note");
            b.AddAttribute(42, "data-testid", "moderator-scope-note");
            b.AddAttribute(43, ScopeId);
            b.AddContent(44, L["ModeratorScopeNote"].Value);
            b.CloseElement();
        }

        RenderFilters(b);

        // The error strip is independent of the branch below. After a failed load-more it appears
        // above the rows that are still loaded.
        if (_loadFailed)
        {
            RenderLoadFailed(b);
        }

        // _loading is set only by resets. During a load-more this branch is skipped and the
        // existing table stays visible.
        if (_loading)
        {
            b.OpenElement(226, "p");
            b.AddAttribute(227, "class", "platform-audit-log__loading");
            b.AddAttribute(228, ScopeId);
            b.AddContent(229, L["Loading"].Value);
            b.CloseElement();
        }
        else if (_rows.Count == 0)
        {
            b.OpenElement(230, "p");
            b.AddAttribute(231, "class", "platform-audit-log__empty");
            b.AddAttribute(232, "data-testid", "platform-audit-log-empty");
            b.AddAttribute(233, ScopeId);
            b.AddContent(234, L["Empty"].Value);
            b.CloseElement();
        }
        else
        {
            RenderTable(b);
        }

        b.CloseElement();
        b.CloseElement();
    }

    private void RenderHeader(RenderTreeBuilder b)
    {
        b.OpenElement(13, "header");
        b.AddAttribute(14, "class", "os-page__header");
        b.AddAttribute(15, ScopeId);

        b.OpenElement(16, "button");
        b.AddAttribute(17, "class", "os-page__back-btn");
        b.AddAttribute(18, "type", "button");
        // Always navigates to the fixed /admin route rather than going back in browser history.
        b.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Navigation.NavigateTo("/admin")));
        b.AddAttribute(20, "aria-label", L["BackToManagement"].Value);
        b.AddAttribute(21, ScopeId);
        b.AddMarkupContent(22, BackIconSvg);
        b.CloseElement();
        b.AddMarkupContent(23, Gap);

        b.OpenElement(24, "div");
        b.AddAttribute(25, "class", "os-page__header-text");
        b.AddAttribute(26, ScopeId);

        b.OpenElement(27, "h1");
        b.AddAttribute(28, "class", "os-page__title");
        b.AddAttribute(29, ScopeId);
        b.AddContent(30, L["PageTitle"].Value);
        b.CloseElement();
        b.AddMarkupContent(31, Gap);

        b.OpenElement(32, "p");
        b.AddAttribute(33, "class", "os-page__subtitle");
        b.AddAttribute(34, ScopeId);
        b.AddContent(35, L["PageSubtitle"].Value);
        b.CloseElement();

        b.CloseElement();
        b.CloseElement();
    }

    /// <summary>
    /// Builds the filter grid. Each helper is given the first sequence number of a block large
    /// enough for what it emits, for example the category select at 58, the event-type select at
    /// 76, and gaps in between.
    /// </summary>
    private void RenderFilters(RenderTreeBuilder b)
    {
        b.OpenElement(45, "section");
        b.AddAttribute(46, "class", "os-page__section platform-audit-log__filters");
        b.AddAttribute(47, "aria-labelledby", "filter-heading");
        b.AddAttribute(48, ScopeId);

        b.OpenElement(49, "h2");
        b.AddAttribute(50, "id", "filter-heading");
        b.AddAttribute(51, "class", "os-page__section-heading");
        b.AddAttribute(52, ScopeId);
        b.AddContent(53, L["Apply"].Value);
        b.CloseElement();
        b.AddMarkupContent(54, Gap);

        b.OpenElement(55, "div");
        b.AddAttribute(56, "class", "platform-audit-log__filter-grid");
        b.AddAttribute(57, ScopeId);

        // Moderator-only viewers are pinned to the moderation category, so
        // the category dropdown is hidden for them.
        if (!IsModeratorOnly)
        {
            // The setter lambda writes the chosen value straight into the field. No query runs
            // until Apply is pressed.
            RenderSelectFilter(b, 58, "Filter_CategoryLabel", "filter-category", _category, value => _category = value,
                "Filter_CategoryAll", _filterOptions.Categories);
        }

        RenderSelectFilter(b, 76, "Filter_EventTypeLabel", "filter-event-type", _eventType, value => _eventType = value,
            "Filter_EventTypeAll", _filterOptions.EventTypes);
        b.AddMarkupContent(94, Gap);

        RenderTextFilter(b, 95, "Filter_ActorLabel", "filter-actor", "Filter_ActorPlaceholder", _actor, value => _actor = value);
        b.AddMarkupContent(107, Gap);

        RenderTextFilter(b, 108, "Filter_SubjectIdLabel", "filter-subject-id", "Filter_SubjectIdPlaceholder", _subjectId, value => _subjectId = value);
        b.AddMarkupContent(120, Gap);

        RenderDateFilter(b, 121, "Filter_FromLabel", "filter-from", _fromDate, value => _fromDate = value);
        b.AddMarkupContent(132, Gap);

        RenderDateFilter(b, 133, "Filter_ToLabel", "filter-to", _toDate, value => _toDate = value);
        b.AddMarkupContent(144, Gap);

        RenderSelectFilter(b, 145, "Filter_RoleLabel", "filter-role", _role, value => _role = value,
            "Filter_RoleAll", RoleOptions);
        b.AddMarkupContent(163, Gap);

        b.OpenElement(164, "label");
        b.AddAttribute(165, ScopeId);
        b.AddContent(166, L["Filter_E2eLabel"].Value);
        b.AddMarkupContent(167, Gap);
        // The E2E select is written inline because its three options have fixed values instead of
        // an "all" entry followed by a list.
        b.OpenElement(168, "select");
        b.AddAttribute(169, "class", "os-input");
        b.AddAttribute(170, "data-testid", "filter-e2e");
        b.AddAttribute(171, "value", BindConverter.FormatValue(_e2e));
        b.AddAttribute(172, "onchange", EventCallback.Factory.CreateBinder(this, value => _e2e = value, _e2e));
        // Tells the renderer that the preceding onchange binder updates "value", so the DOM value
        // is not overwritten after the user changes it.
        b.SetUpdatesAttributeName("value");
        b.AddAttribute(173, ScopeId);
        RenderOption(b, 174, "all", L["Filter_E2eAll"].Value);
        b.AddMarkupContent(178, Gap);
        RenderOption(b, 179, "only", L["Filter_E2eOnly"].Value);
        b.AddMarkupContent(183, Gap);
        RenderOption(b, 184, "hide", L["Filter_E2eHide"].Value);
        b.CloseElement();
        b.CloseElement();

        b.CloseElement();
        b.AddMarkupContent(188, Gap);

        b.OpenElement(189, "div");
        b.AddAttribute(190, "class", "platform-audit-log__filter-actions");
        b.AddAttribute(191, ScopeId);

        b.OpenElement(192, "button");
        b.AddAttribute(193, "class", "os-btn os-btn-primary");
        b.AddAttribute(194, "type", "button");
        b.AddAttribute(195, "data-testid", "filter-apply");
        b.AddAttribute(196, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ApplyFiltersAsync));
        b.AddAttribute(197, ScopeId);
        b.AddContent(198, L["Apply"].Value);
        b.CloseElement();
        b.AddMarkupContent(199, Gap);

        b.OpenElement(200, "button");
        b.AddAttribute(201, "class", "os-btn os-btn-outline");
        b.AddAttribute(202, "type", "button");
        b.AddAttribute(203, "data-testid", "filter-reset");
        b.AddAttribute(204, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ResetFiltersAsync));
        b.AddAttribute(205, ScopeId);
        b.AddContent(206, L["Reset"].Value);
        b.CloseElement();

        b.CloseElement();
        b.CloseElement();
    }

    /// <summary>Labelled dropdown with an empty "all" option followed by one option per value.</summary>
    private void RenderSelectFilter(RenderTreeBuilder b, int seq, string labelKey, string testId, string value,
        Action<string> setter, string allKey, IEnumerable<string> options)
    {
        b.OpenElement(seq, "label");
        b.AddAttribute(seq + 1, ScopeId);
        b.AddContent(seq + 2, L[labelKey].Value);
        b.AddMarkupContent(seq + 3, Gap);
        b.OpenElement(seq + 4, "select");
        b.AddAttribute(seq + 5, "class", "os-input");
        b.AddAttribute(seq + 6, "data-testid", testId);
        b.AddAttribute(seq + 7, "value", BindConverter.FormatValue(value));
        // The binder converts the changed value to a string and passes it to setter. The current
        // value is given as the fallback.
        b.AddAttribute(seq + 8, "onchange", EventCallback.Factory.CreateBinder(this, setter, value));
        b.SetUpdatesAttributeName("value");
        b.AddAttribute(seq + 9, ScopeId);
        // The "all" entry comes first. Choosing it leaves the field blank, and LoadAsync sends
        // null for a blank field.
        RenderOption(b, seq + 10, null, L[allKey].Value);
        foreach (var option in options)
        {
            // Every option in the loop reuses the same sequence numbers, which is how loops are
            // handled with RenderTreeBuilder.
            RenderOption(b, seq + 14, option, option);
        }
        b.CloseElement();
        b.CloseElement();
    }

    private void RenderTextFilter(RenderTreeBuilder b, int seq, string labelKey, string testId, string placeholderKey,
        string value, Action<string> setter)
    {
        b.OpenElement(seq, "label");
        b.AddAttribute(seq + 1, ScopeId);
        b.AddContent(seq + 2, L[labelKey].Value);
        b.AddMarkupContent(seq + 3, Gap);
        b.OpenElement(seq + 4, "input");
        b.AddAttribute(seq + 5, "class", "os-input");
        b.AddAttribute(seq + 6, "type", "text");
        b.AddAttribute(seq + 7, "data-testid", testId);
        b.AddAttribute(seq + 8, "placeholder", L[placeholderKey].Value);
        b.AddAttribute(seq + 9, "value", BindConverter.FormatValue(value));
        b.AddAttribute(seq + 10, "onchange", EventCallback.Factory.CreateBinder(this, setter, value));
        b.SetUpdatesAttributeName("value");
        b.AddAttribute(seq + 11, ScopeId);
        b.CloseElement();
        b.CloseElement();
    }

    private void RenderDateFilter(RenderTreeBuilder b, int seq, string labelKey, string testId, DateTime? value,
        Action<DateTime?> setter)
    {
        b.OpenElement(seq, "label");
        b.AddAttribute(seq + 1, ScopeId);
        b.AddContent(seq + 2, L[labelKey].Value);
        b.AddMarkupContent(seq + 3, Gap);
        b.OpenElement(seq + 4, "input");
        b.AddAttribute(seq + 5, "class", "os-input");
        b.AddAttribute(seq + 6, "type", "date");
        b.AddAttribute(seq + 7, "data-testid", testId);
        // Formats and parses with the invariant yyyy-MM-dd pattern that HTML date inputs use.
        // Clearing the input sets the field to null.
        b.AddAttribute(seq + 8, "value", BindConverter.FormatValue(value, DateFormat, CultureInfo.InvariantCulture));
        b.AddAttribute(seq + 9, "onchange",
            EventCallback.Factory.CreateBinder(this, setter, value, DateFormat, CultureInfo.InvariantCulture));
        b.SetUpdatesAttributeName("value");
        b.AddAttribute(seq + 10, ScopeId);
        b.CloseElement();
        b.CloseElement();
    }

    /// <summary>Renders an option; a null value renders the bare (empty) value attribute.</summary>
    private static void RenderOption(RenderTreeBuilder b, int seq, string? value, string text)
    {
        b.OpenElement(seq, "option");
        if (value is null)
        {
            // The two-argument overload adds the attribute without a string value.
            b.AddAttribute(seq + 1, "value");
        }
        else
        {
            b.AddAttribute(seq + 1, "value", value);
        }
        b.AddAttribute(seq + 2, ScopeId);
        b.AddContent(seq + 3, text);
        b.CloseElement();
    }

    /// <summary>
    /// Failure notice whose Retry button runs ApplyFiltersAsync, which reloads from the first page
    /// rather than repeating a failed load-more.
    /// </summary>
    private void RenderLoadFailed(RenderTreeBuilder b)
    {
        b.OpenElement(207, "section");
        b.AddAttribute(208, "class", "os-page__section platform-audit-log__error-strip");
        b.AddAttribute(209, "aria-live", "polite");
        b.AddAttribute(210, ScopeId);

        b.OpenElement(211, "h2");
        b.AddAttribute(212, "class", "os-page__section-heading");
        b.AddAttribute(213, ScopeId);
        b.AddContent(214, L["LoadFailed_Title"].Value);
        b.CloseElement();
        b.AddMarkupContent(215, Gap);

        b.OpenElement(216, "p");
        b.AddAttribute(217, ScopeId);
        b.AddContent(218, L["LoadFailed_Body"].Value);
        b.CloseElement();
        b.AddMarkupContent(219, Gap);

        b.OpenElement(220, "button");
        b.AddAttribute(221, "class", "os-btn os-btn-outline");
        b.AddAttribute(222, "type", "button");
        // Retry starts over from the first page, so the rows already loaded are dropped.
        b.AddAttribute(223, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ApplyFiltersAsync));
        b.AddAttribute(224, ScopeId);
        b.AddContent(225, L["Retry"].Value);
        b.CloseElement();

        b.CloseElement();
    }

    private void RenderTable(RenderTreeBuilder b)
    {
        b.OpenElement(235, "section");
        b.AddAttribute(236, "class", "os-page__section");
        b.AddAttribute(237, "aria-labelledby", "audit-table-heading");
        b.AddAttribute(238, ScopeId);

        b.OpenElement(239, "h2");
        b.AddAttribute(240, "id", "audit-table-heading");
        b.AddAttribute(241, "class", "os-page__section-heading");
        b.AddAttribute(242, ScopeId);
        b.AddContent(243, L["PageTitle"].Value);
        b.CloseElement();
        b.AddMarkupContent(244, Gap);

        b.OpenElement(245, "div");
        b.AddAttribute(246, "class", "platform-audit-log__table-wrap");
        b.AddAttribute(247, ScopeId);

        b.OpenElement(248, "table");
        b.AddAttribute(249, "class", "platform-audit-log__table");
        b.AddAttribute(250, "data-testid", "platform-audit-log-table");
        b.AddAttribute(251, ScopeId);

        b.OpenElement(252, "thead");
        b.AddAttribute(253, ScopeId);
        b.OpenElement(254, "tr");
        b.AddAttribute(255, ScopeId);
        for (var i = 0; i < TableColumns.Length; i++)
        {
            // Each header cell takes four sequence numbers: the gap before it, th, its scope
            // attribute and its text. For i = 2 this gives a gap at 263 and the cell at 264 to
            // 266, and the last column ends at 282, just below 283.
            var seq = 256 + (4 * i);
            if (i > 0)
            {
                b.AddMarkupContent(seq - 1, Gap);
            }
            b.OpenElement(seq, "th");
            b.AddAttribute(seq + 1, ScopeId);
            b.AddContent(seq + 2, L[TableColumns[i]].Value);
            b.CloseElement();
        }
        b.CloseElement();
        b.CloseElement();
        b.AddMarkupContent(283, Gap);

        b.OpenElement(284, "tbody");
        b.AddAttribute(285, ScopeId);
        // All rows share the sequence numbers inside RenderRow, and each row adds one or two tr
        // elements.
        foreach (var e in _rows)
        {
            RenderRow(b, e);
        }
        b.CloseElement();

        b.CloseElement();
        b.CloseElement();
        b.CloseElement();

        // The button exists only while a cursor is held. It is disabled during a load-more, so a
        // second click cannot start another request.
        if (_nextCursor.HasValue)
        {
            b.OpenElement(352, "div");
            b.AddAttribute(353, "class", "platform-audit-log__load-more");
            b.AddAttribute(354, ScopeId);
            b.OpenElement(355, "button");
            b.AddAttribute(356, "class", "os-btn os-btn-outline");
            b.AddAttribute(357, "type", "button");
            b.AddAttribute(358, "data-testid", "audit-load-more");
            b.AddAttribute(359, "disabled", _loadingMore);
            b.AddAttribute(360, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadMoreAsync));
            b.AddAttribute(361, ScopeId);
            b.AddContent(362, _loadingMore ? L["Loading_More"].Value : L["LoadMore"].Value);
            b.CloseElement();
            b.CloseElement();
        }
    }

    /// <summary>
    /// Emits the main row and, when that row's panel is open and it has metadata, a second
    /// full-width row holding the formatted JSON.
    /// </summary>
    private void RenderRow(RenderTreeBuilder b, AuditEventDto e)
    {
        b.OpenElement(286, "tr");
        b.AddAttribute(287, "data-testid", "audit-row");
        // The raw event type is also written as a data attribute on the row.
        b.AddAttribute(288, "data-audit-event-type", e.EventType);
        b.AddAttribute(289, ScopeId);

        b.OpenElement(290, "td");
        b.AddAttribute(291, ScopeId);
        // The timestamp is formatted invariantly and without conversion to local time.
        b.AddContent(292, e.OccurredAtUtc.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture));
        b.CloseElement();
        b.AddMarkupContent(293, Gap);

        b.OpenElement(294, "td");
        b.AddAttribute(295, ScopeId);
        b.OpenElement(296, "span");
        b.AddAttribute(297, "data-testid", "audit-actor");
        b.AddAttribute(298, ScopeId);
        // Shows the actor's display name, or the user id when the name is null.
        b.AddContent(299, e.ActorDisplayName ?? e.ActorUserId);
        b.CloseElement();
        if (!string.IsNullOrEmpty(e.ActorRole))
        {
            b.OpenElement(300, "span");
            b.AddAttribute(301, "class", "platform-audit-log__role-badge");
            b.AddAttribute(302, "data-testid", "audit-role-badge");
            b.AddAttribute(303, ScopeId);
            b.AddContent(304, e.ActorRole);
            b.CloseElement();
        }
        if (e.IsE2eTest)
        {
            b.OpenElement(305, "span");
            b.AddAttribute(306, "class", "platform-audit-log__e2e-badge");
            b.AddAttribute(307, "data-testid", "audit-e2e-badge");
            b.AddAttribute(308, ScopeId);
            b.AddContent(309, L["E2eBadge"].Value);
            b.CloseElement();
        }
        b.CloseElement();
        b.AddMarkupContent(310, Gap);

        RenderCell(b, 311, "audit-category", e.Category);
        b.AddMarkupContent(315, Gap);
        RenderCell(b, 316, "audit-event-type", e.EventType);
        b.AddMarkupContent(320, Gap);
        RenderCell(b, 321, "audit-subject", SubjectMarkup(e));
        b.AddMarkupContent(325, Gap);
        RenderCell(b, 326, "audit-target", TargetMarkup(e));
        b.AddMarkupContent(330, Gap);

        b.OpenElement(331, "td");
        b.AddAttribute(332, ScopeId);
        // A Details button is offered only when metadata has visible content. Whitespace-only
        // metadata shows the NoValue text.
        if (string.IsNullOrWhiteSpace(e.Metadata))
        {
            b.AddContent(333, L["NoValue"].Value);
        }
        else
        {
            b.OpenElement(334, "button");
            b.AddAttribute(335, "class", "os-btn os-btn-outline platform-audit-log__details-btn");
            b.AddAttribute(336, "type", "button");
            b.AddAttribute(337, "data-testid", "audit-details-toggle");
            // The lambda captures this row's id. The render that follows the click reads
            // _expandedIds again, which changes both the button text and the details row.
            b.AddAttribute(338, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleDetails(e.Id)));
            b.AddAttribute(339, ScopeId);
            b.AddContent(340, _expandedIds.Contains(e.Id) ? L["Details_Hide"].Value : L["Details_Show"].Value);
            b.CloseElement();
        }
        b.CloseElement();

        b.CloseElement();

        // Both conditions are checked again here, so an id left in the set for a row without
        // metadata never opens an empty panel.
        if (_expandedIds.Contains(e.Id) && !string.IsNullOrWhiteSpace(e.Metadata))
        {
            b.OpenElement(341, "tr");
            b.AddAttribute(342, "class", "platform-audit-log__details-row");
            b.AddAttribute(343, ScopeId);
            b.OpenElement(344, "td");
            // Spans all seven columns defined by TableColumns.
            b.AddAttribute(345, "colspan", "7");
            b.AddAttribute(346, ScopeId);
            b.OpenElement(347, "pre");
            b.AddAttribute(348, "class", "platform-audit-log__metadata");
            b.AddAttribute(349, "data-testid", "audit-metadata");
            b.AddAttribute(350, ScopeId);
            // Formatting runs on every render of an open panel; the formatted text is not cached.
            b.AddContent(351, PrettyJson(e.Metadata!));
            b.CloseElement();
            b.CloseElement();
            b.CloseElement();
        }
    }

    /// <summary>
    /// Plain-text cell. AddContent receives the string as is, including null.
    /// </summary>
    private static void RenderCell(RenderTreeBuilder b, int seq, string testId, string? content)
    {
        b.OpenElement(seq, "td");
        b.AddAttribute(seq + 1, "data-testid", testId);
        b.AddAttribute(seq + 2, ScopeId);
        b.AddContent(seq + 3, content);
        b.CloseElement();
    }

    /// <summary>
    /// Same cell layout as the string overload, but the content comes from a RenderFragment such as
    /// SubjectMarkup or TargetMarkup.
    /// </summary>
    private static void RenderCell(RenderTreeBuilder b, int seq, string testId, RenderFragment content)
    {
        b.OpenElement(seq, "td");
        b.AddAttribute(seq + 1, "data-testid", testId);
        b.AddAttribute(seq + 2, ScopeId);
        b.AddContent(seq + 3, content);
        b.CloseElement();
    }

    /// <summary>
    /// Cancels any request still in flight so its completion does not update a disposed component,
    /// then releases the token source.
    /// </summary>
    public void Dispose()
    {
        _cts?.Cancel();
        _cts?.Dispose();
    }
}
