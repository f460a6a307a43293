/*
 * Renders the publishers about page by hand-building the Blazor render tree instead of using Razor
 * markup. It first emits an OpenGraphTags component carrying meta text, this page's absolute URL,
 * the hero image and a JSON-LD document, then the page body: a PageHero with a back link to /about
 * and the hero art, and five headed sections. All visible text comes from localizer keys. Sections
 * are rendered by RenderSection, which wraps each one in its own render region so all of them can
 * share one set of inner sequence numbers.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;

namespace GarreLor.App.Shared.Pages.AboutPages
{
    [Route("/about/publishers")]
    public class Publishers : ComponentBase
    {
        /// <summary>
        /// Same value as the Route template; both the share URL and the JSON-LD are built from it,
        /// so changing the route without this leaves them pointing at the old path.
        /// </summary>
        private const string PagePath = "/about/publishers";
        private const string HeroImage = "_content/GarreLor.App.Shared/images/about/publishers.svg";
        /// <summary>
        /// Added as a valueless attribute on each element this class opens, so styles scoped to
        /// that attribute match those elements.
        /// </summary>
        private const string CssScope = "b-rbddtzae7n";
        /// <summary>
        /// Inserted as raw markup, so the scope attribute is written into the string by hand;
        /// AddAttribute never touches it.
        /// </summary>
        private const string ContactMarkup =
            "<p class=\"os-page__body-text\" b-rbddtzae7n><a class=\"os-page__link\" href=\"mailto:hello@company.example\" b-rbddtzae7n>hello@company.example</a></p>";

        [Inject]
        private IStringLocalizer<PublishersResource> L { get; set; } = default!;

        [Inject]
        private IShareUrlService ShareUrls { get; set; } = default!;

        [Inject]
        private NavigationManager Navigation { get; set; } = default!;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The meta component gets the relative hero path, while the page URL is made absolute
            // through ShareUrls.
            builder.OpenComponent<OpenGraphTags>(0);
            builder.AddComponentParameter(1, "Title", L["Publishers_MetaTitle"].Value);
            builder.AddComponentParameter(2, "Description", L["Publishers_MetaDescription"].Value);
            builder.AddComponentParameter(3, "PageUrl", ShareUrls.BuildAbsoluteUrl(PagePath));
            builder.AddComponentParameter(4, "ImageUrl", HeroImage);
            builder.AddComponentParameter(5, "ImageAlt", L["Publishers_HeroAlt"].Value);
            // The title and subtitle match the hero's, and "/about" is the same path the back link
            // targets.
            builder.AddComponentParameter(6, "JsonLdDocument", SchemaOrgBuilder.BuildAboutDocument(
                ShareUrls,
                PagePath,
                L["Publishers_Title"].Value,
                L["Publishers_Subtitle"].Value,
                HeroImage,
                "About",
                "/about"));
            builder.CloseComponent();

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "os-page");
            builder.AddAttribute(9, "data-testid", "publishers-page");
            builder.AddAttribute(10, CssScope);

            builder.OpenComponent<PageHero>(11);
            builder.AddComponentParameter(12, "Title", L["Publishers_Title"].Value);
            builder.AddComponentParameter(13, "Description", L["Publishers_Subtitle"].Value);
            // The fragment gets its own builder, so its sequence numbers start again at 0 without
            // clashing with the outer ones.
            builder.AddAttribute(14, "Breadcrumb", (RenderFragment)(crumb =>
            {
                crumb.OpenElement(0, "a");
                crumb.AddAttribute(1, "class", "page-hero__back");
                crumb.AddAttribute(2, "href", "/about");
                crumb.AddAttribute(3, "data-testid", "publishers-back");
                crumb.AddAttribute(4, CssScope);
                // The arrow goes in as markup, but the localized label goes through AddContent,
                // which HTML-encodes it.
                crumb.AddMarkupContent(5, "← ");
                crumb.AddContent(6, L["Publishers_BackToAbout"].Value);
                crumb.CloseElement();
            }));
            builder.AddAttribute(15, "Art", (RenderFragment)(art =>
            {
                art.OpenElement(0, "img");
                art.AddAttribute(1, "src", HeroImage);
                art.AddAttribute(2, "alt", L["Publishers_HeroAlt"].Value);
                art.AddAttribute(3, CssScope);
                art.CloseElement();
            }));
            builder.CloseComponent();

            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "os-page__content");
            builder.AddAttribute(18, CssScope);

            // Each call takes one outer sequence number (19 to 23) for its region. Each heading id
            // must stay unique on the page because aria-labelledby refers to it.
            RenderSection(builder, 19, "publishers-intro-heading-v2", "Publishers_Intro_Heading",
                new[] { "Publishers_Lead1", "Publishers_Lead2" });
            RenderSection(builder, 20, "publishers-platform-heading-v2", "Publishers_Platform_Heading",
                new[] { "Publishers_Platform_P1", "Publishers_Platform_P2" });
            RenderSection(builder, 21, "publishers-data-heading-v2", "Publishers_Data_Heading",
                new[] { "Publishers_Data_P1" });
            RenderSection(builder, 22, "publishers-rights-heading-v2", "Publishers_Rights_Heading",
                new[] { "Publishers_Rights_P1" });
            RenderSection(builder, 23, "publishers-cta-heading-v2", "Publishers_CTA_Heading",
                new[] { "Publishers_CTA_P1" }, ContactMarkup);

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Emits one section: an h2 with the given id, one paragraph per key in order, then
        /// optional raw markup. An empty key array yields a heading only.
        /// </summary>
        private void RenderSection(RenderTreeBuilder builder, int sequence, string headingId, string headingKey,
            string[] paragraphKeys, string? trailingMarkup = null)
        {
            // The region scopes sequence numbers 0 to 13 to this call, so the five sections can
            // reuse them.
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "section");
            builder.AddAttribute(1, "class", "os-page__section");
            builder.AddAttribute(2, "aria-labelledby", headingId);
            builder.AddAttribute(3, CssScope);

            builder.OpenElement(4, "h2");
            builder.AddAttribute(5, "id", headingId);
            builder.AddAttribute(6, "class", "os-page__section-heading");
            builder.AddAttribute(7, CssScope);
            builder.AddContent(8, L[headingKey].Value);
            builder.CloseElement();

            // Every paragraph reuses sequence numbers 9 to 12. With two keys, two p frames are
            // built with identical sequence numbers, matched by position when re-rendered.
            foreach (var key in paragraphKeys)
            {
                builder.OpenElement(9, "p");
                builder.AddAttribute(10, "class", "os-page__body-text");
                builder.AddAttribute(11, CssScope);
                builder.AddContent(12, L[key].Value);
                builder.CloseElement();
            }

            // Only the CTA section passes markup; the others skip sequence 13 entirely.
            if (trailingMarkup != null)
            {
                builder.AddMarkupContent(13, trailingMarkup);
            }

            builder.CloseElement();
            builder.CloseRegion();
        }
    }
}
