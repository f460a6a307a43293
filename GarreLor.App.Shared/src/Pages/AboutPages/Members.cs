/*
 * Builds a localized "members" about page as a Blazor component whose render tree is written by
 * hand rather than from Razor markup. It first emits Open Graph and JSON-LD metadata through
 * OpenGraphTags, using the shared title, subtitle and hero image. It then renders a PageHero with
 * a breadcrumb link back to /about and the hero art. Last, it walks the Sections table in order
 * and renders each entry through RenderSection. All visible text comes from the injected localizer
 * by resource key, and ShareUrls turns the relative page path into the absolute URL the metadata
 * needs.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;

namespace GarreLor.App.Shared.Pages.AboutPages
{
    [Route("/about/members")]
    public class Members : ComponentBase
    {
        private const string PagePath = "/about/members";
        private const string HeroImage = "_content/GarreLor.App.Shared/images/about/members.svg";

        /// <summary>
        /// Each tuple holds the heading element id, the heading resource key and the paragraph
        /// keys, which render in the listed order. The id serves as both the h2 id and the
        /// section's aria-labelledby, so it must be unique on the page. The last entry has a single
        /// paragraph key, so sections may differ in length.
        /// </summary>
        private static readonly (string Id, string HeadingKey, string[] ParagraphKeys)[] Sections =
        {
            ("members-intro-heading-v2", "Members_Intro_Heading", new[] { "Members_Lead1", "Members_Lead2" }),
            ("members-read-heading-v2", "Members_Read_Heading", new[] { "Members_Read_P1", "Members_Read_P2" }),
            ("members-serial-heading-v2", "Members_Serial_Heading", new[] { "Members_Serial_P1", "Members_Serial_P2" }),
            ("members-personal-heading-v2", "Members_Personal_Heading", new[] { "Members_Personal_P1", "Members_Personal_P2" }),
            ("members-safe-heading-v2", "Members_Safe_Heading", new[] { "Members_Safe_P1", "Members_Safe_P2" }),
            ("members-anywhere-heading-v2", "Members_Anywhere_Heading", new[] { "Members_Anywhere_P1", "Members_Anywhere_P2" }),
            ("members-free-heading-v2", "Members_Free_Heading", new[] { "Members_Free_P1", "Members_Free_P2" }),
            ("members-values-heading-v2", "Members_Values_Heading", new[] { "Members_Values_P1", "Members_Values_P2" }),
            ("members-ai-heading-v2", "Members_Ai_Heading", new[] { "Members_Ai_P1" }),
        };

        [Inject]
        private IStringLocalizer<MembersResource> L { get; set; }

        [Inject]
        private IShareUrlService ShareUrls { get; set; }

        [Inject]
        private NavigationManager Navigation { get; set; }

        /// <summary>
        /// Sequence numbers 0–17 are fixed literals tied to each call's position, because Blazor
        /// diffs render trees by them. Edits should keep each number constant for its call rather
        /// than computing it at runtime.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<OpenGraphTags>(0);
            builder.AddComponentParameter(1, "Title", (string)L["Members_MetaTitle"]);
            builder.AddComponentParameter(2, "Description", (string)L["Members_MetaDescription"]);
            // The metadata needs an absolute URL, so PagePath is resolved through ShareUrls. The
            // JSON-LD document below reuses the same path plus "/about" as its parent page.
            builder.AddComponentParameter(3, "PageUrl", ShareUrls.BuildAbsoluteUrl(PagePath));
            builder.AddComponentParameter(4, "ImageUrl", HeroImage);
            builder.AddComponentParameter(5, "ImageAlt", (string)L["Members_HeroAlt"]);
            builder.AddComponentParameter(6, "JsonLdDocument",
                SchemaOrgBuilder.BuildAboutDocument(ShareUrls, PagePath, (string)L["Members_Title"], (string)L["Members_Subtitle"], HeroImage, "About", "/about"));
            builder.CloseComponent();

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "os-page");
            builder.AddAttribute(9, "data-testid", "members-page");

            builder.OpenComponent<PageHero>(10);
            builder.AddComponentParameter(11, "Title", (string)L["Members_Title"]);
            builder.AddComponentParameter(12, "Description", (string)L["Members_Subtitle"]);
            // Breadcrumb and Art are RenderFragment parameters, and each lambda writes to its own
            // builder. That is why their sequence numbers restart at 0 without clashing with the
            // outer ones.
            builder.AddAttribute(13, "Breadcrumb", (RenderFragment)(inner =>
            {
                inner.OpenElement(0, "a");
                inner.AddAttribute(1, "class", "page-hero__back");
                inner.AddAttribute(2, "href", "/about");
                inner.AddAttribute(3, "data-testid", "members-back");
                // The arrow is added as raw markup, while the localized label goes through
                // AddContent and is therefore text-encoded.
                inner.AddMarkupContent(4, "← ");
                inner.AddContent(5, (string)L["Members_BackToAbout"]);
                inner.CloseElement();
            }));
            builder.AddAttribute(14, "Art", (RenderFragment)(inner =>
            {
                inner.OpenElement(0, "img");
                inner.AddAttribute(1, "src", HeroImage);
                inner.AddAttribute(2, "alt", (string)L["Members_HeroAlt"]);
                inner.CloseElement();
            }));
            builder.CloseComponent();

            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "os-page__content");
            foreach (var section in Sections)
            {
                // A region gives each section its own sequence-number scope. This lets
                // RenderSection reuse 0–9 on every pass without colliding with the outer numbers
                // 0–17.
                builder.OpenRegion(17);
                RenderSection(builder, section.Id, section.HeadingKey, section.ParagraphKeys);
                builder.CloseRegion();
            }
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Writes a section element labelled by its own h2 and then one p per key. For example,
        /// ("members-ai-heading-v2", …, one key) yields a heading and a single paragraph. An empty
        /// key array would leave only the heading.
        /// </summary>
        private void RenderSection(RenderTreeBuilder builder, string headingId, string headingKey, string[] paragraphKeys)
        {
            builder.OpenElement(0, "section");
            builder.AddAttribute(1, "class", "os-page__section");
            builder.AddAttribute(2, "aria-labelledby", headingId);

            builder.OpenElement(3, "h2");
            builder.AddAttribute(4, "id", headingId);
            builder.AddAttribute(5, "class", "os-page__section-heading");
            builder.AddContent(6, (string)L[headingKey]);
            builder.CloseElement();

            // Every paragraph reuses sequence numbers 7–9, as is normal for a loop body, and the
            // paragraphs appear in array order.
            foreach (var paragraphKey in paragraphKeys)
            {
                builder.OpenElement(7, "p");
                builder.AddAttribute(8, "class", "os-page__body-text");
                builder.AddContent(9, (string)L[paragraphKey]);
                builder.CloseElement();
            }

            builder.CloseElement();
        }
    }
}
