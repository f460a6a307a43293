using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using GarreLor.App.Shared.Services;
using GarreLor.Domain.Entities;
using GarreLor.Shared.Configuration;

namespace GarreLor.App.Shared.Pages.Speaker;

/// <summary>
/// The professional-speaker portal dashboard at the canonical <c>/speaker</c> URL.
/// It is an auth-gated summary surface: a greeting, the count of pending voice offers,
/// and links into the offers inbox and the payout setup.
/// </summary>
/// <remarks>
/// It only reads the speaker's inbox list to derive the pending count, and links out to
/// existing routes.
///
/// Gating: the whole page sits behind the speakers feature flag
/// (<see cref="IFeatureFlags.ProfessionalSpeakersEnabled"/>) and behind the
/// <c>Speaker</c> role, enforced inside <see cref="SpeakerGate"/>.
/// </remarks>
[Route("/speaker")]
public class Index : ComponentBase
{
    /// <summary>
    /// Injected by the renderer before the first render, so the null-forgiving initialisers never
    /// survive into use.
    /// </summary>
    [Inject] private IAuthState AuthState { get; set; } = null!;
    [Inject] private IGarreLorApiClient ApiClient { get; set; } = null!;
    [Inject] private IFeatureFlags Flags { get; set; } = null!;
    [Inject] private IStringLocalizer<SpeakersResource> L { get; set; } = null!;
    [Inject] private ILogger<Index> Logger { get; set; } = null!;

    /// <summary>
    /// Set only once the first fetch actually starts, so a second first-render pass cannot start
    /// another load; the flag-off path leaves it false.
    /// </summary>
    private bool _loaded;
    /// <summary>True while the dashboard drives its first fetch; drives a loading block.</summary>
    private bool _loading = true;
    /// <summary>
    /// Stays 0 when the inbox read fails, so the dashboard then shows zero pending rather than an
    /// error.
    /// </summary>
    private int _pendingCount;

    /// <summary>
    /// Renders the page title and, inside the speaker gate, either the unavailable state
    /// (flag off) or the summary with the pending count and the portal links.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<PageTitle>(0);
        __builder.AddAttribute(1, "ChildContent", (RenderFragment)(__builder2 =>
        {
            __builder2.AddContent(2, (string)L["Portal_Title"]);
            __builder2.AddMarkupContent(3, " — GarreLor");
        }));
        __builder.CloseComponent();
        __builder.AddMarkupContent(4, "\r\n\r\n");
        __builder.OpenComponent<SpeakerGate>(5);
        __builder.AddAttribute(6, "ChildContent", (RenderFragment)(__builder2 =>
        {
            __builder2.OpenElement(7, "div");
            __builder2.AddAttribute(8, "class", "speaker-portal os-page speaker-portal--v2");
            __builder2.AddAttribute(9, "data-testid", "speaker-portal");
            if (!Flags.ProfessionalSpeakersEnabled)
            {
                __builder2.OpenElement(10, "div");
                __builder2.AddAttribute(11, "class", "speaker-portal__unavailable");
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
                __builder2.AddComponentParameter(19, "Title", (string)L["Portal_Greeting"]);
                __builder2.AddComponentParameter(20, "Description", (string)L["Portal_Subtitle"]);
                __builder2.AddAttribute(21, "Breadcrumb", (RenderFragment)(__builder3 =>
                {
                    __builder3.OpenElement(22, "a");
                    __builder3.AddAttribute(23, "class", "page-hero__back");
                    __builder3.AddAttribute(24, "href", "/profile");
                    __builder3.AddAttribute(25, "data-testid", "speaker-portal-back");
                    __builder3.AddMarkupContent(26, "← ");
                    __builder3.AddContent(27, (string)L["Gate_BackToProfile"]);
                    __builder3.CloseElement();
                }));
                __builder2.CloseComponent();
                __builder2.OpenElement(28, "div");
                __builder2.AddAttribute(29, "class", "os-page__content");
                __builder2.OpenElement(30, "section");
                __builder2.AddAttribute(31, "class", "speaker-portal__summary os-card os-page__section");
                __builder2.AddAttribute(32, "data-testid", "speaker-portal-summary");
                // Starts true, so the first render, which comes before the fetch, always shows the
                // loading block instead of a count of 0.
                if (_loading)
                {
                    __builder2.OpenElement(33, "p");
                    __builder2.AddAttribute(34, "class", "speaker-portal__loading");
                    __builder2.AddContent(35, (string)L["Portal_Loading"]);
                    __builder2.CloseElement();
                }
                else
                {
                    __builder2.OpenElement(36, "p");
                    __builder2.AddAttribute(37, "class", "speaker-portal__pending");
                    __builder2.AddAttribute(38, "data-testid", "speaker-portal-pending-count");
                    // The resource string must hold a {0} placeholder; string.Format throws
                    // FormatException if the translation uses a higher index such as {1}.
                    __builder2.AddContent(39, string.Format(L["Portal_PendingCount"].Value, _pendingCount));
                    __builder2.CloseElement();
                }
                __builder2.OpenElement(40, "a");
                __builder2.AddAttribute(41, "class", "os-btn os-btn-primary");
                __builder2.AddAttribute(42, "data-testid", "speaker-portal-offers-link");
                __builder2.AddAttribute(43, "href", "/speaker/offers");
                __builder2.AddContent(44, (string)L["Portal_ViewOffers"]);
                __builder2.CloseElement();
                __builder2.AddMarkupContent(45, "\r\n                ");
                __builder2.OpenElement(46, "a");
                __builder2.AddAttribute(47, "class", "os-btn os-btn-outline");
                __builder2.AddAttribute(48, "data-testid", "speaker-portal-payout-link");
                __builder2.AddAttribute(49, "href", "/speaker/payout");
                __builder2.AddContent(50, (string)L["Portal_Payouts"]);
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.CloseElement();
            }
            __builder2.CloseElement();
        }));
        __builder.CloseComponent();
    }

    /// <inheritdoc />
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Nothing calls the speaker endpoints while the flag is off.
        if (!firstRender || _loaded) return;
        // Clears the loading flag without a render call, because the flag-off branch never reads
        // _loading.
        if (!Flags.ProfessionalSpeakersEnabled) { _loading = false; return; }
        // Set before the await so the guard above holds while the load is still in flight.
        _loaded = true;
        await LoadAsync();
    }

    /// <summary>
    /// Resolves the pending offer count from the speaker's own inbox list.
    /// </summary>
    private async Task LoadAsync()
    {
        // Only reads the property and discards the value; the load goes ahead whether or not the
        // user is signed in.
        _ = AuthState.IsLoggedIn;
        _loading = true;
        try
        {
            try
            {
                var offers = await ApiClient.GetSpeakerInboxAsync();
                // Only Pending offers count; an inbox of 5 offers with 2 Pending shows 2, and an
                // empty inbox shows 0.
                _pendingCount = offers.Count(o => o.Status == VoiceOfferStatus.Requested);
            }
            catch (Exception ex)
            {
                // A read failure must not break the dashboard shell; the page still
                // links into the inbox.
                Logger.LogWarning(ex, "Failed to load speaker inbox for dashboard");
                _pendingCount = 0;
            }
        }
        finally
        {
            // Runs on success and failure alike, so the loading block never sticks after a thrown
            // call.
            _loading = false;
            // Re-renders through the dispatcher, because this load runs after the render and
            // nothing else would show the new count.
            await InvokeAsync(StateHasChanged);
        }
    }
}
