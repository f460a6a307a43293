/*
 * Builds the /about landing page by writing the Blazor render tree by hand. The page holds Open
 * Graph and JSON-LD metadata, an intro section, a hero, a navigation grid of link cards, and
 * several text sections whose strings all come from the localizer through T. OpenSection,
 * AddHeading, AddParagraph and AddCard emit the repeated markup. OpenSection leaves its section
 * open for the caller to close. The other three wrap their output in a region so that their inner
 * sequence numbers restart at 0. Which cards and paragraphs appear depends on the form factor and
 * the marketplace payment policy.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;

namespace GarreLor.App.Shared.Pages.AboutPages;

[Route("/about")]
public class Index : ComponentBase
{
    /// <summary>
    /// Bare attribute name with no value: AddAttribute(seq, ScopeId) adds it as a boolean
    /// attribute. Every element built here carries it, and so does every raw SVG string, so that
    /// styles scoped to this attribute match. Keep the value identical everywhere it is used.
    /// </summary>
    private const string ScopeId = "b-d82tstjpkf";
    private const string AboutPath = "/about";
    private const string CatalogueImage = "_content/GarreLor.App.Shared/images/about/about-catalogue.webp";
    /// <summary>
    /// Inserted as markup between sibling elements so the rendered HTML keeps a whitespace text
    /// node between them.
    /// </summary>
    private const string Gap = "\n";

    /// <summary>
    /// A const interpolated string is legal here because every part, ScopeId included, is itself a
    /// constant.
    /// </summary>
    private const string ChevronMarkup =
        $"<svg class=\"about-index-v2__card-chevron\" xmlns=\"http://www.w3.org/2000/svg\" width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\" {ScopeId}><path d=\"M9 18l6-6-6-6\" {ScopeId}></path></svg>";

    /// <summary>
    /// Each icon constant holds only the inner SVG shapes. AddCard wraps them in an svg with a
    /// 24x24 viewBox and inserts them as raw markup, so they must stay well-formed.
    /// </summary>
    private const string MembersIcon =
        $"<path d=\"M2 3h6a4 4 0 0 1 4 4v14a3 3 0 0 0-3-3H2z\" {ScopeId}></path>" +
        $"<path d=\"M22 3h-6a4 4 0 0 0-4 4v14a3 3 0 0 1 3-3h7z\" {ScopeId}></path>";

    private const string WritersIcon =
        $"<path d=\"M12 19l7-7 3 3-7 7-3-3z\" {ScopeId}></path>" +
        $"<path d=\"M18 13l-1.5-7.5L2 2l3.5 14.5L13 18l5-5z\" {ScopeId}></path>" +
        $"<path d=\"M2 2l7.586 7.586\" {ScopeId}></path>" +
        $"<circle cx=\"11\" cy=\"11\" r=\"2\" {ScopeId}></circle>";

    private const string SpeakersIcon =
        $"<rect x=\"9\" y=\"2\" width=\"6\" height=\"12\" rx=\"3\" {ScopeId}></rect>" +
        $"<path d=\"M5 10a7 7 0 0 0 14 0\" {ScopeId}></path>" +
        $"<line x1=\"12\" y1=\"17\" x2=\"12\" y2=\"21\" {ScopeId}></line>" +
        $"<line x1=\"8\" y1=\"21\" x2=\"16\" y2=\"21\" {ScopeId}></line>";

    private const string PublishersIcon =
        $"<rect x=\"2\" y=\"7\" width=\"20\" height=\"14\" rx=\"2\" ry=\"2\" {ScopeId}></rect>" +
        $"<path d=\"M16 21V5a2 2 0 0 0-2-2h-4a2 2 0 0 0-2 2v16\" {ScopeId}></path>";

    private const string CompanyIcon =
        $"<path d=\"M3 9l9-7 9 7v11a2 2 0 0 1-2 2H5a2 2 0 0 1-2-2z\" {ScopeId}></path>" +
        $"<polyline points=\"9 22 9 12 15 12 15 22\" {ScopeId}></polyline>";

    private const string EditorialStandardsIcon =
        $"<path d=\"M2 5.5A2.5 2.5 0 0 1 4.5 3H11v18H4.5A2.5 2.5 0 0 1 2 18.5z\" {ScopeId}></path>" +
        $"<path d=\"M22 5.5A2.5 2.5 0 0 0 19.5 3H13v18h6.5a2.5 2.5 0 0 0 2.5-2.5z\" {ScopeId}></path>";

    private const string AppsIcon =
        $"<rect x=\"5\" y=\"2\" width=\"14\" height=\"20\" rx=\"2\" ry=\"2\" {ScopeId}></rect>" +
        $"<line x1=\"12\" y1=\"18\" x2=\"12\" y2=\"18\" {ScopeId}></line>";

    private const string BlogIcon =
        $"<path d=\"M14 2H6a2 2 0 0 0-2 2v16a2 2 0 0 0 2 2h12a2 2 0 0 0 2-2V8z\" {ScopeId}></path>" +
        $"<polyline points=\"14 2 14 8 20 8\" {ScopeId}></polyline>" +
        $"<line x1=\"8\" y1=\"13\" x2=\"16\" y2=\"13\" {ScopeId}></line>" +
        $"<line x1=\"8\" y1=\"17\" x2=\"16\" y2=\"17\" {ScopeId}></line>" +
        $"<line x1=\"8\" y1=\"9\" x2=\"10\" y2=\"9\" {ScopeId}></line>";

    private const string TeamIcon =
        $"<path d=\"M17 21v-2a4 4 0 0 0-4-4H5a4 4 0 0 0-4 4v2\" {ScopeId}></path>" +
        $"<circle cx=\"9\" cy=\"7\" r=\"4\" {ScopeId}></circle>" +
        $"<path d=\"M23 21v-2a4 4 0 0 0-3-3.87\" {ScopeId}></path>" +
        $"<path d=\"M16 3.13a4 4 0 0 1 0 7.75\" {ScopeId}></path>";

    private const string PartnersIcon =
        $"<path d=\"M11 17l2 2a1 1 0 1 0 3-3\" {ScopeId}></path>" +
        $"<path d=\"M14 14l2.5 2.5a1 1 0 1 0 3-3l-3.88-3.88a3 3 0 0 0-4.24 0l-.88.88a1 1 0 1 1-3-3l2.81-2.81a5.79 5.79 0 0 1 7.06-.87l.47.28a2 2 0 0 0 1.42.25L21 4\" {ScopeId}></path>" +
        $"<path d=\"M21 3l-3.43 3.43\" {ScopeId}></path>" +
        $"<path d=\"M3 21l9-9\" {ScopeId}></path>" +
        $"<path d=\"M3 8l1-1.5a4 4 0 0 1 6-1L11 7\" {ScopeId}></path>";

    private const string FollowIcon =
        $"<circle cx=\"18\" cy=\"5\" r=\"3\" {ScopeId}></circle>" +
        $"<circle cx=\"6\" cy=\"12\" r=\"3\" {ScopeId}></circle>" +
        $"<circle cx=\"18\" cy=\"19\" r=\"3\" {ScopeId}></circle>" +
        $"<line x1=\"8.59\" y1=\"13.51\" x2=\"15.42\" y2=\"17.49\" {ScopeId}></line>" +
        $"<line x1=\"15.41\" y1=\"6.51\" x2=\"8.59\" y2=\"10.49\" {ScopeId}></line>";

    private const string VersionIcon =
        $"<circle cx=\"12\" cy=\"12\" r=\"10\" {ScopeId}></circle>" +
        $"<polyline points=\"12 6 12 12 16 14\" {ScopeId}></polyline>";

    /// <summary>
    /// The null! initialisers only silence nullable warnings until the framework injects these
    /// properties before rendering.
    /// </summary>
    [Inject] private IMarketplacePaymentPolicy Marketplace { get; set; } = null!;
    [Inject] private IStringLocalizer<AboutResource> L { get; set; } = null!;
    [Inject] private IShareUrlService ShareUrls { get; set; } = null!;
    [Inject] private IFormFactor FormFactor { get; set; } = null!;
    [Inject] private NavigationManager Navigation { get; set; } = null!;

    /// <summary>
    /// Exact, case-sensitive comparison against "Web". It is re-evaluated on each use, three times
    /// per render.
    /// </summary>
    private bool IsWeb => FormFactor.GetFormFactor() == "Web";

    private string T(string key) => L[key];

    /// <summary>
    /// Sequence numbers are literal constants in source order, so the diff can match each position
    /// across renders. OpenSection consumes five numbers from the one it is given (12 takes 12–16,
    /// so the heading uses 17). Conditional cards keep their own reserved numbers (35, 41, 42), so
    /// omitting them shifts nothing else.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<OpenGraphTags>(0);
        builder.AddComponentParameter(1, "Title", T("About_MetaTitle"));
        builder.AddComponentParameter(2, "Description", T("About_MetaDescription"));
        // PageUrl is made absolute through ShareUrls, while ImageUrl is passed as the relative
        // content path.
        builder.AddComponentParameter(3, "PageUrl", ShareUrls.BuildAbsoluteUrl(AboutPath));
        builder.AddComponentParameter(4, "ImageUrl", CatalogueImage);
        builder.AddComponentParameter(5, "ImageAlt", T("About_Catalogue_ImageAlt"));
        // The JSON-LD document reuses the same localized title and subtitle as the hero.
        builder.AddComponentParameter(6, "JsonLdDocument",
            SchemaOrgBuilder.BuildAboutDocument(ShareUrls, AboutPath, T("About_Title"), T("About_Subtitle"), CatalogueImage, "About", AboutPath));
        builder.CloseComponent();
        builder.AddMarkupContent(7, Gap);

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "about-index-v2");
        builder.AddAttribute(10, "data-testid", "about-index-page");
        builder.AddAttribute(11, ScopeId);

        // Only the intro section receives a data-testid. OpenSection leaves the section open, and
        // it is closed by the CloseElement after the last paragraph.
        OpenSection(builder, 12, "about-intro-heading", "about-intro");
        AddHeading(builder, 17, "about-intro-heading", "About_Intro_Heading");
        AddParagraph(builder, 18, "About_Intro_P1");
        AddParagraph(builder, 19, "About_Intro_P2");
        AddParagraph(builder, 20, "About_Intro_Guide");
        builder.CloseElement();
        builder.AddMarkupContent(21, Gap);

        // The hero is rendered after the intro section, not before it.
        builder.OpenComponent<PageHero>(22);
        builder.AddComponentParameter(23, "Eyebrow", T("About_Eyebrow"));
        builder.AddComponentParameter(24, "Title", T("About_Title"));
        builder.AddComponentParameter(25, "Description", T("About_Subtitle"));
        builder.CloseComponent();
        builder.AddMarkupContent(26, Gap);

        builder.OpenElement(27, "nav");
        builder.AddAttribute(28, "class", "about-index-v2__grid");
        builder.AddAttribute(29, "aria-label", "About pages");
        builder.AddAttribute(30, "data-testid", "about-index-grid");
        builder.AddAttribute(31, ScopeId);

        // Each card is a single region at one outer sequence number, so its inner numbers 0–20
        // never collide with this method's numbers.
        AddCard(builder, 32, "/about/members", "About_MembersTitle", "About_MembersDesc", MembersIcon);
        builder.AddMarkupContent(33, Gap);
        AddCard(builder, 34, "/about/writers", "About_WritersTitle", "About_WritersDesc", WritersIcon);
        // The speakers, apps and blog cards render only when the form factor is "Web". No Gap
        // follows them.
        if (IsWeb)
        {
            AddCard(builder, 35, "/about/for-speakers", "About_ForSpeakersTitle", "About_ForSpeakersDesc", SpeakersIcon);
        }
        AddCard(builder, 36, "/about/publishers", "About_PublishersTitle", "About_PublishersDesc", PublishersIcon);
        builder.AddMarkupContent(37, Gap);
        AddCard(builder, 38, "/about/company", "About_CompanyTitle", "About_CompanyDesc", CompanyIcon);
        builder.AddMarkupContent(39, Gap);
        AddCard(builder, 40, "/about/editorial-standards", "About_EditorialStandardsTitle", "About_EditorialStandardsDesc", EditorialStandardsIcon);
        if (IsWeb)
        {
            AddCard(builder, 41, "/about/apps", "About_AppsTitle", "About_AppsDesc", AppsIcon);
        }
        if (IsWeb)
        {
            AddCard(builder, 42, "/blog", "About_BlogTitle", "About_BlogDesc", BlogIcon);
        }
        AddCard(builder, 43, "/about/team", "About_TeamTitle", "About_TeamDesc", TeamIcon);
        builder.AddMarkupContent(44, Gap);
        AddCard(builder, 45, "/about/partners", "About_PartnersTitle", "About_PartnersDesc", PartnersIcon);
        builder.AddMarkupContent(46, Gap);
        AddCard(builder, 47, "/about/social", "About_FollowTitle", "About_FollowDesc", FollowIcon);
        builder.AddMarkupContent(48, Gap);
        // Passing a distinct test id overrides the default "about-index-card", so the version card
        // can be found on its own.
        AddCard(builder, 49, "/about/version", "About_VersionTitle", "About_VersionDesc", VersionIcon, "about-version-card");
        // Closes the nav grid opened at sequence 27.
        builder.CloseElement();
        builder.AddMarkupContent(50, Gap);

        // The image sits inside this section, so the section is closed only after the img element.
        OpenSection(builder, 51, "about-catalogue-heading");
        AddHeading(builder, 56, "about-catalogue-heading", "About_Catalogue_Heading");
        AddParagraph(builder, 57, "About_Catalogue_P1");
        AddParagraph(builder, 58, "About_Catalogue_P2");
        builder.AddMarkupContent(59, Gap);
        builder.OpenElement(60, "img");
        builder.AddAttribute(61, "class", "os-page__image");
        builder.AddAttribute(62, "src", CatalogueImage);
        builder.AddAttribute(63, "alt", T("About_Catalogue_ImageAlt"));
        // Fixed width and height let the browser reserve an 800x450 box before the lazily loaded
        // image arrives.
        builder.AddAttribute(64, "width", "800");
        builder.AddAttribute(65, "height", "450");
        builder.AddAttribute(66, "loading", "lazy");
        builder.AddAttribute(67, ScopeId);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(68, Gap);

        OpenSection(builder, 69, "about-read-heading");
        AddHeading(builder, 74, "about-read-heading", "About_Read_Heading");
        AddParagraph(builder, 75, "About_Read_P1");
        AddParagraph(builder, 76, "About_Read_P2");
        AddParagraph(builder, 77, "About_Read_P3");
        builder.CloseElement();
        builder.AddMarkupContent(78, Gap);

        OpenSection(builder, 79, "about-write-heading");
        AddHeading(builder, 84, "about-write-heading", "About_Write_Heading");
        AddParagraph(builder, 85, "About_Write_P1");
        AddParagraph(builder, 86, "About_Write_P2");
        // The third paragraph, with its test id, is added only when the payment policy allows
        // marketplace payment.
        if (Marketplace.AllowMarketplacePayment)
        {
            AddParagraph(builder, 87, "About_Write_P3", "about-marketplace-paragraph");
        }
        builder.CloseElement();
        builder.AddMarkupContent(88, Gap);

        OpenSection(builder, 89, "about-trust-heading");
        AddHeading(builder, 94, "about-trust-heading", "About_Trust_Heading");
        AddParagraph(builder, 95, "About_Trust_P1");
        AddParagraph(builder, 96, "About_Trust_P2");
        // An inline region, so the link paragraph's numbers 0–8 are local and the outer sequence
        // resumes at 98.
        builder.OpenRegion(97);
        builder.AddMarkupContent(0, Gap);
        builder.OpenElement(1, "p");
        builder.AddAttribute(2, "class", "os-page__body-text");
        builder.AddAttribute(3, ScopeId);
        builder.OpenElement(4, "a");
        builder.AddAttribute(5, "href", "/about/editorial-standards");
        builder.AddAttribute(6, "data-testid", "about-trust-editorial-standards-link");
        builder.AddAttribute(7, ScopeId);
        builder.AddContent(8, T("About_Trust_EditorialStandardsLink"));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
        // Closes the trust section.
        builder.CloseElement();
        builder.AddMarkupContent(98, Gap);

        OpenSection(builder, 99, "about-next-heading");
        AddHeading(builder, 104, "about-next-heading", "About_Next_Heading");
        AddParagraph(builder, 105, "About_Next_P1");
        builder.CloseElement();

        // Closes the outer about-index-v2 div opened at sequence 8.
        builder.CloseElement();
    }

    /// <summary>
    /// Uses the numbers sequence through sequence+4. Offset 3 is skipped when testId is null, but
    /// ScopeId always takes offset 4, so its number stays stable either way. The section is left
    /// open: the caller must emit exactly one CloseElement for it after the section's content. The
    /// method can be static because it reads only constants.
    /// </summary>
    private static void OpenSection(RenderTreeBuilder builder, int sequence, string labelledBy, string? testId = null)
    {
        builder.OpenElement(sequence, "section");
        builder.AddAttribute(sequence + 1, "class", "os-page__section");
        builder.AddAttribute(sequence + 2, "aria-labelledby", labelledBy);
        if (testId is not null)
        {
            builder.AddAttribute(sequence + 3, "data-testid", testId);
        }
        builder.AddAttribute(sequence + 4, ScopeId);
    }

    /// <summary>
    /// The id must equal the labelledBy value given to OpenSection so that the section's
    /// aria-labelledby resolves to this heading. The region lets the caller spend only one outer
    /// sequence number.
    /// </summary>
    private void AddHeading(RenderTreeBuilder builder, int sequence, string id, string key)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "h2");
        builder.AddAttribute(1, "id", id);
        builder.AddAttribute(2, "class", "os-page__section-heading");
        builder.AddAttribute(3, ScopeId);
        builder.AddContent(4, T(key));
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// The leading Gap sits inside the region, so each paragraph is preceded by a whitespace node.
    /// Offset 3 is used only when a test id is given. The localized text goes through AddContent,
    /// so it is rendered as encoded text, not markup.
    /// </summary>
    private void AddParagraph(RenderTreeBuilder builder, int sequence, string key, string? testId = null)
    {
        builder.OpenRegion(sequence);
        builder.AddMarkupContent(0, Gap);
        builder.OpenElement(1, "p");
        builder.AddAttribute(2, "class", "os-page__body-text");
        if (testId is not null)
        {
            builder.AddAttribute(3, "data-testid", testId);
        }
        builder.AddAttribute(4, ScopeId);
        builder.AddContent(5, T(key));
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// The whole card is one anchor. Its aria-label joins title and description with an em dash;
    /// for example, "Team" and "Meet us" give "Team — Meet us". iconContent is inserted as raw
    /// markup without encoding, and callers here pass only the icon constants.
    /// </summary>
    private void AddCard(RenderTreeBuilder builder, int sequence, string href, string titleKey, string descriptionKey, string iconContent, string testId = "about-index-card")
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "a");
        builder.AddAttribute(1, "class", "about-index-v2__card");
        builder.AddAttribute(2, "data-testid", testId);
        builder.AddAttribute(3, "href", href);
        builder.AddAttribute(4, "aria-label", T(titleKey) + " — " + T(descriptionKey));
        builder.AddAttribute(5, ScopeId);
        // The icon wrapper is aria-hidden, so assistive technology reads the anchor's aria-label
        // instead.
        builder.AddMarkupContent(6,
            $"<div class=\"about-index-v2__card-icon\" aria-hidden=\"true\" {ScopeId}><svg xmlns=\"http://www.w3.org/2000/svg\" width=\"28\" height=\"28\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.75\" stroke-linecap=\"round\" stroke-linejoin=\"round\" {ScopeId}>{iconContent}</svg></div>{Gap}");
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "about-index-v2__card-body");
        builder.AddAttribute(9, ScopeId);
        builder.OpenElement(10, "span");
        builder.AddAttribute(11, "class", "about-index-v2__card-title");
        builder.AddAttribute(12, ScopeId);
        builder.AddContent(13, T(titleKey));
        builder.CloseElement();
        builder.AddMarkupContent(14, Gap);
        builder.OpenElement(15, "span");
        builder.AddAttribute(16, "class", "about-index-v2__card-description");
        builder.AddAttribute(17, ScopeId);
        builder.AddContent(18, T(descriptionKey));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(19, Gap);
        // The chevron follows the card body and its trailing Gap, as the last child inside the
        // anchor.
        builder.AddMarkupContent(20, ChevronMarkup);
        builder.CloseElement();
        builder.CloseRegion();
    }
}
