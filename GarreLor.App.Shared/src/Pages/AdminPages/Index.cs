/*
 * Renders the staff landing page at /admin as a fixed menu of links. BuildRenderTree first emits
 * the staff stylesheet set and a localized browser title. It then hands the rest of the page to
 * AuthGate as one ChildContent fragment, along with the policy name Analytics.View and a test id
 * for the denied case. That fragment lays out a localized header, the StaffDashboard component,
 * and a nav of seven titled sections holding 35 link cards, each built from the same element
 * pattern. All text comes from the injected localizer L while the tree is built; the page keeps no
 * state and has no parameters or event handlers.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Components.StaffDashboard;
using GarreLor.App.Shared.Resources;
using Microsoft.Extensions.Localization;
using NavigationManager = Microsoft.AspNetCore.Components.NavigationManager;
namespace GarreLor.App.Shared.Pages.AdminPages;

/// <summary>
/// Maps the route /admin to this component. The template has no route parameters, so every visit
/// builds the same tree and nothing on the page depends on the URL beyond matching this path.
/// </summary>
[Microsoft.AspNetCore.Components.RouteAttribute("/admin")]
public class Index : ComponentBase
{
    /// <summary>
    /// Supplies every localized string on the page by resource key. Each card reads two keys, a
    /// title and a description, and reads each of them twice: once into the visible spans and once
    /// joined into the anchor's aria-label. Renaming a resource key therefore means editing all
    /// four reads for that card, or the spoken name and the visible text stop matching.
    /// </summary>
    [global::Microsoft.AspNetCore.Components.InjectAttribute] private IStringLocalizer<GarreLor.App.Shared.Resources.DeveloperResource> L { get; set; } = default!;
    [global::Microsoft.AspNetCore.Components.InjectAttribute] private NavigationManager Navigation { get; set; } = default!;

    /// <summary>
    /// Writes the whole page in one straight pass with no conditions or loops, so the sections and
    /// cards never vary between renders. Every call passes a literal sequence number, rising from 0
    /// through 935 across the method including the nested fragments. The renderer pairs frames
    /// between renders by these numbers, so an inserted frame needs numbers that keep the order
    /// rising and repeat none already used; adding a card in the middle means shifting the numbers
    /// after it.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // Opened before the gate and outside it, so the staff stylesheet list is part of the tree
        // whatever AuthGate chooses to render for its content. Stylesheets is the only parameter
        // passed, and the component is closed right after it with no child content.
        __builder.OpenComponent<Components.PageStylesheets>(0);
        // TypeCheck returns its argument unchanged. Wrapping the value makes the build fail if
        // PageStylesheetSets.Staff is not assignable to IReadOnlyList<string>, instead of a
        // mismatched object reaching the component parameter, which is matched by the name string
        // at run time.
        __builder.AddComponentParameter(1, "Stylesheets", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Collections.Generic.IReadOnlyList<string>>(PageStylesheetSets.Staff));
        __builder.CloseComponent();

        // Whitespace between siblings is written as its own raw markup frame and uses a sequence
        // number like any element. Deleting one changes only the text node between the stylesheet
        // component and the title, but the numbering of later frames must still rise.
        __builder.AddMarkupContent(2, "\r\n");
        // Also outside the gate, so the browser title is set from Admin_PageTitle even when
        // AuthGate shows its denied output in place of the cards. Only the title text is supplied;
        // the component gets no other parameters.
        __builder.OpenComponent<Microsoft.AspNetCore.Components.Web.PageTitle>(3);
        // The title arrives as a ChildContent fragment, not as a string parameter. The lambda runs
        // when PageTitle renders its content, so the localizer is read at that moment rather than
        // while this method runs, and sequence number 5 belongs to that fragment's own builder.
        __builder.AddAttribute(4, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
        {
            // AddContent writes the localized value as text that the renderer encodes, so
            // characters such as < or & in a translation show literally instead of being parsed as
            // HTML. Every localized string on the page goes in through AddContent or an attribute
            // value; only the fixed icon and decoration strings use AddMarkupContent.
            __builder2.AddContent(5, L["Admin_PageTitle"]);
        }
        ));
        __builder.CloseComponent();

        __builder.AddMarkupContent(6, "\r\n\r\n");
        // Everything shown beyond the stylesheets and the title is the ChildContent of this one
        // AuthGate. The page performs no check of its own: it hands over a policy name and a test
        // id and leaves to AuthGate what, if anything, renders in place of the fragment.
        __builder.OpenComponent<AuthGate>(7);
        // One policy string governs all seven sections, finance, people and compliance cards
        // included, because they all sit in one fragment. Changing this value changes the
        // requirement for the whole menu at once. The TypeCheck<string> wrapper only pins the
        // parameter's type at build time and passes the string through.
        __builder.AddComponentParameter(8, "Policy", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>("Analytics.View"));
        // Passed as a plain string with no TypeCheck wrapper. This page never renders an element
        // carrying management-gate-denied itself, so any element with that test id in the output
        // comes from AuthGate.
        __builder.AddComponentParameter(9, "DeniedTestId", "management-gate-denied");
        // The fragment receives its own builder, __builder2, when AuthGate renders it; every call
        // inside must go to __builder2 so the frames belong to the fragment. The lambda captures
        // this, so L is read afresh each time AuthGate renders the fragment, not once when the
        // page builds its tree.
        __builder.AddAttribute(10, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
        {
            // Root element of the gated content. It closes only at the very end of the fragment,
            // after the nav, so the header, the StaffDashboard and all seven sections are its
            // children. Its class prefix is reused by every other class name below.
            __builder2.OpenElement(11, "div");
            __builder2.AddAttribute(12, "class", "developer-index");
            // Test ids follow one scheme: admin-index for this root, admin-section-<name> for each
            // section and admin-card-<name> for each card. Any selector keyed to these strings
            // stops matching if one is renamed, so they are best treated as fixed.
            __builder2.AddAttribute(13, "data-testid", "admin-index");
            // Every element in the fragment, including those written inside the raw markup
            // strings, carries this same valueless attribute. A new element added here should
            // carry it too so it matches its siblings for anything written against that attribute.
            __builder2.AddAttribute(14, "b-6eh7ogt3z2");
            // The header holds two children in order, the h1 title and the p subtitle, both filled
            // from the localizer; the text between them is only whitespace.
            __builder2.OpenElement(15, "header");
            __builder2.AddAttribute(16, "class", "developer-index__header");
            __builder2.AddAttribute(17, "b-6eh7ogt3z2");
            // The page's only h1. Each section below uses an h2, so the heading levels nest under
            // this title for assistive tech that navigates by heading.
            __builder2.OpenElement(18, "h1");
            __builder2.AddAttribute(19, "class", "developer-index__title");
            __builder2.AddAttribute(20, "b-6eh7ogt3z2");
            // Admin_Title is a different key from Admin_PageTitle used for the browser title, so
            // the two texts can differ per language while both describe this page.
            __builder2.AddContent(21, L["Admin_Title"]);
            __builder2.CloseElement();
            __builder2.AddMarkupContent(22, "\r\n            ");
            // Subtitle paragraph. The markup frame just above it is only the indentation text
            // between the h1 and this p, and carries no element.
            __builder2.OpenElement(23, "p");
            __builder2.AddAttribute(24, "class", "developer-index__subtitle");
            __builder2.AddAttribute(25, "b-6eh7ogt3z2");
            __builder2.AddContent(26, L["Admin_Subtitle"]);
            __builder2.CloseElement();
            // Closes the header. The h1 and p were already closed, so this returns nesting to the
            // root div. The builder matches closes to opens purely by order, so one missing or
            // extra close moves every later element under the wrong parent.
            __builder2.CloseElement();

            __builder2.AddMarkupContent(27, "\r\n\r\n        ");
            // Opened and closed with no parameters, so what it shows is decided inside
            // StaffDashboard itself. It renders between the header and the section nav, inside the
            // gated root div, so the gate covers it as well.
            __builder2.OpenComponent<StaffDashboard>(28);
            __builder2.CloseComponent();

            __builder2.AddMarkupContent(29, "\r\n\r\n        ");
            // A single nav wraps all seven sections. Its aria-label is a fixed English string, the
            // only spoken or visible text on the page that is not taken from the localizer, so it
            // stays the same in every language.
            __builder2.OpenElement(30, "nav");
            __builder2.AddAttribute(31, "class", "developer-index__sections");
            __builder2.AddAttribute(32, "aria-label", "Admin pages");
            __builder2.AddAttribute(33, "b-6eh7ogt3z2");
            // Every section follows one template: a section element with a test id and
            // aria-labelledby, an h2 whose id equals that aria-labelledby value, then a grid div
            // of cards. This first section holds two cards, analytics and funnel.
            __builder2.OpenElement(34, "section");
            __builder2.AddAttribute(35, "class", "developer-index__section");
            __builder2.AddAttribute(36, "data-testid", "admin-section-insights");
            // Must equal the h2 id set a few lines below, admin-section-insights-heading; if they
            // differ the section loses its accessible name. Ids must also be unique on the page,
            // which the section name inside each id keeps true across all seven sections.
            __builder2.AddAttribute(37, "aria-labelledby", "admin-section-insights-heading");
            __builder2.AddAttribute(38, "b-6eh7ogt3z2");
            __builder2.OpenElement(39, "h2");
            __builder2.AddAttribute(40, "class", "developer-index__section-heading");
            __builder2.AddAttribute(41, "id", "admin-section-insights-heading");
            __builder2.AddAttribute(42, "b-6eh7ogt3z2");
            // Fixed decoration around the label: the accent span before it and the rule span after
            // it are both aria-hidden, so the heading's accessible text is only the localized
            // label span. This string also holds the indentation that precedes the label span.
            __builder2.AddMarkupContent(43, "<span class=\"developer-index__section-accent\" aria-hidden=\"true\" b-6eh7ogt3z2></span>\r\n                    ");
            __builder2.OpenElement(44, "span");
            __builder2.AddAttribute(45, "class", "developer-index__section-label");
            __builder2.AddAttribute(46, "b-6eh7ogt3z2");
            // Section label. With the decoration hidden, this localized text is what
            // aria-labelledby resolves to for the whole section.
            __builder2.AddContent(47, L["Admin_Section_Insights"]);
            __builder2.CloseElement();
            // The rule span goes in after the label, inside the same h2, together with its leading
            // whitespace, as one raw frame.
            __builder2.AddMarkupContent(48, "\r\n                    <span class=\"developer-index__section-rule\" aria-hidden=\"true\" b-6eh7ogt3z2></span>");
            __builder2.CloseElement();
            __builder2.AddMarkupContent(49, "\r\n                ");
            // Grid container for the insights cards. Cards are its direct children and each closes
            // on its own; the grid closes only after the last card, followed by the section.
            __builder2.OpenElement(50, "div");
            __builder2.AddAttribute(51, "class", "developer-index__grid");
            __builder2.AddAttribute(52, "b-6eh7ogt3z2");

            // Each card is a plain anchor with an href and no click handler, so following it is
            // left to the browser and the framework's link handling. Inside, in order: an icon
            // div, a body div with title and description spans, then a chevron. This card spans
            // sequence numbers 53 to 73, 21 numbers, and every later card uses the same count plus
            // one whitespace frame between cards.
            __builder2.OpenElement(53, "a");
            __builder2.AddAttribute(54, "class", "developer-index__card os-card");
            // Links go to two path prefixes, /management and /admin. Which one a card uses is set
            // only by this literal, so moving a target page means editing the string here; nothing
            // else on the page builds or checks the path.
            __builder2.AddAttribute(55, "href", "/management/analytics");
            __builder2.AddAttribute(56, "data-testid", "admin-card-analytics");
            // The accessible name joins title and description with a spaced dash. With a title of
            // "Analytics" and a description of "Traffic overview", the anchor is announced as
            // "Analytics — Traffic overview". Because aria-label overrides the anchor's inner text
            // as its name, the visible spans and this label must use the same two keys.
            __builder2.AddAttribute(57, "aria-label", L["Admin_AnalyticsTitle"] + " — " + L["Admin_AnalyticsDesc"]);
            __builder2.AddAttribute(58, "b-6eh7ogt3z2");
            // The icon goes in as one raw HTML string: the renderer treats it as a single frame
            // and neither encodes nor diffs inside it. Every attribute within, including
            // aria-hidden and the shared valueless attribute, has to be written into the string by
            // hand. The whitespace before the body div is part of the same frame.
            __builder2.AddMarkupContent(59, "<div class=\"developer-index__card-icon\" aria-hidden=\"true\" b-6eh7ogt3z2><svg xmlns=\"http://www.w3.org/2000/svg\" width=\"28\" height=\"28\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.75\" stroke-linecap=\"round\" stroke-linejoin=\"round\" b-6eh7ogt3z2><path d=\"M3 3v18h18\" b-6eh7ogt3z2></path><path d=\"M7 14l4-4 4 4 5-5\" b-6eh7ogt3z2></path></svg></div>\r\n                        ");
            // The body div groups the title and description spans so they sit together between the
            // icon and the chevron.
            __builder2.OpenElement(60, "div");
            __builder2.AddAttribute(61, "class", "developer-index__card-body");
            __builder2.AddAttribute(62, "b-6eh7ogt3z2");
            __builder2.OpenElement(63, "span");
            __builder2.AddAttribute(64, "class", "developer-index__card-title");
            __builder2.AddAttribute(65, "b-6eh7ogt3z2");
            // Title text, the same key as the first half of the aria-label above.
            __builder2.AddContent(66, L["Admin_AnalyticsTitle"]);
            __builder2.CloseElement();
            __builder2.AddMarkupContent(67, "\r\n                            ");
            __builder2.OpenElement(68, "span");
            __builder2.AddAttribute(69, "class", "developer-index__card-description");
            __builder2.AddAttribute(70, "b-6eh7ogt3z2");
            // Description text, the same key as the second half of the aria-label.
            __builder2.AddContent(71, L["Admin_AnalyticsDesc"]);
            __builder2.CloseElement();
            // Closes the body div, not the anchor; the chevron still has to be added inside the
            // anchor before the anchor closes.
            __builder2.CloseElement();
            __builder2.AddMarkupContent(72, "\r\n                        ");
            // The chevron string is identical on every card and also aria-hidden; it is the only
            // piece of a card that never varies.
            __builder2.AddMarkupContent(73, "<svg class=\"developer-index__card-chevron\" xmlns=\"http://www.w3.org/2000/svg\" width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\" b-6eh7ogt3z2><path d=\"M9 18l6-6-6-6\" b-6eh7ogt3z2></path></svg>");
            // Closes the analytics anchor. The next frame is whitespace inside the same grid,
            // before the second card.
            __builder2.CloseElement();

            __builder2.AddMarkupContent(74, "\r\n\r\n                    ");
            // Funnel card, the second and last insights card, sequence numbers 75 to 95. The
            // pattern is the same as the card before it: only the href, test id, the two keys and
            // the icon string differ.
            __builder2.OpenElement(75, "a");
            __builder2.AddAttribute(76, "class", "developer-index__card os-card");
            // Nested under the analytics path, so both insights cards point into
            // /management/analytics.
            __builder2.AddAttribute(77, "href", "/management/analytics/funnel");
            __builder2.AddAttribute(78, "data-testid", "admin-card-funnel");
            // The + with the literal joins the two looked-up values into one string before it is
            // set as the attribute, so the label is fixed for this render and rebuilt on the next.
            __builder2.AddAttribute(79, "aria-label", L["Admin_FunnelTitle"] + " — " + L["Admin_FunnelDesc"]);
            __builder2.AddAttribute(80, "b-6eh7ogt3z2");
            // Each card carries its own icon string. Because the icon is a single raw frame,
            // changing it replaces that frame as a whole, without affecting the body spans next to
            // it.
            __builder2.AddMarkupContent(81, "<div class=\"developer-index__card-icon\" aria-hidden=\"true\" b-6eh7ogt3z2><svg xmlns=\"http://www.w3.org/2000/svg\" width=\"28\" height=\"28\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.75\" stroke-linecap=\"round\" stroke-linejoin=\"round\" b-6eh7ogt3z2><path d=\"M22 3H2l8 9.46V19l4 2v-8.54L22 3z\" b-6eh7ogt3z2></path></svg></div>\r\n                        ");
            __builder2.OpenElement(82, "div");
            __builder2.AddAttribute(83, "class", "developer-index__card-body");
            __builder2.AddAttribute(84, "b-6eh7ogt3z2");
            __builder2.OpenElement(85, "span");
            __builder2.AddAttribute(86, "class", "developer-index__card-title");
            __builder2.AddAttribute(87, "b-6eh7ogt3z2");
            __builder2.AddContent(88, L["Admin_FunnelTitle"]);
            __builder2.CloseElement();
            __builder2.AddMarkupContent(89, "\r\n                            ");
            __builder2.OpenElement(90, "span");
            __builder2.AddAttribute(91, "class", "developer-index__card-description");
            __builder2.AddAttribute(92, "b-6eh7ogt3z2");
            __builder2.AddContent(93, L["Admin_FunnelDesc"]);
            __builder2.CloseElement();
            __builder2.CloseElement();
            __builder2.AddMarkupContent(94, "\r\n                        ");
            __builder2.AddMarkupContent(95, "<svg class=\"developer-index__card-chevron\" xmlns=\"http://www.w3.org/2000/svg\" width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\" b-6eh7ogt3z2><path d=\"M9 18l6-6-6-6\" b-6eh7ogt3z2></path></svg>");
            __builder2.CloseElement();
            // Closes the insights grid; the next line ends the section itself. Grid before section
            // is the only order that keeps the nesting intact.
            __builder2.CloseElement();
            // With the section closed and the nav still open, the next section becomes a sibling
            // of this one inside the nav.
            __builder2.CloseElement();

            __builder2.AddMarkupContent(96, "\r\n\r\n            ");
            // Marketing section, same template as the first, holding eight cards from newsletters
            // to social, sequence numbers 116 to 290.
            __builder2.OpenElement(97, "section");
            __builder2.AddAttribute(98, "class", "developer-index__section");
            __builder2.AddAttribute(99, "data-testid", "admin-section-marketing");
            // Paired with the h2 id admin-section-marketing-heading just below; both strings
            // change together if the section is renamed.
            __builder2.AddAttribute(100, "aria-labelledby", "admin-section-marketing-heading");
            __builder2.AddAttribute(101, "b-6eh7ogt3z2");
            __builder2.OpenElement(102, "h2");
            __builder2.AddAttribute(103, "class", "developer-index__section-heading");
            __builder2.AddAttribute(104, "id", "admin-section-marketing-heading");
            __builder2.AddAttribute(105, "b-6eh7ogt3z2");
            __builder2.AddMarkupContent(106, "<span class=\"developer-index__section-accent\" aria-hidden=\"true\" b-6eh7ogt3z2></span>\r\n                    ");
            __builder2.OpenElement(107, "span");
            __builder2.AddAttribute(108, "class", "developer-index__section-label");
            __builder2.AddAttribute(109, "b-6eh7ogt3z2");
            // Section label from Admin_Section_Marketing. All seven headings use keys of the form
            // Admin_Section_<Name>.
            __builder2.AddContent(110, L["Admin_Section_Marketing"]);
            __builder2.CloseElement();
            __builder2.AddMarkupContent(111, "\r\n                    <span class=\"developer-index__section-rule\" aria-hidden=\"true\" b-6eh7ogt3z2></span>");
            __builder2.CloseElement();
            __builder2.AddMarkupContent(112, "\r\n                ");
            // Grid for the eight marketing cards. The code sets no row or column positions, only
            // the order in which the cards are written.
            __builder2.OpenElement(113, "div");
            __builder2.AddAttribute(114, "class", "developer-index__grid");
            __builder2.AddAttribute(115, "b-6eh7ogt3z2");

            // Newsletters card, the first in this grid, linking to a direct /management child.
            __builder2.OpenElement(116, "a");
            __builder2.AddAttribute(117, "class", "developer-index__card os-card");
            __builder2.AddAttribute(118, "href", "/management/newsletters");
            __builder2.AddAttribute(119, "data-testid", "admin-card-newsletters");
            __builder2.AddAttribute(120, "aria-label", L["Admin_NewslettersTitle"] + " — " + L["Admin_NewslettersDesc"]);
            __builder2.AddAttribute(121, "b-6eh7ogt3z2");
            // Like every icon, this one sits in a wrapper div marked aria-hidden, so the card's
            // spoken name comes only from the aria-label.
            __builder2.AddMarkupContent(122, "<div class=\"developer-index__card-icon\" aria-hidden=\"true\" b-6eh7ogt3z2><svg xmlns=\"http://www.w3.org/2000/svg\" width=\"28\" height=\"28\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.75\" stroke-linecap=\"round\" stroke-linejoin=\"round\" b-6eh7ogt3z2><rect x=\"3\" y=\"5\" width=\"18\" height=\"14\" rx=\"2\" b-6eh7ogt3z2></rect><path d=\"M3 7l9 6 9-6\" b-6eh7ogt3z2></path></svg></div>\r\n                        ");
            __builder2.OpenElement(123, "div");
            __builder2.AddAttribute(124, "class", "developer-index__card-body");
            __builder2.AddAttribute(125, "b-6eh7ogt3z2");
            __builder2.OpenElement(126, "span");
            __builder2.AddAttribute(127, "class", "developer-index__card-title");
            __builder2.AddAttribute(128, "b-6eh7ogt3z2");
            __builder2.AddContent(129, L["Admin_NewslettersTitle"]);
            __builder2.CloseElement();
            __builder2.AddMarkupContent(130, "\r\n                            ");
            __builder2.OpenElement(131, "span");
            __builder2.AddAttribute(132, "class", "developer-index__card-description");
            __builder2.AddAttribute(133, "b-6eh7ogt3z2");
            __builder2.AddContent(134, L["Admin_NewslettersDesc"]);
            __builder2.CloseElement();
            __builder2.CloseElement();
            __builder2.AddMarkupContent(135, "\r\n                        ");
            __builder2.AddMarkupContent(136, "<svg class=\"developer-index__card-chevron\" xmlns=\"http://www.w3.org/2000/svg\" width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\" b-6eh7ogt3z2><path d=\"M9 18l6-6-6-6\" b-6eh7ogt3z2></path></svg>");
            __builder2.CloseElement();

            __builder2.AddMarkupContent(137, "\r\n\r\n                    ");
            // Campaigns card. Its href is the parent path of the next two cards, test recipients
            // and leads.
            __builder2.OpenElement(138, "a");
            __builder2.AddAttribute(139, "class", "developer-index__card os-card");
            __builder2.AddAttribute(140, "href", "/management/campaigns");
            __builder2.AddAttribute(141, "data-testid", "admin-card-campaigns");
            __builder2.AddAttribute(142, "aria-label", L["Admin_CampaignsTitle"] + " — " + L["Admin_CampaignsDesc"]);
            __builder2.AddAttribute(143, "b-6eh7ogt3z2");
            __builder2.AddMarkupContent(144, "<div class=\"developer-index__card-icon\" aria-hidden=\"true\" b-6eh7ogt3z2><svg xmlns=\"http://www.w3.org/2000/svg\" width=\"28\" height=\"28\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.75\" stroke-linecap=\"round\" stroke-linejoin=\"round\" b-6eh7ogt3z2><path d=\"M22 2L11 13\" b-6eh7ogt3z2></path><path d=\"M22 2l-7 20-4-9-9-4 20-7z\" b-6eh7ogt3z2></path></svg></div>\r\n                        ");
            __builder2.OpenElement(145, "div");
            __builder2.AddAttribute(146, "class", "developer-index__card-body");
            __builder2.AddAttribute(147, "b-6eh7ogt3z2");
            __builder2.OpenElement(148, "span");
            __builder2.AddAttribute(149, "class", "developer-index__card-title");
            __builder2.AddAttribute(150, "b-6eh7ogt3z2");
            __builder2.AddContent(151, L["Admin_CampaignsTitle"]);
            __builder2.CloseElement();
            __builder2.AddMarkupContent(152, "\r\n                            ");
            __builder2.OpenElement(153, "span");
            __builder2.AddAttribute(154, "class", "developer-index__card-description");
            __builder2.AddAttribute(155, "b-6eh7ogt3z2");
            __builder2.AddContent(156, L["Admin_CampaignsDesc"]);
            __builder2.CloseElement();
            __builder2.CloseElement();
            __builder2.AddMarkupContent(157, "\r\n                        ");
            __builder2.AddMarkupContent(158, "<svg class=\"developer-index__card-chevron\" xmlns=\"http://www.w3.org/2000/svg\" width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\" b-6eh7ogt3z2><path d=\"M9 18l6-6-6-6\" b-6eh7ogt3z2></path></svg>");
            __builder2.CloseElement();

            __builder2.AddMarkupContent(159, "\r\n\r\n                    ");
            // Test-recipients card. The test id keeps a campaign prefix,
            // admin-card-campaign-test-recipients, and the keys use Admin_CampaignTestRecipients;
            // test ids and key names are separate strings on each card, so neither can be derived
            // from the other.
            __builder2.OpenElement(160, "a");
            __builder2.AddAttribute(161, "class", "developer-index__card os-card");
            // The deepest link in this section, two segments below /management/campaigns.
            __builder2.AddAttribute(162, "href", "/management/campaigns/test-recipients");
            __builder2.AddAttribute(163, "data-testid", "admin-card-campaign-test-recipients");
            __builder2.AddAttribute(164, "aria-label", L["Admin_CampaignTestRecipientsTitle"] + " — " + L["Admin_CampaignTestRecipientsDesc"]);
            __builder2.AddAttribute(165, "b-6eh7ogt3z2");
            __builder2.AddMarkupContent(166, "<div class=\"developer-index__card-icon\" aria-hidden=\"true\" b-6eh7ogt3z2><svg xmlns=\"http://www.w3.org/2000/svg\" width=\"28\" height=\"28\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.75\" stroke-linecap=\"round\" stroke-linejoin=\"round\" b-6eh7ogt3z2><rect x=\"3\" y=\"5\" width=\"14\" height=\"14\" rx=\"2\" b-6eh7ogt3z2></rect><path d=\"M3 7l7 5 7-5\" b-6eh7ogt3z2></path>\r\n                                <path d=\"M17 17l2.5 2.5L23 15\" b-6eh7ogt3z2></path></svg></div>\r\n                        ");
            __builder2.OpenElement(167, "div");
            __builder2.AddAttribute(168, "class", "developer-index__card-body");
            __builder2.AddAttribute(169, "b-6eh7ogt3z2");
            __builder2.OpenElement(170, "span");
            __builder2.AddAttribute(171, "class", "developer-index__card-title");
            __builder2.AddAttribute(172, "b-6eh7ogt3z2");
            __builder2.AddContent(173, L["Admin_CampaignTestRecipientsTitle"]);
            __builder2.CloseElement();
            __builder2.AddMarkupContent(174, "\r\n                            ");
            __builder2.OpenElement(175, "span");
            __builder2.AddAttribute(176, "class", "developer-index__card-description");
            __builder2.AddAttribute(177, "b-6eh7ogt3z2");
            __builder2.AddContent(178, L["Admin_CampaignTestRecipientsDesc"]);
            __builder2.CloseElement();
            __builder2.CloseElement();
            __builder2.AddMarkupContent(179, "\r\n                        ");
            __builder2.AddMarkupContent(180, "<svg class=\"developer-index__card-chevron\" xmlns=\"http://www.w3.org/2000/svg\" width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\" b-6eh7ogt3z2><path d=\"M9 18l6-6-6-6\" b-6eh7ogt3z2></path></svg>");
            __builder2.CloseElement();

            __builder2.AddMarkupContent(181, "\r\n\r\n                    ");
            // Leads card, also under /management/campaigns, though its test id admin-card-leads
            // drops the campaign part.
            __builder2.OpenElement(182, "a");
            __builder2.AddAttribute(183, "class", "developer-index__card os-card");
            __builder2.AddAttribute(184, "href", "/management/campaigns/leads");
            __builder2.AddAttribute(185, "data-testid", "admin-card-leads");
            __builder2.AddAttribute(186, "aria-label", L["Admin_LeadsTitle"] + " — " + L["Admin_LeadsDesc"]);
            __builder2.AddAttribute(187, "b-6eh7ogt3z2");
            __builder2.AddMarkupContent(188, "<div class=\"developer-index__card-icon\" aria-hidden=\"true\" b-6eh7ogt3z2><svg xmlns=\"http://www.w3.org/2000/svg\" width=\"28\" height=\"28\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.75\" stroke-linecap=\"round\" stroke-linejoin=\"round\" b-6eh7ogt3z2><path d=\"M17 21v-2a4 4 0 0 0-4-4H5a4 4 0 0 0-4 4v2\" b-6eh7ogt3z2></path>\r\n                                <circle cx=\"9\" cy=\"7\" r=\"4\" b-6eh7ogt3z2></circle>\r\n                                <path d=\"M23 11h-6\" b-6eh7ogt3z2></path><path d=\"M20 8v6\" b-6eh7ogt3z2></path></svg></div>\r\n                        ");
            __builder2.OpenElement(189, "div");
            __builder2.AddAttribute(190, "class", "developer-index__card-body");
            __builder2.AddAttribute(191, "b-6eh7ogt3z2");
            __builder2.OpenElement(192, "span");
            __builder2.AddAttribute(193, "class", "developer-index__card-title");
            __builder2.AddAttribute(194, "b-6eh7ogt3z2");
            __builder2.AddContent(195, L["Admin_LeadsTitle"]);
            __builder2.CloseElement();
            __builder2.AddMarkupContent(196, "\r\n                            ");
            __builder2.OpenElement(197, "span");
            __builder2.AddAttribute(198, "class", "developer-index__card-description");
            __builder2.AddAttribute(199, "b-6eh7ogt3z2");
            __builder2.AddContent(200, L["Admin_LeadsDesc"]);
            __builder2.CloseElement();
            __builder2.CloseElement();
            __builder2.AddMarkupContent(201, "\r\n                        ");
            __builder2.AddMarkupContent(202, "<svg class=\"developer-index__card-chevron\" xmlns=\"http://www.w3.org/2000/svg\" width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\" b-6eh7ogt3z2><path d=\"M9 18l6-6-6-6\" b-6eh7ogt3z2></path></svg>");
            __builder2.CloseElement();

            __builder2.AddMarkupContent(203, "\r\n\r\n                    ");
            // Promo-codes card, back at a single segment under /management.
            __builder2.OpenElement(204, "a");
            __builder2.AddAttribute(205, "class", "developer-index__card os-card");
            __builder2.AddAttribute(206, "href", "/management/promo-codes");
            __builder2.AddAttribute(207, "data-testid", "admin-card-promo-codes");
            __builder2.AddAttribute(208, "aria-label", L["Admin_PromoCodesTitle"] + " — " + L["Admin_PromoCodesDesc"]);
            __builder2.AddAttribute(209, "b-6eh7ogt3z2");
            __builder2.AddMarkupContent(210, "<div class=\"developer-index__card-icon\" aria-hidden=\"true\" b-6eh7ogt3z2><svg xmlns=\"http://www.w3.org/2000/svg\" width=\"28\" height=\"28\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.75\" stroke-linecap=\"round\" stroke-linejoin=\"round\" b-6eh7ogt3z2><line x1=\"19\" y1=\"5\" x2=\"5\" y2=\"19\" b-6eh7ogt3z2></line>\r\n                                <circle cx=\"6.5\" cy=\"6.5\" r=\"2.5\" b-6eh7ogt3z2></circle>\r\n                                <circle cx=\"17.5\" cy=\"17.5\" r=\"2.5\" b-6eh7ogt3z2></circle></svg></div>\r\n                        ");
            __builder2.OpenElement(211, "div");
            __builder2.AddAttribute(212, "class", "developer-index__card-body");
            __builder2.AddAttribute(213, "b-6eh7ogt3z2");
            __builder2.OpenElement(214, "span");
            __builder2.AddAttribute(215, "class", "developer-index__card-title");
            __builder2.AddAttribute(216, "b-6eh7ogt3z2");
            __builder2.AddContent(217, L["Admin_PromoCodesTitle"]);
            __builder2.CloseElement();
            __builder2.AddMarkupContent(218, "\r\n                            ");
            __builder2.OpenElement(219, "span");
            __builder2.AddAttribute(220, "class", "developer-index__card-description");
            __builder2.AddAttribute(221, "b-6eh7ogt3z2");
            __builder2.AddContent(222, L["Admin_PromoCodesDesc"]);
            __builder2.CloseElement();
            __builder2.CloseElement();
            __builder2.AddMarkupContent(223, "\r\n                        ");
            __builder2.AddMarkupContent(224, "<svg class=\"developer-index__card-chevron\" xmlns=\"http://www.w3.org/2000/svg\" width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\" b-6eh7ogt3z2><path d=\"M9 18l6-6-6-6\" b-6eh7ogt3z2></path></svg>");
            __builder2.CloseElement();

            __builder2.AddMarkupContent(225, "\r\n\r\n                    ");
            // Release-announcements card, also a direct /management child like its neighbours.
            __builder2.OpenElement(226, "a");
            __builder2.AddAttribute(227, "class", "developer-index__card os-card");
            __builder2.AddAttribute(228, "href", "/management/release-announcements");
            __builder2.AddAttribute(229, "data-testid", "admin-card-release-announcements");
            __builder2.AddAttribute(230, "aria-label", L["Admin_ReleaseAnnouncementsTitle"] + " — " + L["Admin_ReleaseAnnouncementsDesc"]);
            __builder2.AddAttribute(231, "b-6eh7ogt3z2");
            __builder2.AddMarkupContent(232, "<div class=\"developer-index__card-icon\" aria-hidden=\"true\" b-6eh7ogt3z2><svg xmlns=\"http://www.w3.org/2000/svg\" width=\"28\" height=\"28\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.75\" stroke-linecap=\"round\" stroke-linejoin=\"round\" b-6eh7ogt3z2><path d=\"M3 11l18-5v12L3 14v-3z\" b-6eh7ogt3z2></path><path d=\"M11.6 16.8a3 3 0 1 1-5.8-1.6\" b-6eh7ogt3z2></path></svg></div>\r\n                        ");
            __builder2.OpenElement(233, "div");
            __builder2.AddAttribute(234, "class", "developer-index__card-body");
            __builder2.AddAttribute(235, "b-6eh7ogt3z2");
            __builder2.OpenElement(236, "span");
            __builder2.AddAttribute(237, "class", "developer-index__card-title");
            __builder2.AddAttribute(238, "b-6eh7ogt3z2");
            __builder2.AddContent(239, L["Admin_ReleaseAnnouncementsTitle"]);
            __builder2.CloseElement();
            __builder2.AddMarkupContent(240, "\r\n                            ");
            __builder2.OpenElement(241, "span");
            __builder2.AddAttribute(242, "class", "developer-index__card-description");
            __builder2.AddAttribute(243, "b-6eh7ogt3z2");
            __builder2.AddContent(244, L["Admin_ReleaseAnnouncementsDesc"]);
            __builder2.CloseElement();
            __builder2.CloseElement();
            __builder2.AddMarkupContent(245, "\r\n                        ");
            __builder2.AddMarkupContent(246, "<svg class=\"developer-index__card-chevron\" xmlns=\"http://www.w3.org/2000/svg\" width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\" b-6eh7ogt3z2><path d=\"M9 18l6-6-6-6\" b-6eh7ogt3z2></path></svg>");
            __builder2.CloseElement();

            __builder2.AddMarkupContent(247, "\r\n\r\n                    ");
            // Short-links card. Its icon string, like several others, puts path elements on
            // separate lines, which only adds whitespace inside the svg.
            __builder2.OpenElement(248, "a");
            __builder2.AddAttribute(249, "class", "developer-index__card os-card");
            __builder2.AddAttribute(250, "href", "/management/short-links");
            __builder2.AddAttribute(251, "data-testid", "admin-card-short-links");
            __builder2.AddAttribute(252, "aria-label", L["Admin_ShortLinksTitle"] + " — " + L["Admin_ShortLinksDesc"]);
            __builder2.AddAttribute(253, "b-6eh7ogt3z2");
            __builder2.AddMarkupContent(254, "<div class=\"developer-index__card-icon\" aria-hidden=\"true\" b-6eh7ogt3z2><svg xmlns=\"http://www.w3.org/2000/svg\" width=\"28\" height=\"28\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.75\" stroke-linecap=\"round\" stroke-linejoin=\"round\" b-6eh7ogt3z2><path d=\"M10 13a5 5 0 0 0 7.54.54l3-3a5 5 0 0 0-7.07-7.07l-1.72 1.71\" b-6eh7ogt3z2></path>\r\n                                <path d=\"M14 11a5 5 0 0 0-7.54-.54l-3 3a5 5 0 0 0 7.07 7.07l1.71-1.71\" b-6eh7ogt3z2></path></svg></div>\r\n                        ");
            __builder2.OpenElement(255, "div");
            __builder2.AddAttribute(256, "class", "developer-index__card-body");
            __builder2.AddAttribute(257, "b-6eh7ogt3z2");
            __builder2.OpenElement(258, "span");
            __builder2.AddAttribute(259, "class", "developer-index__card-title");
            __builder2.AddAttribute(260, "b-6eh7ogt3z2");
            __builder2.AddContent(261, L["Admin_ShortLinksTitle"]);
            __builder2.CloseElement();
            __builder2.AddMarkupContent(262, "\r\n                            ");
            __builder2.OpenElement(263, "span");
            __builder2.AddAttribute(264, "class", "developer-index__card-description");
            __builder2.AddAttribute(265, "b-6eh7ogt3z2");
            __builder2.AddContent(266, L["Admin_ShortLinksDesc"]);
            __builder2.CloseElement();
            __builder2.CloseElement();
            __builder2.AddMarkupContent(267, "\r\n                        ");
            __builder2.AddMarkupContent(268, "<svg class=\"developer-index__card-chevron\" xmlns=\"http://www.w3.org/2000/svg\" width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\" b-6eh7ogt3z2><path d=\"M9 18l6-6-6-6\" b-6eh7ogt3z2></path></svg>");
            __builder2.CloseElement();

            __builder2.AddMarkupContent(269, "\r\n\r\n                    ");
            // Social card, the last in the marketing grid, sequence numbers 270 to 290.
            __builder2.OpenElement(270, "a");
            __builder2.AddAttribute(271, "class", "developer-index__card os-card");
            __builder2.AddAttribute(272, "href", "/management/social");
            __builder2.AddAttribute(273, "data-testid", "admin-card-social");
            __builder2.AddAttribute(274, "aria-label", L["Admin_SocialTitle"] + " — " + L["Admin_SocialDesc"]);
            __builder2.AddAttribute(275, "b-6eh7ogt3z2");
            __builder2.AddMarkupContent(276, "<div class=\"developer-index__card-icon\" aria-hidden=\"true\" b-6eh7ogt3z2><svg xmlns=\"http://www.w3.org/2000/svg\" width=\"28\" height=\"28\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.75\" stroke-linecap=\"round\" stroke-linejoin=\"round\" b-6eh7ogt3z2><circle cx=\"18\" cy=\"5\" r=\"3\" b-6eh7ogt3z2></circle><circle cx=\"6\" cy=\"12\" r=\"3\" b-6eh7ogt3z2></circle><circle cx=\"18\" cy=\"19\" r=\"3\" b-6eh7ogt3z2></circle>\r\n                                <line x1=\"8.59\" y1=\"13.51\" x2=\"15.42\" y2=\"17.49\" b-6eh7ogt3z2></line><line x1=\"15.41\" y1=\"6.51\" x2=\"8.59\" y2=\"10.49\" b-6eh7ogt3z2></line></svg></div>\r\n                        ");
            __builder2.OpenElement(277, "div");
            __builder2.AddAttribute(278, "class", "developer-index__card-body");
            __builder2.AddAttribute(279, "b-6eh7ogt3z2");
            __builder2.OpenElement(280, "span");
            __builder2.AddAttribute(281, "class", "developer-index__card-title");
            __builder2.AddAttribute(282, "b-6eh7ogt3z2");
            __builder2.AddContent(283, L["Admin_SocialTitle"]);
            __builder2.CloseElement();
            __builder2.AddMarkupContent(284, "\r\n                            ");
            __builder2.OpenElement(285, "span");
            __builder2.AddAttribute(286, "class", "developer-index__card-description");
            __builder2.AddAttribute(287, "b-6eh7ogt3z2");
            __builder2.AddContent(288, L["Admin_SocialDesc"]);
            __builder2.CloseElement();
            __builder2.CloseElement();
            __builder2.AddMarkupContent(289, "\r\n                        ");
            __builder2.AddMarkupContent(290, "<svg class=\"developer-index__card-chevron\" xmlns=\"http://www.w3.org/2000/svg\" width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\" b-6eh7ogt3z2><path d=\"M9 18l6-6-6-6\" b-6eh7ogt3z2></path></svg>");
            __builder2.CloseElement();
            // Closes the marketing grid, and on the next line the marketing section.
            __builder2.CloseElement();
            __builder2.CloseElement();

            __builder2.AddMarkupContent(291, "\r\n\r\n            ");
            // Content section with six cards. It mixes prefixes: categories, collections, search
            // and contests link under /admin, while the Blg articles and Rohtext cards link under
            // /management.
            __builder2.OpenElement(292, "section");
            __builder2.AddAttribute(293, "class", "developer-index__section");
            __builder2.AddAttribute(294, "data-testid", "admin-section-content");
            __builder2.AddAttribute(295, "aria-labelledby", "admin-section-content-heading");
            __builder2.AddAttribute(296, "b-6eh7ogt3z2");
            __builder2.OpenElement(297, "h2");
            __builder2.AddAttribute(298, "class", "developer-index__section-heading");
            __builder2.AddAttribute(299, "id", "admin-section-content-heading");
            __builder2.AddAttribute(300, "b-6eh7ogt3z2");
            __builder2.AddMarkupContent(301, "<span class=\"developer-index__section-accent\" aria-hidden=\"true\" b-6eh7ogt3z2></span>\r\n                    ");
            __builder2.OpenElement(302, "span");
            __builder2.AddAttribute(303, "class", "developer-index__section-label");
            __builder2.AddAttribute(304, "b-6eh7ogt3z2");
            // Label from Admin_Section_Content. The heading id admin-section-content-heading pairs
            // with the aria-labelledby set on the section above.
            __builder2.AddContent(305, L["Admin_Section_Content"]);
            __builder2.CloseElement();
            __builder2.AddMarkupContent(306, "\r\n                    <span class=\"developer-index__section-rule\" aria-hidden=\"true\" b-6eh7ogt3z2></span>");
            __builder2.CloseElement();
            __builder2.AddMarkupContent(307, "\r\n                ");
            // Grid for the six content cards, sequence numbers 311 to 441.
            __builder2.OpenElement(308, "div");
            __builder2.AddAttribute(309, "class", "developer-index__grid");
            __builder2.AddAttribute(310, "b-6eh7ogt3z2");

            // Categories card, the first /admin link in this section.
            __builder2.OpenElement(311, "a");
            __builder2.AddAttribute(312, "class", "developer-index__card os-card");
            __builder2.AddAttribute(313, "href", "/admin/categories");
            __builder2.AddAttribute(314, "data-testid", "admin-card-categories");
            __builder2.AddAttribute(315, "aria-label", L["Admin_CategoriesTitle"] + " — " + L["Admin_CategoriesDesc"]);
            __builder2.AddAttribute(316, "b-6eh7ogt3z2");
            __builder2.AddMarkupContent(317, "<div class=\"developer-index__card-icon\" aria-hidden=\"true\" b-6eh7ogt3z2><svg xmlns=\"http://www.w3.org/2000/svg\" width=\"28\" height=\"28\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.75\" stroke-linecap=\"round\" stroke-linejoin=\"round\" b-6eh7ogt3z2><path d=\"M22 19a2 2 0 0 1-2 2H4a2 2 0 0 1-2-2V5a2 2 0 0 1 2-2h5l2 3h9a2 2 0 0 1 2 2z\" b-6eh7ogt3z2></path></svg></div>\r\n                        ");
            __builder2.OpenElement(318, "div");
            __builder2.AddAttribute(319, "class", "developer-index__card-body");
            __builder2.AddAttribute(320, "b-6eh7ogt3z2");
            __builder2.OpenElement(321, "span");
            __builder2.AddAttribute(322, "class", "developer-index__card-title");
            __builder2.AddAttribute(323, "b-6eh7ogt3z2");
            __builder2.AddContent(324, L["Admin_CategoriesTitle"]);
            __builder2.CloseElement();
            __builder2.AddMarkupContent(325, "\r\n                            ");
            __builder2.OpenElement(326, "span");
            __builder2.AddAttribute(327, "class", "developer-index__card-description");
            __builder2.AddAttribute(328, "b-6eh7ogt3z2");
            __builder2.AddContent(329, L["Admin_CategoriesDesc"]);
            __builder2.CloseElement();
            __builder2.CloseElement();
            __builder2.AddMarkupContent(330, "\r\n                        ");
            __builder2.AddMarkupContent(331, "<svg class=\"developer-index__card-chevron\" xmlns=\"http://www.w3.org/2000/svg\" width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\" b-6eh7ogt3z2><path d=\"M9 18l6-6-6-6\" b-6eh7ogt3z2></path></svg>");
            __builder2.CloseElement();

            __builder2.AddMarkupContent(332, "\r\n\r\n                    ");
            // Collections card. Its icon string is the same markup as the Rohtext card further
            // down, so those two differ on screen only by their text.
            __builder2.OpenElement(333, "a");
            __builder2.AddAttribute(334, "class", "developer-index__card os-card");
            __builder2.AddAttribute(335, "href", "/admin/collections");
            __builder2.AddAttribute(336, "data-testid", "admin-card-collections");
            __builder2.AddAttribute(337, "aria-label", L["Admin_CollectionsTitle"] + " — " + L["Admin_CollectionsDesc"]);
            __builder2.AddAttribute(338, "b-6eh7ogt3z2");
            __builder2.AddMarkupContent(339, "<div class=\"developer-index__card-icon\" aria-hidden=\"true\" b-6eh7ogt3z2><svg xmlns=\"http://www.w3.org/2000/svg\" width=\"28\" height=\"28\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.75\" stroke-linecap=\"round\" stroke-linejoin=\"round\" b-6eh7ogt3z2><path d=\"M4 19.5A2.5 2.5 0 0 1 6.5 17H20\" b-6eh7ogt3z2></path>\r\n                                <path d=\"M6.5 2H20v20H6.5A2.5 2.5 0 0 1 4 19.5v-15A2.5 2.5 0 0 1 6.5 2z\" b-6eh7ogt3z2></path></svg></div>\r\n                        ");
            __builder2.OpenElement(340, "div");
            __builder2.AddAttribute(341, "class", "developer-index__card-body");
            __builder2.AddAttribute(342, "b-6eh7ogt3z2");
            __builder2.OpenElement(343, "span");
            __builder2.AddAttribute(344, "class", "developer-index__card-title");
            __builder2.AddAttribute(345, "b-6eh7ogt3z2");
            __builder2.AddContent(346, L["Admin_CollectionsTitle"]);
            __builder2.CloseElement();
            __builder2.AddMarkupContent(347, "\r\n                            ");
            __builder2.OpenElement(348, "span");
            __builder2.AddAttribute(349, "class", "developer-index__card-description");
            __builder2.AddAttribute(350, "b-6eh7ogt3z2");
            __builder2.AddContent(351, L["Admin_CollectionsDesc"]);
            __builder2.CloseElement();
            __builder2.CloseElement();
            __builder2.AddMarkupContent(352, "\r\n                        ");
            __builder2.AddMarkupContent(353, "<svg class=\"developer-index__card-chevron\" xmlns=\"http://www.w3.org/2000/svg\" width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\" b-6eh7ogt3z2><path d=\"M9 18l6-6-6-6\" b-6eh7ogt3z2></path></svg>");
            __builder2.CloseElement();

            __builder2.AddMarkupContent(354, "\r\n\r\n                    ");
            // Card linking to /management/blg-articles. Its keys Admin_BlgArticlesTitle and
            // Admin_BlgArticlesDesc use the same spelling as the path and the test id.
            __builder2.OpenElement(355, "a");
            __builder2.AddAttribute(356, "class", "developer-index__card os-card");
            __builder2.AddAttribute(357, "href", "/management/blg-articles");
            __builder2.AddAttribute(358, "data-testid", "admin-card-blg-articles");
            __builder2.AddAttribute(359, "aria-label", L["Admin_BlgArticlesTitle"] + " — " + L["Admin_BlgArticlesDesc"]);
            __builder2.AddAttribute(360, "b-6eh7ogt3z2");
            __builder2.AddMarkupContent(361, "<div class=\"developer-index__card-icon\" aria-hidden=\"true\" b-6eh7ogt3z2><svg xmlns=\"http://www.w3.org/2000/svg\" width=\"28\" height=\"28\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.75\" stroke-linecap=\"round\" stroke-linejoin=\"round\" b-6eh7ogt3z2><path d=\"M9 12l2 2 4-4\" b-6eh7ogt3z2></path>\r\n                                <path d=\"M21 12c0 4.97-4.03 9-9 9s-9-4.03-9-9 4.03-9 9-9c1.66 0 3.22.45 4.56 1.24\" b-6eh7ogt3z2></path>\r\n                                <path d=\"M18 4l1.5 1.5L22 3\" b-6eh7ogt3z2></path></svg></div>\r\n                        ");
            __builder2.OpenElement(362, "div");
            __builder2.AddAttribute(363, "class", "developer-index__card-body");
            __builder2.AddAttribute(364, "b-6eh7ogt3z2");
            __builder2.OpenElement(365, "span");
            __builder2.AddAttribute(366, "class", "developer-index__card-title");
            __builder2.AddAttribute(367, "b-6eh7ogt3z2");
            __builder2.AddContent(368, L["Admin_BlgArticlesTitle"]);
            __builder2.CloseElement();
            __builder2.AddMarkupContent(369, "\r\n                            ");
            __builder2.OpenElement(370, "span");
            __builder2.AddAttribute(371, "class", "developer-index__card-description");
            __builder2.AddAttribute(372, "b-6eh7ogt3z2");
            __builder2.AddContent(373, L["Admin_BlgArticlesDesc"]);
            __builder2.CloseElement();
            __builder2.CloseElement();
            __builder2.AddMarkupContent(374, "\r\n                        ");
            __builder2.AddMarkupContent(375, "<svg class=\"developer-index__card-chevron\" xmlns=\"http://www.w3.org/2000/svg\" width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\" b-6eh7ogt3z2><path d=\"M9 18l6-6-6-6\" b-6eh7ogt3z2></path></svg>");
            __builder2.CloseElement();

            __builder2.AddMarkupContent(376, "\r\n\r\n                    ");
            // Rohtext card, linking under /management. Its icon repeats the collections card's
            // icon string.
            __builder2.OpenElement(377, "a");
            __builder2.AddAttribute(378, "class", "developer-index__card os-card");
            __builder2.AddAttribute(379, "href", "/management/rohtext");
            __builder2.AddAttribute(380, "data-testid", "admin-card-rohtext");
            __builder2.AddAttribute(381, "aria-label", L["Admin_RohtextTitle"] + " — " + L["Admin_RohtextDesc"]);
            __builder2.AddAttribute(382, "b-6eh7ogt3z2");
            __builder2.AddMarkupContent(383, "<div class=\"developer-index__card-icon\" aria-hidden=\"true\" b-6eh7ogt3z2><svg xmlns=\"http://www.w3.org/2000/svg\" width=\"28\" height=\"28\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.75\" stroke-linecap=\"round\" stroke-linejoin=\"round\" b-6eh7ogt3z2><path d=\"M4 19.5A2.5 2.5 0 0 1 6.5 17H20\" b-6eh7ogt3z2></path>\r\n                                <path d=\"M6.5 2H20v20H6.5A2.5 2.5 0 0 1 4 19.5v-15A2.5 2.5 0 0 1 6.5 2z\" b-6eh7ogt3z2></path></svg></div>\r\n                        ");
            __builder2.OpenElement(384, "div");
            __builder2.AddAttribute(385, "class", "developer-index__card-body");
            __builder2.AddAttribute(386, "b-6eh7ogt3z2");
            __builder2.OpenElement(387, "span");
            __builder2.AddAttribute(388, "class", "developer-index__card-title");
            __builder2.AddAttribute(389, "b-6eh7ogt3z2");
            __builder2.AddContent(390, L["Admin_RohtextTitle"]);
            __builder2.CloseElement();
            __builder2.AddMarkupContent(391, "\r\n                            ");
            __builder2.OpenElement(392, "span");
            __builder2.AddAttribute(393, "class", "developer-index__card-description");
            __builder2.AddAttribute(394, "b-6eh7ogt3z2");
            __builder2.AddContent(395, L["Admin_RohtextDesc"]);
            __builder2.CloseElement();
            __builder2.CloseElement();
            __builder2.AddMarkupContent(396, "\r\n                        ");
            __builder2.AddMarkupContent(397, "<svg class=\"developer-index__card-chevron\" xmlns=\"http://www.w3.org/2000/svg\" width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\" b-6eh7ogt3z2><path d=\"M9 18l6-6-6-6\" b-6eh7ogt3z2></path></svg>");
            __builder2.CloseElement();

            __builder2.AddMarkupContent(398, "\r\n\r\n                    ");
            // Search card. The test id is admin-card-search while the keys are
            // Admin_SearchIndexTitle and Admin_SearchIndexDesc, another card where id and key
            // names differ.
            __builder2.OpenElement(399, "a");
            __builder2.AddAttribute(400, "class", "developer-index__card os-card");
            __builder2.AddAttribute(401, "href", "/admin/search");
            __builder2.AddAttribute(402, "data-testid", "admin-card-search");
            __builder2.AddAttribute(403, "aria-label", L["Admin_SearchIndexTitle"] + " — " + L["Admin_SearchIndexDesc"]);
            __builder2.AddAttribute(404, "b-6eh7ogt3z2");
            __builder2.AddMarkupContent(405, "<div class=\"developer-index__card-icon\" aria-hidden=\"true\" b-6eh7ogt3z2><svg xmlns=\"http://www.w3.org/2000/svg\" width=\"28\" height=\"28\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.75\" stroke-linecap=\"round\" stroke-linejoin=\"round\" b-6eh7ogt3z2><circle cx=\"11\" cy=\"11\" r=\"8\" b-6eh7ogt3z2></circle><path d=\"M21 21l-4.35-4.35\" b-6eh7ogt3z2></path></svg></div>\r\n                        ");
            __builder2.OpenElement(406, "div");
            __builder2.AddAttribute(407, "class", "developer-index__card-body");
            __builder2.AddAttribute(408, "b-6eh7ogt3z2");
            __builder2.OpenElement(409, "span");
            __builder2.AddAttribute(410, "class", "developer-index__card-title");
            __builder2.AddAttribute(411, "b-6eh7ogt3z2");
            __builder2.AddContent(412, L["Admin_SearchIndexTitle"]);
            __builder2.CloseElement();
            __builder2.AddMarkupContent(413, "\r\n                            ");
            __builder2.OpenElement(414, "span");
            __builder2.AddAttribute(415, "class", "developer-index__card-description");
            __builder2.AddAttribute(416, "b-6eh7ogt3z2");
            __builder2.AddContent(417, L["Admin_SearchIndexDesc"]);
            __builder2.CloseElement();
            __builder2.CloseElement();
            __builder2.AddMarkupContent(418, "\r\n                        ");
            __builder2.AddMarkupContent(419, "<svg class=\"developer-index__card-chevron\" xmlns=\"http://www.w3.org/2000/svg\" width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\" b-6eh7ogt3z2><path d=\"M9 18l6-6-6-6\" b-6eh7ogt3z2></path></svg>");
            __builder2.CloseElement();

            __builder2.AddMarkupContent(420, "\r\n\r\n                    ");
            // Contests card, the last content card, sequence numbers 421 to 441, linking under
            // /admin.
            __builder2.OpenElement(421, "a");
            __builder2.AddAttribute(422, "class", "developer-index__card os-card");
            __builder2.AddAttribute(423, "href", "/admin/contests");
            __builder2.AddAttribute(424, "data-testid", "admin-card-contests");
            __builder2.AddAttribute(425, "aria-label", L["Admin_ContestsTitle"] + " — " + L["Admin_ContestsDesc"]);
            __builder2.AddAttribute(426, "b-6eh7ogt3z2");
            __builder2.AddMarkupContent(427, "<div class=\"developer-index__card-icon\" aria-hidden=\"true\" b-6eh7ogt3z2><svg xmlns=\"http://www.w3.org/2000/svg\" width=\"28\" height=\"28\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.75\" stroke-linecap=\"round\" stroke-linejoin=\"round\" b-6eh7ogt3z2><path d=\"M8 21h8M12 17v4\" b-6eh7ogt3z2></path>\r\n                                <path d=\"M17 4h3a1 1 0 0 1 1 1v3a4 4 0 0 1-4 4M7 4H4a1 1 0 0 0-1 1v3a4 4 0 0 0 4 4\" b-6eh7ogt3z2></path>\r\n                                <path d=\"M17 4H7v6a5 5 0 0 0 10 0V4z\" b-6eh7ogt3z2></path></svg></div>\r\n                        ");
            __builder2.OpenElement(428, "div");
            __builder2.AddAttribute(429, "class", "developer-index__card-body");
            __builder2.AddAttribute(430, "b-6eh7ogt3z2");
            __builder2.OpenElement(431, "span");
            __builder2.AddAttribute(432, "class", "developer-index__card-title");
            __builder2.AddAttribute(433, "b-6eh7ogt3z2");
            __builder2.AddContent(434, L["Admin_ContestsTitle"]);
            __builder2.CloseElement();
            __builder2.AddMarkupContent(435, "\r\n                            ");
            __builder2.OpenElement(436, "span");
            __builder2.AddAttribute(437, "class", "developer-index__card-description");
            __builder2.AddAttribute(438, "b-6eh7ogt3z2");
            __builder2.AddContent(439, L["Admin_ContestsDesc"]);
            __builder2.CloseElement();
            __builder2.CloseElement();
            __builder2.AddMarkupContent(440, "\r\n                        ");
            __builder2.AddMarkupContent(441, "<svg class=\"developer-index__card-chevron\" xmlns=\"http://www.w3.org/2000/svg\" width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\" b-6eh7ogt3z2><path d=\"M9 18l6-6-6-6\" b-6eh7ogt3z2></path></svg>");
            __builder2.CloseElement();
            // Closes the content grid, then the content section on the next line.
            __builder2.CloseElement();
            __builder2.CloseElement();

            __builder2.AddMarkupContent(442, "\r\n\r\n            ");
            // Monetization section with seven cards. Five link under /management/revenue-share;
            // ads and finance are direct /management children.
            __builder2.OpenElement(443, "section");
            __builder2.AddAttribute(444, "class", "developer-index__section");
            __builder2.AddAttribute(445, "data-testid", "admin-section-monetization");
            __builder2.AddAttribute(446, "aria-labelledby", "admin-section-monetization-heading");
            __builder2.AddAttribute(447, "b-6eh7ogt3z2");
            __builder2.OpenElement(448, "h2");
            __builder2.AddAttribute(449, "class", "developer-index__section-heading");
            __builder2.AddAttribute(450, "id", "admin-section-monetization-heading");
            __builder2.AddAttribute(451, "b-6eh7ogt3z2");
            __builder2.AddMarkupContent(452, "<span class=\"developer-index__section-accent\" aria-hidden=\"true\" b-6eh7ogt3z2></span>\r\n                    ");
            __builder2.OpenElement(453, "span");
            __builder2.AddAttribute(454, "class", "developer-index__section-label");
            __builder2.AddAttribute(455, "b-6eh7ogt3z2");
            // Label from Admin_Section_Monetization.
            __builder2.AddContent(456, L["Admin_Section_Monetization"]);
            __builder2.CloseElement();
            __builder2.AddMarkupContent(457, "\r\n                    <span class=\"developer-index__section-rule\" aria-hidden=\"true\" b-6eh7ogt3z2></span>");
            __builder2.CloseElement();
            __builder2.AddMarkupContent(458, "\r\n                ");
            __builder2.OpenElement(459, "div");
            __builder2.AddAttribute(460, "class", "developer-index__grid");
            __builder2.AddAttribute(461, "b-6eh7ogt3z2");

            // Ads card. The test id says ads and the keys say AdsRuntime; the href is
            // /management/ads.
            __builder2.OpenElement(462, "a");
            __builder2.AddAttribute(463, "class", "developer-index__card os-card");
            __builder2.AddAttribute(464, "href", "/management/ads");
            __builder2.AddAttribute(465, "data-testid", "admin-card-ads");
            __builder2.AddAttribute(466, "aria-label", L["Admin_AdsRuntimeTitle"] + " — " + L["Admin_AdsRuntimeDesc"]);
            __builder2.AddAttribute(467, "b-6eh7ogt3z2");
            __builder2.AddMarkupContent(468, "<div class=\"developer-index__card-icon\" aria-hidden=\"true\" b-6eh7ogt3z2><svg xmlns=\"http://www.w3.org/2000/svg\" width=\"28\" height=\"28\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.75\" stroke-linecap=\"round\" stroke-linejoin=\"round\" b-6eh7ogt3z2><rect x=\"3\" y=\"3\" width=\"18\" height=\"14\" rx=\"2\" b-6eh7ogt3z2></rect>\r\n                                <path d=\"M7 21h10\" b-6eh7ogt3z2></path><path d=\"M9 17v4\" b-6eh7ogt3z2></path><path d=\"M15 17v4\" b-6eh7ogt3z2></path>\r\n                                <path d=\"M8 8h8\" b-6eh7ogt3z2></path><path d=\"M8 12h5\" b-6eh7ogt3z2></path></svg></div>\r\n                        ");
            __builder2.OpenElement(469, "div");
            __builder2.AddAttribute(470, "class", "developer-index__card-body");
            __builder2.AddAttribute(471, "b-6eh7ogt3z2");
            __builder2.OpenElement(472, "span");
            __builder2.AddAttribute(473, "class", "developer-index__card-title");
            __builder2.AddAttribute(474, "b-6eh7ogt3z2");
            __builder2.AddContent(475, L["Admin_AdsRuntimeTitle"]);
            __builder2.CloseElement();
            __builder2.AddMarkupContent(476, "\r\n                            ");
            __builder2.OpenElement(477, "span");
            __builder2.AddAttribute(478, "class", "developer-index__card-description");
            __builder2.AddAttribute(479, "b-6eh7ogt3z2");
            __builder2.AddContent(480, L["Admin_AdsRuntimeDesc"]);
            __builder2.CloseElement();
            __builder2.CloseElement();
            __builder2.AddMarkupContent(481, "\r\n                        ");
            __builder2.AddMarkupContent(482, "<svg class=\"developer-index__card-chevron\" xmlns=\"http://www.w3.org/2000/svg\" width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\" b-6eh7ogt3z2><path d=\"M9 18l6-6-6-6\" b-6eh7ogt3z2></path></svg>");
            __builder2.CloseElement();

            __builder2.AddMarkupContent(483, "\r\n\r\n                    ");
            // Reconciliation card, the first of five revenue-share links here. Its test id leaves
            // out the revenue-share segment, as do the other four.
            __builder2.OpenElement(484, "a");
            __builder2.AddAttribute(485, "class", "developer-index__card os-card");
            __builder2.AddAttribute(486, "href", "/management/revenue-share/reconciliation");
            __builder2.AddAttribute(487, "data-testid", "admin-card-reconciliation");
            __builder2.AddAttribute(488, "aria-label", L["Admin_ReconciliationTitle"] + " — " + L["Admin_ReconciliationDesc"]);
            __builder2.AddAttribute(489, "b-6eh7ogt3z2");
            __builder2.AddMarkupContent(490, "<div class=\"developer-index__card-icon\" aria-hidden=\"true\" b-6eh7ogt3z2><svg xmlns=\"http://www.w3.org/2000/svg\" width=\"28\" height=\"28\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.75\" stroke-linecap=\"round\" stroke-linejoin=\"round\" b-6eh7ogt3z2><path d=\"M12 2v20M2 12h20M5 5l14 14M19 5L5 19\" b-6eh7ogt3z2></path></svg></div>\r\n                        ");
            __builder2.OpenElement(491, "div");
            __builder2.AddAttribute(492, "class", "developer-index__card-body");
            __builder2.AddAttribute(493, "b-6eh7ogt3z2");
            __builder2.OpenElement(494, "span");
            __builder2.AddAttribute(495, "class", "developer-index__card-title");
            __builder2.AddAttribute(496, "b-6eh7ogt3z2");
            __builder2.AddContent(497, L["Admin_ReconciliationTitle"]);
            __builder2.CloseElement();
            __builder2.AddMarkupContent(498, "\r\n                            ");
            __builder2.OpenElement(499, "span");
            __builder2.AddAttribute(500, "class", "developer-index__card-description");
            __builder2.AddAttribute(501, "b-6eh7ogt3z2");
            __builder2.AddContent(502, L["Admin_ReconciliationDesc"]);
            __builder2.CloseElement();
            __builder2.CloseElement();
            __builder2.AddMarkupContent(503, "\r\n                        ");
            __builder2.AddMarkupContent(504, "<svg class=\"developer-index__card-chevron\" xmlns=\"http://www.w3.org/2000/svg\" width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\" b-6eh7ogt3z2><path d=\"M9 18l6-6-6-6\" b-6eh7ogt3z2></path></svg>");
            __builder2.CloseElement();

            __builder2.AddMarkupContent(505, "\r\n\r\n                    ");
            // Payouts card under /management/revenue-share.
            __builder2.OpenElement(506, "a");
            __builder2.AddAttribute(507, "class", "developer-index__card os-card");
            __builder2.AddAttribute(508, "href", "/management/revenue-share/payouts");
            __builder2.AddAttribute(509, "data-testid", "admin-card-payouts");
            __builder2.AddAttribute(510, "aria-label", L["Admin_PayoutsTitle"] + " — " + L["Admin_PayoutsDesc"]);
            __builder2.AddAttribute(511, "b-6eh7ogt3z2");
            __builder2.AddMarkupContent(512, "<div class=\"developer-index__card-icon\" aria-hidden=\"true\" b-6eh7ogt3z2><svg xmlns=\"http://www.w3.org/2000/svg\" width=\"28\" height=\"28\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.75\" stroke-linecap=\"round\" stroke-linejoin=\"round\" b-6eh7ogt3z2><path d=\"M2 12h20M16 6l6 6-6 6\" b-6eh7ogt3z2></path></svg></div>\r\n                        ");
            __builder2.OpenElement(513, "div");
            __builder2.AddAttribute(514, "class", "developer-index__card-body");
            __builder2.AddAttribute(515, "b-6eh7ogt3z2");
            __builder2.OpenElement(516, "span");
            __builder2.AddAttribute(517, "class", "developer-index__card-title");
            __builder2.AddAttribute(518, "b-6eh7ogt3z2");
            __builder2.AddContent(519, L["Admin_PayoutsTitle"]);
            __builder2.CloseElement();
            __builder2.AddMarkupContent(520, "\r\n                            ");
            __builder2.OpenElement(521, "span");
            __builder2.AddAttribute(522, "class", "developer-index__card-description");
            __builder2.AddAttribute(523, "b-6eh7ogt3z2");
            __builder2.AddContent(524, L["Admin_PayoutsDesc"]);
            __builder2.CloseElement();
            __builder2.CloseElement();
            __builder2.AddMarkupContent(525, "\r\n                        ");
            __builder2.AddMarkupContent(526, "<svg class=\"developer-index__card-chevron\" xmlns=\"http://www.w3.org/2000/svg\" width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\" b-6eh7ogt3z2><path d=\"M9 18l6-6-6-6\" b-6eh7ogt3z2></path></svg>");
            __builder2.CloseElement();

            __builder2.AddMarkupContent(527, "\r\n\r\n                    ");
            // Disputes card under /management/revenue-share.
            __builder2.OpenElement(528, "a");
            __builder2.AddAttribute(529, "class", "developer-index__card os-card");
            __builder2.AddAttribute(530, "href", "/management/revenue-share/disputes");
            __builder2.AddAttribute(531, "data-testid", "admin-card-disputes");
            __builder2.AddAttribute(532, "aria-label", L["Admin_DisputesTitle"] + " — " + L["Admin_DisputesDesc"]);
            __builder2.AddAttribute(533, "b-6eh7ogt3z2");
            __builder2.AddMarkupContent(534, "<div class=\"developer-index__card-icon\" aria-hidden=\"true\" b-6eh7ogt3z2><svg xmlns=\"http://www.w3.org/2000/svg\" width=\"28\" height=\"28\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.75\" stroke-linecap=\"round\" stroke-linejoin=\"round\" b-6eh7ogt3z2><path d=\"M21 11.5a8.38 8.38 0 0 1-.9 3.8 8.5 8.5 0 0 1-7.6 4.7 8.38 8.38 0 0 1-3.8-.9L3 21l1.9-5.7a8.38 8.38 0 0 1-.9-3.8 8.5 8.5 0 0 1 4.7-7.6 8.38 8.38 0 0 1 3.8-.9h.5a8.48 8.48 0 0 1 8 8v.5z\" b-6eh7ogt3z2></path></svg></div>\r\n                        ");
            __builder2.OpenElement(535, "div");
            __builder2.AddAttribute(536, "class", "developer-index__card-body");
            __builder2.AddAttribute(537, "b-6eh7ogt3z2");
            __builder2.OpenElement(538, "span");
            __builder2.AddAttribute(539, "class", "developer-index__card-title");
            __builder2.AddAttribute(540, "b-6eh7ogt3z2");
            __builder2.AddContent(541, L["Admin_DisputesTitle"]);
            __builder2.CloseElement();
            __builder2.AddMarkupContent(542, "\r\n                            ");
            __builder2.OpenElement(543, "span");
            __builder2.AddAttribute(544, "class", "developer-index__card-description");
            __builder2.AddAttribute(545, "b-6eh7ogt3z2");
            __builder2.AddContent(546, L["Admin_DisputesDesc"]);
            __builder2.CloseElement();
            __builder2.CloseElement();
            __builder2.AddMarkupContent(547, "\r\n                        ");
            __builder2.AddMarkupContent(548, "<svg class=\"developer-index__card-chevron\" xmlns=\"http://www.w3.org/2000/svg\" width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\" b-6eh7ogt3z2><path d=\"M9 18l6-6-6-6\" b-6eh7ogt3z2></path></svg>");
            __builder2.CloseElement();

            __builder2.AddMarkupContent(549, "\r\n\r\n                    ");
            // Fraud-review card. The href, test id and keys all carry the fraud-review name.
            __builder2.OpenElement(550, "a");
            __builder2.AddAttribute(551, "class", "developer-index__card os-card");
            __builder2.AddAttribute(552, "href", "/management/revenue-share/fraud-review");
            __builder2.AddAttribute(553, "data-testid", "admin-card-fraud-review");
            __builder2.AddAttribute(554, "aria-label", L["Admin_FraudReviewTitle"] + " — " + L["Admin_FraudReviewDesc"]);
            __builder2.AddAttribute(555, "b-6eh7ogt3z2");
            __builder2.AddMarkupContent(556, "<div class=\"developer-index__card-icon\" aria-hidden=\"true\" b-6eh7ogt3z2><svg xmlns=\"http://www.w3.org/2000/svg\" width=\"28\" height=\"28\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.75\" stroke-linecap=\"round\" stroke-linejoin=\"round\" b-6eh7ogt3z2><path d=\"M12 9v4M12 17h.01M10.29 3.86L1.82 18a2 2 0 0 0 1.71 3h16.94a2 2 0 0 0 1.71-3L13.71 3.86a2 2 0 0 0-3.42 0z\" b-6eh7ogt3z2></path></svg></div>\r\n                        ");
            __builder2.OpenElement(557, "div");
            __builder2.AddAttribute(558, "class", "developer-index__card-body");
            __builder2.AddAttribute(559, "b-6eh7ogt3z2");
            __builder2.OpenElement(560, "span");
            __builder2.AddAttribute(561, "class", "developer-index__card-title");
            __builder2.AddAttribute(562, "b-6eh7ogt3z2");
            __builder2.AddContent(563, L["Admin_FraudReviewTitle"]);
            __builder2.CloseElement();
            __builder2.AddMarkupContent(564, "\r\n                            ");
            __builder2.OpenElement(565, "span");
            __builder2.AddAttribute(566, "class", "developer-index__card-description");
            __builder2.AddAttribute(567, "b-6eh7ogt3z2");
            __builder2.AddContent(568, L["Admin_FraudReviewDesc"]);
            __builder2.CloseElement();
            __builder2.CloseElement();
            __builder2.AddMarkupContent(569, "\r\n                        ");
            __builder2.AddMarkupContent(570, "<svg class=\"developer-index__card-chevron\" xmlns=\"http://www.w3.org/2000/svg\" width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\" b-6eh7ogt3z2><path d=\"M9 18l6-6-6-6\" b-6eh7ogt3z2></path></svg>");
            __builder2.CloseElement();

            __builder2.AddMarkupContent(571, "\r\n\r\n                    ");
            // Ledger-adjustments card, the last revenue-share link in this grid.
            __builder2.OpenElement(572, "a");
            __builder2.AddAttribute(573, "class", "developer-index__card os-card");
            __builder2.AddAttribute(574, "href", "/management/revenue-share/ledger-adjustments");
            __builder2.AddAttribute(575, "data-testid", "admin-card-ledger-adjustments");
            __builder2.AddAttribute(576, "aria-label", L["Admin_LedgerAdjustmentsTitle"] + " — " + L["Admin_LedgerAdjustmentsDesc"]);
            __builder2.AddAttribute(577, "b-6eh7ogt3z2");
            __builder2.AddMarkupContent(578, "<div class=\"developer-index__card-icon\" aria-hidden=\"true\" b-6eh7ogt3z2><svg xmlns=\"http://www.w3.org/2000/svg\" width=\"28\" height=\"28\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.75\" stroke-linecap=\"round\" stroke-linejoin=\"round\" b-6eh7ogt3z2><path d=\"M9 11l3 3L22 4\" b-6eh7ogt3z2></path><path d=\"M21 12v7a2 2 0 0 1-2 2H5a2 2 0 0 1-2-2V5a2 2 0 0 1 2-2h11\" b-6eh7ogt3z2></path></svg></div>\r\n                        ");
            __builder2.OpenElement(579, "div");
            __builder2.AddAttribute(580, "class", "developer-index__card-body");
            __builder2.AddAttribute(581, "b-6eh7ogt3z2");
            __builder2.OpenElement(582, "span");
            __builder2.AddAttribute(583, "class", "developer-index__card-title");
            __builder2.AddAttribute(584, "b-6eh7ogt3z2");
            __builder2.AddContent(585, L["Admin_LedgerAdjustmentsTitle"]);
            __builder2.CloseElement();
            __builder2.AddMarkupContent(586, "\r\n                            ");
            __builder2.OpenElement(587, "span");
            __builder2.AddAttribute(588, "class", "developer-index__card-description");
            __builder2.AddAttribute(589, "b-6eh7ogt3z2");
            __builder2.AddContent(590, L["Admin_LedgerAdjustmentsDesc"]);
            __builder2.CloseElement();
            __builder2.CloseElement();
            __builder2.AddMarkupContent(591, "\r\n                        ");
            __builder2.AddMarkupContent(592, "<svg class=\"developer-index__card-chevron\" xmlns=\"http://www.w3.org/2000/svg\" width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\" b-6eh7ogt3z2><path d=\"M9 18l6-6-6-6\" b-6eh7ogt3z2></path></svg>");
            __builder2.CloseElement();

            __builder2.AddMarkupContent(593, "\r\n\r\n                    ");
            // Finance card, the last monetization card, sequence numbers 594 to 614, linking
            // straight to /management/finance.
            __builder2.OpenElement(594, "a");
            __builder2.AddAttribute(595, "class", "developer-index__card os-card");
            __builder2.AddAttribute(596, "href", "/management/finance");
            __builder2.AddAttribute(597, "data-testid", "admin-card-finance");
            __builder2.AddAttribute(598, "aria-label", L["Admin_FinanceTitle"] + " — " + L["Admin_FinanceDesc"]);
            __builder2.AddAttribute(599, "b-6eh7ogt3z2");
            __builder2.AddMarkupContent(600, "<div class=\"developer-index__card-icon\" aria-hidden=\"true\" b-6eh7ogt3z2><svg xmlns=\"http://www.w3.org/2000/svg\" width=\"28\" height=\"28\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.75\" stroke-linecap=\"round\" stroke-linejoin=\"round\" b-6eh7ogt3z2><path d=\"M12 1v22\" b-6eh7ogt3z2></path><path d=\"M17 5H9.5a3.5 3.5 0 0 0 0 7h5a3.5 3.5 0 0 1 0 7H6\" b-6eh7ogt3z2></path></svg></div>\r\n                        ");
            __builder2.OpenElement(601, "div");
            __builder2.AddAttribute(602, "class", "developer-index__card-body");
            __builder2.AddAttribute(603, "b-6eh7ogt3z2");
            __builder2.OpenElement(604, "span");
            __builder2.AddAttribute(605, "class", "developer-index__card-title");
            __builder2.AddAttribute(606, "b-6eh7ogt3z2");
            __builder2.AddContent(607, L["Admin_FinanceTitle"]);
            __builder2.CloseElement();
            __builder2.AddMarkupContent(608, "\r\n                            ");
            __builder2.OpenElement(609, "span");
            __builder2.AddAttribute(610, "class", "developer-index__card-description");
            __builder2.AddAttribute(611, "b-6eh7ogt3z2");
            __builder2.AddContent(612, L["Admin_FinanceDesc"]);
            __builder2.CloseElement();
            __builder2.CloseElement();
            __builder2.AddMarkupContent(613, "\r\n                        ");
            __builder2.AddMarkupContent(614, "<svg class=\"developer-index__card-chevron\" xmlns=\"http://www.w3.org/2000/svg\" width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\" b-6eh7ogt3z2><path d=\"M9 18l6-6-6-6\" b-6eh7ogt3z2></path></svg>");
            __builder2.CloseElement();
            // Closes the monetization grid, then the section on the next line.
            __builder2.CloseElement();
            __builder2.CloseElement();

            __builder2.AddMarkupContent(615, "\r\n\r\n            ");
            // People section with five cards. Users, speakers and voice requests link under
            // /admin. The account-closure card links under /management/revenue-share, so not every
            // revenue-share link sits in the monetization section.
            __builder2.OpenElement(616, "section");
            __builder2.AddAttribute(617, "class", "developer-index__section");
            __builder2.AddAttribute(618, "data-testid", "admin-section-people");
            __builder2.AddAttribute(619, "aria-labelledby", "admin-section-people-heading");
            __builder2.AddAttribute(620, "b-6eh7ogt3z2");
            __builder2.OpenElement(621, "h2");
            __builder2.AddAttribute(622, "class", "developer-index__section-heading");
            __builder2.AddAttribute(623, "id", "admin-section-people-heading");
            __builder2.AddAttribute(624, "b-6eh7ogt3z2");
            __builder2.AddMarkupContent(625, "<span class=\"developer-index__section-accent\" aria-hidden=\"true\" b-6eh7ogt3z2></span>\r\n                    ");
            __builder2.OpenElement(626, "span");
            __builder2.AddAttribute(627, "class", "developer-index__section-label");
            __builder2.AddAttribute(628, "b-6eh7ogt3z2");
            __builder2.AddContent(629, L["Admin_Section_People"]);
            __builder2.CloseElement();
            __builder2.AddMarkupContent(630, "\r\n                    <span class=\"developer-index__section-rule\" aria-hidden=\"true\" b-6eh7ogt3z2></span>");
            __builder2.CloseElement();
            __builder2.AddMarkupContent(631, "\r\n                ");
            __builder2.OpenElement(632, "div");
            __builder2.AddAttribute(633, "class", "developer-index__grid");
            __builder2.AddAttribute(634, "b-6eh7ogt3z2");

            // Users card, first in the people grid, linking to /admin/users.
            __builder2.OpenElement(635, "a");
            __builder2.AddAttribute(636, "class", "developer-index__card os-card");
            __builder2.AddAttribute(637, "href", "/admin/users");
            __builder2.AddAttribute(638, "data-testid", "admin-card-users");
            __builder2.AddAttribute(639, "aria-label", L["Admin_UsersTitle"] + " — " + L["Admin_UsersDesc"]);
            __builder2.AddAttribute(640, "b-6eh7ogt3z2");
            __builder2.AddMarkupContent(641, "<div class=\"developer-index__card-icon\" aria-hidden=\"true\" b-6eh7ogt3z2><svg xmlns=\"http://www.w3.org/2000/svg\" width=\"28\" height=\"28\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.75\" stroke-linecap=\"round\" stroke-linejoin=\"round\" b-6eh7ogt3z2><path d=\"M16 21v-2a4 4 0 0 0-4-4H6a4 4 0 0 0-4 4v2\" b-6eh7ogt3z2></path>\r\n                                <circle cx=\"9\" cy=\"7\" r=\"4\" b-6eh7ogt3z2></circle>\r\n                                <path d=\"M22 21v-2a4 4 0 0 0-3-3.87\" b-6eh7ogt3z2></path>\r\n                                <path d=\"M16 3.13a4 4 0 0 1 0 7.75\" b-6eh7ogt3z2></path></svg></div>\r\n                        ");
            __builder2.OpenElement(642, "div");
            __builder2.AddAttribute(643, "class", "developer-index__card-body");
            __builder2.AddAttribute(644, "b-6eh7ogt3z2");
            __builder2.OpenElement(645, "span");
            __builder2.AddAttribute(646, "class", "developer-index__card-title");
            __builder2.AddAttribute(647, "b-6eh7ogt3z2");
            __builder2.AddContent(648, L["Admin_UsersTitle"]);
            __builder2.CloseElement();
            __builder2.AddMarkupContent(649, "\r\n                            ");
            __builder2.OpenElement(650, "span");
            __builder2.AddAttribute(651, "class", "developer-index__card-description");
            __builder2.AddAttribute(652, "b-6eh7ogt3z2");
            __builder2.AddContent(653, L["Admin_UsersDesc"]);
            __builder2.CloseElement();
            __builder2.CloseElement();
            __builder2.AddMarkupContent(654, "\r\n                        ");
            __builder2.AddMarkupContent(655, "<svg class=\"developer-index__card-chevron\" xmlns=\"http://www.w3.org/2000/svg\" width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\" b-6eh7ogt3z2><path d=\"M9 18l6-6-6-6\" b-6eh7ogt3z2></path></svg>");
            __builder2.CloseElement();

            __builder2.AddMarkupContent(656, "\r\n\r\n                    ");
            // Speakers card. Its icon string is identical to the voice-requests card that follows.
            __builder2.OpenElement(657, "a");
            __builder2.AddAttribute(658, "class", "developer-index__card os-card");
            __builder2.AddAttribute(659, "href", "/admin/speakers");
            __builder2.AddAttribute(660, "data-testid", "admin-card-speakers");
            __builder2.AddAttribute(661, "aria-label", L["Admin_SpeakersTitle"] + " — " + L["Admin_SpeakersDesc"]);
            __builder2.AddAttribute(662, "b-6eh7ogt3z2");
            __builder2.AddMarkupContent(663, "<div class=\"developer-index__card-icon\" aria-hidden=\"true\" b-6eh7ogt3z2><svg xmlns=\"http://www.w3.org/2000/svg\" width=\"28\" height=\"28\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.75\" stroke-linecap=\"round\" stroke-linejoin=\"round\" b-6eh7ogt3z2><path d=\"M12 1a3 3 0 0 0-3 3v8a3 3 0 0 0 6 0V4a3 3 0 0 0-3-3z\" b-6eh7ogt3z2></path>\r\n                                <path d=\"M19 10v2a7 7 0 0 1-14 0v-2\" b-6eh7ogt3z2></path><line x1=\"12\" y1=\"19\" x2=\"12\" y2=\"23\" b-6eh7ogt3z2></line>\r\n                                <line x1=\"8\" y1=\"23\" x2=\"16\" y2=\"23\" b-6eh7ogt3z2></line></svg></div>\r\n                        ");
            __builder2.OpenElement(664, "div");
            __builder2.AddAttribute(665, "class", "developer-index__card-body");
            __builder2.AddAttribute(666, "b-6eh7ogt3z2");
            __builder2.OpenElement(667, "span");
            __builder2.AddAttribute(668, "class", "developer-index__card-title");
            __builder2.AddAttribute(669, "b-6eh7ogt3z2");
            __builder2.AddContent(670, L["Admin_SpeakersTitle"]);
            __builder2.CloseElement();
            __builder2.AddMarkupContent(671, "\r\n                            ");
            __builder2.OpenElement(672, "span");
            __builder2.AddAttribute(673, "class", "developer-index__card-description");
            __builder2.AddAttribute(674, "b-6eh7ogt3z2");
            __builder2.AddContent(675, L["Admin_SpeakersDesc"]);
            __builder2.CloseElement();
            __builder2.CloseElement();
            __builder2.AddMarkupContent(676, "\r\n                        ");
            __builder2.AddMarkupContent(677, "<svg class=\"developer-index__card-chevron\" xmlns=\"http://www.w3.org/2000/svg\" width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\" b-6eh7ogt3z2><path d=\"M9 18l6-6-6-6\" b-6eh7ogt3z2></path></svg>");
            __builder2.CloseElement();

            __builder2.AddMarkupContent(678, "\r\n\r\n                    ");
            // Voice-requests card, with the same icon markup as speakers; the two are told apart
            // by title and description only.
            __builder2.OpenElement(679, "a");
            __builder2.AddAttribute(680, "class", "developer-index__card os-card");
            __builder2.AddAttribute(681, "href", "/admin/voice-requests");
            __builder2.AddAttribute(682, "data-testid", "admin-card-voice-requests");
            __builder2.AddAttribute(683, "aria-label", L["Admin_VoiceRequestsTitle"] + " — " + L["Admin_VoiceRequestsDesc"]);
            __builder2.AddAttribute(684, "b-6eh7ogt3z2");
            __builder2.AddMarkupContent(685, "<div class=\"developer-index__card-icon\" aria-hidden=\"true\" b-6eh7ogt3z2><svg xmlns=\"http://www.w3.org/2000/svg\" width=\"28\" height=\"28\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.75\" stroke-linecap=\"round\" stroke-linejoin=\"round\" b-6eh7ogt3z2><path d=\"M12 1a3 3 0 0 0-3 3v8a3 3 0 0 0 6 0V4a3 3 0 0 0-3-3z\" b-6eh7ogt3z2></path>\r\n                                <path d=\"M19 10v2a7 7 0 0 1-14 0v-2\" b-6eh7ogt3z2></path><line x1=\"12\" y1=\"19\" x2=\"12\" y2=\"23\" b-6eh7ogt3z2></line>\r\n                                <line x1=\"8\" y1=\"23\" x2=\"16\" y2=\"23\" b-6eh7ogt3z2></line></svg></div>\r\n                        ");
            __builder2.OpenElement(686, "div");
            __builder2.AddAttribute(687, "class", "developer-index__card-body");
            __builder2.AddAttribute(688, "b-6eh7ogt3z2");
            __builder2.OpenElement(689, "span");
            __builder2.AddAttribute(690, "class", "developer-index__card-title");
            __builder2.AddAttribute(691, "b-6eh7ogt3z2");
            __builder2.AddContent(692, L["Admin_VoiceRequestsTitle"]);
            __builder2.CloseElement();
            __builder2.AddMarkupContent(693, "\r\n                            ");
            __builder2.OpenElement(694, "span");
            __builder2.AddAttribute(695, "class", "developer-index__card-description");
            __builder2.AddAttribute(696, "b-6eh7ogt3z2");
            __builder2.AddContent(697, L["Admin_VoiceRequestsDesc"]);
            __builder2.CloseElement();
            __builder2.CloseElement();
            __builder2.AddMarkupContent(698, "\r\n                        ");
            __builder2.AddMarkupContent(699, "<svg class=\"developer-index__card-chevron\" xmlns=\"http://www.w3.org/2000/svg\" width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\" b-6eh7ogt3z2><path d=\"M9 18l6-6-6-6\" b-6eh7ogt3z2></path></svg>");
            __builder2.CloseElement();

            __builder2.AddMarkupContent(700, "\r\n\r\n                    ");
            // Account-closure card. Its href is under /management/revenue-share though it sits in
            // the people section; which section a card belongs to is set purely by where it is
            // written in this sequence, not by its path.
            __builder2.OpenElement(701, "a");
            __builder2.AddAttribute(702, "class", "developer-index__card os-card");
            __builder2.AddAttribute(703, "href", "/management/revenue-share/account-closure");
            __builder2.AddAttribute(704, "data-testid", "admin-card-account-closure");
            __builder2.AddAttribute(705, "aria-label", L["Admin_AccountClosureTitle"] + " — " + L["Admin_AccountClosureDesc"]);
            __builder2.AddAttribute(706, "b-6eh7ogt3z2");
            __builder2.AddMarkupContent(707, "<div class=\"developer-index__card-icon\" aria-hidden=\"true\" b-6eh7ogt3z2><svg xmlns=\"http://www.w3.org/2000/svg\" width=\"28\" height=\"28\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.75\" stroke-linecap=\"round\" stroke-linejoin=\"round\" b-6eh7ogt3z2><path d=\"M18 6L6 18M6 6l12 12\" b-6eh7ogt3z2></path></svg></div>\r\n                        ");
            __builder2.OpenElement(708, "div");
            __builder2.AddAttribute(709, "class", "developer-index__card-body");
            __builder2.AddAttribute(710, "b-6eh7ogt3z2");
            __builder2.OpenElement(711, "span");
            __builder2.AddAttribute(712, "class", "developer-index__card-title");
            __builder2.AddAttribute(713, "b-6eh7ogt3z2");
            __builder2.AddContent(714, L["Admin_AccountClosureTitle"]);
            __builder2.CloseElement();
            __builder2.AddMarkupContent(715, "\r\n                            ");
            __builder2.OpenElement(716, "span");
            __builder2.AddAttribute(717, "class", "developer-index__card-description");
            __builder2.AddAttribute(718, "b-6eh7ogt3z2");
            __builder2.AddContent(719, L["Admin_AccountClosureDesc"]);
            __builder2.CloseElement();
            __builder2.CloseElement();
            __builder2.AddMarkupContent(720, "\r\n                        ");
            __builder2.AddMarkupContent(721, "<svg class=\"developer-index__card-chevron\" xmlns=\"http://www.w3.org/2000/svg\" width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\" b-6eh7ogt3z2><path d=\"M9 18l6-6-6-6\" b-6eh7ogt3z2></path></svg>");
            __builder2.CloseElement();

            __builder2.AddMarkupContent(722, "\r\n\r\n                    ");
            // Last people card, sequence numbers 723 to 743, linking to a /management path. Its
            // test id and keys use the same name as that path segment.
            __builder2.OpenElement(723, "a");
            __builder2.AddAttribute(724, "class", "developer-index__card os-card");
            __builder2.AddAttribute(725, "href", "/management/auth0-orphans");
            __builder2.AddAttribute(726, "data-testid", "admin-card-auth0-orphans");
            __builder2.AddAttribute(727, "aria-label", L["Admin_Auth0OrphansTitle"] + " — " + L["Admin_Auth0OrphansDesc"]);
            __builder2.AddAttribute(728, "b-6eh7ogt3z2");
            __builder2.AddMarkupContent(729, "<div class=\"developer-index__card-icon\" aria-hidden=\"true\" b-6eh7ogt3z2><svg xmlns=\"http://www.w3.org/2000/svg\" width=\"28\" height=\"28\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.75\" stroke-linecap=\"round\" stroke-linejoin=\"round\" b-6eh7ogt3z2><circle cx=\"12\" cy=\"13\" r=\"8\" b-6eh7ogt3z2></circle>\r\n                                <path d=\"M12 9v4m0 4v.01\" b-6eh7ogt3z2></path>\r\n                                <path d=\"M7 13H4m13 0h3\" b-6eh7ogt3z2></path></svg></div>\r\n                        ");
            __builder2.OpenElement(730, "div");
            __builder2.AddAttribute(731, "class", "developer-index__card-body");
            __builder2.AddAttribute(732, "b-6eh7ogt3z2");
            __builder2.OpenElement(733, "span");
            __builder2.AddAttribute(734, "class", "developer-index__card-title");
            __builder2.AddAttribute(735, "b-6eh7ogt3z2");
            __builder2.AddContent(736, L["Admin_Auth0OrphansTitle"]);
            __builder2.CloseElement();
            __builder2.AddMarkupContent(737, "\r\n                            ");
            __builder2.OpenElement(738, "span");
            __builder2.AddAttribute(739, "class", "developer-index__card-description");
            __builder2.AddAttribute(740, "b-6eh7ogt3z2");
            __builder2.AddContent(741, L["Admin_Auth0OrphansDesc"]);
            __builder2.CloseElement();
            __builder2.CloseElement();
            __builder2.AddMarkupContent(742, "\r\n                        ");
            __builder2.AddMarkupContent(743, "<svg class=\"developer-index__card-chevron\" xmlns=\"http://www.w3.org/2000/svg\" width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\" b-6eh7ogt3z2><path d=\"M9 18l6-6-6-6\" b-6eh7ogt3z2></path></svg>");
            __builder2.CloseElement();
            // Closes the people grid, then the people section.
            __builder2.CloseElement();
            __builder2.CloseElement();

            __builder2.AddMarkupContent(744, "\r\n\r\n            ");
            // Support section with four cards, all linking under /admin: help articles, help
            // categories, FAQs and FAQ categories.
            __builder2.OpenElement(745, "section");
            __builder2.AddAttribute(746, "class", "developer-index__section");
            __builder2.AddAttribute(747, "data-testid", "admin-section-support");
            __builder2.AddAttribute(748, "aria-labelledby", "admin-section-support-heading");
            __builder2.AddAttribute(749, "b-6eh7ogt3z2");
            __builder2.OpenElement(750, "h2");
            __builder2.AddAttribute(751, "class", "developer-index__section-heading");
            __builder2.AddAttribute(752, "id", "admin-section-support-heading");
            __builder2.AddAttribute(753, "b-6eh7ogt3z2");
            __builder2.AddMarkupContent(754, "<span class=\"developer-index__section-accent\" aria-hidden=\"true\" b-6eh7ogt3z2></span>\r\n                    ");
            __builder2.OpenElement(755, "span");
            __builder2.AddAttribute(756, "class", "developer-index__section-label");
            __builder2.AddAttribute(757, "b-6eh7ogt3z2");
            __builder2.AddContent(758, L["Admin_Section_Support"]);
            __builder2.CloseElement();
            __builder2.AddMarkupContent(759, "\r\n                    <span class=\"developer-index__section-rule\" aria-hidden=\"true\" b-6eh7ogt3z2></span>");
            __builder2.CloseElement();
            __builder2.AddMarkupContent(760, "\r\n                ");
            __builder2.OpenElement(761, "div");
            __builder2.AddAttribute(762, "class", "developer-index__grid");
            __builder2.AddAttribute(763, "b-6eh7ogt3z2");

            // Help-articles card, sequence numbers 764 to 784.
            __builder2.OpenElement(764, "a");
            __builder2.AddAttribute(765, "class", "developer-index__card os-card");
            __builder2.AddAttribute(766, "href", "/admin/help-articles");
            __builder2.AddAttribute(767, "data-testid", "admin-card-help-articles");
            __builder2.AddAttribute(768, "aria-label", L["Admin_HelpArticlesTitle"] + " — " + L["Admin_HelpArticlesDesc"]);
            __builder2.AddAttribute(769, "b-6eh7ogt3z2");
            __builder2.AddMarkupContent(770, "<div class=\"developer-index__card-icon\" aria-hidden=\"true\" b-6eh7ogt3z2><svg xmlns=\"http://www.w3.org/2000/svg\" width=\"28\" height=\"28\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.75\" stroke-linecap=\"round\" stroke-linejoin=\"round\" b-6eh7ogt3z2><path d=\"M2 3h6a4 4 0 0 1 4 4v14a3 3 0 0 0-3-3H2z\" b-6eh7ogt3z2></path>\r\n                                <path d=\"M22 3h-6a4 4 0 0 0-4 4v14a3 3 0 0 1 3-3h7z\" b-6eh7ogt3z2></path></svg></div>\r\n                        ");
            __builder2.OpenElement(771, "div");
            __builder2.AddAttribute(772, "class", "developer-index__card-body");
            __builder2.AddAttribute(773, "b-6eh7ogt3z2");
            __builder2.OpenElement(774, "span");
            __builder2.AddAttribute(775, "class", "developer-index__card-title");
            __builder2.AddAttribute(776, "b-6eh7ogt3z2");
            __builder2.AddContent(777, L["Admin_HelpArticlesTitle"]);
            __builder2.CloseElement();
            __builder2.AddMarkupContent(778, "\r\n                            ");
            __builder2.OpenElement(779, "span");
            __builder2.AddAttribute(780, "class", "developer-index__card-description");
            __builder2.AddAttribute(781, "b-6eh7ogt3z2");
            __builder2.AddContent(782, L["Admin_HelpArticlesDesc"]);
            __builder2.CloseElement();
            __builder2.CloseElement();
            __builder2.AddMarkupContent(783, "\r\n                        ");
            __builder2.AddMarkupContent(784, "<svg class=\"developer-index__card-chevron\" xmlns=\"http://www.w3.org/2000/svg\" width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\" b-6eh7ogt3z2><path d=\"M9 18l6-6-6-6\" b-6eh7ogt3z2></path></svg>");
            __builder2.CloseElement();

            __builder2.AddMarkupContent(785, "\r\n\r\n                    ");
            // Help-categories card, keys Admin_HelpCategoriesTitle and Admin_HelpCategoriesDesc.
            __builder2.OpenElement(786, "a");
            __builder2.AddAttribute(787, "class", "developer-index__card os-card");
            __builder2.AddAttribute(788, "href", "/admin/help-categories");
            __builder2.AddAttribute(789, "data-testid", "admin-card-help-categories");
            __builder2.AddAttribute(790, "aria-label", L["Admin_HelpCategoriesTitle"] + " — " + L["Admin_HelpCategoriesDesc"]);
            __builder2.AddAttribute(791, "b-6eh7ogt3z2");
            __builder2.AddMarkupContent(792, "<div class=\"developer-index__card-icon\" aria-hidden=\"true\" b-6eh7ogt3z2><svg xmlns=\"http://www.w3.org/2000/svg\" width=\"28\" height=\"28\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.75\" stroke-linecap=\"round\" stroke-linejoin=\"round\" b-6eh7ogt3z2><path d=\"M3 7h18M3 12h18M3 17h18\" b-6eh7ogt3z2></path></svg></div>\r\n                        ");
            __builder2.OpenElement(793, "div");
            __builder2.AddAttribute(794, "class", "developer-index__card-body");
            __builder2.AddAttribute(795, "b-6eh7ogt3z2");
            __builder2.OpenElement(796, "span");
            __builder2.AddAttribute(797, "class", "developer-index__card-title");
            __builder2.AddAttribute(798, "b-6eh7ogt3z2");
            __builder2.AddContent(799, L["Admin_HelpCategoriesTitle"]);
            __builder2.CloseElement();
            __builder2.AddMarkupContent(800, "\r\n                            ");
            __builder2.OpenElement(801, "span");
            __builder2.AddAttribute(802, "class", "developer-index__card-description");
            __builder2.AddAttribute(803, "b-6eh7ogt3z2");
            __builder2.AddContent(804, L["Admin_HelpCategoriesDesc"]);
            __builder2.CloseElement();
            __builder2.CloseElement();
            __builder2.AddMarkupContent(805, "\r\n                        ");
            __builder2.AddMarkupContent(806, "<svg class=\"developer-index__card-chevron\" xmlns=\"http://www.w3.org/2000/svg\" width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\" b-6eh7ogt3z2><path d=\"M9 18l6-6-6-6\" b-6eh7ogt3z2></path></svg>");
            __builder2.CloseElement();

            __builder2.AddMarkupContent(807, "\r\n\r\n                    ");
            // FAQs card, test id admin-card-faqs, linking to /admin/faqs.
            __builder2.OpenElement(808, "a");
            __builder2.AddAttribute(809, "class", "developer-index__card os-card");
            __builder2.AddAttribute(810, "href", "/admin/faqs");
            __builder2.AddAttribute(811, "data-testid", "admin-card-faqs");
            __builder2.AddAttribute(812, "aria-label", L["Admin_FaqsTitle"] + " — " + L["Admin_FaqsDesc"]);
            __builder2.AddAttribute(813, "b-6eh7ogt3z2");
            __builder2.AddMarkupContent(814, "<div class=\"developer-index__card-icon\" aria-hidden=\"true\" b-6eh7ogt3z2><svg xmlns=\"http://www.w3.org/2000/svg\" width=\"28\" height=\"28\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.75\" stroke-linecap=\"round\" stroke-linejoin=\"round\" b-6eh7ogt3z2><circle cx=\"12\" cy=\"12\" r=\"10\" b-6eh7ogt3z2></circle><path d=\"M9.09 9a3 3 0 0 1 5.83 1c0 2-3 3-3 3\" b-6eh7ogt3z2></path>\r\n                                <line x1=\"12\" y1=\"17\" x2=\"12.01\" y2=\"17\" b-6eh7ogt3z2></line></svg></div>\r\n                        ");
            __builder2.OpenElement(815, "div");
            __builder2.AddAttribute(816, "class", "developer-index__card-body");
            __builder2.AddAttribute(817, "b-6eh7ogt3z2");
            __builder2.OpenElement(818, "span");
            __builder2.AddAttribute(819, "class", "developer-index__card-title");
            __builder2.AddAttribute(820, "b-6eh7ogt3z2");
            __builder2.AddContent(821, L["Admin_FaqsTitle"]);
            __builder2.CloseElement();
            __builder2.AddMarkupContent(822, "\r\n                            ");
            __builder2.OpenElement(823, "span");
            __builder2.AddAttribute(824, "class", "developer-index__card-description");
            __builder2.AddAttribute(825, "b-6eh7ogt3z2");
            __builder2.AddContent(826, L["Admin_FaqsDesc"]);
            __builder2.CloseElement();
            __builder2.CloseElement();
            __builder2.AddMarkupContent(827, "\r\n                        ");
            __builder2.AddMarkupContent(828, "<svg class=\"developer-index__card-chevron\" xmlns=\"http://www.w3.org/2000/svg\" width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\" b-6eh7ogt3z2><path d=\"M9 18l6-6-6-6\" b-6eh7ogt3z2></path></svg>");
            __builder2.CloseElement();

            __builder2.AddMarkupContent(829, "\r\n\r\n                    ");
            // FAQ-categories card, the last support card, ending at sequence number 850.
            __builder2.OpenElement(830, "a");
            __builder2.AddAttribute(831, "class", "developer-index__card os-card");
            __builder2.AddAttribute(832, "href", "/admin/faq-categories");
            __builder2.AddAttribute(833, "data-testid", "admin-card-faq-categories");
            __builder2.AddAttribute(834, "aria-label", L["Admin_FaqCategoriesTitle"] + " — " + L["Admin_FaqCategoriesDesc"]);
            __builder2.AddAttribute(835, "b-6eh7ogt3z2");
            __builder2.AddMarkupContent(836, "<div class=\"developer-index__card-icon\" aria-hidden=\"true\" b-6eh7ogt3z2><svg xmlns=\"http://www.w3.org/2000/svg\" width=\"28\" height=\"28\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.75\" stroke-linecap=\"round\" stroke-linejoin=\"round\" b-6eh7ogt3z2><rect x=\"3\" y=\"3\" width=\"7\" height=\"7\" b-6eh7ogt3z2></rect><rect x=\"14\" y=\"3\" width=\"7\" height=\"7\" b-6eh7ogt3z2></rect>\r\n                                <rect x=\"14\" y=\"14\" width=\"7\" height=\"7\" b-6eh7ogt3z2></rect><rect x=\"3\" y=\"14\" width=\"7\" height=\"7\" b-6eh7ogt3z2></rect></svg></div>\r\n                        ");
            __builder2.OpenElement(837, "div");
            __builder2.AddAttribute(838, "class", "developer-index__card-body");
            __builder2.AddAttribute(839, "b-6eh7ogt3z2");
            __builder2.OpenElement(840, "span");
            __builder2.AddAttribute(841, "class", "developer-index__card-title");
            __builder2.AddAttribute(842, "b-6eh7ogt3z2");
            __builder2.AddContent(843, L["Admin_FaqCategoriesTitle"]);
            __builder2.CloseElement();
            __builder2.AddMarkupContent(844, "\r\n                            ");
            __builder2.OpenElement(845, "span");
            __builder2.AddAttribute(846, "class", "developer-index__card-description");
            __builder2.AddAttribute(847, "b-6eh7ogt3z2");
            __builder2.AddContent(848, L["Admin_FaqCategoriesDesc"]);
            __builder2.CloseElement();
            __builder2.CloseElement();
            __builder2.AddMarkupContent(849, "\r\n                        ");
            __builder2.AddMarkupContent(850, "<svg class=\"developer-index__card-chevron\" xmlns=\"http://www.w3.org/2000/svg\" width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\" b-6eh7ogt3z2><path d=\"M9 18l6-6-6-6\" b-6eh7ogt3z2></path></svg>");
            __builder2.CloseElement();
            __builder2.CloseElement();
            __builder2.CloseElement();

            __builder2.AddMarkupContent(851, "\r\n\r\n            ");
            // Compliance section, the seventh and last, with three cards numbered 871 to 935.
            __builder2.OpenElement(852, "section");
            __builder2.AddAttribute(853, "class", "developer-index__section");
            __builder2.AddAttribute(854, "data-testid", "admin-section-compliance");
            __builder2.AddAttribute(855, "aria-labelledby", "admin-section-compliance-heading");
            __builder2.AddAttribute(856, "b-6eh7ogt3z2");
            __builder2.OpenElement(857, "h2");
            __builder2.AddAttribute(858, "class", "developer-index__section-heading");
            __builder2.AddAttribute(859, "id", "admin-section-compliance-heading");
            __builder2.AddAttribute(860, "b-6eh7ogt3z2");
            __builder2.AddMarkupContent(861, "<span class=\"developer-index__section-accent\" aria-hidden=\"true\" b-6eh7ogt3z2></span>\r\n                    ");
            __builder2.OpenElement(862, "span");
            __builder2.AddAttribute(863, "class", "developer-index__section-label");
            __builder2.AddAttribute(864, "b-6eh7ogt3z2");
            __builder2.AddContent(865, L["Admin_Section_Compliance"]);
            __builder2.CloseElement();
            __builder2.AddMarkupContent(866, "\r\n                    <span class=\"developer-index__section-rule\" aria-hidden=\"true\" b-6eh7ogt3z2></span>");
            __builder2.CloseElement();
            __builder2.AddMarkupContent(867, "\r\n                ");
            __builder2.OpenElement(868, "div");
            __builder2.AddAttribute(869, "class", "developer-index__grid");
            __builder2.AddAttribute(870, "b-6eh7ogt3z2");
            // Legal-documents card, the only /admin link in compliance. Its icon string has the
            // same elements as the audit-log card's and differs only in whitespace.
            __builder2.OpenElement(871, "a");
            __builder2.AddAttribute(872, "class", "developer-index__card os-card");
            __builder2.AddAttribute(873, "href", "/admin/legal-documents");
            __builder2.AddAttribute(874, "data-testid", "admin-card-legal-documents");
            __builder2.AddAttribute(875, "aria-label", L["Admin_LegalDocumentsTitle"] + " — " + L["Admin_LegalDocumentsDesc"]);
            __builder2.AddAttribute(876, "b-6eh7ogt3z2");
            __builder2.AddMarkupContent(877, "<div class=\"developer-index__card-icon\" aria-hidden=\"true\" b-6eh7ogt3z2><svg xmlns=\"http://www.w3.org/2000/svg\" width=\"28\" height=\"28\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.75\" stroke-linecap=\"round\" stroke-linejoin=\"round\" b-6eh7ogt3z2><path d=\"M14 2H6a2 2 0 0 0-2 2v16a2 2 0 0 0 2 2h12a2 2 0 0 0 2-2V8z\" b-6eh7ogt3z2></path>\r\n                                <polyline points=\"14 2 14 8 20 8\" b-6eh7ogt3z2></polyline>\r\n                                <line x1=\"16\" y1=\"13\" x2=\"8\" y2=\"13\" b-6eh7ogt3z2></line><line x1=\"16\" y1=\"17\" x2=\"8\" y2=\"17\" b-6eh7ogt3z2></line></svg></div>\r\n                        ");
            __builder2.OpenElement(878, "div");
            __builder2.AddAttribute(879, "class", "developer-index__card-body");
            __builder2.AddAttribute(880, "b-6eh7ogt3z2");
            __builder2.OpenElement(881, "span");
            __builder2.AddAttribute(882, "class", "developer-index__card-title");
            __builder2.AddAttribute(883, "b-6eh7ogt3z2");
            __builder2.AddContent(884, L["Admin_LegalDocumentsTitle"]);
            __builder2.CloseElement();
            __builder2.AddMarkupContent(885, "\r\n                            ");
            __builder2.OpenElement(886, "span");
            __builder2.AddAttribute(887, "class", "developer-index__card-description");
            __builder2.AddAttribute(888, "b-6eh7ogt3z2");
            __builder2.AddContent(889, L["Admin_LegalDocumentsDesc"]);
            __builder2.CloseElement();
            __builder2.CloseElement();
            __builder2.AddMarkupContent(890, "\r\n                        ");
            __builder2.AddMarkupContent(891, "<svg class=\"developer-index__card-chevron\" xmlns=\"http://www.w3.org/2000/svg\" width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\" b-6eh7ogt3z2><path d=\"M9 18l6-6-6-6\" b-6eh7ogt3z2></path></svg>");
            __builder2.CloseElement();

            __builder2.AddMarkupContent(892, "\r\n\r\n                    ");
            // Audit-log card, linking to /management/audit-log with no query string.
            __builder2.OpenElement(893, "a");
            __builder2.AddAttribute(894, "class", "developer-index__card os-card");
            __builder2.AddAttribute(895, "href", "/management/audit-log");
            __builder2.AddAttribute(896, "data-testid", "admin-card-audit-log");
            __builder2.AddAttribute(897, "aria-label", L["Admin_AuditLogTitle"] + " — " + L["Admin_AuditLogDesc"]);
            __builder2.AddAttribute(898, "b-6eh7ogt3z2");
            __builder2.AddMarkupContent(899, "<div class=\"developer-index__card-icon\" aria-hidden=\"true\" b-6eh7ogt3z2><svg xmlns=\"http://www.w3.org/2000/svg\" width=\"28\" height=\"28\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.75\" stroke-linecap=\"round\" stroke-linejoin=\"round\" b-6eh7ogt3z2><path d=\"M14 2H6a2 2 0 0 0-2 2v16a2 2 0 0 0 2 2h12a2 2 0 0 0 2-2V8z\" b-6eh7ogt3z2></path><polyline points=\"14 2 14 8 20 8\" b-6eh7ogt3z2></polyline><line x1=\"16\" y1=\"13\" x2=\"8\" y2=\"13\" b-6eh7ogt3z2></line><line x1=\"16\" y1=\"17\" x2=\"8\" y2=\"17\" b-6eh7ogt3z2></line></svg></div>\r\n                        ");
            __builder2.OpenElement(900, "div");
            __builder2.AddAttribute(901, "class", "developer-index__card-body");
            __builder2.AddAttribute(902, "b-6eh7ogt3z2");
            __builder2.OpenElement(903, "span");
            __builder2.AddAttribute(904, "class", "developer-index__card-title");
            __builder2.AddAttribute(905, "b-6eh7ogt3z2");
            __builder2.AddContent(906, L["Admin_AuditLogTitle"]);
            __builder2.CloseElement();
            __builder2.AddMarkupContent(907, "\r\n                            ");
            __builder2.OpenElement(908, "span");
            __builder2.AddAttribute(909, "class", "developer-index__card-description");
            __builder2.AddAttribute(910, "b-6eh7ogt3z2");
            __builder2.AddContent(911, L["Admin_AuditLogDesc"]);
            __builder2.CloseElement();
            __builder2.CloseElement();
            __builder2.AddMarkupContent(912, "\r\n                        ");
            __builder2.AddMarkupContent(913, "<svg class=\"developer-index__card-chevron\" xmlns=\"http://www.w3.org/2000/svg\" width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\" b-6eh7ogt3z2><path d=\"M9 18l6-6-6-6\" b-6eh7ogt3z2></path></svg>");
            __builder2.CloseElement();

            __builder2.AddMarkupContent(914, "\r\n\r\n                    ");
            // Credit audit card. Its href is the audit-log path plus the query string
            // category=credit. Whether that narrows the list is up to the page it opens, since
            // this page only builds the link.
            __builder2.OpenElement(915, "a");
            __builder2.AddAttribute(916, "class", "developer-index__card os-card");
            __builder2.AddAttribute(917, "href", "/management/audit-log?category=credit");
            __builder2.AddAttribute(918, "data-testid", "admin-card-credit-audit");
            __builder2.AddAttribute(919, "aria-label", L["Admin_CreditAuditLogTitle"] + " — " + L["Admin_CreditAuditLogDesc"]);
            __builder2.AddAttribute(920, "b-6eh7ogt3z2");
            __builder2.AddMarkupContent(921, "<div class=\"developer-index__card-icon\" aria-hidden=\"true\" b-6eh7ogt3z2><svg xmlns=\"http://www.w3.org/2000/svg\" width=\"28\" height=\"28\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.75\" stroke-linecap=\"round\" stroke-linejoin=\"round\" b-6eh7ogt3z2><path d=\"M14 2H6a2 2 0 0 0-2 2v16a2 2 0 0 0 2 2h12a2 2 0 0 0 2-2V8z\" b-6eh7ogt3z2></path>\r\n                                <polyline points=\"14 2 14 8 20 8\" b-6eh7ogt3z2></polyline>\r\n                                <line x1=\"8\" y1=\"13\" x2=\"16\" y2=\"13\" b-6eh7ogt3z2></line><line x1=\"8\" y1=\"17\" x2=\"16\" y2=\"17\" b-6eh7ogt3z2></line>\r\n                                <circle cx=\"8\" cy=\"9\" r=\"1.5\" b-6eh7ogt3z2></circle></svg></div>\r\n                        ");
            __builder2.OpenElement(922, "div");
            __builder2.AddAttribute(923, "class", "developer-index__card-body");
            __builder2.AddAttribute(924, "b-6eh7ogt3z2");
            __builder2.OpenElement(925, "span");
            __builder2.AddAttribute(926, "class", "developer-index__card-title");
            __builder2.AddAttribute(927, "b-6eh7ogt3z2");
            __builder2.AddContent(928, L["Admin_CreditAuditLogTitle"]);
            __builder2.CloseElement();
            __builder2.AddMarkupContent(929, "\r\n                            ");
            __builder2.OpenElement(930, "span");
            __builder2.AddAttribute(931, "class", "developer-index__card-description");
            __builder2.AddAttribute(932, "b-6eh7ogt3z2");
            __builder2.AddContent(933, L["Admin_CreditAuditLogDesc"]);
            __builder2.CloseElement();
            __builder2.CloseElement();
            __builder2.AddMarkupContent(934, "\r\n                        ");
            __builder2.AddMarkupContent(935, "<svg class=\"developer-index__card-chevron\" xmlns=\"http://www.w3.org/2000/svg\" width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\" b-6eh7ogt3z2><path d=\"M9 18l6-6-6-6\" b-6eh7ogt3z2></path></svg>");
            __builder2.CloseElement();
            // Closes the compliance grid, then on the next line the compliance section.
            __builder2.CloseElement();
            __builder2.CloseElement();
            // Closes the nav that wraps all seven sections.
            __builder2.CloseElement();
            // Closes the root div, the first element the fragment opened. After this the fragment
            // has no open elements, which must hold when the lambda returns.
            __builder2.CloseElement();
        }
        ));
        // Closes the AuthGate component. Its two parameters and the ChildContent attribute were
        // all added directly after OpenComponent and before this call, the only place component
        // attributes may go.
        __builder.CloseComponent();
    }
}
