/*
 * Shows staff a one-line status banner with a localized title, a body that includes PendingCount,
 * and a link to the reports moderation page. It renders nothing unless the host page sets
 * IsVisible and the injected auth state reports staff. That check runs on every render, so a
 * change in either input takes effect the next time the component renders.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;

namespace GarreLor.App.Shared.Components;

/// <summary>
/// Slim banner shown to staff at the top of a story that was auto-disabled by the
/// report threshold. Rendered only for staff and only when the host page sets IsVisible;
/// PendingCount is shown in the banner text.
/// </summary>
public class AutoDisabledBanner : ComponentBase
{
    private const string CssScope = "b-485baw6908";

    [Inject]
    private IAuthState AuthState { get; set; } = default!;

    [Inject]
    private IStringLocalizer<ReportResource> L { get; set; } = default!;

    [Parameter]
    public bool IsVisible { get; set; }

    [Parameter]
    public int PendingCount { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Both gates must pass; when either fails the method returns before opening any element,
        // so the component leaves no empty wrapper in the page.
        if (!IsVisible || !AuthState.IsStaff)
        {
            return;
        }

        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "auto-disabled-banner");
        // role="status" lets assistive technology announce the banner politely when it appears.
        __builder.AddAttribute(2, "role", "status");
        __builder.AddAttribute(3, CssScope);

        __builder.OpenElement(4, "span");
        __builder.AddAttribute(5, "class", "auto-disabled-banner__title");
        __builder.AddAttribute(6, CssScope);
        __builder.AddContent(7, L["Report_StaffBanner_Title"].Value);
        __builder.CloseElement();
        __builder.AddMarkupContent(8, "\r\n        ");

        __builder.OpenElement(9, "span");
        __builder.AddAttribute(10, "class", "auto-disabled-banner__body");
        __builder.AddAttribute(11, CssScope);
        // The localized body is a format string, and PendingCount fills its first placeholder. For
        // example, a body of "{0} reports pending" with a count of 3 becomes "3 reports pending".
        __builder.AddContent(12, string.Format(L["Report_StaffBanner_Body"].Value, PendingCount));
        __builder.CloseElement();
        __builder.AddMarkupContent(13, "\r\n        ");

        __builder.OpenElement(14, "a");
        __builder.AddAttribute(15, "class", "auto-disabled-banner__link");
        // A fixed path, so the link targets the reports queue no matter which story the banner is
        // on.
        __builder.AddAttribute(16, "href", "/moderation/reports");
        __builder.AddAttribute(17, CssScope);
        __builder.AddContent(18, L["Report_StaffBanner_ReviewLink"].Value);
        __builder.CloseElement();

        __builder.CloseElement();
    }
}
