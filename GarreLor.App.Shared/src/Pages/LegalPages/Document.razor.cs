/*
 * Shows one legal document, chosen by the catch-all slug in the route, as a routed Blazor page
 * whose markup is built by hand in code. Whenever parameters change, the page fetches the document
 * through the API client and asks navigation for a not-found response if nothing comes back.
 * Rendering first emits Open Graph tags, then a hero header, and then one of three states:
 * loading, not found, or the document body. Three slug-keyed switches pick the hero image, the
 * image's alt-text resource key and the description resource key.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs.Legal;

namespace GarreLor.App.Shared.Pages.LegalPages;

[Route("/legal/{*Slug}")]
public class Document : ComponentBase
{
    /// <summary>
    /// Added as a valueless attribute to every element this component emits itself, though not to
    /// child components, so the page's scoped stylesheet rules match these elements.
    /// </summary>
    private const string CssScope = "b-3qras1jbuc";

    [Parameter]
    public string? Slug { get; set; }

    [Inject]
    private IStringLocalizer<LegalResource> L { get; set; } = default!;

    [Inject]
    private IShareUrlService ShareUrls { get; set; } = default!;

    [Inject]
    private IGarreLorApiClient ApiClient { get; set; } = default!;

    [Inject]
    private IMarketplacePaymentPolicy Marketplace { get; set; } = default!;

    [Inject]
    private NavigationManager Navigation { get; set; } = default!;

    /// <summary>
    /// Starts true, so the first render shows the loading text rather than the not-found block.
    /// </summary>
    private bool _loading = true;
    private LegalDocumentPublicDto? _doc;

    /// <summary>
    /// For example, slug "privacy/writers" maps through HeroSlug to
    /// ".../legal/privacy-writers.svg".
    /// </summary>
    private string HeroImageUrl =>
        $"_content/GarreLor.App.Shared/images/legal/{HeroSlug}.svg";

    /// <summary>
    /// Maps nested privacy slugs to hyphenated names so the image path stays a single file name.
    /// Every slug not listed, including null, "open-source" and bare "privacy", falls back to
    /// "privacy".
    /// </summary>
    private string HeroSlug
    {
        get
        {
            return Slug switch
            {
                "community-rules" => "community-rules",
                "member-terms" => "member-terms",
                "writer-terms" => "writer-terms",
                "speaker-terms" => "speaker-terms",
                "notice" => "notice",
                "youth-protection" => "youth-protection",
                "ai" => "ai",
                "revenue-share" => "revenue-share",
                "contests" => "contests",
                "privacy/website" => "privacy-website",
                "privacy/members" => "privacy-members",
                "privacy/writers" => "privacy-writers",
                "privacy/speakers" => "privacy-speakers",
                _ => Slug?.StartsWith("privacy", StringComparison.Ordinal) == true ? "privacy" : "privacy"
            };
        }
    }

    /// <summary>
    /// Follows the same slug cases as HeroSlug, so the alt text matches the chosen image. Any
    /// unlisted slug gets the generic privacy alt key.
    /// </summary>
    private string HeroAltKey
    {
        get
        {
            return Slug switch
            {
                "community-rules" => "Legal_CommunityRulesHeroAlt",
                "member-terms" => "Legal_MemberTermsHeroAlt",
                "writer-terms" => "Legal_WriterTermsHeroAlt",
                "speaker-terms" => "Legal_SpeakerTermsHeroAlt",
                "notice" => "Legal_NoticeHeroAlt",
                "youth-protection" => "Legal_YouthProtectionHeroAlt",
                "ai" => "Legal_AiHeroAlt",
                "revenue-share" => "Legal_RevenueShareHeroAlt",
                "contests" => "Legal_ContestsHeroAlt",
                "privacy/website" => "Legal_WebsitePrivacyHeroAlt",
                "privacy/members" => "Legal_MemberPrivacyHeroAlt",
                "privacy/writers" => "Legal_WriterPrivacyHeroAlt",
                "privacy/speakers" => "Legal_SpeakerPrivacyHeroAlt",
                _ => Slug?.StartsWith("privacy", StringComparison.Ordinal) == true ? "Legal_PrivacyHeroAlt" : "Legal_PrivacyHeroAlt"
            };
        }
    }

    /// <summary>
    /// Lists "open-source" and bare "privacy", which the hero switches send to their fallback. Any
    /// other unknown slug gets the general legal meta description.
    /// </summary>
    private string DescriptionKey
    {
        get
        {
            return Slug switch
            {
                "community-rules" => "Legal_CommunityRulesDesc",
                "member-terms" => "Legal_MemberTermsDesc",
                "writer-terms" => "Legal_WriterTermsDesc",
                "speaker-terms" => SpeakerTermsDescKey,
                "notice" => "Legal_NoticeDesc",
                "youth-protection" => "Legal_YouthProtectionDesc",
                "ai" => "Legal_AiDesc",
                "revenue-share" => "Legal_RevenueShareDesc",
                "contests" => "Legal_ContestsDesc",
                "open-source" => "Legal_OpenSourceDesc",
                "privacy/website" => "Legal_WebsitePrivacyDesc",
                "privacy/members" => "Legal_MemberPrivacyDesc",
                "privacy/writers" => "Legal_WriterPrivacyDesc",
                "privacy/speakers" => "Legal_SpeakerPrivacyDesc",
                "privacy" => "Legal_PrivacyDesc",
                _ => "Legal_MetaDescription"
            };
        }
    }

    /// <summary>
    /// Speaker terms have a second description, chosen by the injected marketplace payment policy
    /// each time the key is read.
    /// </summary>
    private string SpeakerTermsDescKey =>
        Marketplace.AllowMarketplacePayment
            ? "Legal_SpeakerTermsDesc"
            : "Legal_SpeakerTermsDesc_NoMarketplace";

    /// <summary>
    /// Runs on every parameter change, so moving from one /legal/ slug to another reloads the
    /// document even though the same component instance is reused.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        // While the fetch is pending, Blazor renders the loading state. _doc still holds the
        // previous document until the await completes, so its title and date can show alongside
        // the loading text.
        _loading = true;
        // A null, empty or whitespace slug skips the API call and is handled like a missing
        // document.
        _doc = string.IsNullOrWhiteSpace(Slug)
            ? null
            : await ApiClient.GetLegalDocumentAsync(Slug);
        _loading = false;

        // Runs only after _loading is cleared, so the render that follows shows the not-found
        // block with its link back to the index.
        if (_doc is null)
            Navigation.NotFound();
    }

    /// <summary>
    /// Sequence numbers are fixed literals tied to each source position, which lets the renderer
    /// diff consecutive renders. New elements need numbers that no other call here uses.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<OpenGraphTags>(0);
        // Falls back to the general meta title while loading or when no document was found.
        builder.AddComponentParameter(1, "Title", _doc?.Title ?? L["Legal_MetaTitle"].Value);
        builder.AddComponentParameter(2, "Description", L[DescriptionKey].Value);
        // Uses the raw slug, so a null slug produces the bare "/legal/" URL.
        builder.AddComponentParameter(3, "PageUrl", ShareUrls.BuildAbsoluteUrl("/legal/" + Slug));
        builder.AddComponentParameter(4, "ImageUrl", HeroImageUrl);
        builder.AddComponentParameter(5, "ImageAlt", L[HeroAltKey].Value);
        builder.CloseComponent();
        builder.AddMarkupContent(6, "\r\n\r\n");

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "legal-page legal-page--v2");
        builder.AddAttribute(9, "data-testid", "legal-document-page");
        builder.AddAttribute(10, CssScope);

        builder.OpenComponent<PageHero>(11);
        builder.AddComponentParameter(12, "Title", _doc?.Title ?? L["Legal_Title"].Value);
        // Passed as a RenderFragment attribute, so PageHero decides where the back button goes.
        // The fragment has its own builder and sequence numbers.
        builder.AddAttribute(13, "Breadcrumb", (RenderFragment)(crumb =>
        {
            crumb.OpenComponent<LegalBackButton>(14);
            crumb.AddComponentParameter(15, "AriaLabel", L["Legal_Title"].Value);
            crumb.CloseComponent();
        }));
        builder.CloseComponent();

        // Placed outside the state branches, so the approval date also shows while a newer slug is
        // loading.
        if (_doc is not null)
        {
            builder.OpenElement(16, "p");
            builder.AddAttribute(17, "class", "legal-page__subtitle");
            builder.AddAttribute(18, "data-testid", "legal-doc-effective-date");
            builder.AddAttribute(19, CssScope);
            builder.AddContent(20, L["Legal_LastApprovedPrefix"].Value);
            // The format string is applied with the current culture, so the month name follows the
            // active locale.
            builder.AddContent(21, _doc.ApprovedAtUtc.ToString("MMMM d, yyyy"));
            builder.CloseElement();
        }

        // Exactly one of the loading, not-found and document blocks is emitted per render.
        if (_loading)
        {
            builder.OpenElement(22, "p");
            builder.AddAttribute(23, CssScope);
            builder.AddContent(24, L["Legal_Loading"].Value);
            builder.CloseElement();
        }
        else if (_doc is null)
        {
            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "legal-page__content");
            builder.AddAttribute(27, CssScope);

            builder.OpenElement(28, "h2");
            builder.AddAttribute(29, "class", "legal-page__title");
            builder.AddAttribute(30, CssScope);
            builder.AddContent(31, L["Legal_NotFound_Title"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(32, "\r\n            ");

            builder.OpenElement(33, "p");
            builder.AddAttribute(34, CssScope);
            builder.AddContent(35, L["Legal_NotFound_Body"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(36, "\r\n            ");

            builder.OpenElement(37, "a");
            builder.AddAttribute(38, "class", "legal-page__link");
            builder.AddAttribute(39, "href", "/legal");
            builder.AddAttribute(40, CssScope);
            builder.AddContent(41, L["Legal_BackToIndex"].Value);
            builder.CloseElement();

            builder.CloseElement();
        }
        else
        {
            // The hero image is emitted only when a document exists, and it uses the same URL and
            // alt text as the Open Graph tags.
            builder.OpenElement(42, "img");
            builder.AddAttribute(43, "class", "legal-page__hero");
            builder.AddAttribute(44, "src", HeroImageUrl);
            builder.AddAttribute(45, "alt", L[HeroAltKey].Value);
            builder.AddAttribute(46, "loading", "lazy");
            builder.AddAttribute(47, CssScope);
            builder.CloseElement();

            builder.OpenElement(48, "div");
            builder.AddAttribute(49, "class", "legal-page__content");
            builder.AddAttribute(50, CssScope);

            builder.OpenElement(51, "article");
            builder.AddAttribute(52, "class", "legal-page__document");
            builder.AddAttribute(53, "data-testid", "legal-doc-body");
            builder.AddAttribute(54, CssScope);
            // Wrapping BodyHtml in MarkupString inserts it as raw HTML instead of encoded text, so
            // the body renders exactly as the API returned it.
            builder.AddContent(55, new MarkupString(_doc.BodyHtml));
            builder.CloseElement();

            builder.CloseElement();
        }

        // Closes the outer page div opened before the hero, which wraps all three states.
        builder.CloseElement();
    }
}
