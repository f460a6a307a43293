/*
 * Renders the About page's list of official social profiles: a page title and hero from localized
 * strings, then one list item per URL in OfficialSocialProfiles.All, in that order. Each link
 * keeps its real href and shows the URL itself as its text, but a click goes to
 * IExternalUrlOpener.OpenAsync instead of the browser's own handling of the link.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;

namespace GarreLor.App.Shared.Pages.AboutPages;

/// <summary>
/// The official social profiles (<see cref="OfficialSocialProfiles"/>), each opened outside the app
/// through <see cref="IExternalUrlOpener"/>.
/// </summary>
[Route("/about/social")]
public class Social : ComponentBase
{
    [Inject] private IStringLocalizer<AboutResource> L { get; set; } = null!;
    [Inject] private IExternalUrlOpener ExternalUrlOpener { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, L["About_FollowTitle"].Value)));
        builder.CloseComponent();

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "os-page");
        builder.AddAttribute(5, "data-testid", "about-social-page");

        builder.OpenComponent<PageHero>(6);
        builder.AddComponentParameter(7, "Title", L["About_FollowTitle"].Value);
        builder.AddComponentParameter(8, "Description", L["About_FollowDesc"].Value);
        builder.CloseComponent();

        builder.OpenElement(9, "ul");
        builder.AddAttribute(10, "class", "os-page__content os-page__list");
        foreach (var url in OfficialSocialProfiles.All)
        {
            builder.OpenElement(11, "li");
            builder.OpenElement(12, "a");
            builder.AddAttribute(13, "href", url);
            builder.AddAttribute(14, "rel", "noopener noreferrer");
            // The lambda captures this iteration's url, and a C# foreach variable is fresh on each
            // pass, so every link opens its own address.
            builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ExternalUrlOpener.OpenAsync(url)));
            // Stops the browser from also following href when clicked, so the click goes only
            // through OpenAsync and the current page stays where it is.
            builder.AddEventPreventDefaultAttribute(16, "onclick", true);
            builder.AddContent(17, url);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }
}
