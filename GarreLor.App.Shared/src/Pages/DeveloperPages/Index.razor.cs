/*
 * Builds the developer hub: a page title, with the rest of the page handed to DeveloperGate as its
 * ChildContent. RenderPage draws a header with a back button to /profile and a heading, then a
 * list built from the static Links table, each label looked up in DeveloperResource by its key.
 * Adding a developer page means adding one Href and key pair to Links, and the order there is the
 * order on screen.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Pages.Developer;
using GarreLor.App.Shared.Resources;

namespace GarreLor.App.Shared.Pages.DeveloperPages;

/// <summary>
/// Developer hub at <c>/developer</c>: behind <see cref="DeveloperGate"/> (the
/// <c>Platform.Developer</c> policy of the developer pages), a link to each developer page.
/// </summary>
[Route("/developer")]
public class Index : ComponentBase
{
    /// <summary>
    /// Route and resource key for each developer page, in display order; keys are resolved at
    /// render time, so the labels follow the current culture.
    /// </summary>
    private static readonly (string Href, string Key)[] Links =
    [
        ("/developer/system-info", "Developer_SystemInfoTitle"),
        ("/developer/api-claims", "Developer_ApiClaimsTitle"),
        ("/developer/auth0-claims", "Developer_Auth0ClaimsTitle"),
        ("/developer/push-test", "Developer_PushTestTitle"),
        ("/developer/postman", "Developer_PostmanTitle"),
        ("/developer/cover-upgrades", "Developer_CoverUpgradesTitle"),
        ("/developer/voice-sample-lab", "Developer_VoiceLab_Title"),
        ("/developer/test-feedback", "Developer_TestFeedbackTitle"),
    ];

    [Inject] private IStringLocalizer<DeveloperResource> L { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;

    /// <summary>
    /// PageTitle is rendered outside DeveloperGate, so the document title is set whatever the gate
    /// renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, L["Developer_Title"].Value)));
        builder.CloseComponent();

        builder.OpenComponent<DeveloperGate>(3);
        // RenderPage becomes a RenderFragment that runs with the builder of whoever renders it,
        // which is why its sequence numbers start again at 0.
        builder.AddAttribute(4, "ChildContent", (RenderFragment)RenderPage);
        builder.CloseComponent();
    }

    private void RenderPage(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "os-page");
        builder.AddAttribute(2, "data-testid", "developer-index");

        builder.OpenElement(3, "header");
        builder.AddAttribute(4, "class", "os-page__header");
        builder.OpenElement(5, "button");
        builder.AddAttribute(6, "class", "os-page__back-btn");
        builder.AddAttribute(7, "type", "button");
        // Goes to /profile through NavigationManager rather than browser history, so it reaches
        // the profile hub even when this page was opened directly.
        builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Navigation.NavigateTo("/profile")));
        builder.AddAttribute(9, "aria-label", L["Developer_BackToProfile"].Value);
        // Inline arrow icon, hidden from assistive technology; the button's accessible name comes
        // from the aria-label above.
        builder.AddMarkupContent(10, "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\"><path d=\"M19 12H5M12 5l-7 7 7 7\"></path></svg>");
        builder.CloseElement();
        builder.OpenElement(11, "h1");
        builder.AddAttribute(12, "class", "os-page__title");
        builder.AddContent(13, L["Developer_Title"].Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(14, "ul");
        builder.AddAttribute(15, "class", "os-page__content os-page__list");
        // Sequence numbers repeat on each pass and no key is set, so items are matched by
        // position; Links is static and never reordered, so each position keeps its link.
        foreach (var link in Links)
        {
            builder.OpenElement(16, "li");
            builder.OpenElement(17, "a");
            builder.AddAttribute(18, "href", link.Href);
            builder.AddContent(19, L[link.Key].Value);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }
}
