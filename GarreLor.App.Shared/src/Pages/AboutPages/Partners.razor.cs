/*
 * Renders the partners page by building its render tree by hand. The page holds Open Graph and
 * JSON-LD metadata, a hero with a back link to /about, localized text sections, one card per entry
 * in the partner list, and a partner inquiry form. Visible text comes from the injected string
 * localizer, and the Scope attribute is added to the emitted elements so the page's scoped
 * stylesheet applies. Each form input is bound to a FormState instance through an oninput binder.
 * Submit sets the busy flag, checks the honeypot, sends a PartnerInquiryRequest through the API
 * client and then sets either the success flag or the error text, which BuildRenderTree reads on
 * the next render to show a success block, an alert, or a disabled busy button.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Pages.AboutPages;

/// <summary>
/// The route literal here is repeated as separate strings in the BuildAbsoluteUrl call and the
/// JSON-LD builder call, so a changed route must be changed in all three places or the shared URL
/// and structured data will point at the old path.
/// </summary>
[Route("/about/partners")]
public class Partners : ComponentBase
{
    // Scoped CSS attribute of this page's stylesheet.
    private const string Scope = "b-tigurh730b";

    /// <summary>
    /// Each lookup reads .Value at once, so every render pulls the strings for the current UI
    /// culture rather than caching text in fields.
    /// </summary>
    [Inject] private IStringLocalizer<PartnersResource> L { get; set; } = default!;
    /// <summary>
    /// Used to turn the relative page path into an absolute URL for the Open Graph tags, and passed
    /// along to the JSON-LD builder.
    /// </summary>
    [Inject] private IShareUrlService ShareUrls { get; set; } = default!;
    /// <summary>
    /// Called from Submit and nowhere else in this component.
    /// </summary>
    [Inject] private IGarreLorApiClient ApiClient { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;

    /// <summary>
    /// The order of this list is the display order of the cards. TitleKey and DescriptionKey must
    /// exist in PartnersResource, or the localizer shows the key name itself. LogoPath values are
    /// static web asset paths served from the GarreLor.App.Shared library.
    /// </summary>
    private readonly List<Partner> _partners = new()
    {
        new Partner(
            TitleKey: "Partners_Microsoft_Title",
            DescriptionKey: "Partners_Microsoft_Description",
            Website: "https://www.microsoft.com",
            LogoPath: "/_content/GarreLor.App.Shared/images/partners/microsoft.png"),

        new Partner(
            TitleKey: "Partners_Auth0_Title",
            DescriptionKey: "Partners_Auth0_Description",
            Website: "https://www.auth0.com",
            LogoPath: "/_content/GarreLor.App.Shared/images/partners/auth0.png"),

        new Partner(
            TitleKey: "Partners_ElevenLabs_Title",
            DescriptionKey: "Partners_ElevenLabs_Description",
            Website: "https://elevenlabs.io/startup-grants",
            LogoPath: "/_content/GarreLor.App.Shared/images/partners/elevenlabs-grants.webp",
            // Dark-theme variant with white text.
            LogoPathDark: "/_content/GarreLor.App.Shared/images/partners/elevenlabs-grants-white.webp"),

        new Partner(
            TitleKey: "Partners_BriveRex_Title",
            DescriptionKey: "Partners_BriveRex_Description",
            Website: "https://www.briverex.io",
            LogoPath: "/_content/GarreLor.App.Shared/images/partners/briverex.png"),

        new Partner(
            TitleKey: "Partners_TaldalorPartner_Title",
            DescriptionKey: "Partners_TaldalorPartner_Description",
            Website: "https://www.franzundpartner.de",
            LogoPath: "/_content/GarreLor.App.Shared/images/partners/taldalor-und-partner.jpg"),
    };

    /// <summary>
    /// Holds the live values of the inquiry inputs. Each oninput binder writes one property, and
    /// Submit reads them all. Nothing here resets it, so the values stay after a successful submit
    /// even though the form is no longer rendered.
    /// </summary>
    private FormState _form = new();
    /// <summary>
    /// True while Submit runs. It disables the submit button and swaps its label, and a finally
    /// block clears it, so a thrown API call does not leave the button disabled.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// Set on an accepted inquiry and on a honeypot hit. Nothing in the component sets it back to
    /// false, so once true the form is replaced by the success message for the rest of the
    /// component's life.
    /// </summary>
    private bool _submitted;
    /// <summary>
    /// Localized failure text for the alert paragraph. Submit clears it at the start, so a retry
    /// hides the old error while the new request is in flight.
    /// </summary>
    private string? _error;

    /// <summary>
    /// Sequence numbers belong to source positions, not to element instances. The loop reuses the
    /// same numbers for every partner card, and the two sides of each conditional use ranges that
    /// do not overlap, which lets the diff match elements across renders. New elements need fresh
    /// numbers that don't collide with existing ones.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The sharing metadata uses the Partners_Meta* keys, which are separate from the heading
        // and subtitle keys shown in the hero.
        builder.OpenComponent<OpenGraphTags>(0);
        builder.AddComponentParameter(1, "Title", L["Partners_MetaTitle"].Value);
        builder.AddComponentParameter(2, "Description", L["Partners_MetaDescription"].Value);
        builder.AddComponentParameter(3, "PageUrl", ShareUrls.BuildAbsoluteUrl("/about/partners"));
        // Reuses the hero title and subtitle, and adds a parent label and path. The 'About' label
        // is a literal and is not localized like the rest of the page.
        builder.AddComponentParameter(4, "JsonLdDocument", SchemaOrgBuilder.BuildAboutDocument(
            ShareUrls,
            "/about/partners",
            L["Partners_Title"].Value,
            L["Partners_Subtitle"].Value,
            null,
            "About",
            "/about"));
        builder.CloseComponent();
        // Whitespace-only markup nodes like this one only reproduce spacing in the HTML output;
        // they have no effect on behavior.
        builder.AddMarkupContent(5, "\r\n\r\n");

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "os-page");
        builder.AddAttribute(8, "data-testid", "partners-page");
        // AddAttribute with just a name renders a valueless attribute. That is how the scoped
        // stylesheet's selectors match an element; an element emitted without it is not styled by
        // that sheet.
        builder.AddAttribute(9, Scope);

        builder.OpenComponent<PageHero>(10);
        builder.AddComponentParameter(11, "Title", L["Partners_Title"].Value);
        builder.AddComponentParameter(12, "Description", L["Partners_Subtitle"].Value);
        // The cast to RenderFragment lets the lambda travel as a component parameter. The lambda
        // writes to its own builder, crumb, and runs when PageHero renders the fragment, not while
        // this method runs.
        builder.AddAttribute(13, "Breadcrumb", (RenderFragment)(crumb =>
        {
            crumb.OpenElement(14, "a");
            crumb.AddAttribute(15, "class", "page-hero__back");
            crumb.AddAttribute(16, "href", "/about");
            crumb.AddAttribute(17, "data-testid", "partners-back");
            crumb.AddAttribute(18, Scope);
            // AddMarkupContent inserts raw HTML while AddContent escapes text. The arrow is raw
            // markup, but the localized label that follows is escaped, so translations cannot
            // inject HTML.
            crumb.AddMarkupContent(19, "← ");
            crumb.AddContent(20, L["Partners_BackToAbout"].Value);
            crumb.CloseElement();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(21, "\r\n\r\n    ");

        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "os-page__content");
        builder.AddAttribute(24, Scope);

        // How the partnerships work
        builder.OpenElement(25, "section");
        builder.AddAttribute(26, "class", "os-page__section");
        // This value must equal the id on the h2 inside this section. Both are literals, so rename
        // them together. The intro paragraph comes before that heading but stays inside the
        // labelled section.
        builder.AddAttribute(27, "aria-labelledby", "partners-how-heading-v2");
        builder.AddAttribute(28, Scope);
        builder.OpenElement(29, "p");
        builder.AddAttribute(30, "class", "os-page__body-text");
        builder.AddAttribute(31, Scope);
        builder.AddContent(32, L["Partners_Intro"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(33, "\r\n            ");
        builder.OpenElement(34, "h2");
        builder.AddAttribute(35, "id", "partners-how-heading-v2");
        builder.AddAttribute(36, "class", "os-page__section-heading");
        builder.AddAttribute(37, Scope);
        builder.AddContent(38, L["Partners_How_Heading"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(39, "\r\n            ");
        builder.OpenElement(40, "p");
        builder.AddAttribute(41, "class", "os-page__body-text");
        builder.AddAttribute(42, Scope);
        builder.AddContent(43, L["Partners_How_P1"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(44, "\r\n            ");
        builder.OpenElement(45, "p");
        builder.AddAttribute(46, "class", "os-page__body-text");
        builder.AddAttribute(47, Scope);
        builder.AddContent(48, L["Partners_How_P2"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(49, "\r\n\r\n        ");

        // Partner cards
        builder.OpenElement(50, "section");
        builder.AddAttribute(51, "class", "os-page__section");
        builder.AddAttribute(52, Scope);
        builder.OpenElement(53, "div");
        builder.AddAttribute(54, "class", "partners-v2__grid");
        builder.AddAttribute(55, Scope);
        // One article per partner, in list order. An empty list leaves the grid div empty with no
        // placeholder.
        foreach (var partner in _partners)
        {
            // Partners_Logo_Alt is a composite format string with the partner's localized title as
            // {0}. For example, a pattern 'Logo of {0}' with a title 'Acme' gives 'Logo of Acme'.
            // A translation that contains unmatched braces makes string.Format throw a
            // FormatException during rendering.
            var logoAlt = string.Format(L["Partners_Logo_Alt"].Value, L[partner.TitleKey].Value);

            builder.OpenElement(56, "article");
            builder.AddAttribute(57, "class", "partners-v2__card");
            builder.AddAttribute(58, Scope);

            builder.OpenElement(59, "div");
            builder.AddAttribute(60, "class", "partners-v2__logo-wrap");
            builder.AddAttribute(61, Scope);
            // With no dark path, a single img is shown in every theme. Otherwise two imgs are
            // emitted, with --light and --dark modifier classes that theme styles can use to show
            // one, and both carry the same alt text.
            if (partner.LogoPathDark == null)
            {
                builder.OpenElement(62, "img");
                builder.AddAttribute(63, "class", "partners-page__logo");
                builder.AddAttribute(64, "src", partner.LogoPath);
                builder.AddAttribute(65, "alt", logoAlt);
                builder.AddAttribute(66, "loading", "lazy");
                builder.AddAttribute(67, Scope);
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(68, "img");
                builder.AddAttribute(69, "class", "partners-page__logo partners-page__logo--light");
                builder.AddAttribute(70, "src", partner.LogoPath);
                builder.AddAttribute(71, "alt", logoAlt);
                builder.AddAttribute(72, "loading", "lazy");
                builder.AddAttribute(73, Scope);
                builder.CloseElement();
                builder.OpenElement(74, "img");
                builder.AddAttribute(75, "class", "partners-page__logo partners-page__logo--dark");
                builder.AddAttribute(76, "src", partner.LogoPathDark);
                builder.AddAttribute(77, "alt", logoAlt);
                builder.AddAttribute(78, "loading", "lazy");
                builder.AddAttribute(79, Scope);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(80, "\r\n                        ");

            builder.OpenElement(81, "div");
            builder.AddAttribute(82, "class", "partners-v2__card-body");
            builder.AddAttribute(83, Scope);
            builder.OpenElement(84, "h2");
            builder.AddAttribute(85, "class", "partners-v2__card-title");
            builder.AddAttribute(86, Scope);
            builder.AddContent(87, L[partner.TitleKey].Value);
            builder.CloseElement();
            builder.AddMarkupContent(88, "\r\n                            ");
            builder.OpenElement(89, "p");
            builder.AddAttribute(90, "class", "partners-v2__card-description");
            builder.AddAttribute(91, Scope);
            builder.AddContent(92, L[partner.DescriptionKey].Value);
            builder.CloseElement();
            builder.AddMarkupContent(93, "\r\n                            ");
            builder.OpenElement(94, "a");
            builder.AddAttribute(95, "class", "partners-v2__card-link");
            // Website is written straight into href. With target _blank, rel noopener noreferrer
            // keeps the new tab from reaching window.opener and withholds the Referer header.
            builder.AddAttribute(96, "href", partner.Website);
            builder.AddAttribute(97, "target", "_blank");
            builder.AddAttribute(98, "rel", "noopener noreferrer");
            builder.AddAttribute(99, Scope);
            builder.AddContent(100, L["Partners_VisitWebsite"].Value);
            builder.AddMarkupContent(101, "\r\n                                ");
            // The arrow icon is raw markup, so the scope attribute is written into the string by
            // hand rather than added with AddAttribute. aria-hidden keeps the icon out of the
            // link's accessible name.
            builder.AddMarkupContent(102, "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"14\" height=\"14\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\" b-tigurh730b><path d=\"M7 17l9-9\" b-tigurh730b></path>\r\n                                    <path d=\"M8 8h9v9\" b-tigurh730b></path></svg>");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }
        // These two closes end the card grid and the partner section; each must stay paired with
        // its open above.
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(103, "\r\n\r\n        ");

        // Technology stack
        builder.OpenElement(104, "section");
        builder.AddAttribute(105, "class", "os-page__section");
        // This must match the id of the stack heading just below, as with the other labelled
        // sections.
        builder.AddAttribute(106, "aria-labelledby", "partners-stack-heading-v2");
        builder.AddAttribute(107, Scope);
        builder.OpenElement(108, "h2");
        builder.AddAttribute(109, "id", "partners-stack-heading-v2");
        builder.AddAttribute(110, "class", "os-page__section-heading");
        builder.AddAttribute(111, Scope);
        builder.AddContent(112, L["Partners_Stack_Heading"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(113, "\r\n            ");
        builder.OpenElement(114, "p");
        builder.AddAttribute(115, "class", "os-page__body-text");
        builder.AddAttribute(116, Scope);
        builder.AddContent(117, L["Partners_Stack_P1"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(118, "\r\n            ");
        builder.OpenElement(119, "p");
        builder.AddAttribute(120, "class", "os-page__body-text");
        builder.AddAttribute(121, Scope);
        builder.AddContent(122, L["Partners_Stack_P2"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(123, "\r\n\r\n        ");

        // Become a partner
        builder.OpenElement(124, "section");
        builder.AddAttribute(125, "class", "os-page__section");
        // This must match the id of the h2 below.
        builder.AddAttribute(126, "aria-labelledby", "become-partner-heading-v2");
        builder.AddAttribute(127, Scope);
        builder.OpenElement(128, "h2");
        builder.AddAttribute(129, "id", "become-partner-heading-v2");
        builder.AddAttribute(130, "class", "os-page__section-heading");
        builder.AddAttribute(131, Scope);
        builder.AddContent(132, L["Partners_BecomePartner_Title"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(133, "\r\n            ");
        builder.OpenElement(134, "p");
        builder.AddAttribute(135, "class", "os-page__body-text");
        builder.AddAttribute(136, Scope);
        builder.AddContent(137, L["Partners_BecomePartner_Intro"].Value);
        builder.CloseElement();

        // After success the form and its binders leave the tree, so no input event can update
        // _form any more. The heading and intro paragraph above render in both branches.
        if (_submitted)
        {
            builder.OpenElement(138, "div");
            builder.AddAttribute(139, "class", "partners-v2__success");
            builder.AddAttribute(140, "data-testid", "partners-form-success");
            builder.AddAttribute(141, Scope);
            builder.OpenElement(142, "strong");
            builder.AddAttribute(143, Scope);
            builder.AddContent(144, L["Partners_Form_Success_Title"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(145, "\r\n                    ");
            builder.OpenElement(146, "p");
            builder.AddAttribute(147, Scope);
            builder.AddContent(148, L["Partners_Form_Success_Body"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(149, "form");
            builder.AddAttribute(150, "class", "partners-v2__form");
            // Creating the callback with this component as receiver makes Blazor re-render it when
            // Submit completes, and also at Submit's first await, which is when the busy label and
            // disabled button appear.
            builder.AddAttribute(151, "onsubmit", EventCallback.Factory.Create<EventArgs>(this, Submit));
            // Stops the browser's native form post, so the page does not navigate. The browser
            // still runs the required, type and maxlength checks before it raises submit, so an
            // empty required field normally does not reach Submit.
            builder.AddEventPreventDefaultAttribute(152, "onsubmit", true);
            builder.AddAttribute(153, "data-testid", "partners-form");
            builder.AddAttribute(154, Scope);

            // Honeypot field, hidden from people.
            builder.OpenElement(155, "div");
            // aria-hidden keeps the trap from screen readers, and tabindex -1 with autocomplete
            // off on the input keeps keyboard users and browser autofill from filling it.
            // Otherwise a real person's inquiry would be silently dropped as if it came from a
            // bot.
            builder.AddAttribute(156, "class", "partners-page__honeypot");
            builder.AddAttribute(157, "aria-hidden", "true");
            builder.AddAttribute(158, Scope);
            builder.AddMarkupContent(159, "<label for=\"partners-website-url\" b-tigurh730b>Website</label>\r\n                        ");
            builder.OpenElement(160, "input");
            builder.AddAttribute(161, "id", "partners-website-url");
            builder.AddAttribute(162, "name", "website");
            builder.AddAttribute(163, "type", "text");
            builder.AddAttribute(164, "tabindex", "-1");
            builder.AddAttribute(165, "autocomplete", "off");
            // Each field pairs a value attribute with an oninput binder, so _form updates on every
            // keystroke rather than on change. SetUpdatesAttributeName tells the renderer that
            // this event changes the DOM value, which keeps the rendered value and the DOM in
            // step.
            builder.AddAttribute(166, "value", BindConverter.FormatValue(_form.HoneypotWebsite));
            builder.AddAttribute(167, "oninput", EventCallback.Factory.CreateBinder(this, value => _form.HoneypotWebsite = value, _form.HoneypotWebsite));
            builder.SetUpdatesAttributeName("value");
            builder.AddAttribute(168, Scope);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(169, "\r\n\r\n                    ");

            // Company
            builder.OpenElement(170, "div");
            builder.AddAttribute(171, "class", "partners-v2__field-row");
            builder.AddAttribute(172, Scope);
            builder.OpenElement(173, "div");
            builder.AddAttribute(174, "class", "partners-v2__field");
            builder.AddAttribute(175, Scope);
            builder.OpenElement(176, "label");
            builder.AddAttribute(177, "class", "os-label");
            builder.AddAttribute(178, "for", "partners-company");
            builder.AddAttribute(179, Scope);
            builder.AddContent(180, L["Partners_Form_Field_Company"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(181, "\r\n                            ");
            builder.OpenElement(182, "input");
            builder.AddAttribute(183, "id", "partners-company");
            builder.AddAttribute(184, "class", "os-input");
            builder.AddAttribute(185, "type", "text");
            // The valueless required attribute and maxlength 200 are enforced only by the browser;
            // Submit itself checks neither.
            builder.AddAttribute(186, "required");
            builder.AddAttribute(187, "maxlength", "200");
            builder.AddAttribute(188, "autocomplete", "organization");
            builder.AddAttribute(189, "value", BindConverter.FormatValue(_form.Company));
            builder.AddAttribute(190, "oninput", EventCallback.Factory.CreateBinder(this, value => _form.Company = value, _form.Company));
            builder.SetUpdatesAttributeName("value");
            builder.AddAttribute(191, Scope);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(192, "\r\n\r\n                    ");

            // First and last name
            builder.OpenElement(193, "div");
            builder.AddAttribute(194, "class", "partners-v2__field-row partners-v2__field-row--two");
            builder.AddAttribute(195, Scope);
            builder.OpenElement(196, "div");
            builder.AddAttribute(197, "class", "partners-v2__field");
            builder.AddAttribute(198, Scope);
            builder.OpenElement(199, "label");
            builder.AddAttribute(200, "class", "os-label");
            builder.AddAttribute(201, "for", "partners-firstname");
            builder.AddAttribute(202, Scope);
            builder.AddContent(203, L["Partners_Form_Field_FirstName"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(204, "\r\n                            ");
            builder.OpenElement(205, "input");
            builder.AddAttribute(206, "id", "partners-firstname");
            builder.AddAttribute(207, "class", "os-input");
            builder.AddAttribute(208, "type", "text");
            builder.AddAttribute(209, "required");
            builder.AddAttribute(210, "maxlength", "200");
            builder.AddAttribute(211, "autocomplete", "given-name");
            builder.AddAttribute(212, "value", BindConverter.FormatValue(_form.FirstName));
            builder.AddAttribute(213, "oninput", EventCallback.Factory.CreateBinder(this, value => _form.FirstName = value, _form.FirstName));
            builder.SetUpdatesAttributeName("value");
            builder.AddAttribute(214, Scope);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(215, "\r\n                        ");
            builder.OpenElement(216, "div");
            builder.AddAttribute(217, "class", "partners-v2__field");
            builder.AddAttribute(218, Scope);
            builder.OpenElement(219, "label");
            builder.AddAttribute(220, "class", "os-label");
            builder.AddAttribute(221, "for", "partners-lastname");
            builder.AddAttribute(222, Scope);
            builder.AddContent(223, L["Partners_Form_Field_LastName"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(224, "\r\n                            ");
            builder.OpenElement(225, "input");
            builder.AddAttribute(226, "id", "partners-lastname");
            builder.AddAttribute(227, "class", "os-input");
            builder.AddAttribute(228, "type", "text");
            builder.AddAttribute(229, "required");
            builder.AddAttribute(230, "maxlength", "200");
            builder.AddAttribute(231, "autocomplete", "family-name");
            builder.AddAttribute(232, "value", BindConverter.FormatValue(_form.LastName));
            builder.AddAttribute(233, "oninput", EventCallback.Factory.CreateBinder(this, value => _form.LastName = value, _form.LastName));
            builder.SetUpdatesAttributeName("value");
            builder.AddAttribute(234, Scope);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(235, "\r\n\r\n                    ");

            // E-mail and phone
            builder.OpenElement(236, "div");
            builder.AddAttribute(237, "class", "partners-v2__field-row partners-v2__field-row--two");
            builder.AddAttribute(238, Scope);
            builder.OpenElement(239, "div");
            builder.AddAttribute(240, "class", "partners-v2__field");
            builder.AddAttribute(241, Scope);
            builder.OpenElement(242, "label");
            builder.AddAttribute(243, "class", "os-label");
            builder.AddAttribute(244, "for", "partners-email");
            builder.AddAttribute(245, Scope);
            builder.AddContent(246, L["Partners_Form_Field_Email"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(247, "\r\n                            ");
            builder.OpenElement(248, "input");
            builder.AddAttribute(249, "id", "partners-email");
            builder.AddAttribute(250, "class", "os-input");
            // type email adds the browser's address format check on top of required.
            builder.AddAttribute(251, "type", "email");
            builder.AddAttribute(252, "required");
            builder.AddAttribute(253, "maxlength", "200");
            builder.AddAttribute(254, "autocomplete", "email");
            builder.AddAttribute(255, "value", BindConverter.FormatValue(_form.Email));
            builder.AddAttribute(256, "oninput", EventCallback.Factory.CreateBinder(this, value => _form.Email = value, _form.Email));
            builder.SetUpdatesAttributeName("value");
            builder.AddAttribute(257, Scope);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(258, "\r\n                        ");
            builder.OpenElement(259, "div");
            builder.AddAttribute(260, "class", "partners-v2__field");
            builder.AddAttribute(261, Scope);
            builder.OpenElement(262, "label");
            builder.AddAttribute(263, "class", "os-label");
            builder.AddAttribute(264, "for", "partners-phone");
            builder.AddAttribute(265, Scope);
            builder.AddContent(266, L["Partners_Form_Field_Phone"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(267, "\r\n                            ");
            builder.OpenElement(268, "input");
            builder.AddAttribute(269, "id", "partners-phone");
            builder.AddAttribute(270, "class", "os-input");
            builder.AddAttribute(271, "type", "tel");
            // Phone is the only visible field without required. Submit sends a blank or
            // whitespace-only value as null.
            builder.AddAttribute(272, "maxlength", "200");
            builder.AddAttribute(273, "autocomplete", "tel");
            builder.AddAttribute(274, "value", BindConverter.FormatValue(_form.Phone));
            builder.AddAttribute(275, "oninput", EventCallback.Factory.CreateBinder(this, value => _form.Phone = value, _form.Phone));
            builder.SetUpdatesAttributeName("value");
            builder.AddAttribute(276, Scope);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(277, "\r\n\r\n                    ");

            // Message
            builder.OpenElement(278, "div");
            builder.AddAttribute(279, "class", "partners-v2__field");
            builder.AddAttribute(280, Scope);
            builder.OpenElement(281, "label");
            builder.AddAttribute(282, "class", "os-label");
            builder.AddAttribute(283, "for", "partners-message");
            builder.AddAttribute(284, Scope);
            builder.AddContent(285, L["Partners_Form_Field_Message"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(286, "\r\n                        ");
            builder.OpenElement(287, "textarea");
            builder.AddAttribute(288, "id", "partners-message");
            builder.AddAttribute(289, "class", "os-input");
            builder.AddAttribute(290, "required");
            builder.AddAttribute(291, "rows", "6");
            // The message allows 4000 characters, twenty times the limit on the other fields, and
            // like them it is capped only in the browser.
            builder.AddAttribute(292, "maxlength", "4000");
            builder.AddAttribute(293, "placeholder", L["Partners_Form_Field_Message_Placeholder"].Value);
            builder.AddAttribute(294, "value", BindConverter.FormatValue(_form.Message));
            builder.AddAttribute(295, "oninput", EventCallback.Factory.CreateBinder(this, value => _form.Message = value, _form.Message));
            builder.SetUpdatesAttributeName("value");
            builder.AddAttribute(296, Scope);
            builder.CloseElement();
            builder.CloseElement();

            // The alert renders only inside the form branch, so after success it cannot appear.
            // role alert makes assistive technology announce the text when it shows up.
            if (!string.IsNullOrEmpty(_error))
            {
                builder.OpenElement(297, "p");
                builder.AddAttribute(298, "class", "partners-v2__error");
                builder.AddAttribute(299, "role", "alert");
                builder.AddAttribute(300, Scope);
                builder.AddContent(301, _error);
                builder.CloseElement();
            }

            builder.OpenElement(302, "button");
            builder.AddAttribute(303, "type", "submit");
            builder.AddAttribute(304, "class", "os-btn os-btn-primary partners-v2__submit");
            builder.AddAttribute(305, "data-testid", "partners-form-submit");
            // A false value makes Blazor leave the disabled attribute out entirely, and true
            // renders it. While a request is in flight this blocks a second submit.
            builder.AddAttribute(306, "disabled", _busy);
            builder.AddAttribute(307, Scope);
            builder.AddContent(308, _busy ? L["Partners_Form_Submit_Busy"].Value : L["Partners_Form_Submit"].Value);
            builder.CloseElement();

            builder.CloseElement();
        }
        // Closes the become-partner section; the two closes after it end the content div and the
        // page div, and all must stay paired with their opens.
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Runs on form submit. _busy and _error change before the first await, so the render at that
    /// await shows the busy state. The honeypot return sits inside try, so finally still clears
    /// _busy. A result that is null or not Accepted sets the localized error. An exception from the
    /// API call is not caught here, so _error stays null; finally clears _busy and the exception
    /// propagates to the caller.
    /// </summary>
    private async Task Submit()
    {
        _busy = true;
        _error = null;
        try
        {
            // Honeypot: bots that auto-fill every input also fill `website`.
            // Silently bail like a successful submit so the bot can't learn
            // that it was caught.
            if (!string.IsNullOrWhiteSpace(_form.HoneypotWebsite))
            {
                _submitted = true;
                return;
            }

            // Arguments are passed by position. Every value passed is a string or null, so
            // swapping two of them still compiles; keep this order matched to the request's
            // constructor. For example, a phone of '   ' is sent as null, while '+1 555' is sent
            // unchanged. The other fields are sent as typed, including any leading or trailing
            // spaces.
            var result = await ApiClient.SubmitPartnerInquiryAsync(new PartnerInquiryRequest(
                _form.Company,
                _form.FirstName,
                _form.LastName,
                _form.Email,
                string.IsNullOrWhiteSpace(_form.Phone) ? null : _form.Phone,
                _form.Message));

            // The property pattern fails for a null result as well as for Accepted false, so both
            // take the error branch.
            if (result is { Accepted: true })
                _submitted = true;
            else
                _error = L["Partners_Form_Error"].Value;
        }
        finally
        {
            // Runs after the success, error, honeypot and exception paths alike, so the button is
            // enabled again on every exit.
            _busy = false;
        }
    }

    /// <summary>
    /// Form values mirrored from the inputs. They start as empty strings, so the inputs render
    /// blank before any typing.
    /// </summary>
    private sealed class FormState
    {
        public string Company { get; set; } = "";
        public string FirstName { get; set; } = "";
        public string LastName { get; set; } = "";
        public string Email { get; set; } = "";
        public string Phone { get; set; } = "";
        public string Message { get; set; } = "";
        /// <summary>
        /// Bound to the hidden input named website. Any content that is not whitespace makes Submit
        /// report success without calling the API.
        /// </summary>
        public string HoneypotWebsite { get; set; } = "";
    }

    /// <summary>
    /// <paramref name="LogoPathDark"/> is an optional separate logo image for
    /// dark themes. When <see langword="null"/>, the same <paramref name="LogoPath"/> is used in
    /// both themes.
    /// </summary>
    private record Partner(
        string   TitleKey,
        string   DescriptionKey,
        string   Website,
        string   LogoPath,
        string?  LogoPathDark = null);
}
