/*
 * Admin page, built by hand as a Blazor render tree, that lists campaign test recipients, lets
 * each row's display name and active flag be edited or the row removed, and adds new recipients by
 * email. After the first render, ReloadAsync fetches the list and flips _loading and _loadFailed,
 * which pick the branch BuildRenderTree shows: loading text, an error with a retry button, or the
 * rows plus the add form. Add, update and remove each call the API and then ReloadAsync again, so
 * the rows always show the latest fetched list rather than local edits. The add form keeps its own
 * fields, a busy flag and an inline message that survive reloads.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Pages.Management.Campaigns
{
    /// <summary>
    /// Campaign test-recipient admin page.
    ///
    /// A single multi-row list of every test recipient. Each row shows the
    /// recipient's editable display name and email, with the active toggle
    /// and a Remove action.
    ///
    /// Add form sits at the bottom of the page; a failed add surfaces as an
    /// inline message. Rows refetch after each add / update / remove so the
    /// UI always reads from the server.
    ///
    /// Route /management/campaigns/test-recipients, gated by the
    /// Marketing.Manage policy.
    /// </summary>
    [Route("/management/campaigns/test-recipients")]
    public class TestRecipients : ComponentBase
    {
        /// <summary>
        /// Scope attribute added to every element so the component's scoped CSS selectors match;
        /// the SVG markup string for the back button repeats the same attribute literally, so both
        /// must change together.
        /// </summary>
        private const string CssScope = "b-x6ba43oqwi";

        /// <summary>
        /// The injected services start as null! and are set by the framework's property injection
        /// before any lifecycle method or render runs.
        /// </summary>
        [Inject] private IGarreLorApiClient Api { get; set; } = null!;
        [Inject] private IStringLocalizer<CampaignsResource> L { get; set; } = null!;
        [Inject] private IAuthState AuthState { get; set; } = null!;
        [Inject] private NavigationManager Navigation { get; set; } = null!;
        [Inject] private ILogger<TestRecipients> Logger { get; set; } = null!;

        /// <summary>
        /// Starts true so the first render shows the loading text; nothing clears it until
        /// ReloadAsync finishes.
        /// </summary>
        private bool _loading = true;
        /// <summary>
        /// Set when the list call returns null or throws; it shows the error block, whose retry
        /// button runs ReloadAsync again.
        /// </summary>
        private bool _loadFailed;
        /// <summary>
        /// Starts as an empty array so the Count check in the render never meets null. It is
        /// replaced only on a successful load; a failed load keeps the old list, but the error
        /// branch hides it.
        /// </summary>
        private IReadOnlyList<CampaignTestRecipientDto> _recipients = Array.Empty<CampaignTestRecipientDto>();

        // Add-form state — _addEmail and _addName are bound on the inputs;
        // _addingRecipient blocks double-submit; _addMessage is the inline
        // status (added / duplicate-error / generic-error).
        private string _addEmail = string.Empty;
        private string _addName = string.Empty;
        private bool _addingRecipient;
        /// <summary>
        /// Picks the "ok" or "err" class suffix on the inline add message; it only matters while
        /// _addMessage is not null.
        /// </summary>
        private bool _addOk;
        private string? _addMessage;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sets the browser tab title from the localized page title followed by the product
            // name.
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
            {
                title.AddContent(2, L["TestRecipients_PageTitle"].Value);
                title.AddMarkupContent(3, " — GarreLor");
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(4, "\r\n\r\n");

            // Everything below is ChildContent of AuthGate, which receives the Marketing.Manage
            // policy and the test id it uses when access is denied.
            builder.OpenComponent<AuthGate>(5);
            builder.AddComponentParameter(6, "Policy", "Marketing.Manage");
            builder.AddComponentParameter(7, "DeniedTestId", "management-gate-denied");
            builder.AddAttribute(8, "ChildContent", (RenderFragment)(page =>
            {
                page.OpenElement(9, "div");
                page.AddAttribute(10, "class", "campaign-test-recipients os-page");
                page.AddAttribute(11, "data-testid", "management-campaign-test-recipients-page");
                page.AddAttribute(12, CssScope);

                page.OpenElement(13, "header");
                page.AddAttribute(14, "class", "campaign-test-recipients__header");
                page.AddAttribute(15, CssScope);
                page.OpenElement(16, "button");
                page.AddAttribute(17, "class", "os-page__back-btn");
                page.AddAttribute(18, "type", "button");
                // The back button only navigates to the campaigns list; it saves nothing, and an
                // add form that was typed in but not submitted is dropped.
                page.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Navigation.NavigateTo("/management/campaigns")));
                page.AddAttribute(20, "aria-label", L["TestRecipients_Back"].Value);
                page.AddAttribute(21, CssScope);
                page.AddMarkupContent(22, "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\" b-x6ba43oqwi><path d=\"M19 12H5M12 5l-7 7 7 7\" b-x6ba43oqwi></path></svg>");
                page.CloseElement();
                page.AddMarkupContent(23, "\r\n            ");
                page.OpenElement(24, "h1");
                page.AddAttribute(25, "class", "campaign-test-recipients__title");
                page.AddAttribute(26, CssScope);
                page.AddContent(27, L["TestRecipients_Title"].Value);
                page.CloseElement();
                page.CloseElement();

                // The branch order matters: loading wins over failure, and the add form sits only
                // in the final branch, so it is hidden while a load or reload is running and after
                // a failed load.
                if (_loading)
                {
                    page.OpenElement(28, "p");
                    page.AddAttribute(29, "class", "campaign-test-recipients__loading");
                    page.AddAttribute(30, CssScope);
                    page.AddContent(31, L["TestRecipients_Loading"].Value);
                    page.CloseElement();
                }
                else if (_loadFailed)
                {
                    page.OpenElement(32, "div");
                    page.AddAttribute(33, "class", "campaign-test-recipients__error");
                    page.AddAttribute(34, "data-testid", "campaign-test-recipients-load-error");
                    page.AddAttribute(35, "aria-live", "polite");
                    page.AddAttribute(36, CssScope);
                    page.OpenElement(37, "p");
                    page.AddAttribute(38, CssScope);
                    page.AddContent(39, L["TestRecipients_LoadFailed"].Value);
                    page.CloseElement();
                    page.AddMarkupContent(40, "\r\n                ");
                    page.OpenElement(41, "button");
                    page.AddAttribute(42, "class", "os-btn os-btn-outline");
                    page.AddAttribute(43, "type", "button");
                    page.AddAttribute(44, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ReloadAsync));
                    page.AddAttribute(45, "data-testid", "campaign-test-recipients-retry");
                    page.AddAttribute(46, CssScope);
                    page.AddContent(47, L["TestRecipients_Retry"].Value);
                    page.CloseElement();
                    page.CloseElement();
                }
                else
                {
                    // An empty list shows the empty-state text, but the add form below is still
                    // rendered, so the first recipient can be added from here.
                    if (_recipients.Count == 0)
                    {
                        page.OpenElement(48, "p");
                        page.AddAttribute(49, "class", "campaign-test-recipients__empty");
                        page.AddAttribute(50, "data-testid", "campaign-test-recipients-empty");
                        page.AddAttribute(51, CssScope);
                        page.AddContent(52, L["TestRecipients_Empty"].Value);
                        page.CloseElement();
                    }
                    else
                    {
                        page.OpenElement(53, "ul");
                        page.AddAttribute(54, "class", "campaign-test-recipients__list");
                        page.AddAttribute(55, "data-testid", "campaign-test-recipients-list");
                        page.AddAttribute(56, CssScope);
                        // The foreach variable is a fresh variable on each pass, so every row's
                        // name, toggle and remove handlers capture their own recipient.
                        foreach (var r in _recipients)
                        {
                            // The sequence numbers in the loop body are the same on each pass,
                            // which is how the renderer expects repeated content; rows are matched
                            // by position because no key is set.
                            page.OpenElement(57, "li");
                            page.AddAttribute(58, "class", "campaign-test-recipients__list-item");
                            page.AddAttribute(59, "data-testid", "campaign-test-recipient-row");
                            page.AddAttribute(60, CssScope);

                            page.OpenElement(61, "div");
                            page.AddAttribute(62, "class", "campaign-test-recipients__recipient-main");
                            page.AddAttribute(63, CssScope);
                            page.OpenElement(64, "input");
                            page.AddAttribute(65, "class", "os-input campaign-test-recipients__recipient-name");
                            // The value is one-way from the fetched recipient and carries no
                            // binder, so an edit is not kept in component state; it reaches the
                            // server only through the onchange handler.
                            page.AddAttribute(66, "value", r.DisplayName);
                            page.AddAttribute(67, "data-testid", "campaign-test-recipient-name");
                            page.AddAttribute(68, "placeholder", L["TestRecipients_DisplayNamePlaceholder"].Value);
                            page.AddAttribute(69, "aria-label", L["TestRecipients_DisplayNameLabel"].Value);
                            // onchange fires when the browser commits the edit, not on each
                            // keystroke, so one edit sends one update request.
                            page.AddAttribute(70, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => OnRecipientNameChanged(r, e)));
                            page.AddAttribute(71, CssScope);
                            page.CloseElement();
                            page.AddMarkupContent(72, "\r\n                                ");
                            page.OpenElement(73, "span");
                            page.AddAttribute(74, "class", "campaign-test-recipients__recipient-email");
                            page.AddAttribute(75, "data-testid", "campaign-test-recipient-email");
                            page.AddAttribute(76, CssScope);
                            page.AddContent(77, r.Email);
                            page.CloseElement();
                            page.CloseElement();
                            page.AddMarkupContent(78, "\r\n                            ");

                            page.OpenElement(79, "div");
                            page.AddAttribute(80, "class", "campaign-test-recipients__recipient-controls");
                            page.AddAttribute(81, CssScope);
                            page.OpenElement(82, "label");
                            page.AddAttribute(83, "class", "campaign-test-recipients__switch");
                            page.AddAttribute(84, CssScope);
                            page.OpenElement(85, "input");
                            page.AddAttribute(86, "type", "checkbox");
                            // The checked state comes from the fetched recipient, so after the
                            // reload that follows a toggle it shows what the server returned.
                            page.AddAttribute(87, "checked", r.IsActive);
                            page.AddAttribute(88, "data-testid", "campaign-test-recipient-active");
                            page.AddAttribute(89, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => OnRecipientActiveChanged(r, e)));
                            page.AddAttribute(90, CssScope);
                            page.CloseElement();
                            page.AddMarkupContent(91, "\r\n                                    ");
                            page.OpenElement(92, "span");
                            page.AddAttribute(93, CssScope);
                            page.AddContent(94, L["TestRecipients_Active"].Value);
                            page.CloseElement();
                            page.CloseElement();
                            page.AddMarkupContent(95, "\r\n                                ");
                            page.OpenElement(96, "button");
                            page.AddAttribute(97, "type", "button");
                            page.AddAttribute(98, "class", "os-btn os-btn-outline campaign-test-recipients__remove");
                            page.AddAttribute(99, "data-testid", "campaign-test-recipient-remove");
                            page.AddAttribute(100, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveRecipientAsync(r)));
                            page.AddAttribute(101, CssScope);
                            page.AddContent(102, L["TestRecipients_Remove"].Value);
                            page.CloseElement();
                            page.CloseElement();

                            page.CloseElement();
                        }
                        page.CloseElement();
                    }

                    page.OpenElement(103, "div");
                    page.AddAttribute(104, "class", "campaign-test-recipients__add");
                    page.AddAttribute(105, "data-testid", "campaign-test-recipient-add-form");
                    page.AddAttribute(106, CssScope);
                    page.OpenElement(107, "input");
                    page.AddAttribute(108, "class", "os-input");
                    page.AddAttribute(109, "data-testid", "campaign-test-recipient-add-email");
                    page.AddAttribute(110, "placeholder", L["TestRecipients_AddEmailPlaceholder"].Value);
                    page.AddAttribute(111, "aria-label", L["TestRecipients_EmailLabel"].Value);
                    // Two-way binding for the add form: the value is formatted from _addEmail, the
                    // binder writes the browser value back on change, and SetUpdatesAttributeName
                    // tells the renderer that the browser updates "value" itself.
                    page.AddAttribute(112, "value", BindConverter.FormatValue(_addEmail));
                    page.AddAttribute(113, "onchange", EventCallback.Factory.CreateBinder(this, value => _addEmail = value, _addEmail));
                    page.SetUpdatesAttributeName("value");
                    page.AddAttribute(114, CssScope);
                    page.CloseElement();
                    page.AddMarkupContent(115, "\r\n                ");
                    page.OpenElement(116, "input");
                    page.AddAttribute(117, "class", "os-input");
                    page.AddAttribute(118, "data-testid", "campaign-test-recipient-add-name");
                    page.AddAttribute(119, "placeholder", L["TestRecipients_DisplayNamePlaceholder"].Value);
                    page.AddAttribute(120, "aria-label", L["TestRecipients_DisplayNameLabel"].Value);
                    page.AddAttribute(121, "value", BindConverter.FormatValue(_addName));
                    page.AddAttribute(122, "onchange", EventCallback.Factory.CreateBinder(this, value => _addName = value, _addName));
                    page.SetUpdatesAttributeName("value");
                    page.AddAttribute(123, CssScope);
                    page.CloseElement();
                    page.AddMarkupContent(124, "\r\n                ");
                    page.OpenElement(125, "button");
                    page.AddAttribute(126, "type", "button");
                    page.AddAttribute(127, "class", "os-btn os-btn-primary");
                    page.AddAttribute(128, "data-testid", "campaign-test-recipient-add-submit");
                    page.AddAttribute(129, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddRecipientAsync));
                    // Disabled while an add is in flight. AddRecipientAsync checks the same flag
                    // again, so a click queued before this render lands still does nothing.
                    page.AddAttribute(130, "disabled", _addingRecipient);
                    page.AddAttribute(131, CssScope);
                    // Label changes to the "adding" text while the request runs.
                    page.AddContent(132, _addingRecipient ? L["TestRecipients_Adding"].Value : L["TestRecipients_AddButton"].Value);
                    page.CloseElement();
                    page.CloseElement();

                    if (_addMessage != null)
                    {
                        page.OpenElement(133, "p");
                        // The class suffix comes from _addOk, so success and error messages share
                        // this one element.
                        page.AddAttribute(134, "class", "campaign-test-recipients__msg " + (_addOk ? "ok" : "err"));
                        // The same test id is used for the success message and for the error
                        // messages.
                        page.AddAttribute(135, "data-testid", "campaign-test-recipient-add-error");
                        page.AddAttribute(136, CssScope);
                        page.AddContent(137, _addMessage);
                        page.CloseElement();
                    }
                }

                page.CloseElement();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// First-render list load.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Only the first render starts a load, so later re-renders never refetch by
            // themselves; the loading text is visible before the request starts.
            if (!firstRender) return;
            await ReloadAsync();
        }

        private async Task ReloadAsync()
        {
            _ = AuthState.IsLoggedIn;

            // Both flags are reset and a render is forced before the await, so a retry or
            // post-edit reload swaps the list or error for the loading text at once.
            _loading = true;
            _loadFailed = false;
            StateHasChanged();
            try
            {
                var list = await Api.ListCampaignTestRecipientsAsync();
                // The client can return null instead of throwing; that is treated as a failure so
                // a retry is offered instead of a list that looks empty.
                if (list is null)
                {
                    // Null on GET = load failure. Show a retry instead
                    // of silently rendering an empty list.
                    _loadFailed = true;
                    Logger.LogWarning("Campaign test-recipient admin list returned null — the API call failed; see the ListCampaignTestRecipientsAsync log line for the HTTP status.");
                    return;
                }
                // Replaced whole, not merged, so rows removed on the server disappear here too.
                _recipients = list;
            }
            catch (Exception ex)
            {
                _loadFailed = true;
                Logger.LogError(ex, "Campaign test-recipient list load failed.");
            }
            finally
            {
                // Runs on success, on the null early return and on exceptions, so the page never
                // stays stuck on the loading text; the explicit StateHasChanged is needed because
                // this method also runs from OnAfterRenderAsync, which does not re-render by
                // itself.
                _loading = false;
                StateHasChanged();
            }
        }

        private async Task AddRecipientAsync()
        {
            // Re-entry guard: a second click while a request is pending returns with no message
            // change.
            if (_addingRecipient) return;
            // A blank or whitespace-only email fails locally with no API call; the event
            // callback's automatic re-render shows the message. The typed values are kept.
            if (string.IsNullOrWhiteSpace(_addEmail))
            {
                _addOk = false;
                _addMessage = L["TestRecipients_EmailRequired"];
                return;
            }
            _ = AuthState.IsLoggedIn;
            // The previous message is cleared and a render forced so the button is disabled and
            // relabelled during the request.
            _addingRecipient = true;
            _addMessage = null;
            StateHasChanged();
            try
            {
                var created = await Api.AddCampaignTestRecipientAsync(
                    new AddCampaignTestRecipientDto(
                        _addEmail.Trim(),
                        string.IsNullOrWhiteSpace(_addName) ? null : _addName.Trim()),
                    CancellationToken.None);

                // On success the fields are cleared before the reload, so the re-rendered inputs
                // come back empty. The "added" message stays, because ReloadAsync does not touch
                // the add state.
                if (created is not null)
                {
                    _addOk = true;
                    _addMessage = L["TestRecipients_Added"];
                    _addEmail = string.Empty;
                    _addName = string.Empty;
                    await ReloadAsync();
                }
                else
                {
                    // A null result renders the inline duplicate error.
                    _addOk = false;
                    // A null result is always shown as the duplicate error, whatever the cause of
                    // the null.
                    _addMessage = L["TestRecipients_DuplicateError"];
                }
            }
            catch (Exception ex)
            {
                _addOk = false;
                // An exception shows the same duplicate text as a null result; the real error only
                // goes to the log.
                _addMessage = L["TestRecipients_DuplicateError"];
                Logger.LogError(ex, "Campaign test-recipient add failed.");
            }
            finally
            {
                // Reached after the reload has finished, so the button comes back enabled in the
                // same render that shows the refreshed list.
                _addingRecipient = false;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Sends the edited name with the row's current active flag. Whitespace-only clears the
        /// name, so "  Ann " becomes "Ann" and "   " becomes null.
        /// </summary>
        private async Task OnRecipientNameChanged(CampaignTestRecipientDto r, ChangeEventArgs e)
        {
            // display-name change — empty string clears it.
            var name = e.Value?.ToString();
            await UpdateRecipientAsync(r, new UpdateCampaignTestRecipientDto(
                string.IsNullOrWhiteSpace(name) ? null : name.Trim(),
                r.IsActive));
        }

        private async Task OnRecipientActiveChanged(CampaignTestRecipientDto r, ChangeEventArgs e)
        {
            // Anything other than a boxed true, including null or a string value, counts as false.
            var isActive = e.Value is bool b && b;
            // The display name is taken from the fetched row, not from the name input, so a name
            // edit that was typed but not committed is not sent with the toggle.
            await UpdateRecipientAsync(r, new UpdateCampaignTestRecipientDto(r.DisplayName, isActive));
        }

        /// <summary>
        /// Shared by the name and active handlers: update, then refetch the list.
        /// </summary>
        private async Task UpdateRecipientAsync(CampaignTestRecipientDto r, UpdateCampaignTestRecipientDto dto)
        {
            _ = AuthState.IsLoggedIn;
            try
            {
                // If the update throws, the reload is skipped and nothing is shown on the page;
                // the failure is only logged with the recipient id.
                await Api.UpdateCampaignTestRecipientAsync(r.Id, dto);
                await ReloadAsync();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Campaign test-recipient update {Id} failed.", r.Id);
            }
        }

        /// <summary>
        /// Removes the row at once, with no confirmation step, then refetches. A failure is only
        /// logged, so the row stays on screen.
        /// </summary>
        private async Task RemoveRecipientAsync(CampaignTestRecipientDto r)
        {
            _ = AuthState.IsLoggedIn;
            try
            {
                await Api.DeleteCampaignTestRecipientAsync(r.Id);
                await ReloadAsync();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Campaign test-recipient delete {Id} failed.", r.Id);
            }
        }
    }
}
