/*
 * Renders the company about page by building its Blazor render tree in code. BuildRenderTree first
 * emits an OpenGraphTags component with localized metadata and a structured-data document. It then
 * emits the page wrapper, which holds a PageHero, eight headed sections and a
 * CompanyVerificationPanel. The helpers for sections, paragraphs, images and list items each wrap
 * their output in a region, so their inner sequence numbers start at 0 wherever they are called.
 * All visible text goes through Text, which looks up the localizer by resource key, and every
 * emitted element carries the same scope attribute.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;

namespace GarreLor.App.Shared.Pages.AboutPages
{
    /// <summary>
    /// Static page for the company/about page.
    /// </summary>
    [Route(PagePath)]
    public class Company : ComponentBase
    {
        private const string PagePath = "/about/company";
        /// <summary>
        /// Added as a valueless attribute on every element this class emits, so the page's scoped
        /// CSS selectors match them; an element built without it falls outside those styles.
        /// </summary>
        private const string ScopeAttribute = "b-0icdfkv97u";
        /// <summary>
        /// Serves three roles: the share image in the metadata, the image in the structured-data
        /// document, and the picture rendered in the mission section.
        /// </summary>
        private const string MissionImageUrl = "_content/GarreLor.App.Shared/images/about/about-writing-desk.webp";
        private const string BuiltImageUrl = "_content/GarreLor.App.Shared/images/about/about-audio-narration.webp";

        [Inject]
        private IStringLocalizer<CompanyResource> L { get; set; } = default!;

        [Inject]
        private IShareUrlService ShareUrls { get; set; } = default!;

        [Inject]
        private NavigationManager Navigation { get; set; } = default!;

        /// <summary>
        /// Blazor's diff pairs frames between renders by these fixed sequence numbers. This method
        /// uses 0–17, then 20–27 for the section regions and 30–31 for the panel, so a new element
        /// needs an unused number at its position and not a reused one.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The metadata component is a sibling placed before the page wrapper, and it is closed
            // before the wrapper div opens.
            builder.OpenComponent<OpenGraphTags>(0);
            builder.AddComponentParameter(1, "Title", Text("Company_MetaTitle"));
            builder.AddComponentParameter(2, "Description", Text("Company_MetaDescription"));
            // The absolute share URL comes from the same constant used by the Route attribute, so
            // the shared link and the actual route stay the same.
            builder.AddComponentParameter(3, "PageUrl", ShareUrls.BuildAbsoluteUrl(PagePath));
            builder.AddComponentParameter(4, "ImageUrl", MissionImageUrl);
            builder.AddComponentParameter(5, "ImageAlt", Text("Company_Mission_ImageAlt"));
            // Uses the same title and subtitle keys as the PageHero below, so the structured data
            // and the visible heading show the same localized text.
            builder.AddComponentParameter(6, "JsonLdDocument", SchemaOrgBuilder.BuildAboutDocument(
                ShareUrls,
                PagePath,
                Text("Company_Title"),
                Text("Company_Subtitle"),
                MissionImageUrl,
                "About",
                "/about"));
            builder.CloseComponent();

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "os-page");
            builder.AddAttribute(9, "data-testid", "company-page");
            builder.AddAttribute(10, ScopeAttribute);

            builder.OpenComponent<PageHero>(11);
            builder.AddComponentParameter(12, "Title", Text("Company_Title"));
            builder.AddComponentParameter(13, "Description", Text("Company_Subtitle"));
            // Method group cast to RenderFragment; PageHero invokes it when it renders its
            // Breadcrumb slot, and numbering inside BuildBreadcrumb starts at 0 again.
            builder.AddComponentParameter(14, "Breadcrumb", (RenderFragment)BuildBreadcrumb);
            builder.CloseComponent();

            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "os-page__content");
            builder.AddAttribute(17, ScopeAttribute);

            // AddSection renders each lambda into its section through AddContent, so body
            // numbering restarts at 0; a null test id means the section gets no data-testid
            // attribute.
            AddSection(builder, 20, "mission-heading-v2", null, "Company_Mission_Title", body =>
            {
                AddParagraph(body, 0, "Company_Mission_Desc");
                AddParagraph(body, 1, "Company_Mission_P2");
                AddImage(body, 2, MissionImageUrl, "Company_Mission_ImageAlt");
            });

            AddSection(builder, 21, "team-heading-v2", "company-team-section", "Company_Team_Title", body =>
            {
                AddParagraph(body, 0, "Company_Team_Desc");
                // Built inline because this paragraph wraps an anchor, which AddParagraph can't
                // produce; the two CloseElement calls close the anchor first, then the paragraph.
                body.OpenElement(1, "p");
                body.AddAttribute(2, "class", "os-page__body-text");
                body.AddAttribute(3, ScopeAttribute);
                body.OpenElement(4, "a");
                body.AddAttribute(5, "href", "/about/team");
                body.AddAttribute(6, "data-testid", "company-team-link");
                body.AddAttribute(7, ScopeAttribute);
                body.AddContent(8, Text("Company_Team_Link"));
                body.CloseElement();
                body.CloseElement();
            });

            AddSection(builder, 22, "vision-heading-v2", null, "Company_Vision_Title", body =>
            {
                AddParagraph(body, 0, "Company_Vision_Desc");
                AddParagraph(body, 1, "Company_Vision_P2");
            });

            AddSection(builder, 23, "platform-heading-v2", null, "Company_Platform_Title", body =>
            {
                AddParagraph(body, 0, "Company_Platform_Desc");
                AddParagraph(body, 1, "Company_Platform_P2");
                AddParagraph(body, 2, "Company_Platform_P3");
            });

            AddSection(builder, 24, "built-heading-v2", "company-built-section", "Company_Built_Title", body =>
            {
                AddParagraph(body, 0, "Company_Built_P1");
                AddParagraph(body, 1, "Company_Built_P2");
                AddImage(body, 2, BuiltImageUrl, "Company_Built_ImageAlt");
            });

            AddSection(builder, 25, "community-heading-v2", null, "Company_Community_Title", body =>
            {
                AddParagraph(body, 0, "Company_Community_Desc");
                AddParagraph(body, 1, "Company_Community_P2");
            });

            AddSection(builder, 26, "responsibility-heading-v2", "company-responsibility-section", "Company_Responsibility_Title", body =>
            {
                AddParagraph(body, 0, "Company_Responsibility_P1");
                AddParagraph(body, 1, "Company_Responsibility_P2");
            });

            AddSection(builder, 27, "values-heading-v2", null, "Company_Values_Title", body =>
            {
                AddParagraph(body, 0, "Company_Values_Intro");
                // The ul element stays open while AddListItem adds the four items at sequences
                // 4–7, and the CloseElement after them closes it.
                body.OpenElement(1, "ul");
                body.AddAttribute(2, "class", "os-page__list");
                body.AddAttribute(3, ScopeAttribute);
                AddListItem(body, 4, "Company_Values_Writers");
                AddListItem(body, 5, "Company_Values_Readers");
                AddListItem(body, 6, "Company_Values_Community");
                AddListItem(body, 7, "Company_Values_Stories");
                body.CloseElement();
            });

            builder.OpenComponent<CompanyVerificationPanel>(30);
            builder.AddComponentParameter(31, "IdPrefix", "company");
            builder.CloseComponent();

            // The first call closes the content div opened as sequence 15, the second the page div
            // opened as sequence 7; dropping either leaves the builder unbalanced.
            builder.CloseElement();
            builder.CloseElement();
        }

        private void BuildBreadcrumb(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "a");
            builder.AddAttribute(1, "class", "page-hero__back");
            builder.AddAttribute(2, "href", "/about");
            builder.AddAttribute(3, "data-testid", "company-back");
            builder.AddAttribute(4, ScopeAttribute);
            // The arrow goes in as raw markup, while the localized label after it goes in through
            // AddContent, which encodes it as text.
            builder.AddMarkupContent(5, "← ");
            builder.AddContent(6, Text("Company_BackToAbout"));
            builder.CloseElement();
        }

        /// <summary>
        /// Emits a section whose h2 gets the headingId, with the caller's body after the heading.
        /// The caller's sequence numbers a region, so numbers 0–10 here never clash with the
        /// caller's own numbers.
        /// </summary>
        private void AddSection(RenderTreeBuilder builder, int sequence, string headingId, string? testId, string titleKey, RenderFragment body)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "section");
            builder.AddAttribute(1, "class", "os-page__section");
            builder.AddAttribute(2, "aria-labelledby", headingId);
            // When the section has no test id, frame 3 is simply absent; the diff still pairs the
            // remaining frames by their fixed numbers.
            if (testId != null)
            {
                builder.AddAttribute(3, "data-testid", testId);
            }
            builder.AddAttribute(4, ScopeAttribute);

            builder.OpenElement(5, "h2");
            // The same headingId goes into aria-labelledby above, so the heading text names the
            // section; each section needs an id that no other element on the page uses.
            builder.AddAttribute(6, "id", headingId);
            builder.AddAttribute(7, "class", "os-page__section-heading");
            builder.AddAttribute(8, ScopeAttribute);
            builder.AddContent(9, Text(titleKey));
            builder.CloseElement();

            builder.AddContent(10, body);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Renders one localized paragraph in the shared body-text class, inside its own region.
        /// </summary>
        private void AddParagraph(RenderTreeBuilder builder, int sequence, string key)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "p");
            builder.AddAttribute(1, "class", "os-page__body-text");
            builder.AddAttribute(2, ScopeAttribute);
            builder.AddContent(3, Text(key));
            builder.CloseElement();
            builder.CloseRegion();
        }

        private void AddImage(RenderTreeBuilder builder, int sequence, string source, string altKey)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "img");
            builder.AddAttribute(1, "class", "os-page__image");
            builder.AddAttribute(2, "src", source);
            builder.AddAttribute(3, "alt", Text(altKey));
            // 800×450 is a 16:9 ratio, which lets the browser reserve space before the image
            // loads; loading="lazy" holds off the fetch until the image nears the viewport.
            builder.AddAttribute(4, "width", "800");
            builder.AddAttribute(5, "height", "450");
            builder.AddAttribute(6, "loading", "lazy");
            builder.AddAttribute(7, ScopeAttribute);
            builder.CloseElement();
            builder.CloseRegion();
        }

        private void AddListItem(RenderTreeBuilder builder, int sequence, string key)
        {
            // List items get only the scope attribute and no class, so any styling reaches them
            // through the list's class.
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "li");
            builder.AddAttribute(1, ScopeAttribute);
            builder.AddContent(2, Text(key));
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Returns the plain string from the localizer's result; whatever the localizer gives for
        /// an unknown key is rendered as-is.
        /// </summary>
        private string Text(string key)
        {
            return L[key].Value;
        }
    }
}
