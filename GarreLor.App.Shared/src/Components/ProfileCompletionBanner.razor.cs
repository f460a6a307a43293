/*
 * Renders a localized completion banner with a title, a message and a link to the account page, or
 * nothing at all when the parent sets Visible to false. Its three strings come from the injected
 * localizer at render time, and every element carries the component's scope attribute for isolated
 * styles.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Resources;

namespace GarreLor.App.Shared.Components;

/// <summary>
/// One-tap profile-completion nudge shown to a brand-new account right after
/// sign-up. It is informational only and never blocks content; its single
/// link leads to the account page. The parent decides when it is visible.
/// </summary>
public class ProfileCompletionBanner : ComponentBase
{
    private const string ScopeAttribute = "b-aqq2ov70l3";

    [Parameter] public bool Visible { get; set; }

    [Inject] private IStringLocalizer<ProfileResource> L { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Returning before any element is opened leaves the render tree empty, so no wrapper or
        // placeholder stays in the page while the banner is hidden.
        if (!Visible)
        {
            return;
        }

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "profile-completion-banner");
        builder.AddAttribute(2, "data-testid", "profile-completion-banner");
        builder.AddAttribute(3, "role", "note");
        builder.AddAttribute(4, ScopeAttribute);

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "profile-completion-banner__text");
        builder.AddAttribute(7, ScopeAttribute);

        builder.OpenElement(8, "strong");
        builder.AddAttribute(9, "class", "profile-completion-banner__title");
        builder.AddAttribute(10, ScopeAttribute);
        // Each string is fetched from the localizer by key on every render rather than being
        // stored in the component.
        builder.AddContent(11, L["Profile_CompletionBanner_Title"].Value);
        builder.CloseElement();

        // Literal space between the title and message so the two inline elements do not run
        // together when their text is read or copied; the same spacing separates the text block
        // from the link.
        builder.AddMarkupContent(12, " ");

        builder.OpenElement(13, "span");
        builder.AddAttribute(14, "class", "profile-completion-banner__message");
        builder.AddAttribute(15, ScopeAttribute);
        builder.AddContent(16, L["Profile_CompletionBanner_Message"].Value);
        builder.CloseElement();

        builder.CloseElement();

        builder.AddMarkupContent(17, " ");

        builder.OpenElement(18, "a");
        builder.AddAttribute(19, "class", "os-btn os-btn-dark profile-completion-banner__cta");
        builder.AddAttribute(20, "href", "/profile/account");
        builder.AddAttribute(21, ScopeAttribute);
        builder.AddContent(22, L["Profile_CompletionBanner_Cta"].Value);
        builder.CloseElement();

        builder.CloseElement();
    }
}
