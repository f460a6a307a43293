/*
 * Renders a management page, gated by the "Analytics.View" policy, that shows one analytics node:
 * five summary cards, a breadcrumb trail and a table of child scopes that link one level deeper.
 * The `scope` and `id` query parameters choose the node, and `_rangeDays` sets how many days back
 * from now the data covers. ReloadAsync is the single load path: it fetches the node, rebuilds the
 * crumbs and re-renders, or on failure raises the error strip, logs, reports telemetry and shows a
 * toast. The first load waits until a render happens while signed in; after that, each parameter
 * change (following a drill link) and each range change loads again. Auth changes only trigger a
 * re-render, which gives OnAfterRenderAsync another chance to start that first load.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Components.Analytics;
using GarreLor.App.Shared.Layout;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Pages.Management;

/// <summary>
/// Analytics explorer — drill from sitewide totals down through child scopes.
/// URL state: <c>?scope=&amp;id=</c>.
/// </summary>
[Route("/management/analytics/explorer")]
public class Explorer : ComponentBase, IDisposable
{
    /// <summary>
    /// Added as a valueless attribute to every element, including the raw separator markup, so
    /// stylesheet rules scoped to this attribute match; an element without it loses those styles.
    /// </summary>
    private const string CssScope = "b-6o8ebgojmp";

    [Inject] private ILogger<Explorer> Logger { get; set; } = null!;
    [Inject] private IStringLocalizer<DeveloperResource> L { get; set; } = null!;
    [Inject] private IToastService Toast { get; set; } = null!;
    [Inject] private IClientTelemetry Telemetry { get; set; } = null!;
    [Inject] private IAuthState AuthState { get; set; } = null!;
    [Inject] private IGarreLorApiClient Api { get; set; } = null!;

    [SupplyParameterFromQuery(Name = "scope")]
    public string? Scope { get; set; }

    [SupplyParameterFromQuery(Name = "id")]
    public int? Id { get; set; }

    /// <summary>
    /// A missing or empty `scope` query value means the root, so the API call, crumbs and logs all
    /// see "sitewide" rather than null.
    /// </summary>
    private string CurrentScope => string.IsNullOrEmpty(Scope) ? "sitewide" : Scope!;

    /// <summary>
    /// Matches one of the 7/30/90 options in the range select; ReloadAsync turns it into a window
    /// ending at the current UTC time.
    /// </summary>
    private int _rangeDays = 30;
    private bool _loadFailed;
    private bool _initialRenderDone;
    /// <summary>
    /// Stays null until the first successful load, and a failed load leaves the previous node in
    /// place, so the cards and table can show stale figures beside the error strip.
    /// </summary>
    private AnalyticsExplorerNodeDto? _node;
    /// <summary>
    /// Empty until the first successful load, so the breadcrumb nav renders with no entries until
    /// then.
    /// </summary>
    private readonly List<(string Scope, int? Id, string Label)> _crumbs = [];

    /// <summary>
    /// The fixed sequence numbers identify each frame for diffing; everything except the title is
    /// passed to AuthGate as its child content, so denied users never run RenderPage.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Analytics Explorer — GarreLor")));
        builder.CloseComponent();

        builder.OpenComponent<AuthGate>(3);
        builder.AddComponentParameter(4, "Policy", "Analytics.View");
        builder.AddComponentParameter(5, "DeniedTestId", "management-gate-denied");
        builder.AddAttribute(6, "ChildContent", (RenderFragment)RenderPage);
        builder.CloseComponent();
    }

    /// <summary>
    /// Each helper runs inside its own region, so every helper can start its sequence numbers at 0
    /// without clashing with the others or with this method.
    /// </summary>
    private void RenderPage(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "analytics-page os-page");
        b.AddAttribute(2, "data-testid", "management-analytics-explorer-page");
        b.AddAttribute(3, CssScope);

        b.OpenRegion(4);
        RenderHeader(b);
        b.CloseRegion();

        b.OpenComponent<AnalyticsHubNav>(5);
        b.CloseComponent();

        b.OpenRegion(6);
        RenderCrumbs(b);
        b.CloseRegion();

        if (_loadFailed)
        {
            b.OpenRegion(7);
            RenderErrorStrip(b);
            b.CloseRegion();
        }

        b.OpenRegion(8);
        RenderCards(b);
        b.CloseRegion();

        b.OpenRegion(9);
        RenderChildren(b);
        b.CloseRegion();

        b.CloseElement();
    }

    private void RenderHeader(RenderTreeBuilder b)
    {
        b.OpenElement(0, "header");
        b.AddAttribute(1, "class", "analytics-page__header");
        b.AddAttribute(2, CssScope);

        b.OpenElement(3, "h1");
        b.AddAttribute(4, "class", "analytics-page__title");
        b.AddAttribute(5, CssScope);
        b.AddContent(6, L["Analytics_Explorer_Title"]);
        b.CloseElement();

        b.OpenElement(7, "div");
        b.AddAttribute(8, "class", "analytics-page__range");
        b.AddAttribute(9, CssScope);
        b.OpenElement(10, "label");
        b.AddAttribute(11, CssScope);
        b.AddContent(12, L["Analytics_Range_Label"]);

        b.OpenElement(13, "select");
        b.AddAttribute(14, "class", "os-input");
        // The binder parses the chosen option's string value back to an int; for example, picking
        // "90" sets `_rangeDays` to 90 and reloads with a window starting 90 days before now.
        b.AddAttribute(15, "value", BindConverter.FormatValue(_rangeDays));
        b.AddAttribute(16, "onchange", EventCallback.Factory.CreateBinder<int>(this, async value =>
        {
            _rangeDays = value;
            await ReloadAsync();
        }, _rangeDays));
        // Tells the renderer that the onchange handler updates "value", so the select's DOM value
        // and the bound field stay in sync.
        b.SetUpdatesAttributeName("value");
        b.AddAttribute(17, CssScope);
        // The option values are the plain day counts, which the int binder can parse; the labels
        // come from keys such as "Analytics_Range_7".
        foreach (var days in new[] { 7, 30, 90 })
        {
            b.OpenElement(18, "option");
            b.AddAttribute(19, "value", days.ToString());
            b.AddAttribute(20, CssScope);
            b.AddContent(21, L[$"Analytics_Range_{days}"]);
            b.CloseElement();
        }
        b.CloseElement();

        b.CloseElement();
        b.CloseElement();
        b.CloseElement();
    }

    private void RenderCrumbs(RenderTreeBuilder b)
    {
        b.OpenElement(0, "nav");
        b.AddAttribute(1, "class", "analytics-explorer__crumbs");
        b.AddAttribute(2, "aria-label", "Drill path");
        b.AddAttribute(3, CssScope);
        for (var i = 0; i < _crumbs.Count; i++)
        {
            var crumb = _crumbs[i];
            // Only the last crumb is the current node and is plain text; earlier crumbs are links
            // followed by a separator. For [sitewide, book] this gives a sitewide link, "›" and a
            // "book" span, and a lone sitewide crumb renders as just the span.
            if (i == _crumbs.Count - 1)
            {
                b.OpenElement(4, "span");
                b.AddAttribute(5, "class", "analytics-explorer__crumb analytics-explorer__crumb--current");
                b.AddAttribute(6, CssScope);
                b.AddContent(7, crumb.Label);
                b.CloseElement();
            }
            else
            {
                b.OpenElement(8, "a");
                b.AddAttribute(9, "class", "analytics-explorer__crumb");
                b.AddAttribute(10, "href", DrillHref(crumb.Scope, crumb.Id));
                b.AddAttribute(11, CssScope);
                b.AddContent(12, crumb.Label);
                b.CloseElement();
                // Raw markup bypasses AddAttribute, so the scope attribute has to be written into
                // the HTML string by hand.
                b.AddMarkupContent(13, $"<span class=\"analytics-explorer__crumb-sep\" aria-hidden=\"true\" {CssScope}>›</span>");
            }
        }
        b.CloseElement();
    }

    private void RenderErrorStrip(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "analytics-page__error-strip");
        b.AddAttribute(2, "aria-live", "polite");
        b.AddAttribute(3, CssScope);

        b.OpenElement(4, "strong");
        b.AddAttribute(5, CssScope);
        b.AddContent(6, L["Admin_LoadFailed_Title"]);
        b.CloseElement();

        b.OpenElement(7, "span");
        b.AddAttribute(8, CssScope);
        b.AddContent(9, L["Admin_LoadFailed_Body"]);
        b.CloseElement();

        b.OpenElement(10, "button");
        b.AddAttribute(11, "class", "os-btn os-btn-outline");
        b.AddAttribute(12, "type", "button");
        // Retry runs the same ReloadAsync, which clears `_loadFailed` first, so the strip
        // disappears while the request is running.
        b.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ReloadAsync));
        b.AddAttribute(14, CssScope);
        b.AddContent(15, L["Admin_RetryButton"]);
        b.CloseElement();

        b.CloseElement();
    }

    private void RenderCards(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "analytics-explorer__cards");
        b.AddAttribute(2, CssScope);

        b.OpenRegion(3);
        // Each card falls back to zero while `_node` is null. The counts use the current culture's
        // default format, and words-per-minute uses N0, so 245.6 displays as 246.
        RenderCard(b, "explorer-card-reads", "Analytics_Explorer_Reads",
            (_node?.Metrics.Reads ?? 0L).ToString());
        b.CloseRegion();

        b.OpenRegion(4);
        RenderCard(b, "explorer-card-unique-readers", "Analytics_Explorer_UniqueReaders",
            (_node?.Metrics.UniqueSessions ?? 0).ToString());
        b.CloseRegion();

        b.OpenRegion(5);
        RenderCard(b, "explorer-card-dwell", "Analytics_Explorer_Dwell",
            FormatDwell(_node?.Metrics.DwellMs ?? 0L));
        b.CloseRegion();

        b.OpenRegion(6);
        RenderCard(b, "explorer-card-finishes", "Analytics_Explorer_Finishes",
            (_node?.Metrics.Finishes ?? 0).ToString());
        b.CloseRegion();

        b.OpenRegion(7);
        RenderCard(b, "explorer-card-wpm", "Analytics_Explorer_Wpm",
            (_node?.Metrics.WordsPerMinute ?? 0d).ToString("N0"));
        b.CloseRegion();

        b.CloseElement();
    }

    private void RenderCard(RenderTreeBuilder b, string testId, string labelKey, string value)
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "analytics-explorer__card");
        b.AddAttribute(2, "data-testid", testId);
        b.AddAttribute(3, CssScope);

        b.OpenElement(4, "span");
        b.AddAttribute(5, CssScope);
        b.AddContent(6, L[labelKey]);
        b.CloseElement();

        b.OpenElement(7, "strong");
        b.AddAttribute(8, CssScope);
        b.AddContent(9, value);
        b.CloseElement();

        b.OpenComponent<AnalyticsCaption>(10);
        // The caption key is the label key plus "_Caption", for example
        // "Analytics_Explorer_Reads_Caption", and its test id is the card id plus "-caption".
        b.AddComponentParameter(11, "Text", (string)L[labelKey + "_Caption"]);
        b.AddComponentParameter(12, "TestId", testId + "-caption");
        b.CloseComponent();

        b.CloseElement();
    }

    private void RenderChildren(RenderTreeBuilder b)
    {
        b.OpenElement(0, "h2");
        b.AddAttribute(1, "class", "analytics-explorer__children-title");
        b.AddAttribute(2, CssScope);
        b.AddContent(3, L["Analytics_Explorer_Children"]);
        b.CloseElement();

        b.OpenComponent<AnalyticsCaption>(4);
        b.AddComponentParameter(5, "Text", (string)L["Analytics_Explorer_Children_Caption"]);
        b.AddComponentParameter(6, "TestId", "explorer-children-caption");
        b.CloseComponent();

        b.OpenElement(7, "div");
        b.AddAttribute(8, "class", "analytics-explorer__table-wrap");
        b.AddAttribute(9, CssScope);
        b.OpenElement(10, "table");
        b.AddAttribute(11, "class", "analytics-explorer__table");
        b.AddAttribute(12, CssScope);

        b.OpenElement(13, "thead");
        b.AddAttribute(14, CssScope);
        b.OpenElement(15, "tr");
        b.AddAttribute(16, CssScope);
        // The Reads and Dwell headers reuse the card label keys, so renaming those keys changes
        // both places.
        foreach (var key in new[] { "Analytics_Explorer_ColName", "Analytics_Explorer_Reads", "Analytics_Explorer_Dwell" })
        {
            b.OpenElement(17, "th");
            b.AddAttribute(18, CssScope);
            b.AddContent(19, L[key]);
            b.CloseElement();
        }
        b.CloseElement();
        b.CloseElement();

        b.OpenElement(20, "tbody");
        b.AddAttribute(21, CssScope);
        // A single row spanning all three columns covers both "not loaded yet" and "loaded but no
        // children".
        if (_node is null || _node.Children.Count == 0)
        {
            b.OpenElement(22, "tr");
            b.AddAttribute(23, CssScope);
            b.OpenElement(24, "td");
            b.AddAttribute(25, "colspan", "3");
            b.AddAttribute(26, "class", "analytics-explorer__empty");
            b.AddAttribute(27, CssScope);
            b.AddContent(28, L["Analytics_Explorer_Empty"]);
            b.CloseElement();
            b.CloseElement();
        }
        else
        {
            foreach (AnalyticsExplorerChildDto child in _node.Children)
            {
                b.OpenElement(29, "tr");
                b.AddAttribute(30, CssScope);

                b.OpenElement(31, "td");
                b.AddAttribute(32, CssScope);
                // Children with scope "page" are leaves, so they are shown as plain text and offer
                // no further drill-down.
                if (child.Scope == "page")
                {
                    b.AddContent(33, child.Label);
                }
                else
                {
                    b.OpenElement(34, "a");
                    b.AddAttribute(35, "href", DrillHref(child.Scope, child.Id));
                    b.AddAttribute(36, CssScope);
                    b.AddContent(37, child.Label);
                    b.CloseElement();
                }
                b.CloseElement();

                b.OpenElement(38, "td");
                b.AddAttribute(39, CssScope);
                b.AddContent(40, child.Reads);
                b.CloseElement();

                b.OpenElement(41, "td");
                b.AddAttribute(42, CssScope);
                b.AddContent(43, FormatDwell(child.DwellMs));
                b.CloseElement();

                b.CloseElement();
            }
        }
        b.CloseElement();

        b.CloseElement();
        b.CloseElement();
    }

    // A sign-in that completes after the first render re-renders the page, so OnAfterRenderAsync
    // starts the initial load then.
    protected override void OnInitialized() => AuthState.OnAuthChanged += HandleAuthChanged;

    /// <summary>
    /// The event can be raised outside the renderer's synchronization context, so the re-render is
    /// marshalled through InvokeAsync.
    /// </summary>
    private void HandleAuthChanged() => _ = InvokeAsync(StateHasChanged);

    /// <summary>
    /// Unsubscribing stops the event's delegate from keeping this page referenced and from
    /// re-rendering it after disposal.
    /// </summary>
    public void Dispose() => AuthState.OnAuthChanged -= HandleAuthChanged;

    /// <summary>
    /// Loads data only after a render, and only if signed in. _initialRenderDone keeps a later
    /// render pass from loading a second time.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // If the user is not yet signed in, nothing loads here; a later auth-triggered re-render
        // runs this check again.
        if (AuthState.IsLoggedIn && !_initialRenderDone)
        {
            _initialRenderDone = true;
            await ReloadAsync();
        }
    }

    /// <summary>
    /// Drill links navigate to the same page with new query values, which lands here rather than
    /// recreating the page. Before the first load `_initialRenderDone` is false, so the initial
    /// parameter set does not load twice.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        if (_initialRenderDone && AuthState.IsLoggedIn)
            await ReloadAsync();
    }

    /// <summary>
    /// The root maps to the bare path; any other scope gets a query with an optional id. For
    /// example, ("book", 12) gives "/management/analytics/explorer?scope=book&amp;id=12", and
    /// ("book", null) leaves out `&amp;id`.
    /// </summary>
    private string DrillHref(string scope, int? id)
    {
        if (scope == "sitewide")
            return "/management/analytics/explorer";
        var q = "scope=" + scope;
        if (id is not null)
            q += $"&id={id.Value}";
        return "/management/analytics/explorer?" + q;
    }

    /// <summary>
    /// Values below 60 minutes are shown as whole minutes, and longer ones as hours with one
    /// decimal. For example, 1,500,000 ms gives "25 min", while 5,400,000 ms is 90 min and gives
    /// "1.5 h".
    /// </summary>
    private static string FormatDwell(long ms)
    {
        var min = ms / 60000.0;
        return min >= 60 ? $"{min / 60.0:N1} h" : $"{min:N0} min";
    }

    private async Task ReloadAsync()
    {
        // Captured before any await, so the failure log shows whether the user was signed in when
        // this load began.
        var wasLoggedInAtStart = AuthState.IsLoggedIn;
        _loadFailed = false;
        // Renders immediately, so the error strip from an earlier failure goes away before the
        // request runs.
        StateHasChanged();

        var to = DateTime.UtcNow;
        var from = to.AddDays(-_rangeDays);
        try
        {
            try
            {
                _node = await Api.GetAnalyticsExplorerNodeAsync(CurrentScope, Id, from, to);
                // Crumbs are rebuilt only after a successful fetch, so they always describe the
                // node that is displayed.
                BuildCrumbs();
            }
            catch (Exception ex)
            {
                // The catch handles every exception from the fetch, so a failure never escapes to
                // the event handler or lifecycle method that called this.
                _loadFailed = true;
                Logger.LogError(ex,
                    "Explorer analytics load — failed scope={Scope} id={Id} signedIn={SignedIn} sub={Sub}",
                    CurrentScope, Id, wasLoggedInAtStart, AuthState.CurrentUser?.Sub);
                await Telemetry.CaptureExceptionAsync(ex, new Dictionary<string, object>
                {
                    ["page"] = "/management/analytics/explorer",
                    ["scope"] = CurrentScope,
                    ["id"] = Id?.ToString() ?? "(none)",
                    ["signedInAtStart"] = wasLoggedInAtStart,
                    ["subAtStart"] = AuthState.CurrentUser?.Sub ?? "(none)"
                });
                // The tick count makes each toast id unique, so repeated failures produce separate
                // toasts instead of sharing one id.
                Toast.Show(new ToastNotification($"explorer-analytics-load-failed-{DateTime.UtcNow.Ticks}",
                    L["Admin_LoadFailed_Title"], L["Admin_LoadFailed_Body"], null, "error"));
            }
        }
        finally
        {
            // Runs on success and failure alike, including when logging or telemetry in the catch
            // throws, so the final state is always rendered.
            StateHasChanged();
        }
    }

    /// <summary>
    /// The root crumb always comes first. A non-root scope adds one crumb labeled with the raw
    /// scope string, so scope "chapter" with id 4 gives [root, ("chapter", 4, "chapter")].
    /// </summary>
    private void BuildCrumbs()
    {
        _crumbs.Clear();
        _crumbs.Add(("sitewide", null, L["Analytics_Explorer_Root"]));
        if (CurrentScope != "sitewide")
            _crumbs.Add((CurrentScope, Id, CurrentScope));
    }
}
