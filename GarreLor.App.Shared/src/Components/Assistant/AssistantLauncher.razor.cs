/*
 * Renders a floating button that toggles a panel hosting AssistantWidget, or renders nothing when
 * the assistant feature flag is off. The only state is _open. The button flips it, and both the
 * panel's close button and the widget's OnClose callback clear it. The panel is in the render tree
 * only while _open is true, so the widget is created each time the panel opens and disposed when
 * it closes. Its component state therefore does not survive a close.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.Configuration;

namespace GarreLor.App.Shared.Components.Assistant;

public class AssistantLauncher : ComponentBase
{
    private const string CssScope = "b-u0byxl7q5e";

    [Inject] private IFeatureFlags Flags { get; set; } = default!;
    [Inject] private IAuthState AuthState { get; set; } = default!;
    [Inject] private IStringLocalizer<AssistantResource> L { get; set; } = default!;

    /// <summary>
    /// Not reset when the flag is off, so if the flag later reads true on a re-render, the panel
    /// shows in whatever state it was left.
    /// </summary>
    private bool _open;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Read on every render. Returning before any element is opened leaves the tree empty
        // rather than unbalanced.
        if (!Flags.AssistantEnabled)
        {
            return;
        }

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "assistant-launcher");
        builder.AddAttribute(2, CssScope);

        builder.OpenElement(3, "button");
        builder.AddAttribute(4, "type", "button");
        // Adds the open modifier class while the panel is shown.
        builder.AddAttribute(5, "class", "assistant-launcher__fab " + (_open ? "assistant-launcher__fab--open" : ""));
        builder.AddAttribute(6, "data-testid", "assistant-launcher");
        builder.AddAttribute(7, "aria-label", L["LauncherLabel"].Value);
        // Written as explicit strings because Blazor omits an attribute whose bool value is false,
        // and aria-expanded must read false rather than be absent.
        builder.AddAttribute(8, "aria-expanded", _open ? "true" : "false");
        builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleOpen));
        builder.AddAttribute(10, CssScope);
        builder.AddMarkupContent(11, "<svg width=\"24\" height=\"24\" viewBox=\"0 0 24 24\" fill=\"currentColor\" aria-hidden=\"true\" b-u0byxl7q5e><path d=\"M12 3C7.03 3 3 6.58 3 11c0 2.13 1 4.05 2.66 5.48-.14.9-.53 2.06-1.5 3.2a.5.5 0 0 0 .46.82c1.94-.27 3.4-1.08 4.36-1.77A11.1 11.1 0 0 0 12 19c4.97 0 9-3.58 9-8s-4.03-8-9-8Z\" b-u0byxl7q5e></path></svg>");
        builder.CloseElement();

        if (_open)
        {
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "assistant-launcher__panel assistant-launcher__panel--sheet");
            builder.AddAttribute(14, "data-testid", "assistant-launcher-panel");
            // Blazor writes a true bool as a bare attribute and omits a false one, so the
            // attribute's presence marks a logged-in user.
            builder.AddAttribute(15, "data-authenticated", AuthState.IsLoggedIn);
            builder.AddAttribute(16, CssScope);

            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "assistant-launcher__header");
            builder.AddAttribute(19, CssScope);

            builder.OpenElement(20, "span");
            builder.AddAttribute(21, "class", "assistant-launcher__title");
            builder.AddAttribute(22, CssScope);
            builder.AddContent(23, L["PanelTitle"].Value);
            builder.CloseElement();

            builder.OpenElement(25, "button");
            builder.AddAttribute(26, "type", "button");
            builder.AddAttribute(27, "class", "assistant-launcher__close");
            builder.AddAttribute(28, "data-testid", "assistant-close");
            builder.AddAttribute(29, "aria-label", L["PanelCloseLabel"].Value);
            builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
            builder.AddAttribute(31, CssScope);
            builder.AddMarkupContent(32, "<svg width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.2\" stroke-linecap=\"round\" aria-hidden=\"true\" b-u0byxl7q5e><path d=\"M6 6l12 12M18 6L6 18\" b-u0byxl7q5e></path></svg>");
            builder.CloseElement();

            builder.CloseElement();

            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "assistant-launcher__body");
            builder.AddAttribute(36, CssScope);
            builder.OpenComponent<AssistantWidget>(37);
            // Lets the widget close the panel itself through the same Close method as the header
            // button.
            builder.AddComponentParameter(38, "OnClose", EventCallback.Factory.Create(this, Close));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private void ToggleOpen()
    {
        _open = !_open;
    }

    /// <summary>
    /// Sets rather than toggles, so repeated calls leave the panel closed.
    /// </summary>
    private void Close()
    {
        _open = false;
    }
}
