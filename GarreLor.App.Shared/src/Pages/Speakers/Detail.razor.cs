/*
 * Renders the public detail page for one speaker and, for a signed-in author who arrives with a
 * draft id, a form that asks that speaker for a voice offer on the draft. Whenever parameters are
 * set, the speaker is loaded by slug and UI language, and the owned draft is loaded only after the
 * speaker resolves. BuildRenderTree picks exactly one of four states: feature disabled, loading,
 * not found, or the speaker content. Loading, submitting and error fields are shared between the
 * async loaders and the render methods, which re-render through StateHasChanged after each change.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Domain.Entities;
using GarreLor.Shared.Configuration;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Pages.Speakers;

/// <summary>
/// Speaker detail at <c>/speakers/{slug}</c> -- v2 professional speakers
/// card. Loads the pool speaker via <see cref="IGarreLorApiClient.GetSpeakerAsync"/>
/// and optionally the author's owned draft when the optional
/// <c>?draft=&lt;id&gt;</c> query is present so the request-offer form can
/// show a summary of the story. When the flag is disabled the page shows an
/// unavailable state; when the speaker is missing it reports not-found.
/// </summary>
[Route("/speakers/{Slug}")]
public class Detail : ComponentBase
{
    /// <summary>
    /// Added as a valueless attribute to every element this component opens, and to those in its
    /// breadcrumb fragments, so that the component's scoped styles match. A new element built here
    /// needs it too, or those styles will not apply.
    /// </summary>
    private const string CssScope = "b-kh84twvfrk";

    /// <summary>
    /// Read before the draft is fetched and before the request section is drawn, so anonymous
    /// visitors never see the form and never trigger the owned-story call.
    /// </summary>
    [Inject] private IAuthState AuthState { get; set; } = default!;
    [Inject] private IGarreLorApiClient ApiClient { get; set; } = default!;
    [Inject] private IFeatureFlags Flags { get; set; } = default!;
    /// <summary>
    /// When marketplace payment is allowed, the page shows the formatted rate and the request form.
    /// Otherwise it shows the rate-unavailable text and a notice in place of the form.
    /// </summary>
    [Inject] private IMarketplacePaymentPolicy Marketplace { get; set; } = default!;
    [Inject] private IStringLocalizer<SpeakersResource> L { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private ILogger<Detail> Logger { get; set; } = default!;
    [Inject] private IShareUrlService ShareUrls { get; set; } = default!;

    /// <summary>Route parameter -- the speaker slug.</summary>
    [Parameter] public string Slug { get; set; } = "";

    /// <summary>
    /// Optional draft id from the publish-page deep link. Bound from the
    /// query string ("?draft=42"). When set and the user is signed in, the
    /// page renders the request-offer section with a commissioning summary.
    /// </summary>
    [SupplyParameterFromQuery(Name = "draft")]
    public int? DraftId { get; set; }

    /// <summary>
    /// Only the value true changes the second back link, pointing it at the author's story list. A
    /// missing or false value keeps the publish-audio step as the target.
    /// </summary>
    [SupplyParameterFromQuery(Name = "published")]
    public bool? Published { get; set; }

    /// <summary>
    /// With DraftId 42 and Published not true this yields "/write/42/publish/audio". It is only
    /// rendered when DraftId is set, so the empty-id form of the path never reaches the page.
    /// </summary>
    private string BackHref =>
        Published == true ? "/my-stories" : $"/write/{DraftId}/publish/audio";

    /// <summary>
    /// Starts true so that the first render, which happens while OnParametersSetAsync is still
    /// awaiting the API, shows the skeleton rather than the not-found state.
    /// </summary>
    private bool _loading = true;
    /// <summary>
    /// Null means either not loaded yet or not found. The _loading flag is what tells the two apart
    /// during rendering.
    /// </summary>
    private SpeakerDetailDto? _speaker;

    /// <summary>Phase Q: resolved draft entity; populated for the request summary.</summary>
    private StoryDetailDto? _draft;

    // Phase Q: request-offer state.
    private string? _tone;
    /// <summary>
    /// Holds the picked calendar day with an unspecified kind. RequestOfferAsync marks it UTC
    /// without shifting the clock value.
    /// </summary>
    private DateTime? _deadline;
    /// <summary>
    /// Disables the submit button and swaps its label while a request is in flight, which blocks
    /// double submission.
    /// </summary>
    private bool _submitting;
    /// <summary>
    /// Shown as an alert above the submit button. It is cleared at the start of each submit
    /// attempt.
    /// </summary>
    private string? _error;

    /// <summary>
    /// Fallback chain: with no speaker, the catalog subtitle. With a blank or whitespace headline,
    /// the localized fallback filled with the display name. Otherwise, the headline itself.
    /// </summary>
    private string SpeakerMetaDescription =>
        _speaker is null
            ? L["Catalog_Subtitle"].Value
            : string.IsNullOrWhiteSpace(_speaker.Headline)
                ? L["Detail_MetaDescriptionFallback", _speaker.DisplayName].Value
                : _speaker.Headline!;

    /// <summary>
    /// Null when the feature is off or no speaker is loaded, so no structured-data document is
    /// emitted for the unavailable or not-found states.
    /// </summary>
    private string? SpeakerJsonLd =>
        Flags.ProfessionalSpeakersEnabled && _speaker is not null
            ? SchemaOrgBuilder.BuildSpeakerDocument(_speaker, ShareUrls)
            : null;

    /// <summary>
    /// Sequence numbers are fixed per source position rather than counted at runtime, so Blazor's
    /// diff can match nodes between renders. Items in a loop reuse the same numbers, and any new
    /// element needs its own unused constants.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<OpenGraphTags>(0);
        // Before the speaker loads, or when it is missing, the share tags fall back to the catalog
        // title. The page URL is always built from the route slug, so it holds even when nothing
        // was found.
        builder.AddComponentParameter(1, "Title", _speaker?.DisplayName ?? L["Catalog_Title"].Value);
        builder.AddComponentParameter(2, "Description", SpeakerMetaDescription);
        builder.AddComponentParameter(3, "ImageUrl", _speaker?.PhotoUrl);
        builder.AddComponentParameter(4, "PageUrl", ShareUrls.BuildAbsoluteUrl("/speakers/" + Slug));
        builder.AddComponentParameter(5, "JsonLdDocument", SpeakerJsonLd);
        builder.CloseComponent();
        builder.AddMarkupContent(6, "\r\n\r\n");

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "os-page");
        builder.AddAttribute(9, "data-testid", "speaker-detail-page");
        builder.AddAttribute(10, CssScope);

        builder.OpenComponent<PullToRefresh>(11);
        // Passes false so a refresh keeps the current content on screen instead of flashing the
        // skeleton. _loading is still reset to false when the reload ends.
        builder.AddComponentParameter(12, "OnRefresh", EventCallback.Factory.Create(this, () => LoadAsync(false)));
        builder.CloseComponent();

        // The flag check comes first, so a disabled feature hides the page even when a speaker was
        // loaded earlier.
        if (!Flags.ProfessionalSpeakersEnabled)
        {
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "data-testid", "speakers-unavailable");
            builder.AddAttribute(15, CssScope);
            builder.OpenComponent<PageHero>(16);
            builder.AddComponentParameter(17, "Title", L["Unavailable_Title"].Value);
            builder.AddComponentParameter(18, "Description", L["Unavailable_Body"].Value);
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (_loading)
        {
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "os-page__content");
            builder.AddAttribute(21, CssScope);
            builder.OpenComponent<LoadingSkeleton>(22);
            builder.AddComponentParameter(23, "Variant", "block");
            builder.AddComponentParameter(24, "Height", "220px");
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (_speaker is null)
        {
            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "data-testid", "speaker-not-found");
            builder.AddAttribute(27, CssScope);
            builder.OpenComponent<PageHero>(28);
            builder.AddComponentParameter(29, "Title", L["Detail_NotFound_Title"].Value);
            builder.AddComponentParameter(30, "Description", L["Detail_NotFound_Body"].Value);
            builder.AddComponentParameter(31, "Breadcrumb", (RenderFragment)(crumb =>
            {
                crumb.OpenElement(32, "a");
                crumb.AddAttribute(33, "class", "page-hero__back");
                crumb.AddAttribute(34, "href", "/speakers");
                crumb.AddAttribute(35, "data-testid", "speaker-detail-back");
                crumb.AddAttribute(36, CssScope);
                crumb.AddMarkupContent(37, "← ");
                crumb.AddContent(38, L["Detail_BackToCatalog"].Value);
                crumb.CloseElement();
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }
        else
        {
            BuildSpeakerContent(builder, _speaker);
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Lays out the hero with its back links, then the profile, bio and optional samples sections,
    /// and finally the request area chosen by draft, sign-in and payment policy.
    /// </summary>
    private void BuildSpeakerContent(RenderTreeBuilder builder, SpeakerDetailDto speaker)
    {
        builder.OpenComponent<PageHero>(39);
        builder.AddComponentParameter(40, "Title", speaker.DisplayName);
        builder.AddComponentParameter(41, "Description", speaker.Headline);
        builder.AddComponentParameter(42, "Breadcrumb", (RenderFragment)(crumb =>
        {
            crumb.OpenElement(43, "a");
            crumb.AddAttribute(44, "class", "page-hero__back");
            crumb.AddAttribute(45, "href", "/speakers");
            crumb.AddAttribute(46, "data-testid", "speaker-detail-back");
            crumb.AddAttribute(47, CssScope);
            crumb.AddMarkupContent(48, "← ");
            crumb.AddContent(49, L["Detail_BackToCatalog"].Value);
            crumb.CloseElement();
            // The second back link appears only when the page was opened from the publish flow
            // with a draft id. Its label follows the same Published test as BackHref.
            if (DraftId is not null)
            {
                crumb.OpenElement(50, "a");
                crumb.AddAttribute(51, "class", "page-hero__back");
                crumb.AddAttribute(52, "data-testid", "speakers-back-to-publish");
                crumb.AddAttribute(53, "href", BackHref);
                crumb.AddAttribute(54, CssScope);
                crumb.AddMarkupContent(55, "\r\n                        ← ");
                crumb.AddContent(56, Published == true ? L["BackToMyStories"].Value : L["BackToPublish"].Value);
                crumb.CloseElement();
            }
        }));
        builder.CloseComponent();

        builder.OpenElement(57, "div");
        builder.AddAttribute(58, "class", "os-page__content");
        builder.AddAttribute(59, CssScope);

        // Profile: photo, rate and meta rows.
        builder.OpenElement(60, "section");
        builder.AddAttribute(61, "class", "os-page__section");
        builder.AddAttribute(62, CssScope);
        // Skipped for a null or empty URL, so no broken image element is rendered.
        if (!string.IsNullOrEmpty(speaker.PhotoUrl))
        {
            builder.OpenElement(63, "img");
            builder.AddAttribute(64, "class", "speaker-detail-v2__photo");
            builder.AddAttribute(65, "src", speaker.PhotoUrl);
            builder.AddAttribute(66, "alt", speaker.DisplayName);
            builder.AddAttribute(67, CssScope);
            builder.CloseElement();
        }
        if (Marketplace.AllowMarketplacePayment)
        {
            builder.OpenElement(68, "p");
            builder.AddAttribute(69, "class", "speaker-detail-v2__rate");
            builder.AddAttribute(70, "data-testid", "speaker-detail-rate");
            builder.AddAttribute(71, CssScope);
            // The localized template is filled with FormatRate's result, so the template must hold
            // exactly one placeholder for that text.
            builder.AddContent(72, string.Format(L["Card_IndicativeRate"].Value, FormatRate(speaker.IndicativeRateCents, speaker.RateModel)));
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(73, "p");
            builder.AddAttribute(74, "class", "speaker-detail-v2__rate-unavailable");
            builder.AddAttribute(75, "data-testid", "speaker-detail-rate-unavailable");
            builder.AddAttribute(76, CssScope);
            builder.AddContent(77, L["Card_RateUnavailable"].Value);
            builder.CloseElement();
        }
        builder.OpenElement(78, "dl");
        builder.AddAttribute(79, "class", "speaker-detail-v2__meta");
        builder.AddAttribute(80, CssScope);
        builder.OpenElement(81, "div");
        builder.AddAttribute(82, "class", "speaker-detail-v2__meta-row");
        builder.AddAttribute(83, CssScope);
        builder.OpenElement(84, "dt");
        builder.AddAttribute(85, CssScope);
        builder.AddContent(86, L["Card_Languages"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(87, "\r\n                        ");
        builder.OpenElement(88, "dd");
        builder.AddAttribute(89, CssScope);
        // Joined with a comma and a space. An empty list leaves the description cell blank rather
        // than hiding the row.
        builder.AddContent(90, string.Join(", ", speaker.Languages));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(91, "\r\n                    ");
        builder.OpenElement(92, "div");
        builder.AddAttribute(93, "class", "speaker-detail-v2__meta-row");
        builder.AddAttribute(94, CssScope);
        builder.OpenElement(95, "dt");
        builder.AddAttribute(96, CssScope);
        builder.AddContent(97, L["Card_Specialties"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(98, "\r\n                        ");
        builder.OpenElement(99, "dd");
        builder.AddAttribute(100, CssScope);
        builder.AddContent(101, string.Join(", ", speaker.Specialties));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(102, "\r\n\r\n            ");

        // Bio.
        builder.OpenElement(103, "section");
        builder.AddAttribute(104, "class", "os-page__section");
        builder.AddAttribute(105, "aria-labelledby", "speaker-bio-heading-v2");
        builder.AddAttribute(106, CssScope);
        builder.OpenElement(107, "h2");
        builder.AddAttribute(108, "id", "speaker-bio-heading-v2");
        builder.AddAttribute(109, "class", "os-page__section-heading");
        builder.AddAttribute(110, CssScope);
        builder.AddContent(111, L["Detail_Bio"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(112, "\r\n                ");
        builder.OpenElement(113, "p");
        builder.AddAttribute(114, "class", "speaker-detail-v2__bio");
        builder.AddAttribute(115, CssScope);
        builder.AddContent(116, speaker.Bio);
        builder.CloseElement();
        builder.CloseElement();

        // Audio samples.
        if (speaker.Samples.Count > 0)
        {
            builder.OpenElement(117, "section");
            builder.AddAttribute(118, "class", "os-page__section");
            builder.AddAttribute(119, "aria-labelledby", "speaker-samples-heading-v2");
            builder.AddAttribute(120, CssScope);
            builder.OpenElement(121, "h2");
            builder.AddAttribute(122, "id", "speaker-samples-heading-v2");
            builder.AddAttribute(123, "class", "os-page__section-heading");
            builder.AddAttribute(124, CssScope);
            builder.AddContent(125, L["Detail_Samples"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(126, "\r\n                    ");
            builder.OpenElement(127, "ul");
            builder.AddAttribute(128, "class", "speaker-detail-v2__samples");
            builder.AddAttribute(129, CssScope);
            foreach (var sample in speaker.Samples)
            {
                builder.OpenElement(130, "li");
                builder.AddAttribute(131, "class", "speaker-detail-v2__sample");
                builder.AddAttribute(132, "data-testid", "speaker-sample");
                builder.AddAttribute(133, CssScope);
                builder.OpenElement(134, "span");
                builder.AddAttribute(135, "class", "speaker-detail-v2__sample-title");
                builder.AddAttribute(136, CssScope);
                builder.AddContent(137, sample.Title);
                builder.CloseElement();
                builder.AddMarkupContent(138, "\r\n                                ");
                builder.OpenElement(139, "audio");
                builder.AddAttribute(140, "controls");
                // Setting preload to none keeps the browser from fetching any sample audio until
                // the visitor starts playback.
                builder.AddAttribute(141, "preload", "none");
                builder.AddAttribute(142, "src", sample.AudioUrl);
                builder.AddAttribute(143, "class", "speaker-detail-v2__sample-audio");
                builder.AddAttribute(144, CssScope);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        // Phase Q: request-offer section.
        if (DraftId is not null && AuthState.IsLoggedIn && !Marketplace.AllowMarketplacePayment)
        {
            builder.OpenElement(145, "section");
            builder.AddAttribute(146, "class", "os-page__section");
            builder.AddAttribute(147, "aria-labelledby", "speaker-request-heading-v2");
            builder.AddAttribute(148, "data-testid", "request-offer-unavailable");
            builder.AddAttribute(149, CssScope);
            builder.OpenElement(150, "h2");
            builder.AddAttribute(151, "id", "speaker-request-heading-v2");
            builder.AddAttribute(152, "class", "os-page__section-heading");
            builder.AddAttribute(153, CssScope);
            builder.AddContent(154, L["Request_Heading"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(155, "\r\n                    ");
            builder.OpenElement(156, "p");
            builder.AddAttribute(157, "class", "speaker-detail-v2__commission-unavailable");
            builder.AddAttribute(158, CssScope);
            builder.AddContent(159, L["Request_Unavailable"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (DraftId is not null && AuthState.IsLoggedIn)
        {
            BuildRequestForm(builder);
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Draws the request section: the draft summary when it loaded, tone and deadline fields bound
    /// to component fields, any error, and a submit button wired to RequestOfferAsync.
    /// </summary>
    private void BuildRequestForm(RenderTreeBuilder builder)
    {
        builder.OpenElement(160, "section");
        builder.AddAttribute(161, "class", "os-page__section");
        builder.AddAttribute(162, "aria-labelledby", "speaker-request-heading-v2");
        builder.AddAttribute(163, "data-testid", "request-offer-form");
        builder.AddAttribute(164, CssScope);
        builder.OpenElement(165, "h2");
        builder.AddAttribute(166, "id", "speaker-request-heading-v2");
        builder.AddAttribute(167, "class", "os-page__section-heading");
        builder.AddAttribute(168, CssScope);
        builder.AddContent(169, L["Request_Heading"].Value);
        builder.CloseElement();

        // _draft stays null when the owned-story call failed or returned nothing. The form is then
        // still usable, just without the summary.
        if (_draft is not null)
        {
            builder.OpenElement(170, "h3");
            builder.AddAttribute(171, "class", "speaker-detail-v2__commissioning-heading");
            builder.AddAttribute(172, CssScope);
            builder.AddContent(173, L["Request_CommissioningHeading"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(174, "\r\n                        ");
            builder.OpenElement(175, "dl");
            builder.AddAttribute(176, "class", "speaker-detail-v2__commissioning");
            builder.AddAttribute(177, "data-testid", "request-offer-summary");
            builder.AddAttribute(178, CssScope);

            builder.OpenElement(179, "div");
            builder.AddAttribute(180, "class", "speaker-detail-v2__commissioning-row");
            builder.AddAttribute(181, CssScope);
            builder.OpenElement(182, "dt");
            builder.AddAttribute(183, CssScope);
            builder.AddContent(184, L["Request_CommissioningStory"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(185, "\r\n                                ");
            builder.OpenElement(186, "dd");
            builder.AddAttribute(187, CssScope);
            builder.AddContent(188, _draft.Title);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(189, "\r\n                            ");

            builder.OpenElement(190, "div");
            builder.AddAttribute(191, "class", "speaker-detail-v2__commissioning-row");
            builder.AddAttribute(192, CssScope);
            builder.OpenElement(193, "dt");
            builder.AddAttribute(194, CssScope);
            builder.AddContent(195, L["Request_CommissioningChapters"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(196, "\r\n                                ");
            builder.OpenElement(197, "dd");
            builder.AddAttribute(198, CssScope);
            builder.AddContent(199, _draft.ChapterCount);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(200, "\r\n                            ");

            builder.OpenElement(201, "div");
            builder.AddAttribute(202, "class", "speaker-detail-v2__commissioning-row");
            builder.AddAttribute(203, CssScope);
            builder.OpenElement(204, "dt");
            builder.AddAttribute(205, CssScope);
            builder.AddContent(206, L["Request_CommissioningWords"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(207, "\r\n                                ");
            builder.OpenElement(208, "dd");
            builder.AddAttribute(209, CssScope);
            // The word total is summed over the chapters and grouped by the current culture. For
            // example, chapters of 1200 and 3400 words give 4600, shown as "4,600" under an
            // English culture.
            builder.AddContent(210, _draft.Chapters.Sum(c => c.WordCount).ToString("N0", CultureInfo.CurrentCulture));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(211, "\r\n                            ");

            builder.OpenElement(212, "div");
            builder.AddAttribute(213, "class", "speaker-detail-v2__commissioning-row");
            builder.AddAttribute(214, CssScope);
            builder.OpenElement(215, "dt");
            builder.AddAttribute(216, CssScope);
            builder.AddContent(217, L["Request_CommissioningLanguage"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(218, "\r\n                                ");
            builder.OpenElement(219, "dd");
            builder.AddAttribute(220, CssScope);
            builder.AddContent(221, _draft.Language);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.AddMarkupContent(222, "\r\n                        ");
            builder.OpenElement(223, "p");
            builder.AddAttribute(224, "class", "speaker-detail-v2__commissioning-hint");
            builder.AddAttribute(225, CssScope);
            builder.AddContent(226, L["Request_CommissioningHint"].Value);
            builder.CloseElement();
        }

        // Tone.
        builder.OpenElement(227, "label");
        builder.AddAttribute(228, "class", "speaker-detail-v2__field");
        builder.AddAttribute(229, CssScope);
        builder.OpenElement(230, "span");
        builder.AddAttribute(231, "class", "os-label");
        builder.AddAttribute(232, CssScope);
        builder.AddContent(233, L["Request_ToneLabel"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(234, "\r\n                        ");
        builder.OpenElement(235, "textarea");
        builder.AddAttribute(236, "class", "os-input");
        builder.AddAttribute(237, "data-testid", "request-offer-tone");
        builder.AddAttribute(238, "rows", "3");
        builder.AddAttribute(239, "placeholder", L["Request_TonePlaceholder"].Value);
        // A value plus an onchange binder plus SetUpdatesAttributeName forms a standard two-way
        // bind. _tone updates when the field commits its change, not on every keystroke.
        builder.AddAttribute(240, "value", BindConverter.FormatValue(_tone));
        builder.AddAttribute(241, "onchange", EventCallback.Factory.CreateBinder(this, value => _tone = value, _tone));
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(242, CssScope);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(243, "\r\n\r\n                    ");

        // Deadline.
        builder.OpenElement(244, "label");
        builder.AddAttribute(245, "class", "speaker-detail-v2__field");
        builder.AddAttribute(246, CssScope);
        builder.OpenElement(247, "span");
        builder.AddAttribute(248, "class", "os-label");
        builder.AddAttribute(249, CssScope);
        builder.AddContent(250, L["Request_DeadlineLabel"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(251, "\r\n                        ");
        builder.OpenElement(252, "input");
        builder.AddAttribute(253, "type", "date");
        builder.AddAttribute(254, "class", "os-input");
        builder.AddAttribute(255, "data-testid", "request-offer-deadline");
        // HTML date inputs exchange values as yyyy-MM-dd, so formatting and parsing both use that
        // pattern with the invariant culture, independent of the user's locale.
        builder.AddAttribute(256, "value", BindConverter.FormatValue(_deadline, "yyyy-MM-dd", CultureInfo.InvariantCulture));
        builder.AddAttribute(257, "onchange", EventCallback.Factory.CreateBinder(this, value => _deadline = value, _deadline, "yyyy-MM-dd", CultureInfo.InvariantCulture));
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(258, CssScope);
        builder.CloseElement();
        builder.CloseElement();

        if (!string.IsNullOrEmpty(_error))
        {
            builder.OpenElement(259, "p");
            builder.AddAttribute(260, "class", "speaker-detail-v2__error");
            builder.AddAttribute(261, "role", "alert");
            builder.AddAttribute(262, "data-testid", "request-offer-error");
            builder.AddAttribute(263, CssScope);
            builder.AddContent(264, _error);
            builder.CloseElement();
        }

        builder.OpenElement(265, "button");
        builder.AddAttribute(266, "type", "button");
        builder.AddAttribute(267, "class", "os-btn os-btn-primary");
        builder.AddAttribute(268, "data-testid", "request-offer-submit");
        // Blazor leaves the disabled attribute out when the value is false, so the button is only
        // disabled while _submitting is true.
        builder.AddAttribute(269, "disabled", _submitting);
        builder.AddAttribute(270, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RequestOfferAsync));
        builder.AddAttribute(271, CssScope);
        builder.AddContent(272, _submitting ? L["Request_Submitting"].Value : L["Request_Submit"].Value);
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Runs on the first render and again whenever the slug or query parameters change, so moving
    /// to another speaker or draft reloads both. A disabled feature skips every API call.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        if (!Flags.ProfessionalSpeakersEnabled)
        {
            _loading = false;
            return;
        }
        // Initial load shows the skeleton; pull-to-refresh reloads without it.
        await LoadAsync(showSkeleton: true);
    }

    /// <summary>
    /// The inner try turns any speaker-load failure into a logged warning and the not-found state.
    /// The finally clears _loading and re-renders in every case, including the early return for a
    /// missing speaker. The draft is fetched only after that.
    /// </summary>
    private async Task LoadAsync(bool showSkeleton = true)
    {
        _ = AuthState.IsLoggedIn;
        if (showSkeleton) _loading = true;
        try
        {
            try
            {
                _speaker = await ApiClient.GetSpeakerAsync(Slug, CurrentLanguage());
                if (_speaker is null)
                {
                    // Returning here also skips the draft fetch below. The outer finally still
                    // runs, so the page leaves the loading state.
                    Navigation.NotFound();
                    return;
                }
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex, "Failed to load speaker {Slug}", Slug);
                _speaker = null;
            }
        }
        finally
        {
            _loading = false;
            // InvokeAsync routes the re-render through the renderer's dispatcher, which matters
            // when this runs after an await or from the pull-to-refresh callback.
            await InvokeAsync(StateHasChanged);
        }

        // Phase Q: when arriving with ?draft and the speaker resolved, load the
        // draft so the request section can show a summary of the story.
        // GetOwnedStoryAsync is never called anonymously.
        if (DraftId is not null && AuthState.IsLoggedIn && _speaker is not null)
        {
            _ = AuthState.IsLoggedIn;
            // A failure here is logged and leaves _draft null, so the speaker page still renders
            // and only the summary is missing.
            try { _draft = await ApiClient.GetOwnedStoryAsync(DraftId.Value); }
            catch (Exception ex)
            {
                Logger.LogWarning(ex, "Failed to load draft {DraftId} for speaker request summary", DraftId.Value);
                _draft = null;
            }
            // A second render is needed because the first one, in the finally above, happened
            // before the draft arrived.
            await InvokeAsync(StateHasChanged);
        }
    }

    // Phase Q: POST a CreateVoiceOffer for this speaker against the current draft.
    private async Task RequestOfferAsync()
    {
        // Nothing is sent without a loaded speaker and a draft id, the two ids the request body
        // needs.
        if (_speaker is null || DraftId is null) return;
        _ = AuthState.IsLoggedIn;

        _submitting = true;
        _error = null;
        // Renders before the API call so the disabled button and submitting label appear while the
        // request is pending.
        await InvokeAsync(StateHasChanged);

        try
        {
            // Whitespace-only tone is sent as null. A picked deadline keeps its midnight clock
            // value and is only marked UTC, so the chosen day does not move by a time-zone offset.
            var idOrNull = await ApiClient.CreateVoiceOfferAsync(new CreateVoiceOfferRequestDto(
                StoryId: DraftId.Value,
                SpeakerId: _speaker.Id,
                BriefTone: string.IsNullOrWhiteSpace(_tone) ? null : _tone,
                TargetDeadlineUtc: _deadline is null ? null : DateTime.SpecifyKind(_deadline.Value, DateTimeKind.Utc)));
            // Only a positive id counts as success. Null or a value of zero or less is treated as
            // a rejection and shows the same error as an exception.
            if (idOrNull is not null && idOrNull > 0)
            {
                // Navigate to the offer detail page.
                Navigation.NavigateTo($"/voice-offers/{idOrNull.Value}");
                return;
            }
            // Backend rejected the request.
            _error = L["Request_Error"];
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Failed to create voice offer for speaker {SpeakerId}", _speaker.Id);
            _error = L["Request_Error"];
        }
        finally
        {
            // Runs on every path, including after NavigateTo, so the button is re-enabled if the
            // component is still on screen.
            _submitting = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Sent with the speaker request so the API can pick a language. It falls back to "en" when the
    /// UI culture reports an empty two-letter name.
    /// </summary>
    private string CurrentLanguage()
    {
        var two = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        return string.IsNullOrEmpty(two) ? "en" : two;
    }

    /// <summary>
    /// Converts cents to a decimal amount and formats it with no fraction digits under the German
    /// culture, whatever the UI culture is, then appends the localized rate-model label. For
    /// example, 150000 cents becomes 1500 and formats as "1.500 €". Any model other than per
    /// chapter or per word gets the per-project label.
    /// </summary>
    private string FormatRate(long cents, SpeakerRateModel model)
    {
        var euros = (decimal)cents / 100m;
        var formattedCurrency = euros.ToString("C0", new CultureInfo("de-DE"));
        var modelLabel = model switch
        {
            SpeakerRateModel.PerChapter => L["RateModel_PerChapter"].Value,
            SpeakerRateModel.PerWord => L["RateModel_PerWord"].Value,
            _ => L["RateModel_PerProject"].Value,
        };
        return $"{formattedCurrency} {modelLabel}";
    }
}
