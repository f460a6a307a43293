/*
 * Renders a management page that lists short links in a table and offers an inline form for
 * creating new ones, all built with direct RenderTreeBuilder calls. The whole page is handed to an
 * AuthGate as child content, and the list is fetched only after the first render and only when the
 * user's roles pass the same manage policy. LoadAsync drives the _loading, _loadFailed and _links
 * fields, and BuildPage reads them to pick loading text, an error with a retry, an empty message
 * or the table. CreateAsync reads the form fields, sends a create request, and on success closes
 * the form and reloads the list. CopyAsync puts a link on the clipboard through JavaScript and
 * briefly swaps that row's icon.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Layout;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Domain.ShortLinks;
using GarreLor.Shared.Authorization;
using GarreLor.Shared.DTOs;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;

namespace GarreLor.App.Shared.Pages.Management.ShortLinks;

[Route("/management/short-links")]
public class Index : ComponentBase
{
    /// <summary>
    /// Emitted as a valueless attribute on every element this component builds, and the same token
    /// is written literally inside the raw SVG markup strings, so anything keyed on it matches
    /// both; changing it means changing those strings too.
    /// </summary>
    private const string CssScope = "b-l3ykq02olo";

    /// <summary>
    /// Starts true so the first render shows the loading text before OnAfterRenderAsync fetches; it
    /// stays true if the user fails the manage check, since no load is then attempted.
    /// </summary>
    private bool _loading = true;
    private bool _loadFailed;
    /// <summary>
    /// Never null: a failed load resets it to an empty array. BuildPage shows the empty message
    /// only when loading finished without failure and the count is zero.
    /// </summary>
    private IReadOnlyList<ShortLinkSummaryDto> _links = Array.Empty<ShortLinkSummaryDto>();

    // New link form
    private bool _formOpen;
    /// <summary>
    /// True while a create request is in flight; it disables both form buttons and swaps the save
    /// label.
    /// </summary>
    private bool _saving;
    /// <summary>
    /// Raw form text. A blank code or label is sent as null, and the values are trimmed only when
    /// CreateAsync builds the request.
    /// </summary>
    private string _fCode = "";
    private string _fDestination = "";
    private string _fLabel = "";
    /// <summary>
    /// Holds the date input's string as the browser reports it; ParseExpiresAt turns it into a
    /// cutoff only at save time.
    /// </summary>
    private string _fExpiresAt = "";
    /// <summary>
    /// Non-null only while a validation or server error should appear under the form; opening or
    /// closing the form clears it.
    /// </summary>
    private string? _formMessage;
    /// <summary>
    /// Code of the row whose copy button currently shows the check mark, or null; CopyAsync sets it
    /// for about two seconds.
    /// </summary>
    private string? _copiedCode;

    [Inject] private IGarreLorApiClient Api { get; set; } = default!;
    [Inject] private IAuthState AuthState { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private IStringLocalizer<ShortLinksResource> L { get; set; } = default!;
    [Inject] private ILogger<Index> Logger { get; set; } = default!;

    /// <summary>
    /// Renders the title, then hands BuildPage to AuthGate as child content under the manage
    /// policy. This policy string must stay equal to the one IsAuthorizedForLinksManage checks, or
    /// the gate and the data load would disagree.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, L["PageTitle"].Value)));
        builder.CloseComponent();

        builder.OpenComponent<AuthGate>(3);
        builder.AddComponentParameter(4, "Policy", "Links.Manage");
        builder.AddComponentParameter(5, "DeniedTestId", "management-gate-denied");
        builder.AddAttribute(6, "ChildContent", (RenderFragment)BuildPage);
        builder.CloseComponent();
    }

    /// <summary>
    /// Chooses one body state in priority order: loading wins over failure, failure over an empty
    /// list, and only a loaded non-empty list reaches BuildTable. When the form is open it renders
    /// above whichever state applies, so it stays visible while the list reloads.
    /// </summary>
    private void BuildPage(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "short-links os-page");
        builder.AddAttribute(2, "data-testid", "management-short-links-page");
        builder.AddAttribute(3, CssScope);

        // Header
        builder.OpenElement(10, "header");
        builder.AddAttribute(11, "class", "short-links__header");
        builder.AddAttribute(12, CssScope);

        builder.OpenElement(13, "button");
        builder.AddAttribute(14, "class", "os-page__back-btn");
        builder.AddAttribute(15, "type", "button");
        // The lambda ignores the mouse event and only navigates back to the admin area.
        builder.AddAttribute<MouseEventArgs>(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Navigation.NavigateTo("/admin")));
        builder.AddAttribute(17, "aria-label", L["BackToAdmin"].Value);
        builder.AddAttribute(18, CssScope);
        builder.AddMarkupContent(19, "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\" b-l3ykq02olo><path d=\"M19 12H5M12 5l-7 7 7 7\" b-l3ykq02olo></path></svg>");
        builder.CloseElement();

        builder.OpenElement(20, "h1");
        builder.AddAttribute(21, "class", "short-links__title");
        builder.AddAttribute(22, CssScope);
        builder.AddContent(23, L["ListTitle"].Value);
        builder.CloseElement();

        builder.OpenElement(24, "button");
        builder.AddAttribute(25, "class", "os-btn os-btn-primary short-links__new");
        builder.AddAttribute(26, "type", "button");
        // ToggleForm both opens and closes, so this button also acts as a cancel; opening always
        // starts from blank fields.
        builder.AddAttribute<MouseEventArgs>(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleForm));
        builder.AddAttribute(28, "data-testid", "short-links-new");
        builder.AddAttribute(29, CssScope);
        builder.AddContent(30, L["Btn_New"].Value);
        builder.CloseElement();

        builder.CloseElement();

        builder.OpenComponent<AnalyticsHubNav>(31);
        builder.CloseComponent();

        if (_formOpen)
        {
            BuildForm(builder);
        }

        if (_loading)
        {
            builder.OpenElement(200, "p");
            builder.AddAttribute(201, "class", "short-links__loading");
            builder.AddAttribute(202, CssScope);
            builder.AddContent(203, L["Loading"].Value);
            builder.CloseElement();
        }
        else if (_loadFailed)
        {
            builder.OpenElement(210, "div");
            builder.AddAttribute(211, "class", "short-links__error");
            builder.AddAttribute(212, "aria-live", "polite");
            builder.AddAttribute(213, CssScope);

            builder.OpenElement(214, "p");
            builder.AddAttribute(215, CssScope);
            builder.AddContent(216, L["LoadFailed"].Value);
            builder.CloseElement();

            builder.OpenElement(217, "button");
            builder.AddAttribute(218, "class", "os-btn os-btn-outline");
            builder.AddAttribute(219, "type", "button");
            // Retry reruns the full load, which puts the page back into the loading state before
            // the request.
            builder.AddAttribute<MouseEventArgs>(220, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
            builder.AddAttribute(221, CssScope);
            builder.AddContent(222, L["Retry"].Value);
            builder.CloseElement();

            builder.CloseElement();
        }
        else if (_links.Count == 0)
        {
            builder.OpenElement(230, "p");
            builder.AddAttribute(231, "class", "short-links__empty");
            builder.AddAttribute(232, "data-testid", "short-links-empty");
            builder.AddAttribute(233, CssScope);
            builder.AddContent(234, L["Empty"].Value);
            builder.CloseElement();
        }
        else
        {
            BuildTable(builder);
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Builds four labelled inputs, then the message and the action buttons. The three text inputs
    /// use two-way binding through CreateBinder. The date input instead gets the raw string as its
    /// value and reports changes to OnExpiresAtChanged.
    /// </summary>
    private void BuildForm(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "short-links__form os-card");
        builder.AddAttribute(2, "data-testid", "short-links-form");
        builder.AddAttribute(3, CssScope);

        builder.OpenElement(4, "h2");
        builder.AddAttribute(5, "class", "short-links__form-title");
        builder.AddAttribute(6, CssScope);
        builder.AddContent(7, L["Form_Heading"].Value);
        builder.CloseElement();

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "short-links__form-grid");
        builder.AddAttribute(10, CssScope);

        // Code
        builder.OpenElement(20, "label");
        builder.AddAttribute(21, "class", "short-links__field");
        builder.AddAttribute(22, CssScope);
        builder.OpenElement(23, "span");
        builder.AddAttribute(24, "class", "short-links__label");
        builder.AddAttribute(25, CssScope);
        builder.AddContent(26, L["Form_Code"].Value);
        builder.CloseElement();
        builder.OpenElement(27, "input");
        builder.AddAttribute(28, "class", "os-input");
        builder.AddAttribute(29, "placeholder", L["Form_Code_Placeholder"].Value);
        builder.AddAttribute(30, "data-testid", "short-links-form-code");
        builder.AddAttribute(31, "value", BindConverter.FormatValue(_fCode));
        // On change the binder writes the input's new text into _fCode, turning a null value into
        // an empty string so later IsNullOrWhiteSpace and Trim calls never see null.
        builder.AddAttribute<ChangeEventArgs>(32, "onchange", EventCallback.Factory.CreateBinder(this, value => _fCode = value ?? "", _fCode));
        // Tells the renderer that this onchange updates the value attribute, so the diff treats
        // the browser's current text as that attribute's value and does not overwrite what the
        // user typed.
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(33, CssScope);
        builder.CloseElement();
        builder.OpenElement(34, "span");
        builder.AddAttribute(35, "class", "short-links__hint");
        builder.AddAttribute(36, CssScope);
        builder.AddContent(37, L["Form_Code_Hint"].Value);
        builder.CloseElement();
        builder.CloseElement();

        // Destination
        builder.OpenElement(40, "label");
        builder.AddAttribute(41, "class", "short-links__field short-links__field--full");
        builder.AddAttribute(42, CssScope);
        builder.OpenElement(43, "span");
        builder.AddAttribute(44, "class", "short-links__label");
        builder.AddAttribute(45, CssScope);
        builder.AddContent(46, L["Form_Destination"].Value);
        builder.CloseElement();
        builder.OpenElement(47, "input");
        builder.AddAttribute(48, "class", "os-input");
        builder.AddAttribute(49, "placeholder", L["Form_Destination_Placeholder"].Value);
        builder.AddAttribute(50, "data-testid", "short-links-form-destination");
        builder.AddAttribute(51, "value", BindConverter.FormatValue(_fDestination));
        builder.AddAttribute<ChangeEventArgs>(52, "onchange", EventCallback.Factory.CreateBinder(this, value => _fDestination = value ?? "", _fDestination));
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(53, CssScope);
        builder.CloseElement();
        builder.OpenElement(54, "span");
        builder.AddAttribute(55, "class", "short-links__hint");
        builder.AddAttribute(56, CssScope);
        builder.AddContent(57, L["Form_Destination_Hint"].Value);
        builder.CloseElement();
        builder.CloseElement();

        // Label
        builder.OpenElement(60, "label");
        builder.AddAttribute(61, "class", "short-links__field short-links__field--full");
        builder.AddAttribute(62, CssScope);
        builder.OpenElement(63, "span");
        builder.AddAttribute(64, "class", "short-links__label");
        builder.AddAttribute(65, CssScope);
        builder.AddContent(66, L["Form_Label"].Value);
        builder.CloseElement();
        builder.OpenElement(67, "input");
        builder.AddAttribute(68, "class", "os-input");
        builder.AddAttribute(69, "data-testid", "short-links-form-label");
        builder.AddAttribute(70, "value", BindConverter.FormatValue(_fLabel));
        builder.AddAttribute<ChangeEventArgs>(71, "onchange", EventCallback.Factory.CreateBinder(this, value => _fLabel = value ?? "", _fLabel));
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(72, CssScope);
        builder.CloseElement();
        builder.OpenElement(73, "span");
        builder.AddAttribute(74, "class", "short-links__hint");
        builder.AddAttribute(75, CssScope);
        builder.AddContent(76, L["Form_Label_Hint"].Value);
        builder.CloseElement();
        builder.CloseElement();

        // Expiry date
        builder.OpenElement(80, "label");
        builder.AddAttribute(81, "class", "short-links__field");
        builder.AddAttribute(82, CssScope);
        builder.OpenElement(83, "span");
        builder.AddAttribute(84, "class", "short-links__label");
        builder.AddAttribute(85, CssScope);
        builder.AddContent(86, L["Form_ExpiresAt"].Value);
        builder.CloseElement();
        builder.OpenElement(87, "input");
        builder.AddAttribute(88, "class", "os-input");
        builder.AddAttribute(89, "type", "date");
        builder.AddAttribute(90, "value", _fExpiresAt);
        // A cleared date input reports an empty string; OnExpiresAtChanged stores it, and
        // ParseExpiresAt later maps it to no expiry.
        builder.AddAttribute<ChangeEventArgs>(91, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnExpiresAtChanged));
        builder.AddAttribute(92, "data-testid", "short-links-form-expires");
        builder.AddAttribute(93, CssScope);
        builder.CloseElement();
        builder.OpenElement(94, "span");
        builder.AddAttribute(95, "class", "short-links__hint");
        builder.AddAttribute(96, CssScope);
        builder.AddContent(97, L["Form_ExpiresAt_Hint"].Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();

        if (_formMessage != null)
        {
            builder.OpenElement(100, "p");
            builder.AddAttribute(101, "class", "short-links__message err");
            builder.AddAttribute(102, "data-testid", "short-links-form-message");
            builder.AddAttribute(103, CssScope);
            builder.AddContent(104, _formMessage);
            builder.CloseElement();
        }

        builder.OpenElement(110, "div");
        builder.AddAttribute(111, "class", "short-links__form-actions");
        builder.AddAttribute(112, CssScope);

        builder.OpenElement(113, "button");
        builder.AddAttribute(114, "type", "button");
        builder.AddAttribute(115, "class", "os-btn os-btn-primary");
        builder.AddAttribute<MouseEventArgs>(116, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CreateAsync));
        // Both buttons share the saving flag, so the form can't be saved twice or cancelled while
        // a request runs.
        builder.AddAttribute(117, "disabled", _saving);
        builder.AddAttribute(118, "data-testid", "short-links-form-save");
        builder.AddAttribute(119, CssScope);
        // Shows the saving text only during the request; CreateAsync sets _saving and re-renders
        // before the API call.
        builder.AddContent(120, (_saving ? L["Form_Saving"] : L["Form_Save"]).Value);
        builder.CloseElement();

        builder.OpenElement(121, "button");
        builder.AddAttribute(122, "type", "button");
        builder.AddAttribute(123, "class", "os-btn os-btn-outline");
        builder.AddAttribute<MouseEventArgs>(124, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseForm));
        builder.AddAttribute(125, "disabled", _saving);
        builder.AddAttribute(126, "data-testid", "short-links-form-cancel");
        builder.AddAttribute(127, CssScope);
        builder.AddContent(128, L["Form_Cancel"].Value);
        builder.CloseElement();

        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Renders a seven-column header and one row per link, in the order the list arrived from the
    /// API. For each row, its copied state picks both the copy button's title and its icon.
    /// </summary>
    private void BuildTable(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "short-links__table-wrap");
        builder.AddAttribute(2, CssScope);

        builder.OpenElement(3, "table");
        builder.AddAttribute(4, "class", "short-links__table");
        builder.AddAttribute(5, CssScope);

        builder.OpenElement(6, "thead");
        builder.AddAttribute(7, CssScope);
        builder.OpenElement(8, "tr");
        builder.AddAttribute(9, CssScope);

        builder.OpenElement(10, "th");
        builder.AddAttribute(11, CssScope);
        builder.AddContent(12, L["Col_Code"].Value);
        builder.CloseElement();

        builder.OpenElement(13, "th");
        builder.AddAttribute(14, CssScope);
        builder.AddContent(15, L["Col_Destination"].Value);
        builder.CloseElement();

        builder.OpenElement(16, "th");
        builder.AddAttribute(17, CssScope);
        builder.AddContent(18, L["Col_Label"].Value);
        builder.CloseElement();

        builder.OpenElement(19, "th");
        builder.AddAttribute(20, CssScope);
        builder.AddContent(21, L["Col_Status"].Value);
        builder.CloseElement();

        builder.OpenElement(22, "th");
        builder.AddAttribute(23, "class", "short-links__num-col");
        builder.AddAttribute(24, CssScope);
        builder.AddContent(25, L["Col_Clicks"].Value);
        builder.CloseElement();

        builder.OpenElement(26, "th");
        builder.AddAttribute(27, CssScope);
        builder.AddContent(28, L["Col_CreatedBy"].Value);
        builder.CloseElement();

        builder.OpenElement(29, "th");
        builder.AddAttribute(30, CssScope);
        builder.AddContent(31, L["Col_CreatedAt"].Value);
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(40, "tbody");
        builder.AddAttribute(41, CssScope);

        foreach (var link in _links)
        {
            // Compares by code, so the row whose code matches the last successful copy shows the
            // check mark.
            var copied = _copiedCode == link.Code;

            builder.OpenElement(50, "tr");
            builder.AddAttribute(51, "data-testid", "short-links-row");
            builder.AddAttribute(52, CssScope);

            builder.OpenElement(53, "td");
            builder.AddAttribute(54, "class", "short-links__code-cell");
            builder.AddAttribute(55, CssScope);

            builder.OpenElement(56, "a");
            // The anchor goes to a detail route keyed by Id, while its visible text is the code.
            builder.AddAttribute(57, "href", "/management/short-links/" + link.Id);
            builder.AddAttribute(58, "class", "short-links__code-link");
            builder.AddAttribute(59, CssScope);
            builder.AddContent(60, link.Code);
            builder.CloseElement();

            builder.OpenElement(61, "button");
            builder.AddAttribute(62, "type", "button");
            builder.AddAttribute(63, "class", "short-links__copy-btn");
            // Captures this row's link, so each button copies its own code.
            builder.AddAttribute<MouseEventArgs>(64, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CopyAsync(link.Code)));
            builder.AddAttribute(65, "aria-label", L["Copy_Link"].Value);
            builder.AddAttribute(66, "title", copied ? L["Copy_Copied"].Value : L["Copy_Link"].Value);
            builder.AddAttribute(67, "data-testid", "short-links-copy");
            builder.AddAttribute(68, CssScope);
            if (copied)
            {
                builder.AddMarkupContent(69, "<svg width=\"14\" height=\"14\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\" b-l3ykq02olo><polyline points=\"20 6 9 17 4 12\" b-l3ykq02olo></polyline></svg>");
            }
            else
            {
                builder.AddMarkupContent(70, "<svg width=\"14\" height=\"14\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\" b-l3ykq02olo><rect x=\"9\" y=\"9\" width=\"13\" height=\"13\" rx=\"2\" ry=\"2\" b-l3ykq02olo></rect>\r\n<path d=\"M5 15H4a2 2 0 01-2-2V4a2 2 0 012-2h9a2 2 0 012 2v1\" b-l3ykq02olo></path></svg>");
            }
            builder.CloseElement();

            builder.CloseElement();

            builder.OpenElement(71, "td");
            builder.AddAttribute(72, "class", "short-links__dest-cell");
            builder.AddAttribute(73, "title", link.DestinationUrl);
            builder.AddAttribute(74, CssScope);
            builder.AddContent(75, link.DestinationUrl);
            builder.CloseElement();

            builder.OpenElement(76, "td");
            builder.AddAttribute(77, CssScope);
            // Blank or whitespace labels render as an em dash rather than an empty cell; the
            // creator column uses the same fallback.
            builder.AddContent(78, string.IsNullOrWhiteSpace(link.Label) ? "—" : link.Label);
            builder.CloseElement();

            builder.OpenElement(79, "td");
            builder.AddAttribute(80, CssScope);
            builder.OpenElement(81, "span");
            // The suffix comes from StatusBadgeClass and the text from StatusBadgeText, which
            // apply the same precedence, so class and wording agree.
            builder.AddAttribute(82, "class", "short-links__badge short-links__badge--" + StatusBadgeClass(link));
            builder.AddAttribute(83, "data-testid", "short-links-status-badge");
            builder.AddAttribute(84, CssScope);
            builder.AddContent(85, StatusBadgeText(link));
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(86, "td");
            builder.AddAttribute(87, "class", "short-links__num-col");
            builder.AddAttribute(88, CssScope);
            // N0 groups digits with the current culture's separator and drops decimals, so 12345
            // shows as 12,345 under an English culture.
            builder.AddContent(89, link.TotalClicks.ToString("N0"));
            builder.CloseElement();

            builder.OpenElement(90, "td");
            builder.AddAttribute(91, CssScope);
            builder.AddContent(92, string.IsNullOrWhiteSpace(link.CreatedBy) ? "—" : link.CreatedBy);
            builder.CloseElement();

            builder.OpenElement(93, "td");
            builder.AddAttribute(94, CssScope);
            // A default CreatedAt is treated as unknown; other values are formatted as short month
            // name, day and four-digit year using the current culture's month names.
            builder.AddContent(95, link.CreatedAt == default ? "—" : link.CreatedAt.ToString("MMM d, yyyy"));
            builder.CloseElement();

            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Loads only once, after the first render, so the first paint shows the loading text; users
    /// who fail the manage check never trigger the list request.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender)
        {
            return;
        }

        if (!IsAuthorizedForLinksManage())
        {
            return;
        }

        await LoadAsync();
    }

    /// <summary>
    /// Both the logged-in check and the role check must pass; when there is no current user, null
    /// roles are passed to PolicyRoleMap.
    /// </summary>
    private bool IsAuthorizedForLinksManage()
    {
        // AuthorizeRouteView decides admin-route entry; AuthGate only gates tab
        // ChildContent, so infinite-scroll moderators can reach this page and
        // must not call the manage-only list endpoint.
        return AuthState.IsLoggedIn && PolicyRoleMap.IsAuthorized("Links.Manage", AuthState.CurrentUser?.Roles);
    }

    /// <summary>
    /// Shared by the first load, the retry button and a successful create. It renders the loading
    /// state before awaiting the API. The finally block always ends loading and re-renders, so the
    /// page can't stay stuck on the loading text after an exception.
    /// </summary>
    private async Task LoadAsync()
    {
        _loading = true;
        _loadFailed = false;
        StateHasChanged();

        try
        {
            _links = await Api.ListShortLinksAsync();
        }
        catch (Exception ex)
        {
            // The user's subject is logged with the exception, while the page shows only the
            // localized failure text and the retry button.
            Logger.LogError(ex, "Short links load failed sub={Sub}", AuthState.CurrentUser?.Sub);
            _links = Array.Empty<ShortLinkSummaryDto>();
            _loadFailed = true;
        }
        finally
        {
            _loading = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Opening resets every field and the message, so a new link never inherits values from an
    /// earlier attempt. Closing goes through CloseForm, which keeps the typed values until the next
    /// open clears them.
    /// </summary>
    private void ToggleForm()
    {
        if (_formOpen) CloseForm();
        else
        {
            _fCode = "";
            _fDestination = "";
            _fLabel = "";
            _fExpiresAt = "";
            _formMessage = null;
            _formOpen = true;
        }
    }

    private void CloseForm()
    {
        _formOpen = false;
        _formMessage = null;
    }

    /// <summary>
    /// Destination is the only field checked here. An empty or whitespace destination sets a
    /// message and returns before any request, and the event callback's own re-render shows that
    /// message. After that the request is sent; an unsuccessful result leaves the form open with
    /// the user's values intact.
    /// </summary>
    private async Task CreateAsync()
    {
        if (string.IsNullOrWhiteSpace(_fDestination))
        {
            _formMessage = L["Msg_DestinationRequired"];
            return;
        }

        _saving = true;
        _formMessage = null;
        // Renders now so the buttons are disabled and the label switches before the await.
        StateHasChanged();

        try
        {
            // A blank code or label becomes null rather than an empty string, the destination is
            // trimmed, and the date string becomes a cutoff or null.
            var request = new ShortLinkCreateRequestDto(
                Code: string.IsNullOrWhiteSpace(_fCode) ? null : _fCode.Trim(),
                DestinationUrl: _fDestination.Trim(),
                Label: string.IsNullOrWhiteSpace(_fLabel) ? null : _fLabel.Trim(),
                ExpiresAt: ParseExpiresAt(_fExpiresAt));

            var result = await Api.CreateShortLinkAsync(request);

            if (!result.Success)
            {
                // Maps the server's error code to a message. Conflict and bad_request each have
                // their own text; any other code, null included, falls back to the generic
                // failure.
                _formMessage = result.ErrorCode switch
                {
                    "conflict" => L["Msg_Conflict"],
                    "bad_request" => L["Msg_BadRequest"],
                    _ => L["Msg_CreateFailed"]
                };
                return;
            }

            // Closes the form before reloading so the refreshed list renders without it. _saving
            // stays true until the finally block, which runs after the reload finishes.
            _formOpen = false;
            await LoadAsync();
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Short link create failed sub={Sub}", AuthState.CurrentUser?.Sub);
            // A thrown exception always shows the generic failure text, whereas an unsuccessful
            // result may get a more specific one.
            _formMessage = L["Msg_CreateFailed"];
        }
        finally
        {
            _saving = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Builds the short URL from a fixed base plus the code and asks JavaScript to copy it. After a
    /// reported success the row shows the check mark, waits two seconds, then clears it. Each of
    /// these state changes needs its own StateHasChanged, because the delay happens inside a single
    /// handler. Any exception is swallowed, so a failed copy leaves the icon unchanged.
    /// </summary>
    private async Task CopyAsync(string code)
    {
        try
        {
            var url = $"https://links.example/{code}";
            // Relies on a "garrelorShare.copy" JS function that returns true only when the
            // clipboard write succeeded; on false the icon is not changed.
            var ok = await JS.InvokeAsync<bool>("garrelorShare.copy", url);
            if (ok)
            {
                _copiedCode = code;
                StateHasChanged();
                await Task.Delay(2000);
                _copiedCode = null;
                StateHasChanged();
            }
        }
        catch
        {
            // Clipboard write may fail when permissions denied or on insecure contexts.
        }
    }

    private void OnExpiresAtChanged(ChangeEventArgs e)
    {
        // A null event value becomes an empty string, so the field never holds null.
        _fExpiresAt = e.Value?.ToString() ?? "";
    }

    /// <summary>
    /// Parses the date input's text with the invariant culture, which reads the browser's
    /// year-month-day value, and returns null for empty or unparsable text. A parsed day becomes
    /// midnight at the start of the following day, so a link set to expire on a given day stays
    /// valid through all of it. The result has Unspecified kind.
    /// </summary>
    private static DateTime? ParseExpiresAt(string input)
    {
        if (!DateOnly.TryParse(input, System.Globalization.CultureInfo.InvariantCulture, out var date))
        {
            return null;
        }

        return date.ToDateTime(TimeOnly.MinValue).AddDays(1);
    }

    /// <summary>
    /// Expiry, judged against the current UTC time, wins over the active flag, so an expired link
    /// shows as expired even when it is still marked active; otherwise the suffix is active or
    /// inactive.
    /// </summary>
    private static string StatusBadgeClass(ShortLinkSummaryDto link)
    {
        if (ShortLinkExpiry.IsExpired(link.ExpiresAt, DateTime.UtcNow))
        {
            return "expired";
        }

        return link.IsActive ? "active" : "inactive";
    }

    /// <summary>
    /// Checks in the same order as StatusBadgeClass and returns the localized text for the chosen
    /// status.
    /// </summary>
    private string StatusBadgeText(ShortLinkSummaryDto link)
    {
        if (ShortLinkExpiry.IsExpired(link.ExpiresAt, DateTime.UtcNow))
        {
            return L["Status_Expired"];
        }

        return link.IsActive ? L["Status_Active"] : L["Status_Inactive"];
    }
}
