/*
 * Renders a staff-styled page that is reachable only through an authorization gate and is built by
 * hand with RenderTreeBuilder calls instead of Razor markup. BuildRenderTree adds the stylesheets
 * and the browser title, then hands RenderPage to the gate as its child content. RenderPage emits
 * a header with a back button and four titled sections whose bodies are methods passed as
 * RenderFragments. Those bodies share the small helpers RenderText, RenderDetail, RenderCodeTerm
 * and RenderCallout, which wrap their output in regions so each can number its frames from zero.
 * The injected localizer supplies all visible text, and the one scope attribute constant marks
 * every element.
 */
namespace GarreLor.App.Shared.Pages.DeveloperPages;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;

[Route("/developer/postman")]
public class Postman : ComponentBase
{
    /// <summary>
    /// This is added as a value-less attribute to every element, both through AddAttribute calls
    /// and inside the raw markup strings below. Changing it therefore changes every element at
    /// once, because all of them read this one constant.
    /// </summary>
    private const string ScopeAttribute = "b-07oqiao6ii";

    /// <summary>
    /// Each markup constant interpolates ScopeAttribute at compile time, so it is a plain const
    /// string that AddMarkupContent inserts as-is without any localization.
    /// </summary>
    private const string BackIcon =
        $"<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\" {ScopeAttribute}><path d=\"M19 12H5M12 5l-7 7 7 7\" {ScopeAttribute}></path></svg>";

    private const string WarningIcon =
        $"<svg class=\"postman-page__callout-icon\" xmlns=\"http://www.w3.org/2000/svg\" width=\"22\" height=\"22\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\" {ScopeAttribute}><path d=\"M10.29 3.86 1.82 18a2 2 0 0 0 1.71 3h16.94a2 2 0 0 0 1.71-3L13.71 3.86a2 2 0 0 0-3.42 0z\" {ScopeAttribute}></path><line x1=\"12\" y1=\"9\" x2=\"12\" y2=\"13\" {ScopeAttribute}></line><line x1=\"12\" y1=\"17\" x2=\"12.01\" y2=\"17\" {ScopeAttribute}></line></svg>";

    private const string DangerIcon =
        $"<svg class=\"postman-page__callout-icon\" xmlns=\"http://www.w3.org/2000/svg\" width=\"22\" height=\"22\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\" {ScopeAttribute}><circle cx=\"12\" cy=\"12\" r=\"10\" {ScopeAttribute}></circle><line x1=\"12\" y1=\"8\" x2=\"12\" y2=\"12\" {ScopeAttribute}></line><line x1=\"12\" y1=\"16\" x2=\"12.01\" y2=\"16\" {ScopeAttribute}></line></svg>";

    /// <summary>
    /// The link opens in a new tab, and rel="noopener noreferrer" keeps the opened page from
    /// reaching back to this window through window.opener.
    /// </summary>
    private const string SpecLinkMarkup =
        $"<a class=\"os-page__link postman-page__url\" data-testid=\"developer-postman-spec-link\" href=\"https://api.garrelor.example/openapi/v1.json\" target=\"_blank\" rel=\"noopener noreferrer\" {ScopeAttribute}>https://api.garrelor.example/openapi/v1.json</a>";

    private const string RepoPathMarkup =
        $"<code class=\"postman-page__token\" {ScopeAttribute}>tools/postman/</code>";

    private const string AudienceMarkup =
        $"<pre class=\"postman-page__code\" {ScopeAttribute}><code {ScopeAttribute}>audience=https://api.garrelor.example</code></pre>";

    /// <summary>
    /// Both injected services are set by the framework before rendering, so the null! initializers
    /// only silence nullability warnings.
    /// </summary>
    [Inject]
    private NavigationManager Navigation { get; set; } = null!;

    [Inject]
    private IStringLocalizer<DeveloperResource> L { get; set; } = null!;

    /// <summary>
    /// Only three top-level frames are emitted here (sequences 0 to 7). All visible page content is
    /// produced later by RenderPage when the gate renders its child content.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageStylesheets>(0);
        builder.AddComponentParameter(1, "Stylesheets", PageStylesheetSets.Staff);
        builder.CloseComponent();

        builder.OpenComponent<PageTitle>(2);
        // The title text is localized title, an em dash, then the section title, so it reads as
        // "<page title> — <developer title>".
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(title =>
        {
            title.AddContent(0, L["Developer_PostmanTitle"].Value);
            title.AddMarkupContent(1, " — ");
            title.AddContent(2, L["Developer_Title"].Value);
        }));
        builder.CloseComponent();

        // The gate receives the policy name and a test id for its denied state. The page body
        // reaches the DOM only through the ChildContent fragment set below.
        builder.OpenComponent<AuthGate>(4);
        builder.AddComponentParameter(5, "Policy", "Platform.Developer");
        builder.AddComponentParameter(6, "DeniedTestId", "developer-gate-denied");
        // RenderPage is converted to a RenderFragment delegate, so it runs with whatever builder
        // the gate uses when it renders its child content.
        builder.AddAttribute(7, "ChildContent", (RenderFragment)RenderPage);
        builder.CloseComponent();
    }

    /// <summary>
    /// Sequences 4 and 8 to 11 are handed to helpers that open regions, so those helpers' inner
    /// numbers (starting at 0) cannot clash with the ones used here.
    /// </summary>
    private void RenderPage(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "os-page");
        builder.AddAttribute(2, "data-testid", "developer-postman");
        builder.AddAttribute(3, ScopeAttribute);

        RenderHeader(builder, 4);

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "os-page__content");
        builder.AddAttribute(7, ScopeAttribute);
        // Each section gets a distinct heading id, which the section's aria-labelledby points at.
        // A new section needs a new id, otherwise two sections would name the same heading.
        RenderSection(builder, 8, "developer-postman-what-heading", "Developer_Postman_What_Heading", RenderWhat);
        RenderSection(builder, 9, "developer-postman-where-heading", "Developer_Postman_Where_Heading", RenderWhere);
        RenderSection(builder, 10, "developer-postman-auth-heading", "Developer_Postman_Auth_Heading", RenderAuth);
        RenderSection(builder, 11, "developer-postman-production-heading", "Developer_Postman_Production_Heading", RenderProduction);
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// The whole header sits in one region at the caller's sequence, which lets it use its own
    /// numbers 0 to 14 internally.
    /// </summary>
    private void RenderHeader(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "header");
        builder.AddAttribute(1, "class", "os-page__header");
        builder.AddAttribute(2, ScopeAttribute);

        builder.OpenElement(3, "button");
        builder.AddAttribute(4, "class", "os-page__back-btn");
        builder.AddAttribute(5, "type", "button");
        // The callback is created with this component as its receiver, so clicking the back button
        // goes to /developer and triggers this component's normal event handling.
        builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Navigation.NavigateTo("/developer")));
        builder.AddAttribute(7, "aria-label", L["Developer_BackToProfile"].Value);
        builder.AddAttribute(8, ScopeAttribute);
        builder.AddMarkupContent(9, BackIcon);
        builder.CloseElement();

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "os-page__header-text");
        builder.AddAttribute(12, ScopeAttribute);
        RenderText(builder, 13, "h1", "os-page__title", "Developer_Postman_Heading");
        RenderText(builder, 14, "p", "os-page__subtitle", "Developer_Postman_Description");
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Section bodies such as this one are RenderFragments, and AddContent in RenderSection renders
    /// them inside their own region frame, so their sequences restart at 0.
    /// </summary>
    private void RenderWhat(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "data-testid", "developer-postman-what");
        builder.AddAttribute(2, ScopeAttribute);
        RenderText(builder, 3, "p", "os-page__body-text", "Developer_Postman_What_Body");
        RenderText(builder, 4, "p", "os-page__body-text postman-page__spaced", "Developer_Postman_What_StartHere");
        builder.CloseElement();
    }

    /// <summary>
    /// The list is built as label and detail pairs: each dt from RenderText is followed by a dd
    /// from RenderDetail.
    /// </summary>
    private void RenderWhere(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "dl");
        builder.AddAttribute(1, "class", "postman-page__facts");
        builder.AddAttribute(2, "data-testid", "developer-postman-where");
        builder.AddAttribute(3, ScopeAttribute);
        RenderText(builder, 4, "dt", "postman-page__term", "Developer_Postman_Where_SpecLabel");
        RenderDetail(builder, 5, SpecLinkMarkup, "Developer_Postman_Where_SpecNote");
        RenderText(builder, 6, "dt", "postman-page__term", "Developer_Postman_Where_RepoLabel");
        RenderDetail(builder, 7, RepoPathMarkup, "Developer_Postman_Where_RepoNote");
        RenderText(builder, 8, "dt", "postman-page__term", "Developer_Postman_Where_WorkspaceLabel");
        // Passing null as the leading markup makes the detail hold only the localized note span.
        RenderDetail(builder, 9, null, "Developer_Postman_Where_WorkspaceNote");
        builder.CloseElement();
    }

    /// <summary>
    /// Two fact blocks and a warning callout are emitted as siblings. The numbering runs 0 to 27
    /// across all of them because they share this one fragment's sequence space.
    /// </summary>
    private void RenderAuth(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "data-testid", "developer-postman-auth-production");
        builder.AddAttribute(2, ScopeAttribute);
        RenderText(builder, 3, "h3", "os-page__subsection-heading", "Developer_Postman_Auth_Prod_Heading");
        RenderText(builder, 4, "p", "os-page__body-text postman-page__spaced", "Developer_Postman_Auth_Prod_Body");
        builder.OpenElement(5, "dl");
        builder.AddAttribute(6, "class", "postman-page__facts");
        builder.AddAttribute(7, ScopeAttribute);
        // Code terms are fixed tokens shown as written, not localization keys; only the matching
        // detail text is localized.
        RenderCodeTerm(builder, 8, "GarreLor Postman");
        RenderDetail(builder, 9, null, "Developer_Postman_Auth_Prod_App");
        RenderCodeTerm(builder, 10, "auth0PostmanClientId");
        RenderDetail(builder, 11, null, "Developer_Postman_Auth_Prod_ClientId");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "data-testid", "developer-postman-auth-local");
        builder.AddAttribute(14, ScopeAttribute);
        RenderText(builder, 15, "h3", "os-page__subsection-heading", "Developer_Postman_Auth_Local_Heading");
        RenderText(builder, 16, "p", "os-page__body-text postman-page__spaced", "Developer_Postman_Auth_Local_Body");
        builder.OpenElement(17, "dl");
        builder.AddAttribute(18, "class", "postman-page__facts");
        builder.AddAttribute(19, ScopeAttribute);
        RenderCodeTerm(builder, 20, "e2ePersona");
        RenderDetail(builder, 21, null, "Developer_Postman_Auth_Local_Persona");
        RenderCodeTerm(builder, 22, "X-E2e-Test-User");
        RenderDetail(builder, 23, null, "Developer_Postman_Auth_Local_Header");
        RenderCodeTerm(builder, 24, "baseUrl");
        RenderDetail(builder, 25, null, "Developer_Postman_Auth_Local_BaseUrl");
        builder.CloseElement();
        RenderText(builder, 26, "p", "os-page__body-text postman-page__spaced", "Developer_Postman_Auth_Local_Note");
        builder.CloseElement();

        // The callout body is an inline lambda whose builder parameter is named body. Its
        // sequences 0 to 3 are separate from this method's, because RenderCallout renders it
        // through AddContent.
        RenderCallout(builder, 27, "warning", "developer-postman-audience-warning", WarningIcon, body =>
        {
            RenderText(body, 0, "p", "postman-page__callout-title", "Developer_Postman_Audience_Title");
            body.AddMarkupContent(1, AudienceMarkup);
            RenderText(body, 2, "p", "postman-page__callout-text", "Developer_Postman_Audience_Body");
            RenderText(body, 3, "p", "postman-page__callout-text", "Developer_Postman_Audience_Note");
        });
    }

    /// <summary>
    /// This section's whole body is one danger callout, so its sequence 0 is the only frame here.
    /// </summary>
    private void RenderProduction(RenderTreeBuilder builder)
    {
        RenderCallout(builder, 0, "danger", "developer-postman-production-warning", DangerIcon, body =>
        {
            RenderText(body, 0, "p", "postman-page__callout-title", "Developer_Postman_Production_Title");
            RenderText(body, 1, "p", "postman-page__callout-text", "Developer_Postman_Production_Body");
            RenderText(body, 2, "p", "postman-page__callout-text postman-page__callout-text--strong", "Developer_Postman_Production_RunAll");
        });
    }

    /// <summary>
    /// Structure emitted: a section labelled by an h2 with the given id, holding the localized
    /// heading text, followed by the content fragment. The region lets callers pick any single
    /// sequence for the whole block.
    /// </summary>
    private void RenderSection(RenderTreeBuilder builder, int sequence, string headingId, string headingKey, RenderFragment content)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "os-page__section");
        builder.AddAttribute(2, "aria-labelledby", headingId);
        builder.AddAttribute(3, ScopeAttribute);
        builder.OpenElement(4, "h2");
        builder.AddAttribute(5, "id", headingId);
        builder.AddAttribute(6, "class", "os-page__section-heading");
        builder.AddAttribute(7, ScopeAttribute);
        builder.AddContent(8, L[headingKey].Value);
        builder.CloseElement();
        // AddContent with a RenderFragment invokes the fragment inside a region at sequence 9, so
        // the fragment can number its frames from 0.
        builder.AddContent(9, content);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// The icon is raw markup placed before a body div that holds the caller's fragment.
    /// role="note" marks the whole block as a note for assistive technology.
    /// </summary>
    private void RenderCallout(RenderTreeBuilder builder, int sequence, string modifier, string testId, string iconMarkup, RenderFragment body)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        // The modifier is appended to a fixed prefix, so "warning" produces
        // "postman-page__callout--warning" and "danger" produces "postman-page__callout--danger".
        builder.AddAttribute(1, "class", "postman-page__callout postman-page__callout--" + modifier);
        builder.AddAttribute(2, "role", "note");
        builder.AddAttribute(3, "data-testid", testId);
        builder.AddAttribute(4, ScopeAttribute);
        builder.AddMarkupContent(5, iconMarkup);
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "postman-page__callout-body");
        builder.AddAttribute(8, ScopeAttribute);
        builder.AddContent(9, body);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// This is the common leaf helper: one element of the given tag and class whose text comes from
    /// the localizer for the key. Because AddContent takes a string, the text is HTML-encoded.
    /// </summary>
    private void RenderText(RenderTreeBuilder builder, int sequence, string element, string cssClass, string key)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, element);
        builder.AddAttribute(1, "class", cssClass);
        builder.AddAttribute(2, ScopeAttribute);
        builder.AddContent(3, L[key].Value);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// This emits a single markup frame at the caller's sequence, so it needs no region. The token
    /// is interpolated into the markup, so callers pass literal tokens.
    /// </summary>
    private static void RenderCodeTerm(RenderTreeBuilder builder, int sequence, string token)
    {
        builder.AddMarkupContent(sequence,
            $"<dt class=\"postman-page__term\" {ScopeAttribute}><code class=\"postman-page__token\" {ScopeAttribute}>{token}</code></dt>");
    }

    /// <summary>
    /// This produces a dd holding optional leading markup followed by a note span. For example,
    /// RenderWhere passes SpecLinkMarkup to show the link before its note.
    /// </summary>
    private void RenderDetail(RenderTreeBuilder builder, int sequence, string? leadingMarkup, string noteKey)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "dd");
        builder.AddAttribute(1, "class", "postman-page__detail");
        builder.AddAttribute(2, ScopeAttribute);
        // When the markup is null, sequence 3 is skipped. Sequence numbers may have gaps, so the
        // note still renders at 4.
        if (leadingMarkup is not null)
        {
            builder.AddMarkupContent(3, leadingMarkup);
        }

        // RenderText opens its own region at sequence 4 inside this region, so nesting helpers
        // never reuses a sequence.
        RenderText(builder, 4, "span", "postman-page__note", noteKey);
        builder.CloseElement();
        builder.CloseRegion();
    }
}
