/*
 * Renders the per-tenant social connections page inside an AuthGate that checks the
 * "Marketing.Administer" policy. Once a render happens with a logged-in user, OnAfterRenderAsync
 * loads the connection list through RefreshAsync. Each row offers toggles and actions whose
 * handlers call the API and then call RefreshAsync again, so the table always shows the server's
 * latest list. OAuth results come back as query parameters that OnParametersSet turns into a
 * dismissible message bar. Two more overlays are driven by state fields: a Bluesky credential
 * modal while _blueskyModalFor is set, and a toast that ShowToast clears after three seconds. The
 * auth-change subscription made in OnInitialized is removed in Dispose.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Pages.Management.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs.Social;

namespace GarreLor.App.Shared.Pages.Management
{
    /// <summary>
    /// Social posting management — the per-tenant connection table where
    /// administrators connect, toggle and test their social channels.
    /// </summary>
    [Route("/management/social")]
    public class SocialPosting : ComponentBase, IDisposable
    {
        /// <summary>
        /// Scoped-CSS attribute added with no value to each HTML element this component emits, so
        /// the page's isolated style rules match; a new element needs it too or those rules won't
        /// apply.
        /// </summary>
        private const string CssScope = "b-glix9nta5r";

        /// <summary>
        /// Every server call goes through this client, and each change a user makes is followed by
        /// RefreshAsync so the table reflects the server's state.
        /// </summary>
        [Inject] private IGarreLorApiClient Api { get; set; } = default!;
        [Inject] private IStringLocalizer<SocialResource> L { get; set; } = default!;
        [Inject] private NavigationManager Nav { get; set; } = default!;
        /// <summary>
        /// IsLoggedIn gates the first list load, and OnAuthChanged triggers the re-render that lets
        /// that load start after sign-in.
        /// </summary>
        [Inject] private IAuthState AuthState { get; set; } = default!;

        /// <summary>
        /// Query-string parameters the tenant API redirects to after an OAuth
        /// round-trip — <c>?success=meta</c> on a successful connect, or
        /// <c>?error=&lt;code&gt;</c> on any failure. <see cref="OnParametersSet"/>
        /// translates them into the localised <see cref="_callbackMessage"/>.
        /// </summary>
        [Parameter]
        [SupplyParameterFromQuery(Name = "error")]
        public string? CallbackError { get; set; }

        /// <summary>
        /// Any non-empty value counts as success, not only "meta", and OnParametersSet checks it
        /// before CallbackError, so success wins when both are present.
        /// </summary>
        [Parameter]
        [SupplyParameterFromQuery(Name = "success")]
        public string? CallbackSuccess { get; set; }

        /// <summary>
        /// Starts empty, so the table shows only its header until the first load; RefreshAsync
        /// replaces the whole list rather than patching rows.
        /// </summary>
        private List<SocialConnectionDto> _connections = new();
        // Connection whose Bluesky credential modal is open; null hides the modal.
        private SocialConnectionDto? _blueskyModalFor;
        /// <summary>
        /// Toast text; a non-empty value makes BuildPage render the toast. _toastKind is written to
        /// data-toast-kind, e.g. "queued", "succeeded" or "failed".
        /// </summary>
        private string? _toast;
        private string? _toastKind;
        /// <summary>
        /// A non-empty value shows the callback bar, and _callbackIsError picks its error or
        /// success class and its ARIA role.
        /// </summary>
        private string? _callbackMessage;
        private bool _callbackIsError;
        // Guards the initial connection list load.
        private bool _initialLoadDone;

        /// <summary>
        /// BuildPage is handed to AuthGate as its ChildContent, together with the policy name and
        /// the test id AuthGate uses for its denied state.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are literals that identify each source position for Blazor's
            // diffing. They increase through BuildPage and BuildConnectionRow, so a new element
            // needs its own constant number in its position, never a computed one.
            builder.OpenComponent<AuthGate>(0);
            builder.AddComponentParameter(1, "Policy", "Marketing.Administer");
            builder.AddComponentParameter(2, "DeniedTestId", "management-gate-denied");
            builder.AddAttribute(3, "ChildContent", (RenderFragment)BuildPage);
            builder.CloseComponent();
        }

        private void BuildPage(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(4);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(title =>
            {
                title.AddContent(6, L["PageTitle"].Value);
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(7, "\r\n\r\n    ");

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "social-page");
            builder.AddAttribute(10, CssScope);

            builder.OpenElement(11, "header");
            builder.AddAttribute(12, "class", "social-page__head");
            builder.AddAttribute(13, CssScope);
            builder.OpenElement(14, "h1");
            builder.AddAttribute(15, CssScope);
            builder.AddContent(16, L["PageTitle"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(17, "\r\n            ");
            builder.OpenElement(18, "p");
            builder.AddAttribute(19, "class", "social-page__lede");
            builder.AddAttribute(20, CssScope);
            builder.AddContent(21, L["PageDescription"].Value);
            builder.CloseElement();
            builder.CloseElement();

            // The bar exists only while _callbackMessage is non-empty, so dismissing it just
            // clears that field.
            if (!string.IsNullOrEmpty(_callbackMessage))
            {
                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "class", "social-callback " + (_callbackIsError ? "social-callback--error" : "social-callback--success"));
                // Errors use role "alert" so assistive technology announces them right away, while
                // success uses the politer "status".
                builder.AddAttribute(24, "role", _callbackIsError ? "alert" : "status");
                builder.AddAttribute(25, "data-testid", "social-callback");
                builder.AddAttribute(26, CssScope);
                builder.OpenElement(27, "span");
                builder.AddAttribute(28, "class", "social-callback__text");
                builder.AddAttribute(29, CssScope);
                builder.AddContent(30, _callbackMessage);
                builder.CloseElement();
                builder.AddMarkupContent(31, "\r\n                ");
                builder.OpenElement(32, "button");
                builder.AddAttribute(33, "type", "button");
                builder.AddAttribute(34, "class", "social-callback__dismiss");
                // Clearing the field is enough to hide the bar, because an EventCallback created
                // with this component as receiver re-renders it after the handler runs.
                builder.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _callbackMessage = null; }));
                builder.AddAttribute(36, "aria-label", L["Callback_Dismiss"].Value);
                builder.AddAttribute(37, CssScope);
                builder.AddMarkupContent(38, "×");
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(39, "section");
            builder.AddAttribute(40, "class", "social-page__section");
            builder.AddAttribute(41, CssScope);
            builder.OpenElement(42, "h2");
            builder.AddAttribute(43, CssScope);
            builder.AddContent(44, L["Connections_Heading"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(45, "\r\n            ");
            builder.OpenElement(46, "div");
            builder.AddAttribute(47, "class", "social-connections__table-wrap");
            builder.AddAttribute(48, CssScope);
            builder.OpenElement(49, "table");
            builder.AddAttribute(50, "class", "social-connections");
            builder.AddAttribute(51, CssScope);

            builder.OpenElement(52, "thead");
            builder.AddAttribute(53, CssScope);
            builder.OpenElement(54, "tr");
            builder.AddAttribute(55, CssScope);
            builder.OpenElement(56, "th");
            builder.AddAttribute(57, CssScope);
            builder.AddContent(58, L["Connections_Network"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(59, "\r\n                            ");
            builder.OpenElement(60, "th");
            builder.AddAttribute(61, CssScope);
            builder.AddContent(62, L["Connections_Locale"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(63, "\r\n                            ");
            builder.OpenElement(64, "th");
            builder.AddAttribute(65, CssScope);
            builder.AddContent(66, L["Connections_Status"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(67, "\r\n                            ");
            builder.OpenElement(68, "th");
            builder.AddAttribute(69, CssScope);
            builder.AddContent(70, L["Connections_Account"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(71, "\r\n                            ");
            builder.OpenElement(72, "th");
            builder.AddAttribute(73, CssScope);
            builder.AddContent(74, L["Connections_Active"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(75, "\r\n                            ");
            builder.OpenElement(76, "th");
            builder.AddAttribute(77, CssScope);
            builder.AddContent(78, L["Connections_ExtraStories"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(79, "\r\n                            ");
            builder.OpenElement(80, "th");
            builder.AddAttribute(81, CssScope);
            builder.AddContent(82, L["Connections_Actions"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(83, "\r\n                    ");

            builder.OpenElement(84, "tbody");
            builder.AddAttribute(85, CssScope);
            // Rows appear in the order the API returned them. No key is set, so Blazor matches
            // rows by position, and every row reuses the sequence numbers 86–150.
            foreach (var connection in _connections)
            {
                BuildConnectionRow(builder, connection);
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            // Numbering resumes at 151, just past the range BuildConnectionRow uses for each row.
            builder.AddMarkupContent(151, "\r\n\r\n        ");

            // The post history table sits outside the connections section and receives no
            // parameters from this page.
            builder.OpenComponent<SocialPostHistoryTable>(152);
            builder.CloseComponent();

            // Read once into a local, so the null check and the parameter passed to the modal see
            // the same value.
            var modalFor = _blueskyModalFor;
            if (modalFor is not null)
            {
                builder.OpenComponent<BlueskyConnectModal>(153);
                builder.AddComponentParameter(154, "Connection", modalFor);
                // A successful Bluesky connect closes the modal and reloads the list so the row's
                // new status appears; cancelling below only closes it, with no reload.
                builder.AddComponentParameter(155, "OnConnected", EventCallback.Factory.Create(this, async () =>
                {
                    _blueskyModalFor = null;
                    await RefreshAsync();
                }));
                builder.AddComponentParameter(156, "OnCancel", EventCallback.Factory.Create(this, () =>
                {
                    _blueskyModalFor = null;
                    StateHasChanged();
                }));
                builder.CloseComponent();
            }

            // The toast is rendered last inside the page container, after the history table and
            // the modal.
            if (!string.IsNullOrEmpty(_toast))
            {
                builder.OpenElement(157, "div");
                builder.AddAttribute(158, "class", "social-toast");
                builder.AddAttribute(159, "data-testid", "social-toast");
                builder.AddAttribute(160, "data-toast-kind", _toastKind);
                builder.AddAttribute(161, CssScope);
                builder.AddContent(162, _toast);
                builder.CloseElement();
            }

            // Closes the outer social-page div, which holds the header, callback bar, connections
            // section, history table, modal and toast.
            builder.CloseElement();
        }

        /// <summary>
        /// Builds one table row and its buttons from a connection's Network, Locale and Status
        /// strings. rowKey joins network and locale, so Network "Instagram" with Locale "en" gives
        /// test ids such as "social-row-Instagram-en". A row counts as connected only when Status
        /// is exactly "Connected"; any other status, such as "Error", gets the connect button
        /// instead of the toggles and post actions.
        /// </summary>
        private void BuildConnectionRow(RenderTreeBuilder builder, SocialConnectionDto c)
        {
            var rowKey = c.Network + "-" + c.Locale;
            var isConnected = c.Status == "Connected";

            builder.OpenElement(86, "tr");
            builder.AddAttribute(87, "data-testid", "social-row-" + rowKey);
            builder.AddAttribute(88, CssScope);

            builder.OpenElement(89, "td");
            builder.AddAttribute(90, CssScope);
            builder.AddContent(91, c.Network);
            builder.CloseElement();
            builder.AddMarkupContent(92, "\r\n                                ");

            builder.OpenElement(93, "td");
            builder.AddAttribute(94, CssScope);
            builder.AddContent(95, c.Locale);
            builder.CloseElement();
            builder.AddMarkupContent(96, "\r\n                                ");

            builder.OpenElement(97, "td");
            builder.AddAttribute(98, CssScope);
            builder.OpenElement(99, "span");
            // Status must be non-null here, since it is lowercased for the modifier class:
            // "Connected" becomes "social-status--connected". When LastErrorMessage is null,
            // Blazor omits the title attribute, so no tooltip appears.
            builder.AddAttribute(100, "class", "social-status social-status--" + c.Status.ToLowerInvariant());
            builder.AddAttribute(101, "title", c.LastErrorMessage);
            builder.AddAttribute(102, CssScope);
            // The label key is built from the raw status, e.g. "Status_Error", so each status
            // value the API can return needs a matching resource entry.
            builder.AddContent(103, L["Status_" + c.Status].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(104, "\r\n                                ");

            builder.OpenElement(105, "td");
            builder.AddAttribute(106, CssScope);
            builder.AddContent(107, c.AccountName ?? "—");
            builder.CloseElement();
            builder.AddMarkupContent(108, "\r\n                                ");

            builder.OpenElement(109, "td");
            builder.AddAttribute(110, CssScope);
            // The cell is always emitted, even when empty, so the column stays aligned for rows
            // that aren't connected.
            if (isConnected)
            {
                builder.OpenElement(111, "input");
                builder.AddAttribute(112, "type", "checkbox");
                // The binding is one-way: the box starts from c.Active, and the list only picks up
                // a new value from the reload after a successful API call.
                builder.AddAttribute(113, "checked", c.Active);
                // The lambda captures this row's DTO, so the handler updates the right connection
                // even though the rows are built in a loop.
                builder.AddAttribute(114, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => ToggleActiveAsync(c, e)));
                builder.AddAttribute(115, "data-testid", "social-active-" + rowKey);
                builder.AddAttribute(116, CssScope);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(117, "\r\n                                ");

            builder.OpenElement(118, "td");
            builder.AddAttribute(119, CssScope);
            // Only Instagram and Bluesky rows get the extra-stories checkbox, and only while
            // connected; every other row leaves the cell empty.
            var supportsExtraStories = c.Network is "Instagram" or "Bluesky";
            if (supportsExtraStories && isConnected)
            {
                builder.OpenElement(120, "input");
                builder.AddAttribute(121, "type", "checkbox");
                builder.AddAttribute(122, "checked", c.ExtraStoriesEnabled);
                builder.AddAttribute(123, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => ToggleExtraStoriesAsync(c, e)));
                builder.AddAttribute(124, "data-testid", "social-extra-" + rowKey);
                builder.AddAttribute(125, CssScope);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(126, "\r\n                                ");

            builder.OpenElement(127, "td");
            builder.AddAttribute(128, "class", "social-actions");
            builder.AddAttribute(129, CssScope);
            // Connected rows get "post now" and "disconnect"; any other status gets a single
            // connect button.
            if (isConnected)
            {
                builder.OpenElement(130, "button");
                builder.AddAttribute(131, "type", "button");
                builder.AddAttribute(132, "class", "os-btn os-btn--sm");
                builder.AddAttribute(133, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PostNowAsync(c)));
                builder.AddAttribute(134, "data-testid", "social-postnow-" + rowKey);
                builder.AddAttribute(135, CssScope);
                builder.AddContent(136, L["Action_PostNow"].Value);
                builder.CloseElement();
                builder.AddMarkupContent(137, "\r\n                                        ");
                builder.OpenElement(138, "button");
                builder.AddAttribute(139, "type", "button");
                builder.AddAttribute(140, "class", "os-btn os-btn--sm os-btn--danger");
                builder.AddAttribute(141, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DisconnectAsync(c)));
                builder.AddAttribute(142, CssScope);
                builder.AddContent(143, L["Action_Disconnect"].Value);
                builder.CloseElement();
            }
            else
            {
                // An "Error" status swaps the label to the reconnect wording. Either resource
                // value is used as a format string with the network name as {0}.
                var labelKey = c.Status == "Error" ? "Action_Reconnect_Format" : "Action_Connect_Format";
                builder.OpenElement(144, "button");
                builder.AddAttribute(145, "type", "button");
                builder.AddAttribute(146, "class", "os-btn os-btn--sm os-btn--primary");
                builder.AddAttribute(147, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ConnectAsync(c)));
                builder.AddAttribute(148, "data-testid", "social-connect-" + rowKey);
                builder.AddAttribute(149, CssScope);
                builder.AddContent(150, string.Format(L[labelKey].Value, c.Network));
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Translates the OAuth callback's query-string parameters into a
        /// single displayable message bar. Runs whenever parameters change
        /// (initial load + any in-place navigation that lands here with new
        /// query values).
        /// </summary>
        protected override void OnParametersSet()
        {
            // The early return means CallbackError is ignored whenever a success value is present.
            if (!string.IsNullOrEmpty(CallbackSuccess))
            {
                _callbackMessage = L["Callback_Success"];
                _callbackIsError = false;
                return;
            }
            // When neither parameter is set, the method leaves _callbackMessage unchanged, so a
            // message already showing survives a parameter update that has no callback values.
            if (!string.IsNullOrEmpty(CallbackError))
            {
                // Known codes map to their localised message; unknown codes
                // fall back to the generic message carrying the raw value.
                var key = $"Callback_Error_{CallbackError}";
                var localized = L[key];
                // ResourceNotFound tells a missing entry apart from a real translation, since a
                // missing lookup still returns a value (the key itself).
                _callbackMessage = localized.ResourceNotFound
                    ? string.Format(L["Callback_Error_Generic"].Value, CallbackError)
                    : localized.Value;
                _callbackIsError = true;
            }
        }

        // A sign-in that completes after the first render re-renders the page, so OnAfterRenderAsync
        // starts the initial load then.
        protected override void OnInitialized() => AuthState.OnAuthChanged += HandleAuthChanged;

        /// <summary>
        /// The auth event may fire outside the renderer's context, so the re-render is marshalled
        /// through InvokeAsync. The resulting render runs OnAfterRenderAsync, which starts the
        /// first load once the user is logged in.
        /// </summary>
        private void HandleAuthChanged() => _ = InvokeAsync(StateHasChanged);

        /// <summary>
        /// Unsubscribing stops the auth event from referencing and re-rendering this component
        /// after it has been removed.
        /// </summary>
        public void Dispose() => AuthState.OnAuthChanged -= HandleAuthChanged;

        /// <summary>
        /// firstRender is ignored: the condition is checked after every render, so a render that
        /// follows a later sign-in still starts the load.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Loading waits for the first render and a logged-in user, so no API call is made
            // during prerender or for anonymous visitors.
            if (AuthState.IsLoggedIn && !_initialLoadDone)
            {
                // The flag is set before the awaits, so renders triggered while the list is
                // loading don't start a second load.
                _initialLoadDone = true;
                await RefreshAsync();
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Fetches the connections, copies them into a list and re-renders. Every mutating handler
        /// ends here, and any exception from the API call propagates to the caller.
        /// </summary>
        private async Task RefreshAsync()
        {
            var list = await Api.ListSocialConnectionsAsync();
            _connections = list.ToList();
            StateHasChanged();
        }

        private async Task ToggleActiveAsync(SocialConnectionDto c, ChangeEventArgs e)
        {
            // A checkbox onchange event carries a bool in Value, which is unboxed here; a missing
            // or non-bool value would throw.
            var isActive = (bool)e.Value!;
            // The list is reloaded only when the API reports success; on false nothing is
            // refreshed.
            bool ok = await Api.SetSocialConnectionActiveAsync(c.Id, isActive);
            if (ok) await RefreshAsync();
        }

        private async Task ToggleExtraStoriesAsync(SocialConnectionDto c, ChangeEventArgs e)
        {
            // Same flow as ToggleActiveAsync, but for the extra-stories flag.
            var enabled = (bool)e.Value!;
            bool ok = await Api.SetSocialConnectionExtraStoriesAsync(c.Id, enabled);
            if (ok) await RefreshAsync();
        }

        /// <summary>
        /// Bluesky opens a modal that collects its credentials inline.
        ///
        /// Every other network starts the Meta OAuth flow and navigates the
        /// browser to the returned authorize URL — leaving the SPA. The user
        /// lands back on /management/social with a result query parameter.
        /// </summary>
        private async Task ConnectAsync(SocialConnectionDto c)
        {
            // Bluesky is matched by exact network name. It makes no API call here; the modal
            // handles the credentials and reports back through OnConnected or OnCancel.
            if (c.Network == "Bluesky")
            {
                _blueskyModalFor = c;
                StateHasChanged();
                return;
            }

            // A null start result leaves the page as it is, with no message shown.
            var start = await Api.StartMetaOAuthAsync(c.Id);
            if (start is not null)
            {
                // forceLoad makes a full browser navigation to the external authorize URL, which
                // tears down this component. The result comes back later as ?success or ?error,
                // handled by OnParametersSet.
                Nav.NavigateTo(start.RedirectUrl, forceLoad: true);
            }
        }

        private async Task DisconnectAsync(SocialConnectionDto c)
        {
            // The localised string converts implicitly to the plain text passed to ConfirmAsync;
            // nothing happens unless ConfirmAsync resolves to true.
            var msg = L["Action_Disconnect_Confirm"];
            if (!await ConfirmAsync(msg)) return;
            // The list is reloaded after the disconnect call whatever that call returns.
            await Api.DisconnectSocialAsync(c.Id);
            await RefreshAsync();
        }

        /// <summary>
        /// Publishes immediately and reports the outcome in a toast — "✓
        /// Posted" or "✗ Failed: &lt;reason&gt;". Useful for verifying a
        /// fresh connection actually publishes.
        /// </summary>
        private async Task PostNowAsync(SocialConnectionDto c)
        {
            // A "queued" toast shows while the request is in flight, and the outcome toast below
            // replaces it.
            ShowToast(L["Toast_PostQueued"], "queued");
            var result = await Api.PostSocialNowAsync(c.Id);
            // A null result and a result with Accepted false both count as failure. The failure
            // reason is the result's Message, or "?" when there is none.
            if (result is not null && result.Accepted)
            {
                ShowToast(L["Toast_PostSucceeded"], "succeeded");
            }
            else
            {
                var reason = result?.Message ?? "?";
                ShowToast(string.Format(L["Toast_PostFailed"].Value, reason), "failed");
            }
            // The reload runs after both success and failure, so a status or error the post
            // changed shows up in the table.
            await RefreshAsync();
        }

        /// <summary>
        /// Sets the toast, renders it at once and starts a three-second timer that clears it. kind
        /// defaults to "info" when the caller doesn't pass one.
        /// </summary>
        private void ShowToast(string text, string kind = "info")
        {
            _toast = text;
            _toastKind = kind;
            StateHasChanged();
            // Auto-clear in 3s.
            _ = Task.Delay(3000).ContinueWith(_ =>
            {
                _toast = null;
                _toastKind = null;
                InvokeAsync(StateHasChanged);
            });
        }

        private Task<bool> ConfirmAsync(string message) =>
            Task.FromResult(true);
    }
}
