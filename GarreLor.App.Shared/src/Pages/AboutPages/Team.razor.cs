/*
 * Renders the team about page from the static TeamRoster list, localizing each member's name and
 * role through their resource keys. A JSON-LD document describing the team is built from that same
 * roster and handed, together with meta text and the page's absolute URL, to OpenGraphTags. The
 * body holds a PageHero with a back link to /about, an intro paragraph, a list with one card per
 * member, and a CompanyVerificationPanel. Each card combines a profile link containing a photo,
 * the name, role and a call to action, followed by the member's links.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using SchemaOrgBuilder = GarreLor.App.Shared.Services.SchemaOrgBuilder;
using TeamRoster = GarreLor.App.Shared.Services.TeamRoster;

namespace GarreLor.App.Shared.Pages.AboutPages
{
    [Route("/about/team")]
    public class Team : ComponentBase
    {
        /// <summary>
        /// Valueless attribute added to each element opened here, so styles scoped to it apply;
        /// child components do not receive it.
        /// </summary>
        private const string CssScope = "b-8956vhgb4t";

        [Inject]
        private IStringLocalizer<TeamResource> L { get; set; } = default!;

        [Inject]
        private IShareUrlService ShareUrls { get; set; } = default!;

        [Inject]
        private NavigationManager Navigation { get; set; } = default!;

        /// <summary>
        /// Rebuilt on every read. The roster is projected, in roster order, into nodes holding the
        /// localized name and role plus the detail path and external URLs unchanged, so the
        /// structured data follows the visible list.
        /// </summary>
        private string TeamJsonLd => SchemaOrgBuilder.BuildTeamDocument(
            ShareUrls,
            L["Team_Title"].Value,
            L["Team_Subtitle"].Value,
            TeamRoster.Members
                .Select(m => new SchemaOrgBuilder.TeamMemberNode(
                    L[m.NameKey].Value,
                    L[m.RoleKey].Value,
                    m.DetailPath,
                    m.ExternalUrls))
                .ToList());

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<OpenGraphTags>(0);
            builder.AddComponentParameter(1, "Title", L["Team_MetaTitle"].Value);
            builder.AddComponentParameter(2, "Description", L["Team_MetaDescription"].Value);
            builder.AddComponentParameter(3, "PageUrl", ShareUrls.BuildAbsoluteUrl("/about/team"));
            // Reading TeamJsonLd here rebuilds the document on each render, which keeps it in step
            // with the current culture's strings.
            builder.AddComponentParameter(4, "JsonLdDocument", TeamJsonLd);
            builder.CloseComponent();

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "team-page-v2");
            builder.AddAttribute(7, "data-testid", "team-page");
            builder.AddAttribute(8, CssScope);

            builder.OpenComponent<PageHero>(9);
            builder.AddComponentParameter(10, "Title", L["Team_Title"].Value);
            builder.AddComponentParameter(11, "Description", L["Team_Subtitle"].Value);
            // Its own builder, so sequence numbers restart at 0 inside the fragment.
            builder.AddAttribute(12, "Breadcrumb", (RenderFragment)(crumb =>
            {
                crumb.OpenElement(0, "a");
                crumb.AddAttribute(1, "class", "page-hero__back");
                crumb.AddAttribute(2, "href", "/about");
                crumb.AddAttribute(3, "data-testid", "team-back");
                crumb.AddAttribute(4, CssScope);
                crumb.AddMarkupContent(5, "← ");
                crumb.AddContent(6, L["Team_BackToAbout"].Value);
                crumb.CloseElement();
            }));
            builder.CloseComponent();

            builder.OpenElement(13, "p");
            builder.AddAttribute(14, "class", "os-page__body-text");
            builder.AddAttribute(15, CssScope);
            builder.AddContent(16, L["Team_Intro"].Value);
            builder.CloseElement();

            builder.OpenElement(17, "ul");
            builder.AddAttribute(18, "class", "team-page-v2__grid");
            // Accessible name of the list, taken from localization like the visible text.
            builder.AddAttribute(19, "aria-label", L["Team_MembersListLabel"].Value);
            builder.AddAttribute(20, CssScope);

            // Every iteration reuses sequence numbers 21 to 60, and no key is set, so on re-render
            // cards are matched by list position; reordering the roster updates cards in place.
            foreach (TeamRoster.TeamMember member in TeamRoster.Members)
            {
                // Looked up once and reused for the photo, the card text, the link label and the
                // links component.
                string name = L[member.NameKey].Value;
                string role = L[member.RoleKey].Value;

                builder.OpenElement(21, "li");
                builder.AddAttribute(22, "class", "team-page-v2__card");
                builder.AddAttribute(23, "data-testid", "team-member-card");
                builder.AddAttribute(24, "data-slug", member.Slug);
                builder.AddAttribute(25, CssScope);

                builder.OpenElement(26, "a");
                builder.AddAttribute(27, "class", "team-page-v2__card-link");
                builder.AddAttribute(28, "href", member.DetailPath);
                builder.AddAttribute(29, "data-testid", "team-member-card-link");
                // The resource text is a format string: with "{0}, {1}" and a member "Ada" /
                // "Editor", the label becomes "Ada, Editor". A placeholder beyond {1} makes
                // string.Format throw a FormatException.
                builder.AddAttribute(30, "aria-label", string.Format(L["Team_CardLinkLabel"].Value, name, role));
                builder.AddAttribute(31, CssScope);

                builder.OpenElement(32, "span");
                builder.AddAttribute(33, "class", "team-page-v2__avatar");
                builder.AddAttribute(34, CssScope);
                // Receives the roster entry itself plus the localized name and role; the size is
                // passed as the integer 72.
                builder.OpenComponent<TeamMemberPhoto>(35);
                builder.AddComponentParameter(36, "Member", member);
                builder.AddComponentParameter(37, "MemberName", name);
                builder.AddComponentParameter(38, "MemberRole", role);
                builder.AddComponentParameter(39, "Size", 72);
                builder.AddComponentParameter(40, "CssClass", "team-page-v2__avatar-img");
                builder.CloseComponent();
                builder.CloseElement();

                builder.OpenElement(41, "span");
                builder.AddAttribute(42, "class", "team-page-v2__card-body");
                builder.AddAttribute(43, CssScope);
                builder.OpenElement(44, "span");
                builder.AddAttribute(45, "class", "team-page-v2__card-name");
                builder.AddAttribute(46, CssScope);
                builder.AddContent(47, name);
                builder.CloseElement();
                builder.OpenElement(48, "span");
                builder.AddAttribute(49, "class", "team-page-v2__card-role");
                builder.AddAttribute(50, CssScope);
                builder.AddContent(51, role);
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(52, "span");
                builder.AddAttribute(53, "class", "team-page-v2__card-cta");
                builder.AddAttribute(54, CssScope);
                builder.AddContent(55, L["Team_ViewProfile"].Value);
                builder.CloseElement();

                builder.CloseElement();

                // Opened after the card anchor has closed, so whatever it renders sits beside the
                // profile link inside the li, not nested within it.
                builder.OpenComponent<TeamMemberLinks>(56);
                builder.AddComponentParameter(57, "Member", member);
                builder.AddComponentParameter(58, "MemberName", name);
                builder.AddComponentParameter(59, "ListClass", "team-page-v2__socials");
                builder.AddComponentParameter(60, "LinkClass", "team-page-v2__social-link");
                builder.CloseComponent();

                builder.CloseElement();
            }

            builder.CloseElement();

            // Placed after the list but before the outer div closes, so it still lies inside the
            // scoped page container.
            builder.OpenComponent<CompanyVerificationPanel>(61);
            builder.AddComponentParameter(62, "IdPrefix", "team");
            builder.CloseComponent();

            builder.CloseElement();
        }
    }
}
