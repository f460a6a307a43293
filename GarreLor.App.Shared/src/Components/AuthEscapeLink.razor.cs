using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Resources;

namespace GarreLor.App.Shared.Components;

/// <summary>
/// Top-left "back" affordance for the auth pages, leading to the home page without
/// signing in. One component, shared by the auth pages, so the escape route is identical.
/// </summary>
public class AuthEscapeLink : ComponentBase
{
    [Inject] private IStringLocalizer<AuthResource> L { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "a");
        builder.AddAttribute(1, "class", "auth-escape");
        // Always leads to the home page, whatever auth page or return route the user came from.
        builder.AddAttribute(2, "href", "/home");
        builder.AddAttribute(3, "data-testid", "auth-escape-link");
        // Inline SVG with aria-hidden so screen readers announce only the localized text.
        builder.AddMarkupContent(4,
            "<svg width=\"16\" height=\"16\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" " +
            "stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\">" +
            "<path d=\"M19 12H5M12 19l-7-7 7-7\"></path></svg>");
        builder.OpenElement(5, "span");
        builder.AddContent(6, L["Auth_ContinueWithoutSignIn"].Value);
        builder.CloseElement();
        builder.CloseElement();
    }
}
