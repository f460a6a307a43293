/*
 * Renders a promo card whose content block stacks a title and subtitle that are always shown, then
 * optional body, code and validity lines, and ends with a link to the subscription page. A click
 * on that link runs HandleClick, which forwards to the parent's OnClick callback, while the link's
 * href still drives navigation. Optional lines are skipped when null, empty or whitespace-only.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace GarreLor.App.Shared.Components;

/// <summary>
/// Compact promo banner. Carries the title + subtitle + optional body, code
/// and validity text, and a CTA link to the subscription page; the parent is
/// notified of the click via OnClick.
/// </summary>
public class PromoBanner : ComponentBase
{
    private const string ScopeAttribute = "b-wly598fi6o";

    [Parameter, EditorRequired] public string Title { get; set; } = string.Empty;

    [Parameter, EditorRequired] public string Subtitle { get; set; } = string.Empty;

    /// <summary>
    /// Left unset, invoking it completes without doing anything, so the link still works with no
    /// parent handler.
    /// </summary>
    [Parameter] public EventCallback OnClick { get; set; }

    [Parameter] public string ButtonText { get; set; } = string.Empty;

    [Parameter] public string? Body { get; set; }
    [Parameter] public string? Code { get; set; }
    [Parameter] public string? ValidUntilText { get; set; }

    /// <summary>
    /// Bridges the anchor's mouse event to the parameterless parent callback and awaits it.
    /// </summary>
    private async Task HandleClick()
    {
        await OnClick.InvokeAsync();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "promo-banner promo-banner--v2");
        builder.AddAttribute(2, ScopeAttribute);

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "promo-banner__content");
        builder.AddAttribute(5, ScopeAttribute);

        builder.OpenElement(6, "h2");
        builder.AddAttribute(7, "class", "promo-banner__title");
        builder.AddAttribute(8, ScopeAttribute);
        builder.AddContent(9, Title);
        builder.CloseElement();

        builder.AddMarkupContent(10, " ");

        builder.OpenElement(11, "p");
        builder.AddAttribute(12, "class", "promo-banner__subtitle");
        builder.AddAttribute(13, ScopeAttribute);
        builder.AddContent(14, Subtitle);
        builder.CloseElement();

        // Whitespace-only values count as absent here, unlike the empty-string checks in the page
        // header, so a blank body leaves no empty paragraph.
        if (!string.IsNullOrWhiteSpace(Body))
        {
            builder.OpenElement(15, "p");
            builder.AddAttribute(16, "class", "promo-banner__body");
            builder.AddAttribute(17, ScopeAttribute);
            builder.AddContent(18, Body);
            builder.CloseElement();
        }

        if (!string.IsNullOrWhiteSpace(Code))
        {
            builder.OpenElement(19, "span");
            builder.AddAttribute(20, "class", "promo-banner__code");
            builder.AddAttribute(21, "data-testid", "promo-code");
            builder.AddAttribute(22, ScopeAttribute);
            builder.AddContent(23, Code);
            builder.CloseElement();
        }

        if (!string.IsNullOrWhiteSpace(ValidUntilText))
        {
            builder.OpenElement(24, "p");
            builder.AddAttribute(25, "class", "promo-banner__valid-until");
            builder.AddAttribute(26, ScopeAttribute);
            builder.AddContent(27, ValidUntilText);
            builder.CloseElement();
        }

        builder.OpenElement(28, "a");
        builder.AddAttribute(29, "class", "promo-banner__cta os-btn os-btn-primary");
        builder.AddAttribute(30, "href", "/subscription");
        // Created with this component as receiver, so the component re-renders after the handler;
        // no preventDefault is set, so the browser still follows the href alongside the callback.
        builder.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleClick));
        builder.AddAttribute(32, ScopeAttribute);
        // ButtonText defaults to empty, which yields a link with no visible text.
        builder.AddContent(33, ButtonText);
        builder.CloseElement();

        // Closes the content div, then the outer banner div; the link sits inside the content
        // block.
        builder.CloseElement();
        builder.CloseElement();
    }
}
