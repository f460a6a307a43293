/*
 * Renders the landing page for an invitation token taken from the route and, after the first
 * render, redeems that token through the API client when the feature flag is on and the current
 * user holds the Speaker role. The render method picks one of four states in a fixed order:
 * feature unavailable, loading, success with links to payouts and the portal, or error. The fields
 * _loading, _loaded and _result are written by the after-render redemption and read by the render
 * method. The redemption then asks for a re-render.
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

namespace GarreLor.App.Shared.Pages.Speaker;

/// <summary>
/// Public deep-link landing page for a speaker invitation token.
/// Route: <c>/speaker/accept/{Token}</c>.
///
/// If the user is already authenticated with the Speaker role, the page auto-redeems
/// the token on mount and shows a success banner. After that the speaker can jump
/// straight to the existing <c>/speaker/payout</c> page.
///
/// Otherwise the token is not redeemed and the page shows the error state.
/// </summary>
[Route("/speaker/accept/{Token}")]
public class Accept : ComponentBase
{
    /// <summary>
    /// Filled from the {Token} route segment and sent unchanged to the API; the page does not
    /// validate it.
    /// </summary>
    [Parameter] public string Token { get; set; } = "";

    /// <summary>
    /// Starts true so the first render shows the loading state while the after-render check decides
    /// whether to redeem.
    /// </summary>
    private bool _loading = true;
    /// <summary>
    /// Set just before redemption starts, so a later after-render pass cannot send the same token a
    /// second time.
    /// </summary>
    private bool _loaded;
    /// <summary>
    /// Null both before redemption and after a failed one, so the render method cannot tell those
    /// two cases apart.
    /// </summary>
    private AcceptInviteResultDto? _result;

    [Inject] private IAuthState AuthState { get; set; } = null!;
    [Inject] private IGarreLorApiClient ApiClient { get; set; } = null!;
    [Inject] private IFeatureFlags Flags { get; set; } = null!;
    [Inject] private IStringLocalizer<SpeakersResource> L { get; set; } = null!;
    [Inject] private ILogger<Accept> Logger { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed literals per source position so the renderer can diff one
        // render against the next. Gaps such as 4 or 19 are never used.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
        {
            // The title uses the success format even when there is no result, in which case an
            // empty name is passed in.
            title.AddContent(2, L["Accept_SuccessTitle", _result?.DisplayName ?? ""].Value);
            title.AddMarkupContent(3, " — GarreLor");
        }));
        builder.CloseComponent();

        builder.OpenComponent<SpeakerGate>(5);
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(page =>
        {
            page.OpenElement(7, "div");
            page.AddAttribute(8, "class", "speaker-accept os-page speaker-accept--v2");
            page.AddAttribute(9, "data-testid", "speaker-accept");

            page.OpenComponent<PageHero>(10);
            page.AddComponentParameter(11, "Title", L["Accept_Heading"].Value);
            page.AddAttribute(12, "Breadcrumb", (RenderFragment)(crumb =>
            {
                crumb.OpenElement(13, "a");
                crumb.AddAttribute(14, "class", "page-hero__back");
                crumb.AddAttribute(15, "href", "/speaker");
                crumb.AddAttribute(16, "data-testid", "speaker-accept-back");
                crumb.AddMarkupContent(17, "← ");
                crumb.AddContent(18, L["Accept_BackToPortal"].Value);
                crumb.CloseElement();
            }));
            page.CloseComponent();

            page.OpenElement(20, "div");
            page.AddAttribute(21, "class", "os-page__content");

            // Checked before _loading, so a disabled feature shows the unavailable notice and
            // never the loading text.
            if (!Flags.ProfessionalSpeakersEnabled)
            {
                page.OpenElement(22, "div");
                page.AddAttribute(23, "class", "speaker-accept__unavailable");
                page.AddAttribute(24, "data-testid", "speakers-unavailable");
                page.OpenElement(25, "h2");
                page.AddContent(26, L["Unavailable_Title"].Value);
                page.CloseElement();
                page.OpenElement(28, "p");
                page.AddContent(29, L["Unavailable_Body"].Value);
                page.CloseElement();
                page.CloseElement();
            }
            else if (_loading)
            {
                page.OpenElement(30, "p");
                page.AddAttribute(31, "class", "speaker-accept__loading");
                page.AddAttribute(32, "data-testid", "speaker-accept-loading");
                page.AddContent(33, L["Accept_Loading"].Value);
                page.CloseElement();
            }
            else if (_result is not null)
            {
                page.OpenElement(34, "section");
                page.AddAttribute(35, "class", "speaker-accept__success os-card os-page__section");
                page.AddAttribute(36, "data-testid", "speaker-accept-success");

                page.OpenElement(37, "h2");
                page.AddAttribute(38, "class", "speaker-accept__title");
                page.AddAttribute(39, "data-testid", "speaker-accept-name");
                // Formats the localized template with the display name. For a template "Welcome,
                // {0}" and the name "Ana", the heading reads "Welcome, Ana".
                page.AddContent(40, string.Format(L["Accept_SuccessTitle"].Value, _result.DisplayName));
                page.CloseElement();

                page.OpenElement(42, "p");
                page.AddAttribute(43, "class", "speaker-accept__body");
                page.AddContent(44, L["Accept_SuccessBody"].Value);
                page.CloseElement();

                page.OpenElement(46, "div");
                page.AddAttribute(47, "class", "speaker-accept__actions");

                page.OpenElement(48, "a");
                page.AddAttribute(49, "class", "os-btn os-btn-primary");
                page.AddAttribute(50, "data-testid", "speaker-accept-payout-link");
                page.AddAttribute(51, "href", "/speaker/payout");
                page.AddContent(52, L["Accept_SetUpPayouts"].Value);
                page.CloseElement();

                page.OpenElement(54, "a");
                page.AddAttribute(55, "class", "os-btn os-btn-outline");
                page.AddAttribute(56, "data-testid", "speaker-accept-portal-link");
                page.AddAttribute(57, "href", "/speaker");
                page.AddContent(58, L["Accept_GoToPortal"].Value);
                page.CloseElement();

                page.CloseElement();
                page.CloseElement();
            }
            else
            {
                page.OpenElement(59, "section");
                page.AddAttribute(60, "class", "speaker-accept__error os-card os-page__section");
                page.AddAttribute(61, "data-testid", "speaker-accept-error");
                page.OpenElement(62, "h2");
                page.AddContent(63, L["Accept_ErrorTitle"].Value);
                page.CloseElement();
                page.OpenElement(65, "p");
                page.AddAttribute(66, "class", "speaker-accept__body");
                page.AddContent(67, L["Accept_ErrorBody"].Value);
                page.CloseElement();
                page.CloseElement();
            }

            page.CloseElement();
            page.CloseElement();
        }));
        builder.CloseComponent();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Redemption is considered only on the first render. _loaded also blocks a repeat if the
        // method is entered again.
        if (!firstRender || _loaded) return;
        if (!Flags.ProfessionalSpeakersEnabled) { _loading = false; return; }

        // Only auto-accept if user is logged in and has the Speaker role
        var hasSpeakerRole = AuthState.CurrentUser?.Roles?.Contains("Speaker", StringComparer.Ordinal) == true;
        // Clears the loading flag without requesting a re-render, so the change shows only when
        // something else re-renders the page.
        if (!hasSpeakerRole) { _loading = false; return; }

        _loaded = true;
        await AcceptAsync();
    }

    private async Task AcceptAsync()
    {
        _ = AuthState.IsLoggedIn;
        _loading = true;

        try
        {
            // Any exception from the API call is caught below and turns into the error state.
            var result = await ApiClient.AcceptSpeakerInviteAsync(Token);

            // Whatever value is returned is stored as it is. A null value also renders the error
            // branch.
            _result = result;
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Failed to accept speaker invite token");
            // Clears any earlier result so a failed call cannot leave a stale success banner on
            // screen.
            _result = null;
        }
        finally
        {
            _loading = false;
            // A re-render is requested explicitly because field changes made in OnAfterRenderAsync
            // do not trigger one by themselves. This runs on success and on failure alike.
            await InvokeAsync(StateHasChanged);
        }
    }
}
