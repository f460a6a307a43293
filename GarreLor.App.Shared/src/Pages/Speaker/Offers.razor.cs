/*
 * Shows a speaker the list of voice offers addressed to them, rendered as SpeakerGate's child
 * content, or an unavailable notice when the professional-speakers flag is off. The list is
 * fetched once after the first render and again on pull-to-refresh, both through LoadAsync.
 * _loading and the list's count choose between the loading text, the empty state and the rows. A
 * failed fetch is logged and leaves an empty list. Each row links to the offer's detail page and
 * shows its story title, localized status, optional quote and creation date.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.Configuration;
using GarreLor.Shared.DTOs;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;

namespace GarreLor.App.Shared.Pages.Speaker;

[Route("/speaker/offers")]
public class Offers : ComponentBase
{
    [Inject] private IAuthState AuthState { get; set; } = default!;
    [Inject] private IGarreLorApiClient ApiClient { get; set; } = default!;
    [Inject] private IFeatureFlags Flags { get; set; } = default!;
    [Inject] private IStringLocalizer<SpeakersResource> L { get; set; } = default!;
    [Inject] private ILogger<Offers> Logger { get; set; } = default!;

    /// <summary>
    /// Starts true so the first render shows the loading text before any fetch has run.
    /// </summary>
    private bool _loading = true;
    private IReadOnlyList<VoiceOfferSummaryDto> _offers = Array.Empty<VoiceOfferSummaryDto>();
    /// <summary>
    /// Guards against starting the initial load more than once.
    /// </summary>
    private bool _loaded;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
        {
            title.AddContent(2, L["Inbox_Title"].Value);
            title.AddMarkupContent(3, " — GarreLor");
        }));
        builder.CloseComponent();

        builder.OpenComponent<SpeakerGate>(4);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)RenderInbox);
        builder.CloseComponent();
    }

    private void RenderInbox(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "speaker-inbox os-page speaker-inbox--v2");
        builder.AddAttribute(2, "data-testid", "speaker-inbox");

        // With the flag off only the notice renders, and OnAfterRenderAsync never fetches.
        if (!Flags.ProfessionalSpeakersEnabled)
        {
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "speaker-inbox__unavailable");
            builder.AddAttribute(5, "data-testid", "speakers-unavailable");
            builder.OpenElement(6, "h1");
            builder.AddContent(7, L["Unavailable_Title"].Value);
            builder.CloseElement();
            builder.OpenElement(8, "p");
            builder.AddContent(9, L["Unavailable_Body"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.OpenComponent<PullToRefresh>(10);
            // Refresh passes false, so _loading is not set and the current rows stay on screen
            // until the new list arrives.
            builder.AddComponentParameter(11, "OnRefresh", EventCallback.Factory.Create(this, () => LoadAsync(false)));
            builder.CloseComponent();

            builder.OpenComponent<PageHero>(12);
            builder.AddComponentParameter(13, "Title", L["Inbox_Title"].Value);
            builder.AddComponentParameter(14, "Description", L["Inbox_Subtitle"].Value);
            builder.AddComponentParameter(15, "Breadcrumb", (RenderFragment)(crumb =>
            {
                crumb.OpenElement(16, "a");
                crumb.AddAttribute(17, "class", "page-hero__back");
                crumb.AddAttribute(18, "href", "/speaker");
                crumb.AddAttribute(19, "data-testid", "speaker-inbox-back");
                crumb.AddMarkupContent(20, "← ");
                crumb.AddContent(21, L["Inbox_BackToPortal"].Value);
                crumb.CloseElement();
            }));
            builder.CloseComponent();

            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "os-page__content");

            if (_loading)
            {
                builder.OpenElement(24, "p");
                builder.AddAttribute(25, "class", "speaker-inbox__loading");
                builder.AddContent(26, L["Inbox_Loading"].Value);
                builder.CloseElement();
            }
            else if (_offers.Count == 0)
            {
                builder.OpenElement(27, "div");
                builder.AddAttribute(28, "data-testid", "speaker-inbox-empty");
                builder.OpenComponent<EmptyState>(29);
                builder.AddComponentParameter(30, "Title", L["Inbox_Empty"].Value);
                builder.CloseComponent();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(31, "ul");
                builder.AddAttribute(32, "class", "speaker-inbox__list speaker-inbox__list--v2");

                foreach (var offer in _offers)
                {
                    builder.OpenElement(33, "li");
                    builder.AddAttribute(34, "class", "speaker-inbox__item speaker-inbox__item--v2");
                    builder.AddAttribute(35, "data-testid", "inbox-row");

                    builder.OpenElement(36, "a");
                    builder.AddAttribute(37, "class", "speaker-inbox__link speaker-inbox__link--v2");
                    // Each row links to that offer's detail route by its id.
                    builder.AddAttribute(38, "href", $"/speaker/offers/{offer.Id}");

                    builder.OpenElement(39, "span");
                    builder.AddAttribute(40, "class", "speaker-inbox__story");
                    builder.AddContent(41, offer.BriefStoryTitle);
                    builder.CloseElement();

                    builder.OpenElement(42, "span");
                    builder.AddAttribute(43, "class", "speaker-inbox__status");
                    builder.AddAttribute(44, "data-testid", "inbox-status");
                    // The status enum's name goes to VoiceOfferStatusLabels.Resolve together with
                    // the localizer to get the displayed label.
                    builder.AddContent(45, VoiceOfferStatusLabels.Resolve(offer.Status.ToString(), L));
                    builder.CloseElement();

                    // Offers without a quote amount get no quote span.
                    if (offer.QuoteAmountCents.HasValue)
                    {
                        builder.OpenElement(46, "span");
                        builder.AddAttribute(47, "class", "speaker-inbox__quote");
                        builder.AddContent(48, FormatQuote(offer.QuoteAmountCents.Value, offer.Currency));
                        builder.CloseElement();
                    }

                    builder.OpenElement(49, "span");
                    builder.AddAttribute(50, "class", "speaker-inbox__date");
                    // Uses the current culture's short date pattern, applied to the UTC value as
                    // stored.
                    builder.AddContent(51, offer.CreatedAtUtc.ToString("d", System.Globalization.CultureInfo.CurrentCulture));
                    builder.CloseElement();

                    builder.CloseElement();
                    builder.CloseElement();
                }

                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Loading waits until after the first render; later renders, or a set _loaded, skip it.
        if (!firstRender || _loaded) return;
        if (!Flags.ProfessionalSpeakersEnabled)
        {
            _loading = false;
            return;
        }
        // Set before the await so another pass through here cannot start a second initial load.
        _loaded = true;
        await LoadAsync();
    }

    private async Task LoadAsync(bool showSkeleton = true)
    {
        _ = AuthState.IsLoggedIn;
        if (showSkeleton) _loading = true;

        try
        {
            try
            {
                _offers = await ApiClient.GetSpeakerInboxAsync();
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex, "Failed to load speaker inbox");
                // A failed fetch is logged as a warning and yields an empty list rather than an
                // error view.
                _offers = Array.Empty<VoiceOfferSummaryDto>();
            }
        }
        finally
        {
            _loading = false;
            // The data arrives outside the normal event cycle, so a render is requested
            // explicitly, through InvokeAsync so that it runs on the renderer's context.
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>EUR amounts use the de-DE culture; other currencies use the current culture.</summary>
    private string FormatQuote(long cents, string currency)
    {
        // The EUR match ignores case, so "eur" also gets de-DE; a null currency fails the match
        // and takes the non-EUR branch.
        var culture = string.Equals(currency, "EUR", StringComparison.OrdinalIgnoreCase)
            ? new System.Globalization.CultureInfo("de-DE")
            : System.Globalization.CultureInfo.CurrentCulture;
        // Cents are turned into a decimal amount with two decimal places: 123456 cents in EUR
        // gives "1.234,56 €". For a non-EUR currency the current culture supplies the number
        // layout and the offer's currency code replaces the culture's own symbol.
        if (!string.Equals(currency, "EUR", StringComparison.OrdinalIgnoreCase))
        {
            // A clone is needed because the current culture's NumberFormat may be read-only;
            // changing the copy leaves the shared culture untouched.
            var format = (System.Globalization.NumberFormatInfo)culture.NumberFormat.Clone();
            // With en-US and currency USD, 123456 cents gives USD1,234.56; a null currency keeps
            // the culture's own symbol.
            format.CurrencySymbol = currency ?? format.CurrencySymbol;
            return (cents / 100m).ToString("C2", format);
        }
        return (cents / 100m).ToString("C2", culture);
    }
}
