using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace GarreLor.App.Shared.Components;

/// <summary>
/// Shared chrome for the auth-gate surfaces (sign-in / sign-up / Coming Soon).
///
/// <list type="bullet">
///   <item><description>The top bar holds the brand logo linking home and the embedded <see cref="GateLanguageSwitcher"/>, so callers do not have to repeat the markup.</description></item>
///   <item><description>The caller's content is rendered in the body.</description></item>
///   <item><description><see cref="LegalFooter"/> is rendered below the body.</description></item>
/// </list>
/// </summary>
public class GateShell : ComponentBase
{
    [Parameter, EditorRequired] public RenderFragment ChildContent { get; set; } = default!;

    /// <summary>
    /// Sequence numbers are fixed per position so Blazor can diff the top bar, the body and the
    /// footer independently on rerender.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "gate-shell");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "gate-shell__topbar");
        // Static markup is emitted as one block because it has no bindings and never changes
        // between renders.
        builder.AddMarkupContent(4,
            "<a class=\"gate-shell__brand\" href=\"/\" aria-label=\"GarreLor\">" +
            "<img class=\"gate-shell__brand-logo\" src=\"_content/GarreLor.App.Shared/images/logo.svg\" alt=\"GarreLor\" width=\"36\" height=\"36\">" +
            "</a>");
        // The switcher takes no parameters; it reads and changes the culture itself through
        // ICultureService.
        builder.OpenComponent<GateLanguageSwitcher>(5);
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "gate-shell__body");
        // ChildContent is required, so the body is expected to always hold caller content.
        builder.AddContent(8, ChildContent);
        builder.CloseElement();

        builder.OpenComponent<LegalFooter>(9);
        builder.CloseComponent();

        builder.CloseElement();
    }
}
