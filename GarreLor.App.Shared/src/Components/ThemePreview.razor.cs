/*
 * Renders one clickable theme tile: a wrapper div tagged with the theme id and a light or dark
 * mode attribute, holding a button whose decorative spans are drawn by CSS. A click forwards to
 * OnSelect. The component never changes Selected itself, so the is-active class and aria-pressed
 * move only when the parent passes a new value.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using GarreLor.Shared.Theming;

namespace GarreLor.App.Shared.Components;

/// <summary>
/// Static miniature card illustrating the palette of a named theme — used by
/// the theme picker. Pure presentational — the actual
/// colours come from the <c>[data-theme]</c> scope applied to the wrapping
/// element so swapping the theme just swaps the CSS variables.
/// </summary>
public class ThemePreview : ComponentBase
{
    [Parameter, EditorRequired] public string ThemeId { get; set; } = string.Empty;
    [Parameter] public ThemeMode Mode { get; set; }
    [Parameter] public bool Selected { get; set; }
    [Parameter] public EventCallback OnSelect { get; set; }
    [Parameter] public string? Label { get; set; }

    /// <summary>
    /// Any mode other than ThemeMode.Dark maps to "light".
    /// </summary>
    private string ResolvedModeAttribute => Mode == ThemeMode.Dark ? "dark" : "light";
    private string TileClass => Selected ? "theme-preview__tile is-active" : "theme-preview__tile";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "theme-preview");
        builder.AddAttribute(2, "data-theme", ThemeId);
        builder.AddAttribute(3, "data-theme-mode", ResolvedModeAttribute);
        builder.AddAttribute(4, "b-e9jti66mse");
        builder.OpenElement(5, "button");
        builder.AddAttribute(6, "type", "button");
        builder.AddAttribute(7, "class", TileClass);
        builder.AddAttribute(8, "aria-pressed", Selected ? "true" : "false");
        // Without a Label the raw theme id becomes the accessible name.
        builder.AddAttribute(9, "aria-label", Label ?? ThemeId);
        builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleClick));
        builder.AddAttribute(11, "b-e9jti66mse");
        // These spans are aria-hidden, so the button's accessible name comes only from aria-label.
        builder.AddMarkupContent(12, "<span class=\"theme-preview__chrome\" aria-hidden=\"true\" b-e9jti66mse></span>\r\n        ");
        builder.AddMarkupContent(13, "<span class=\"theme-preview__card\" aria-hidden=\"true\" b-e9jti66mse><span class=\"theme-preview__line theme-preview__line--title\" b-e9jti66mse></span>\r\n            <span class=\"theme-preview__line theme-preview__line--body\" b-e9jti66mse></span></span>\r\n        <span class=\"theme-preview__button\" aria-hidden=\"true\" b-e9jti66mse></span>");
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// With no OnSelect bound, invoking the empty callback does nothing.
    /// </summary>
    private Task HandleClick() => OnSelect.InvokeAsync();
}
