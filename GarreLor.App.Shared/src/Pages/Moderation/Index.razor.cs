/*
 * Builds the moderation hub: the page title outside ModerationGate, and the heading and link list
 * as the gate's ChildContent. Link labels come from two localizers: ReportResource for the
 * moderation pages and SharedVoiceReviewResource for the shared-voices page, which lives under
 * /management rather than /moderation. Unlike the developer hub, the header holds only the title,
 * with no back button.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Resources;

namespace GarreLor.App.Shared.Pages.Moderation;

/// <summary>
/// Moderation hub at <c>/moderation</c>: behind <see cref="ModerationGate"/> (the
/// <c>Community.Manage</c> policy of the moderation pages), a link to each page that leads back here.
/// </summary>
[Route("/moderation")]
public class Index : ComponentBase
{
    [Inject] private IStringLocalizer<ReportResource> L { get; set; } = default!;
    /// <summary>
    /// Used only for the shared-voices link label, under its Heading key.
    /// </summary>
    [Inject] private IStringLocalizer<SharedVoiceReviewResource> VoicesL { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, L["Report_Nav_Section"].Value)));
        builder.CloseComponent();

        builder.OpenComponent<ModerationGate>(3);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)RenderPage);
        builder.CloseComponent();
    }

    private void RenderPage(RenderTreeBuilder builder)
    {
        (string Href, string Label)[] links =
        [
            ("/moderation/reports", L["Report_Queue_Title"].Value),
            ("/moderation/tickets", L["Report_Nav_Tickets"].Value),
            ("/management/shared-voices", VoicesL["Heading"].Value),
            ("/moderation/settings", L["Report_Settings_Title"].Value),
        ];

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "moderation-page os-page");
        builder.AddAttribute(2, "data-testid", "moderation-index");

        builder.OpenElement(3, "header");
        builder.AddAttribute(4, "class", "os-page__header");
        builder.OpenElement(5, "h1");
        builder.AddAttribute(6, "class", "os-page__title");
        builder.AddContent(7, L["Report_Nav_Section"].Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(8, "ul");
        builder.AddAttribute(9, "class", "os-page__content os-page__list");
        foreach (var link in links)
        {
            builder.OpenElement(10, "li");
            builder.OpenElement(11, "a");
            builder.AddAttribute(12, "href", link.Href);
            builder.AddContent(13, link.Label);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }
}
