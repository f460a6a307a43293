/*
 * Renders the public speaker catalog. A feature flag decides whether the catalog is shown at all.
 * When it is on, the speaker cards are fetched once from IGarreLorApiClient in the current UI
 * language. The optional draft and published query values change the page into a step of a
 * publishing flow: they add a back-link, and when marketplace payments are allowed they turn each
 * card's button into a request-offer link that carries both values on. IMarketplacePaymentPolicy
 * also decides whether a card shows a formatted indicative rate or an unavailable notice. Load
 * state lives in _loading, _loaded and _speakers, and BuildRenderTree reads these to choose
 * between a skeleton, an empty state and the card grid.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Domain.Entities;
using GarreLor.Shared.Configuration;
using GarreLor.Shared.DTOs;
using System.Globalization;

namespace GarreLor.App.Shared.Pages.Speakers;

[Route("/speakers")]
public class Index : ComponentBase
{
    [Inject] private IGarreLorApiClient ApiClient { get; set; } = default!;
    [Inject] private IFeatureFlags Flags { get; set; } = default!;
    [Inject] private IMarketplacePaymentPolicy Marketplace { get; set; } = default!;
    [Inject] private IStringLocalizer<SpeakersResource> L { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private ILogger<Index> Logger { get; set; } = default!;
    [Inject] private IShareUrlService ShareUrls { get; set; } = default!;

    /// <summary>
    /// Draft carried in via /speakers?draft={id}. When present and
    /// marketplace payments are allowed, speaker cards expose a
    /// "Request offer" link instead of the generic "View profile" link.
    /// </summary>
    [SupplyParameterFromQuery(Name = "draft")]
    public int? DraftId { get; set; }

    /// <summary>
    /// Set together with DraftId when the visitor arrives after publishing.
    /// Switches the back-link to /my-stories and is carried into the
    /// offer-request links.
    /// </summary>
    [SupplyParameterFromQuery(Name = "published")]
    public bool? Published { get; set; }

    /// <summary>
    /// Destination of the back-link in the draft PageHero crumb:
    /// published arrival (&amp;published=true) returns to /my-stories;
    /// mid-flow draft arrival returns to publish/audio. Only rendered
    /// when DraftId is set.
    /// </summary>
    private string BackHref
        => (Published ?? false) ? "/my-stories" : $"/write/{DraftId}/publish/audio";

    /// <summary>
    /// The draft-flow PageHero back-link — null for direct /speakers visits.
    /// Its label reads "My Stories" after publishing and "Back to Publish"
    /// mid-flow.
    /// </summary>
    private RenderFragment? DraftBreadcrumb
        => DraftId.HasValue
            ? new RenderFragment(builder =>
            {
                builder.OpenElement(0, "a");
                builder.AddAttribute(1, "class", "page-hero__back");
                builder.AddAttribute(2, "data-testid", "speakers-back-to-publish");
                builder.AddAttribute(3, "href", BackHref);
                builder.AddMarkupContent(4, "← ");
                // GetValueOrDefault treats a missing published value as false, which matches the
                // choice made in BackHref.
                builder.AddContent(5, Published.GetValueOrDefault() ? L["BackToMyStories"].Value : L["BackToPublish"].Value);
                builder.CloseElement();
            })
            : null;
    /// <summary>
    /// Starts as true, so the first render shows the loading skeleton before any data has arrived.
    /// </summary>
    private bool _loading = true;
    /// <summary>
    /// One-shot guard. OnParametersSetAsync runs again whenever parameters change, for example when
    /// the query string changes, but the catalog is fetched only the first time.
    /// </summary>
    private bool _loaded;
    /// <summary>
    /// Starts empty rather than null, so Count and the foreach never meet a null list.
    /// </summary>
    private IReadOnlyList<SpeakerCardDto> _speakers = Array.Empty<SpeakerCardDto>();

    protected override async Task OnParametersSetAsync()
    {
        // _loaded is set before any await, so a second parameter pass that starts while the fetch
        // is still running also returns here.
        if (_loaded) return;
        _loaded = true;

        // With the feature off, no API call is made. Only the loading state is cleared, and
        // BuildRenderTree shows the unavailable hero instead.
        if (!Flags.ProfessionalSpeakersEnabled)
        {
            _loading = false;
            return;
        }

        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        _loading = true;
        try
        {
            // The catalog is requested in the two-letter language of the current UI culture, so
            // the card texts follow the user's language.
            _speakers = await ApiClient.GetSpeakersAsync(CurrentLanguage());
        }
        catch (Exception ex)
        {
            // A failed fetch is logged and treated as an empty catalog, so the page shows the
            // empty state instead of throwing.
            Logger.LogWarning(ex, "Failed to load speaker catalog");
            _speakers = Array.Empty<SpeakerCardDto>();
        }
        finally
        {
            _loading = false;
            // Runs after success and after failure alike. InvokeAsync makes sure the re-render
            // runs on the renderer's dispatcher.
            await InvokeAsync(StateHasChanged);
        }
    }

    private string CurrentLanguage()
    {
        var two = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        // Falls back to "en" when the culture gives no two-letter name.
        return string.IsNullOrEmpty(two) ? "en" : two;
    }

    private string FormatRate(long cents, SpeakerRateModel model)
    {
        // Cents are converted to whole euros as a decimal, so no floating-point rounding is
        // involved.
        var eur = (decimal)cents / 100m;
        // "C0" with the fixed de-DE culture always formats as euros with no decimals, whatever the
        // UI culture is. For example, 150000 cents becomes 1500, shown as "1.500 €".
        var formatted = eur.ToString("C0", new CultureInfo("de-DE"));
        // Any rate model other than PerChapter or PerWord gets the per-project label.
        var modelLabel = model switch
        {
            SpeakerRateModel.PerChapter => L["RateModel_PerChapter"].Value,
            SpeakerRateModel.PerWord => L["RateModel_PerWord"].Value,
            _ => L["RateModel_PerProject"].Value
        };
        return $"{formatted} {modelLabel}";
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<OpenGraphTags>(0);
        builder.AddComponentParameter(1, "Title", L["Catalog_MetaTitle"].Value);
        builder.AddComponentParameter(2, "Description", L["Catalog_MetaDescription"].Value);
        // The share URL and the schema.org document are both built from the absolute URL of
        // /speakers, so link previews point at the catalog itself.
        builder.AddComponentParameter(3, "PageUrl", ShareUrls.BuildAbsoluteUrl("/speakers"));
        builder.AddComponentParameter(4, "JsonLdDocument",
            SchemaOrgBuilder.BuildAboutDocument(ShareUrls, "/speakers", L["Catalog_Title"].Value, L["Catalog_Subtitle"].Value, null, null, "/about"));
        builder.CloseComponent();

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "os-page");
        builder.AddAttribute(7, "data-testid", "speakers-page");

        // This is the same flag that OnParametersSetAsync checks, so when it is off no load is
        // made and only the unavailable message appears.
        if (!Flags.ProfessionalSpeakersEnabled)
        {
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "data-testid", "speakers-unavailable");
            builder.OpenComponent<PageHero>(10);
            builder.AddComponentParameter(11, "Title", L["Unavailable_Title"].Value);
            builder.AddComponentParameter(12, "Description", L["Unavailable_Body"].Value);
            builder.CloseComponent();
            builder.CloseElement();
        }
        else
        {
            builder.OpenComponent<PageHero>(13);
            builder.AddComponentParameter(14, "Title", L["Catalog_Title"].Value);
            builder.AddComponentParameter(15, "Description", L["Catalog_Subtitle"].Value);
            // DraftBreadcrumb is null without a draft id, and PageHero then receives no
            // breadcrumb.
            builder.AddComponentParameter(16, "Breadcrumb", DraftBreadcrumb);
            builder.CloseComponent();

            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "os-page__content");

            // Checked in order: loading first, then an empty result (which includes a failed
            // load), then the grid.
            if (_loading)
            {
                builder.OpenComponent<LoadingSkeleton>(19);
                builder.AddComponentParameter(20, "Variant", "card");
                // Six card-shaped placeholders are shown while the catalog loads.
                builder.AddComponentParameter(21, "Count", 6);
                builder.CloseComponent();
            }
            else if (_speakers.Count == 0)
            {
                builder.OpenComponent<EmptyState>(22);
                builder.AddComponentParameter(23, "Title", L["Catalog_Empty"].Value);
                builder.CloseComponent();
            }
            else
            {
                builder.OpenElement(24, "div");
                builder.AddAttribute(25, "class", "speakers-v2__grid");
                builder.AddAttribute(26, "role", "list");
                builder.AddAttribute(27, "aria-label", L["Catalog_Title"].Value);

                foreach (var speaker in _speakers)
                {
                    BuildSpeakerCard(builder, speaker);
                }

                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Sequence numbers here start at 30, so they do not overlap the numbers that BuildRenderTree
    /// uses in the same builder. Every card reuses the same numbers, so cards are compared by
    /// position.
    /// </summary>
    private void BuildSpeakerCard(RenderTreeBuilder builder, SpeakerCardDto speaker)
    {
        builder.OpenElement(30, "article");
        builder.AddAttribute(31, "class", "speakers-v2__card");
        builder.AddAttribute(32, "role", "listitem");
        builder.AddAttribute(33, "data-testid", "speaker-card");

        builder.OpenElement(34, "div");
        builder.AddAttribute(35, "class", "speakers-v2__card-head");
        // The image is left out entirely when a speaker has no photo URL; the display name doubles
        // as its alt text.
        if (!string.IsNullOrEmpty(speaker.PhotoUrl))
        {
            builder.OpenElement(36, "img");
            builder.AddAttribute(37, "class", "speakers-v2__photo");
            builder.AddAttribute(38, "src", speaker.PhotoUrl);
            builder.AddAttribute(39, "alt", speaker.DisplayName);
            builder.AddAttribute(40, "loading", "lazy");
            builder.CloseElement();
        }
        builder.OpenElement(41, "div");
        builder.AddAttribute(42, "class", "speakers-v2__card-id");
        builder.OpenElement(43, "h2");
        builder.AddAttribute(44, "class", "speakers-v2__name");
        builder.AddContent(45, speaker.DisplayName);
        builder.CloseElement();
        builder.OpenElement(46, "p");
        builder.AddAttribute(47, "class", "speakers-v2__headline");
        builder.AddContent(48, speaker.Headline);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(49, "dl");
        builder.AddAttribute(50, "class", "speakers-v2__meta");
        builder.OpenElement(51, "div");
        builder.AddAttribute(52, "class", "speakers-v2__meta-row");
        builder.OpenElement(53, "dt");
        builder.AddContent(54, L["Card_Languages"].Value);
        builder.CloseElement();
        builder.OpenElement(55, "dd");
        // Languages and specialties are joined with commas, so an empty list gives an empty dd.
        builder.AddContent(56, string.Join(", ", speaker.Languages));
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(57, "div");
        builder.AddAttribute(58, "class", "speakers-v2__meta-row");
        builder.OpenElement(59, "dt");
        builder.AddContent(60, L["Card_Specialties"].Value);
        builder.CloseElement();
        builder.OpenElement(61, "dd");
        builder.AddContent(62, string.Join(", ", speaker.Specialties));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // The rate is shown only when marketplace payments are allowed. The localized
        // Card_IndicativeRate string receives the formatted amount and rate-model label as its
        // first placeholder.
        if (Marketplace.AllowMarketplacePayment)
        {
            builder.OpenElement(63, "p");
            builder.AddAttribute(64, "class", "speakers-v2__rate");
            builder.AddAttribute(65, "data-testid", "speaker-rate");
            builder.AddContent(66, string.Format(L["Card_IndicativeRate"].Value, FormatRate(speaker.IndicativeRateCents, speaker.RateModel)));
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(67, "p");
            builder.AddAttribute(68, "class", "speakers-v2__rate-unavailable");
            builder.AddAttribute(69, "data-testid", "speaker-rate-unavailable");
            builder.AddContent(70, L["Card_RateUnavailable"].Value);
            builder.CloseElement();
        }

        builder.OpenElement(71, "div");
        builder.AddAttribute(72, "class", "speakers-v2__actions");
        // The request-offer link needs both a draft id and payments being allowed. For example,
        // slug "voice-1", draft 42 and published=true give
        // "/speakers/voice-1?draft=42&published=true".
        if (Marketplace.AllowMarketplacePayment && DraftId.HasValue)
        {
            var publishedSuffix = Published.GetValueOrDefault() ? "&published=true" : "";
            builder.OpenElement(73, "a");
            builder.AddAttribute(74, "class", "os-btn os-btn-primary os-btn-sm");
            builder.AddAttribute(75, "data-testid", "speaker-request");
            builder.AddAttribute(76, "href", $"/speakers/{speaker.Slug}?draft={DraftId.Value}{publishedSuffix}");
            builder.AddContent(77, L["Catalog_RequestOffer"].Value);
            builder.CloseElement();
        }
        else
        {
            // Every other case gets a plain profile link with no query string, so draft context is
            // not carried to the profile page.
            builder.OpenElement(78, "a");
            builder.AddAttribute(79, "class", "os-btn os-btn-outline os-btn-sm");
            builder.AddAttribute(80, "data-testid", "speaker-view");
            builder.AddAttribute(81, "href", "/speakers/" + speaker.Slug);
            builder.AddContent(82, L["Catalog_ViewProfile"].Value);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
    }
}
