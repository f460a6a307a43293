/*
 * Renders the account-deletion legal page by building the Blazor render tree in code.
 * BuildRenderTree emits Open Graph tags, then a wrapper holding the hero with a back-button
 * breadcrumb, the hero image, a draft banner and a content block of titled sections. Each section
 * and text block comes from small helpers that wrap their output in a region, so each helper
 * numbers its frames from zero without clashing with the caller's numbers. All visible text is
 * looked up by resource key through the injected localizer at render time, and every element this
 * class opens itself carries the same scope attribute.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;

namespace GarreLor.App.Shared.Pages.LegalPages;

[Route("/legal/delete-account")]
public class DeleteAccount : ComponentBase
{
    /// <summary>
    /// Added as a valueless attribute to every element this class opens, so styles that select on
    /// it match these elements; child components such as PageHero and OpenGraphTags are not given
    /// it here.
    /// </summary>
    private const string ScopeAttribute = "b-yazvqdu69m";
    /// <summary>
    /// Repeats the route in the attribute above and is only used to build the shared page URL, so
    /// the two must change together.
    /// </summary>
    private const string PagePath = "/legal/delete-account";
    /// <summary>
    /// Serves both as the Open Graph image and as the visible hero img; it stays relative, while
    /// the page URL is made absolute through ShareUrls.
    /// </summary>
    private const string HeroImage = "_content/GarreLor.App.Shared/images/legal/delete-account.svg";
    /// <summary>
    /// Used as the visible link text and, with a mailto: prefix, as the href in the how-to and
    /// contact sections.
    /// </summary>
    private const string SupportEmail = "support@storyhub.example";

    [Inject] private IStringLocalizer<DeleteAccountResource> L { get; set; } = default!;
    [Inject] private IShareUrlService ShareUrls { get; set; } = default!;

    /// <summary>
    /// Reads the localizer's indexer and relies on LocalizedString converting implicitly to string,
    /// so every lookup goes through this one place.
    /// </summary>
    private string Text(string key) => L[key];

    /// <summary>
    /// Sequence numbers here are fixed literals in increasing source order so the renderer's diff
    /// can match frames between renders; they must not be computed or reordered.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<OpenGraphTags>(0);
        builder.AddComponentParameter(1, "Title", Text("DeleteAccount_Title"));
        builder.AddComponentParameter(2, "Description", Text("DeleteAccount_OgDescription"));
        // Only the page URL goes through ShareUrls, so the tags get an absolute link built from
        // PagePath.
        builder.AddComponentParameter(3, "PageUrl", ShareUrls.BuildAbsoluteUrl(PagePath));
        builder.AddComponentParameter(4, "ImageUrl", HeroImage);
        builder.AddComponentParameter(5, "ImageAlt", Text("DeleteAccount_HeroAlt"));
        builder.CloseComponent();

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "legal-page legal-page--v2");
        builder.AddAttribute(8, "data-testid", "legal-delete-account-page");
        // The outer div is closed by the final CloseElement, after the content div closes.
        builder.AddAttribute(9, ScopeAttribute);

        builder.OpenComponent<PageHero>(10);
        builder.AddComponentParameter(11, "Title", Text("DeleteAccount_Title"));
        builder.AddComponentParameter(12, "Description", Text("DeleteAccount_Subtitle"));
        // The breadcrumb fragment runs against its own builder, so its sequence numbers restart at
        // 0 independently of the page's.
        builder.AddComponentParameter(13, "Breadcrumb", (RenderFragment)(crumb =>
        {
            crumb.OpenComponent<LegalBackButton>(0);
            crumb.AddComponentParameter(1, "AriaLabel", Text("DeleteAccount_BackToLegal"));
            crumb.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenElement(14, "img");
        builder.AddAttribute(15, "class", "legal-page__hero");
        builder.AddAttribute(16, "src", HeroImage);
        builder.AddAttribute(17, "alt", Text("DeleteAccount_HeroAlt"));
        builder.AddAttribute(18, "loading", "lazy");
        builder.AddAttribute(19, ScopeAttribute);
        builder.CloseElement();

        // The banner takes no parameters and is rendered unconditionally.
        builder.OpenComponent<LegalDraftBanner>(20);
        builder.CloseComponent();

        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "legal-page__content");
        builder.AddAttribute(23, ScopeAttribute);

        // Sequences 24 to 32 are the region keys for the lead paragraph and the eight sections, in
        // display order.
        AddTextElement(builder, 24, "p", "legal-page__lead", "DeleteAccount_Lead");

        // The body text is followed by a link to the privacy profile page, with the link text also
        // localized.
        AddSection(builder, 25, "export-first-heading-v2", "DeleteAccount_ExportFirst_Title", section =>
        {
            AddTextWithLink(section, 0, "DeleteAccount_ExportFirst_Body", "/profile/privacy",
                Text("DeleteAccount_ExportFirst_LinkText"));
        });

        AddSection(builder, 26, "how-to-heading-v2", "DeleteAccount_HowTo_Title", section =>
        {
            // Built inline because this paragraph holds only the self-service link, with no
            // leading text, unlike AddTextWithLink.
            section.OpenElement(0, "p");
            section.AddAttribute(1, "class", "legal-page__body-text");
            section.AddAttribute(2, ScopeAttribute);
            section.OpenElement(3, "a");
            section.AddAttribute(4, "class", "legal-page__link");
            section.AddAttribute(5, "href", "/profile/close-account");
            section.AddAttribute(6, "data-testid", "legal-delete-account-self-service-link");
            section.AddAttribute(7, ScopeAttribute);
            section.AddContent(8, Text("DeleteAccount_HowTo_SelfServiceCta"));
            section.CloseElement();
            section.CloseElement();

            AddTextElement(section, 9, "p", "legal-page__body-text", "DeleteAccount_HowTo_Desc");
            // Four localized steps rendered as an ordered list.
            AddList(section, 10, "ol", "legal-page__list legal-page__list--ordered",
                "DeleteAccount_HowTo_Step1",
                "DeleteAccount_HowTo_Step2",
                "DeleteAccount_HowTo_Step3",
                "DeleteAccount_HowTo_Step4");
            // Both the href and the visible text are the support address.
            AddTextWithLink(section, 11, "DeleteAccount_HowTo_Alternative", "mailto:" + SupportEmail, SupportEmail);
        });

        AddSection(builder, 27, "content-choice-heading-v2", "DeleteAccount_ContentChoice_Title", section =>
        {
            AddTextElement(section, 0, "p", "legal-page__body-text", "DeleteAccount_ContentChoice_Desc");
            // Each tuple pairs a bold label key with its explanation key; AddLabelledList renders
            // them in the order given.
            AddLabelledList(section, 1,
                ("DeleteAccount_ContentChoice_KeepLabel", "DeleteAccount_ContentChoice_Keep"),
                ("DeleteAccount_ContentChoice_AnonLabel", "DeleteAccount_ContentChoice_Anon"));
        });

        AddSection(builder, 28, "pen-names-heading-v2", "DeleteAccount_PenNames_Title", section =>
        {
            AddTextElement(section, 0, "p", "legal-page__body-text", "DeleteAccount_PenNames_Desc");
            AddLabelledList(section, 1,
                ("DeleteAccount_PenNames_AccountLabel", "DeleteAccount_PenNames_Account"),
                ("DeleteAccount_PenNames_SingleLabel", "DeleteAccount_PenNames_Single"));
        });

        AddSection(builder, 29, "timeline-heading-v2", "DeleteAccount_Timeline_Title", section =>
        {
            AddTextElement(section, 0, "p", "legal-page__body-text", "DeleteAccount_Timeline_Desc");
            AddLabelledList(section, 1,
                ("DeleteAccount_Timeline_GraceLabel", "DeleteAccount_Timeline_Grace"),
                ("DeleteAccount_Timeline_PermanentLabel", "DeleteAccount_Timeline_Permanent"),
                ("DeleteAccount_Timeline_DiscoveryLabel", "DeleteAccount_Timeline_Discovery"),
                ("DeleteAccount_Timeline_Auth0Label", "DeleteAccount_Timeline_Auth0"));
        });

        AddSection(builder, 30, "deleted-data-heading-v2", "DeleteAccount_Deleted_Title", section =>
        {
            AddTextElement(section, 0, "p", "legal-page__body-text", "DeleteAccount_Deleted_Desc");
            AddList(section, 1, "ul", "legal-page__list",
                "DeleteAccount_Deleted_Profile",
                "DeleteAccount_Deleted_Reading",
                "DeleteAccount_Deleted_Preferences",
                "DeleteAccount_Deleted_Audio",
                "DeleteAccount_Deleted_Images",
                "DeleteAccount_Deleted_Campaign",
                "DeleteAccount_Deleted_Minor");
        });

        AddSection(builder, 31, "retained-data-heading-v2", "DeleteAccount_Retained_Title", section =>
        {
            AddTextElement(section, 0, "p", "legal-page__body-text", "DeleteAccount_Retained_Desc");
            AddLabelledList(section, 1,
                ("DeleteAccount_Retained_FinanceLabel", "DeleteAccount_Retained_Finance"),
                ("DeleteAccount_Retained_PayoutLabel", "DeleteAccount_Retained_Payout"),
                ("DeleteAccount_Retained_SuppressionLabel", "DeleteAccount_Retained_Suppression"),
                ("DeleteAccount_Retained_PublishedLabel", "DeleteAccount_Retained_Published"),
                ("DeleteAccount_Retained_DraftsLabel", "DeleteAccount_Retained_Drafts"),
                ("DeleteAccount_Retained_ModerationLabel", "DeleteAccount_Retained_Moderation"));
        });

        AddSection(builder, 32, "contact-heading-v2", "DeleteAccount_Contact_Title", section =>
        {
            AddTextWithLink(section, 0, "DeleteAccount_Contact_Desc", "mailto:" + SupportEmail, SupportEmail);
        });

        // Closes the content div; the next line closes the outer page wrapper.
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The outer region is keyed by the caller's sequence, and the inner region around content lets
    /// the callback number from 0 without colliding with the section's own frames 0 to 8. headingId
    /// becomes both the h2 id and the section's aria-labelledby, so it must be unique on the page.
    /// </summary>
    private void AddSection(RenderTreeBuilder builder, int sequence, string headingId, string titleKey, Action<RenderTreeBuilder> content)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "legal-page__section os-page__section");
        builder.AddAttribute(2, "aria-labelledby", headingId);
        builder.AddAttribute(3, ScopeAttribute);
        builder.OpenElement(4, "h2");
        builder.AddAttribute(5, "id", headingId);
        builder.AddAttribute(6, "class", "legal-page__section-heading");
        builder.AddAttribute(7, ScopeAttribute);
        builder.AddContent(8, Text(titleKey));
        builder.CloseElement();
        builder.OpenRegion(9);
        // The callback writes into the same builder synchronously, between the heading and the
        // section's closing tag.
        content(builder);
        builder.CloseRegion();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Renders one element of any tag with a class, the scope attribute and the localized text for
    /// key.
    /// </summary>
    private void AddTextElement(RenderTreeBuilder builder, int sequence, string element, string cssClass, string key)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, element);
        builder.AddAttribute(1, "class", cssClass);
        builder.AddAttribute(2, ScopeAttribute);
        builder.AddContent(3, Text(key));
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Produces "body text" + space + link + ".", e.g. "Contact us at" followed by the address and
    /// a full stop. linkText is rendered as passed and not looked up, so callers localize it first
    /// or pass literal text such as the email.
    /// </summary>
    private void AddTextWithLink(RenderTreeBuilder builder, int sequence, string textKey, string href, string linkText)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "p");
        builder.AddAttribute(1, "class", "legal-page__body-text");
        builder.AddAttribute(2, ScopeAttribute);
        builder.AddContent(3, Text(textKey));
        builder.AddContent(4, " ");
        builder.OpenElement(5, "a");
        builder.AddAttribute(6, "class", "legal-page__link");
        builder.AddAttribute(7, "href", href);
        builder.AddAttribute(8, ScopeAttribute);
        builder.AddContent(9, linkText);
        builder.CloseElement();
        builder.AddContent(10, ".");
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Inside the loop every li reuses sequences 3 to 5; the diff matches repeated items by order.
    /// An empty itemKeys still renders an empty list element.
    /// </summary>
    private void AddList(RenderTreeBuilder builder, int sequence, string element, string cssClass, params string[] itemKeys)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, element);
        builder.AddAttribute(1, "class", cssClass);
        builder.AddAttribute(2, ScopeAttribute);
        foreach (var key in itemKeys)
        {
            builder.OpenElement(3, "li");
            builder.AddAttribute(4, ScopeAttribute);
            builder.AddContent(5, Text(key));
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Each item becomes an li reading "Label — Text", with the label in strong; the dash separator
    /// is a literal and is not localized.
    /// </summary>
    private void AddLabelledList(RenderTreeBuilder builder, int sequence, params (string LabelKey, string TextKey)[] items)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "ul");
        builder.AddAttribute(1, "class", "legal-page__list");
        builder.AddAttribute(2, ScopeAttribute);
        foreach (var item in items)
        {
            builder.OpenElement(3, "li");
            builder.AddAttribute(4, ScopeAttribute);
            builder.OpenElement(5, "strong");
            builder.AddAttribute(6, ScopeAttribute);
            builder.AddContent(7, Text(item.LabelKey));
            builder.CloseElement();
            builder.AddContent(8, " — ");
            builder.AddContent(9, Text(item.TextKey));
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseRegion();
    }
}
