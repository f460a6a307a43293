using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.Configuration;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Pages.Speaker;

/// <summary>
/// The speaker payout surface at the canonical <c>/speaker/payout</c> URL. It shows the
/// payout status badges and lets the speaker start (or resume) payout onboarding,
/// then navigates the browser to the returned onboarding URL.
/// </summary>
/// <remarks>
/// It renders the two wire DTOs verbatim --
/// <see cref="SpeakerPayoutStatusDto"/> (badges + disabled reason + revoked flag) and
/// <see cref="StartSpeakerOnboardingResultDto"/> (the onboarding URL).
///
/// Gating: the whole page sits behind the speakers feature flag
/// (<see cref="IFeatureFlags.ProfessionalSpeakersEnabled"/>) and behind
/// the <c>Speaker</c> role, enforced in <see cref="SpeakerGate"/>. When the flag is off,
/// the page never calls the speaker endpoints and renders the unavailable state instead.
///
/// A revoked speaker sees a suspension notice and no onboarding action.
/// </remarks>
[Route("/speaker/payout")]
public class Payouts : ComponentBase
{
    [Inject] private IAuthState AuthState { get; set; } = null!;
    [Inject] private IGarreLorApiClient ApiClient { get; set; } = null!;
    [Inject] private IFeatureFlags Flags { get; set; } = null!;
    [Inject] private IStringLocalizer<SpeakersResource> L { get; set; } = null!;
    [Inject] private NavigationManager Navigation { get; set; } = null!;
    [Inject] private ILogger<Payouts> Logger { get; set; } = null!;

    /// <summary>
    /// Guards the first load only; pull-to-refresh calls LoadAsync directly and does not check it.
    /// </summary>
    private bool _loaded;
    /// <summary>
    /// Disables the onboard button while a start request is pending, so repeat clicks send nothing
    /// more until it ends.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// Cleared at the start of every onboard attempt, so only the latest failure is shown.
    /// </summary>
    private bool _onboardError;
    /// <summary>True while the payout surface drives its first fetch; drives a loading block.</summary>
    private bool _loading = true;
    /// <summary>
    /// Null both before the first load and after a failed read; the render tells them apart through
    /// _loading.
    /// </summary>
    private SpeakerPayoutStatusDto? _status;

    /// <summary>
    /// Renders the page title and, inside the speaker gate, either the unavailable state
    /// (flag off) or the payout status with its badges and the onboarding action.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<PageTitle>(0);
        __builder.AddAttribute(1, "ChildContent", (RenderFragment)(__builder2 =>
        {
            __builder2.AddContent(2, (string)L["Payout_Title"]);
            __builder2.AddMarkupContent(3, " — GarreLor");
        }));
        __builder.CloseComponent();
        __builder.AddMarkupContent(4, "\r\n\r\n");
        __builder.OpenComponent<SpeakerGate>(5);
        __builder.AddAttribute(6, "ChildContent", (RenderFragment)(__builder2 =>
        {
            __builder2.OpenElement(7, "div");
            __builder2.AddAttribute(8, "class", "speaker-payout os-page speaker-payout--v2");
            __builder2.AddAttribute(9, "data-testid", "speaker-payout");
            if (!Flags.ProfessionalSpeakersEnabled)
            {
                __builder2.OpenElement(10, "div");
                __builder2.AddAttribute(11, "class", "speaker-payout__unavailable");
                __builder2.AddAttribute(12, "data-testid", "speakers-unavailable");
                __builder2.OpenElement(13, "h1");
                __builder2.AddContent(14, (string)L["Unavailable_Title"]);
                __builder2.CloseElement();
                __builder2.AddMarkupContent(15, "\r\n            ");
                __builder2.OpenElement(16, "p");
                __builder2.AddContent(17, (string)L["Unavailable_Body"]);
                __builder2.CloseElement();
                __builder2.CloseElement();
            }
            else
            {
                __builder2.OpenComponent<PageHero>(18);
                __builder2.AddComponentParameter(19, "Title", (string)L["Payout_Heading"]);
                __builder2.AddComponentParameter(20, "Description", (string)L["Payout_Subtitle"]);
                __builder2.AddAttribute(21, "Breadcrumb", (RenderFragment)(__builder3 =>
                {
                    __builder3.OpenElement(22, "a");
                    __builder3.AddAttribute(23, "class", "page-hero__back");
                    __builder3.AddAttribute(24, "href", "/speaker");
                    __builder3.AddAttribute(25, "data-testid", "speaker-payout-back");
                    __builder3.AddMarkupContent(26, "← ");
                    __builder3.AddContent(27, (string)L["Payout_BackToPortal"]);
                    __builder3.CloseElement();
                }));
                __builder2.CloseComponent();
                __builder2.OpenComponent<PullToRefresh>(28);
                // Passes showSkeleton false, so a refresh keeps the current badges on screen until
                // the new snapshot arrives.
                __builder2.AddComponentParameter(29, "OnRefresh", EventCallback.Factory.Create(this, () => LoadAsync(false)));
                __builder2.CloseComponent();
                __builder2.OpenElement(30, "div");
                __builder2.AddAttribute(31, "class", "os-page__content");
                // Order matters: loading is checked before the null status, so the initial null
                // does not flash the error block.
                if (_loading)
                {
                    __builder2.OpenElement(32, "p");
                    __builder2.AddAttribute(33, "class", "speaker-payout__loading");
                    __builder2.AddContent(34, (string)L["Payout_Loading"]);
                    __builder2.CloseElement();
                }
                else if (_status is null)
                {
                    __builder2.OpenElement(35, "section");
                    __builder2.AddAttribute(36, "class", "speaker-payout__section os-card os-page__section");
                    __builder2.AddAttribute(37, "data-testid", "payout-status");
                    __builder2.OpenElement(38, "p");
                    __builder2.AddAttribute(39, "class", "speaker-payout__error");
                    __builder2.AddAttribute(40, "data-testid", "payout-error");
                    __builder2.AddContent(41, (string)L["Payout_Error"]);
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                }
                else
                {
                    __builder2.OpenElement(42, "section");
                    __builder2.AddAttribute(43, "class", "speaker-payout__section os-card os-page__section");
                    __builder2.AddAttribute(44, "data-testid", "payout-status");
                    // Revoked wins over fully enabled, so a revoked account that still reports
                    // charges and payouts shows only the suspension notice.
                    if (_status.Revoked)
                    {
                        __builder2.OpenElement(45, "p");
                        __builder2.AddAttribute(46, "class", "speaker-payout__revoked");
                        __builder2.AddAttribute(47, "data-testid", "payout-revoked");
                        __builder2.AddContent(48, (string)L["Payout_Revoked"]);
                        __builder2.CloseElement();
                    }
                    else if (_status.HasAccount && _status.ChargesEnabled && _status.PayoutsEnabled)
                    {
                        __builder2.OpenElement(49, "p");
                        __builder2.AddAttribute(50, "class", "speaker-payout__enabled");
                        __builder2.AddAttribute(51, "data-testid", "payout-enabled");
                        __builder2.AddContent(52, (string)L["Payout_Enabled"]);
                        __builder2.CloseElement();
                    }
                    __builder2.OpenElement(53, "ul");
                    __builder2.AddAttribute(54, "class", "speaker-payout__badges");
                    __builder2.OpenElement(55, "li");
                    __builder2.AddAttribute(56, "class", "speaker-payout__badge");
                    __builder2.AddAttribute(57, "data-testid", "payout-charges-badge");
                    __builder2.OpenElement(58, "span");
                    __builder2.AddAttribute(59, "class", "speaker-payout__badge-label");
                    __builder2.AddContent(60, (string)L["Payout_Charges"]);
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(61, "\r\n                            ");
                    __builder2.OpenElement(62, "span");
                    __builder2.AddAttribute(63, "class", "speaker-payout__badge-value");
                    __builder2.AddContent(64, Badge(_status.ChargesEnabled));
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(65, "\r\n                        ");
                    __builder2.OpenElement(66, "li");
                    __builder2.AddAttribute(67, "class", "speaker-payout__badge");
                    __builder2.AddAttribute(68, "data-testid", "payout-payouts-badge");
                    __builder2.OpenElement(69, "span");
                    __builder2.AddAttribute(70, "class", "speaker-payout__badge-label");
                    __builder2.AddContent(71, (string)L["Payout_Payouts"]);
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(72, "\r\n                            ");
                    __builder2.OpenElement(73, "span");
                    __builder2.AddAttribute(74, "class", "speaker-payout__badge-value");
                    __builder2.AddContent(75, Badge(_status.PayoutsEnabled));
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    // Whitespace-only reasons count as absent, so an empty label is never
                    // rendered.
                    if (!string.IsNullOrWhiteSpace(_status.DisabledReason))
                    {
                        __builder2.OpenElement(76, "p");
                        __builder2.AddAttribute(77, "class", "speaker-payout__disabled-reason");
                        __builder2.AddAttribute(78, "data-testid", "payout-disabled-reason");
                        __builder2.OpenElement(79, "span");
                        __builder2.AddAttribute(80, "class", "speaker-payout__disabled-reason-label");
                        __builder2.AddContent(81, (string)L["Payout_DisabledReason"]);
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(82, "\r\n                            ");
                        __builder2.OpenElement(83, "span");
                        __builder2.AddAttribute(84, "class", "speaker-payout__disabled-reason-value");
                        __builder2.AddContent(85, _status.DisabledReason);
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                    }
                    if (_onboardError)
                    {
                        __builder2.OpenElement(86, "p");
                        __builder2.AddAttribute(87, "class", "speaker-payout__error");
                        __builder2.AddAttribute(88, "data-testid", "payout-onboard-error");
                        __builder2.AddContent(89, (string)L["Payout_OnboardError"]);
                        __builder2.CloseElement();
                    }
                    // Hidden for revoked speakers and for fully verified accounts; see
                    // ShouldOnboard.
                    if (ShouldOnboard(_status))
                    {
                        __builder2.OpenElement(90, "button");
                        __builder2.AddAttribute(91, "type", "button");
                        __builder2.AddAttribute(92, "class", "os-btn os-btn-primary");
                        __builder2.AddAttribute(93, "data-testid", "payout-onboard");
                        __builder2.AddAttribute(94, "disabled", _busy);
                        __builder2.AddAttribute(95, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnboardAsync));
                        // With an account the action resumes onboarding; without one it starts it.
                        __builder2.AddContent(96, _status.HasAccount ? (string)L["Payout_Continue"] : (string)L["Payout_SetUp"]);
                        __builder2.CloseElement();
                    }
                    __builder2.CloseElement();
                }
                __builder2.CloseElement();
            }
            __builder2.CloseElement();
        }));
        __builder.CloseComponent();
    }

    /// <inheritdoc />
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Nothing calls the speaker endpoints while the flag is off, and the page
        // renders the unavailable state.
        if (!firstRender || _loaded) return;
        if (!Flags.ProfessionalSpeakersEnabled) { _loading = false; return; }
        _loaded = true;
        // Only the first load shows the skeleton; later loads update the page in place.
        await LoadAsync(showSkeleton: true);
    }

    /// <summary>
    /// Reads the speaker payout status snapshot and renders its badges verbatim.
    /// </summary>
    /// <param name="showSkeleton">Show the "Loading..." block (initial load). The
    /// pull-to-refresh path passes false so pull-down updates the status in place.</param>
    private async Task LoadAsync(bool showSkeleton = true)
    {
        _ = AuthState.IsLoggedIn;
        // A refresh leaves _loading as it is, so the badges stay visible while the request runs.
        if (showSkeleton) _loading = true;

        try
        {
            try
            {
                _status = await ApiClient.GetSpeakerPayoutStatusAsync();
            }
            catch (Exception ex)
            {
                // A read failure clears the status and the page renders the error block.
                Logger.LogWarning(ex, "Failed to load speaker payout status");
                // Clearing the status drops stale badges, so after a failed refresh the page shows
                // the error rather than old values.
                _status = null;
            }
        }
        finally
        {
            // Cleared in every path, including refreshes that never set it.
            _loading = false;
            // Needed because neither the after-render load nor the refresh callback re-renders
            // this component by itself once the awaited data is in.
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// True when the displayed status warrants showing the onboard affordance: the speaker
    /// is not revoked and has NO connected account yet, OR the connected account is NOT yet
    /// verified (charges/payouts not both enabled). Once a connected account is fully
    /// verified, or the speaker is revoked, the action is hidden.
    /// </summary>
    private static bool ShouldOnboard(SpeakerPayoutStatusDto s)
        => !s.Revoked && (!s.HasAccount || !s.ChargesEnabled || !s.PayoutsEnabled);

    /// <summary>
    /// Starts (or resumes) payout onboarding and navigates the browser to
    /// the returned onboarding URL. This is the ONE action on the page.
    /// </summary>
    private async Task OnboardAsync()
    {
        _ = AuthState.IsLoggedIn;
        // Cleared and re-rendered before the request, so the old error goes and the button shows
        // as disabled while the call is in flight.
        _onboardError = false;
        _busy = true;
        await InvokeAsync(StateHasChanged);

        try
        {
            try
            {
                var result = await ApiClient.StartSpeakerOnboardingAsync();
                // A null result or a blank URL counts as a failure just like an exception does.
                if (result is not null && !string.IsNullOrWhiteSpace(result.OnboardingUrl))
                {
                    // forceLoad does a full browser navigation, which leaves the app, since the
                    // onboarding URL is meant to be opened as a page of its own.
                    Navigation.NavigateTo(result.OnboardingUrl, forceLoad: true);
                    // Returns straight into finally, so _busy is reset even on the navigation
                    // path.
                    return;
                }
                _onboardError = true;
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex, "Failed to start speaker onboarding");
                _onboardError = true;
            }
        }
        finally
        {
            // Re-enables the button after any failure so the speaker can try again.
            _busy = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Localized yes/no for a badge value.
    /// </summary>
    private string Badge(bool enabled) => enabled ? L["Payout_BadgeYes"].Value : L["Payout_BadgeNo"].Value;
}
