using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Resources;

namespace GarreLor.App.Shared.Components;

/// <summary>
/// Branded "Account blocked" notice, shown in place of the sign-in
/// form once the user's account has been disabled.
///
/// <para>Presentational only: it carries no click handlers. Tapping
/// "Contact support" is a plain anchor navigation to
/// <c>/help/contact</c>.</para>
/// </summary>
public class AccountBlockedNotice : ComponentBase
{
    [Inject]
    IStringLocalizer<AuthResource> L { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers skip some values (5, 8, 13, 20). Blazor only needs them to be unique
        // and ascending within this method, so the gaps are harmless.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "account-blocked");
        builder.AddAttribute(2, "role", "alert");
        builder.AddAttribute(3, "aria-live", "polite");
        builder.AddAttribute(4, "data-testid", "auth-account-blocked");

        // The title and subtitle come from AuthResource keys, so the wording changes per culture
        // without any change to this markup.
        builder.OpenElement(6, "p");
        builder.AddAttribute(7, "class", "account-blocked__title");
        builder.AddContent(9, L["SignInFailed_AccountBlocked_Title"].Value);
        builder.CloseElement();

        builder.AddMarkupContent(10, "\n    ");
        builder.OpenElement(11, "p");
        builder.AddAttribute(12, "class", "account-blocked__text");
        builder.AddContent(14, L["SignInFailed_AccountBlocked_Subtitle"].Value);
        builder.CloseElement();

        builder.AddMarkupContent(15, "\n    ");
        builder.OpenElement(16, "a");
        // The link is a plain href with no onclick handler, so support navigation works even if
        // this component never becomes interactive.
        builder.AddAttribute(17, "href", "/help/contact");
        builder.AddAttribute(18, "class", "os-btn os-btn-outline os-btn-block");
        builder.AddAttribute(19, "data-testid", "auth-account-blocked-contact-support");
        builder.AddContent(21, L["SignInFailed_ContactSupport"].Value);
        builder.CloseElement();

        builder.CloseElement();
    }
}
