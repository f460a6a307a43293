/*
 * Builds the youth-protection legal page in code rather than from a markup template.
 * BuildRenderTree emits Open Graph metadata, a header with a back button and title, a hero image
 * and a draft banner, then a run of sections whose text all comes from localized resource keys.
 * Each private helper wraps its output in a render region, so it can number its frames from zero.
 * The section bodies, passed in as lambdas, can therefore reuse 10, 11 and 12 without clashing
 * with the outer sequence numbers. Lists and tool entries build their keys by joining a fixed
 * prefix with entries from the static arrays.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;

namespace GarreLor.App.Shared.Pages.LegalPages;

[Route("/legal/youth-protection")]
public class YouthProtection : ComponentBase
{
    private const string PagePath = "/legal/youth-protection";
    private const string PrivacyPath = "/legal/privacy";
    private const string HeroImagePath = "_content/GarreLor.App.Shared/images/legal/youth-protection.svg";
    /// <summary>
    /// Attribute name added with no value to every element this component emits, so that styles
    /// scoped to it match those elements; any new element needs it too.
    /// </summary>
    private const string ScopeAttribute = "b-lfa6sv9za3";
    private const string BodyText = "legal-page__body-text";

    /// <summary>
    /// Each entry is appended to a key prefix by AddList. For example, "12" with
    /// "YouthProtection_AgeLevels_" looks up "YouthProtection_AgeLevels_12", so a new entry needs a
    /// matching resource key.
    /// </summary>
    private static readonly string[] AgeLevels = { "0", "6", "12", "16", "18" };
    private static readonly string[] ChildrenBands = { "0_2", "2_5", "3_7", "6_7", "8_11", "12" };
    private static readonly string[] MetaLabels = { "Jusprog", "Rating", "Rta" };
    /// <summary>
    /// Order here is the order the tool subsections appear on the page, and each name becomes part
    /// of four keys built in AddTool.
    /// </summary>
    private static readonly string[] ToolProviders = { "Jusprog", "Google", "Windows", "Apple", "Android" };

    [Inject]
    private IShareUrlService ShareUrls { get; set; } = null!;

    [Inject]
    private IStringLocalizer<YouthProtectionResource> L { get; set; } = null!;

    /// <summary>
    /// Looks up a localized string by key; the indexer's result is converted implicitly to string
    /// for use as text and attribute values.
    /// </summary>
    private string T(string key) => L[key];

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Social-preview metadata is emitted first; the page URL is made absolute through the
        // share service, while the image path is passed as the relative static-asset path.
        builder.OpenComponent<OpenGraphTags>(0);
        builder.AddComponentParameter(1, "Title", T("YouthProtection_Title"));
        builder.AddComponentParameter(2, "Description", T("YouthProtection_OgDescription"));
        builder.AddComponentParameter(3, "PageUrl", ShareUrls.BuildAbsoluteUrl(PagePath));
        builder.AddComponentParameter(4, "ImageUrl", HeroImagePath);
        builder.AddComponentParameter(5, "ImageAlt", T("YouthProtection_HeroAlt"));
        builder.CloseComponent();

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "legal-page");
        // Two-argument AddAttribute adds a valueless attribute, which is how the scope marker is
        // attached to each element.
        builder.AddAttribute(8, ScopeAttribute);

        builder.OpenElement(9, "header");
        builder.AddAttribute(10, "class", "legal-page__header");
        builder.AddAttribute(11, ScopeAttribute);
        builder.OpenComponent<LegalBackButton>(12);
        builder.AddComponentParameter(13, "AriaLabel", T("YouthProtection_BackToLegal"));
        builder.CloseComponent();
        builder.OpenElement(14, "h1");
        builder.AddAttribute(15, "class", "legal-page__title");
        builder.AddAttribute(16, ScopeAttribute);
        builder.AddContent(17, T("YouthProtection_Title"));
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(18, "img");
        builder.AddAttribute(19, "class", "legal-page__hero");
        builder.AddAttribute(20, "src", HeroImagePath);
        builder.AddAttribute(21, "alt", T("YouthProtection_HeroAlt"));
        // Lazy loading defers fetching the hero image until the browser decides it is needed.
        builder.AddAttribute(22, "loading", "lazy");
        builder.AddAttribute(23, ScopeAttribute);
        builder.CloseElement();

        builder.OpenComponent<LegalDraftBanner>(24);
        builder.CloseComponent();

        builder.OpenElement(25, "div");
        builder.AddAttribute(26, "class", "legal-page__content");
        builder.AddAttribute(27, ScopeAttribute);

        AddParagraph(builder, 28, "legal-page__lead", "YouthProtection_Intro");

        // Each section gets its own outer sequence number (29 upward). The heading id doubles as
        // the aria-labelledby target, so ids must stay unique across sections.
        AddSection(builder, 29, "commitment-heading", "YouthProtection_OurCommitment_Title", b =>
            AddParagraph(b, 10, BodyText, "YouthProtection_OurCommitment_Text"));

        AddSection(builder, 30, "age-verification-heading", "YouthProtection_AgeVerification_Title", b =>
        {
            AddParagraph(b, 10, BodyText, "YouthProtection_AgeVerification_Birthday");
            AddParagraph(b, 11, BodyText, "YouthProtection_AgeVerification_ParentalConsent");
            AddParagraph(b, 12, BodyText, "YouthProtection_AgeVerification_Status");
            // The prefix text, link text and suffix are separate keys so the privacy link can sit
            // inside a translated sentence.
            AddPrivacyLinkParagraph(b, 13,
                "YouthProtection_AgeVerification_PrivacyLink_Prefix",
                "YouthProtection_AgeVerification_PrivacyLink_Text",
                "YouthProtection_AgeVerification_PrivacyLink_Suffix");
        });

        AddSection(builder, 31, "levels-heading", "YouthProtection_AgeLevels_Title", b =>
        {
            AddParagraph(b, 10, BodyText, "YouthProtection_AgeLevels_Text");
            AddList(b, 11, "YouthProtection_AgeLevels_", AgeLevels);
        });

        AddSection(builder, 32, "server-filter-heading", "YouthProtection_ServerFilter_Title", b =>
            AddParagraph(b, 10, BodyText, "YouthProtection_ServerFilter_Text"));

        AddSection(builder, 33, "children-category-heading", "YouthProtection_ChildrenCategory_Title", b =>
        {
            AddParagraph(b, 10, BodyText, "YouthProtection_ChildrenCategory_Text");
            AddList(b, 11, "YouthProtection_ChildrenCategory_Band_", ChildrenBands);
            AddParagraph(b, 12, BodyText, "YouthProtection_ChildrenCategory_Enforcement");
        });

        // Here the lead key is the whole section text, with the privacy link placed after it.
        AddSection(builder, 34, "minors-personalization-heading", "YouthProtection_Personalization_Title", b =>
            AddPrivacyLinkParagraph(b, 10,
                "YouthProtection_Personalization_Text",
                "YouthProtection_Personalization_PrivacyLink_Text",
                "YouthProtection_Personalization_PrivacyLink_Suffix"));

        AddSection(builder, 35, "meta-labels-heading", "YouthProtection_MetaLabels_Title", b =>
        {
            AddParagraph(b, 10, BodyText, "YouthProtection_MetaLabels_Text");
            AddList(b, 11, "YouthProtection_MetaLabels_", MetaLabels);
        });

        AddSection(builder, 36, "tools-heading", "YouthProtection_Tools_Title", b =>
        {
            AddParagraph(b, 10, BodyText, "YouthProtection_Tools_Intro");
            // Every tool gets the same sequence 11. That works because AddTool opens a region each
            // time, giving each repeated entry its own frame numbering.
            foreach (var provider in ToolProviders)
            {
                AddTool(b, 11, provider);
            }
        });

        AddSection(builder, 37, "reporting-heading", "YouthProtection_Reporting_Title", b =>
        {
            AddParagraph(b, 10, BodyText, "YouthProtection_Reporting_Text");
            // The same localized address serves as both the visible link text and, with the
            // mailto: prefix, the link target.
            var email = T("YouthProtection_Reporting_Email");
            b.OpenElement(11, "p");
            b.AddAttribute(12, "class", BodyText);
            b.AddAttribute(13, ScopeAttribute);
            b.OpenElement(14, "a");
            b.AddAttribute(15, "class", "legal-page__link");
            b.AddAttribute(16, "href", "mailto:" + email);
            b.AddAttribute(17, ScopeAttribute);
            b.AddContent(18, email);
            b.CloseElement();
            b.CloseElement();
        });

        AddSection(builder, 38, "authority-heading", "YouthProtection_Authority_Title", b =>
        {
            AddParagraph(b, 10, BodyText, "YouthProtection_Authority_Text");
            // Passing only a prefix means the link target and label come from
            // "YouthProtection_Authority_LinkUrl" and "YouthProtection_Authority_LinkLabel".
            AddExternalLink(b, 11, "YouthProtection_Authority_");
        });

        // Closes the content div opened at sequence 25, then the outer legal-page div; the header
        // was already closed after the title.
        builder.CloseElement();
        builder.CloseElement();
    }

    private void AddSection(RenderTreeBuilder builder, int sequence, string headingId, string titleKey, Action<RenderTreeBuilder> body)
    {
        // The region scopes sequence numbers 0–8 below to this call, so the body delegate writing
        // into the same builder must avoid those numbers; the callers use 10 and up.
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "legal-page__section");
        builder.AddAttribute(2, "aria-labelledby", headingId);
        builder.AddAttribute(3, ScopeAttribute);
        builder.OpenElement(4, "h2");
        builder.AddAttribute(5, "id", headingId);
        builder.AddAttribute(6, "class", "legal-page__section-heading");
        builder.AddAttribute(7, ScopeAttribute);
        builder.AddContent(8, T(titleKey));
        builder.CloseElement();
        // Body content is written between the heading and the section's closing tag, so it becomes
        // part of the labelled section.
        body(builder);
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void AddParagraph(RenderTreeBuilder builder, int sequence, string cssClass, string key)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "p");
        builder.AddAttribute(1, "class", cssClass);
        builder.AddAttribute(2, ScopeAttribute);
        builder.AddContent(3, T(key));
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void AddList(RenderTreeBuilder builder, int sequence, string keyPrefix, IEnumerable<string> suffixes)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "ul");
        builder.AddAttribute(1, "class", "legal-page__list");
        builder.AddAttribute(2, ScopeAttribute);
        // Every list item reuses sequence 3, which is valid for repeated frames inside a loop. The
        // list renders empty if the sequence has no entries.
        foreach (var suffix in suffixes)
        {
            builder.OpenElement(3, "li");
            builder.AddAttribute(4, ScopeAttribute);
            builder.AddContent(5, T(keyPrefix + suffix));
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void AddPrivacyLinkParagraph(RenderTreeBuilder builder, int sequence, string leadKey, string linkKey, string suffixKey)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "p");
        builder.AddAttribute(1, "class", BodyText);
        builder.AddAttribute(2, ScopeAttribute);
        builder.AddContent(3, T(leadKey));
        // Raw markup inserts the single space between the lead text and the link. No space is
        // added before the suffix, so the suffix text must bring its own spacing or punctuation.
        builder.AddMarkupContent(4, " ");
        builder.OpenElement(5, "a");
        builder.AddAttribute(6, "class", "legal-page__link");
        builder.AddAttribute(7, "href", PrivacyPath);
        builder.AddAttribute(8, ScopeAttribute);
        builder.AddContent(9, T(linkKey));
        builder.CloseElement();
        builder.AddContent(10, T(suffixKey));
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void AddTool(RenderTreeBuilder builder, int sequence, string provider)
    {
        // Builds keys like "YouthProtection_Tools_Google_Title",
        // "YouthProtection_Tools_Google_Text", "YouthProtection_Tools_Google_LinkUrl" and
        // "YouthProtection_Tools_Google_LinkLabel".
        var keyPrefix = "YouthProtection_Tools_" + provider + "_";
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "h3");
        builder.AddAttribute(1, "class", "legal-page__subsection-heading");
        builder.AddAttribute(2, ScopeAttribute);
        builder.AddContent(3, T(keyPrefix + "Title"));
        builder.CloseElement();
        // Nested helpers open their own regions at sequences 4 and 5 inside this one, so their
        // inner numbering starts again at zero.
        AddParagraph(builder, 4, BodyText, keyPrefix + "Text");
        AddExternalLink(builder, 5, keyPrefix);
        builder.CloseRegion();
    }

    private void AddExternalLink(RenderTreeBuilder builder, int sequence, string keyPrefix)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "p");
        builder.AddAttribute(1, "class", BodyText);
        builder.AddAttribute(2, ScopeAttribute);
        builder.OpenElement(3, "a");
        builder.AddAttribute(4, "class", "legal-page__link");
        // The link target is itself a localized value, so each language can point to a different
        // address.
        builder.AddAttribute(5, "href", T(keyPrefix + "LinkUrl"));
        builder.AddAttribute(6, "target", "_blank");
        // Opening in a new tab with noopener and noreferrer keeps the opened page from reaching
        // this window through window.opener and from receiving a referrer header.
        builder.AddAttribute(7, "rel", "noopener noreferrer");
        builder.AddAttribute(8, ScopeAttribute);
        builder.AddContent(9, T(keyPrefix + "LinkLabel"));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }
}
