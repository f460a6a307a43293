/*
 * Renders one chip with a label and an optional count, either as a link when Href is set or as a
 * toggle button that raises OnToggle. Selected changes only the CSS class and aria-pressed. The
 * chip keeps no state of its own, so the parent must pass the new Selected value after it handles
 * OnToggle.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace GarreLor.App.Shared.Components;

/// <summary>
/// Reusable filter chip — toggle button for filter selection.
///
/// <para>
/// Can render as either a <c>&lt;button&gt;</c> or an <c>&lt;a&gt;</c> —
/// when <see cref="Href"/> is set the chip emits an anchor instead of a
/// toggle button; only the button carries <c>aria-pressed</c>.
/// </para>
/// </summary>
public class FilterChip : ComponentBase
{
    private const string ScopeAttribute = "b-jnu51f3j3c";

    [Parameter, EditorRequired] public string Label { get; set; } = string.Empty;
    [Parameter] public bool Selected { get; set; }
    [Parameter] public int? Count { get; set; }
    [Parameter] public string? Href { get; set; }
    [Parameter] public EventCallback OnToggle { get; set; }
    /// <summary>
    /// Any attributes the caller sets that match no parameter are collected here and splatted onto
    /// the root element.
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)] public IReadOnlyDictionary<string, object?>? AdditionalAttributes { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Example: with Selected true the class is "filter-chip filter-chip--selected".
        var cssClass = "filter-chip" + (Selected ? " filter-chip--selected" : "");

        // Link mode returns early, and the anchor has no click handler, so OnToggle is never
        // raised for it.
        if (!string.IsNullOrEmpty(Href))
        {
            builder.OpenElement(0, "a");
            builder.AddAttribute(1, "class", cssClass);
            builder.AddAttribute(2, "href", Href);
            // Splatted after class and href, so a caller-supplied class or href replaces these,
            // because the later duplicate attribute wins in Blazor.
            builder.AddMultipleAttributes(3, AdditionalAttributes);
            builder.AddAttribute(4, ScopeAttribute);
            builder.OpenElement(5, "span");
            builder.AddAttribute(6, "class", "filter-chip__label");
            builder.AddAttribute(7, ScopeAttribute);
            builder.AddContent(8, Label);
            builder.CloseElement();
            // A Count of 0 still renders; only null hides the count badge.
            if (Count.HasValue)
            {
                builder.OpenElement(9, "span");
                builder.AddAttribute(10, "class", "filter-chip__count");
                builder.AddAttribute(11, ScopeAttribute);
                builder.AddContent(12, Count);
                builder.CloseElement();
            }
            builder.CloseElement();
            return;
        }

        // The button branch uses its own sequence numbers, so switching Href on or off replaces
        // the whole element instead of patching it.
        builder.OpenElement(13, "button");
        builder.AddAttribute(14, "type", "button");
        builder.AddAttribute(15, "class", cssClass);
        // Written as the strings "true" and "false" so assistive technology reads the toggle
        // state.
        builder.AddAttribute(16, "aria-pressed", Selected ? "true" : "false");
        builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleToggle));
        builder.AddMultipleAttributes(18, AdditionalAttributes);
        builder.AddAttribute(19, ScopeAttribute);
        builder.OpenElement(20, "span");
        builder.AddAttribute(21, "class", "filter-chip__label");
        builder.AddAttribute(22, ScopeAttribute);
        builder.AddContent(23, Label);
        builder.CloseElement();
        if (Count.HasValue)
        {
            builder.OpenElement(24, "span");
            builder.AddAttribute(25, "class", "filter-chip__count");
            builder.AddAttribute(26, ScopeAttribute);
            builder.AddContent(27, Count);
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    private async Task HandleToggle()
    {
        // Forwards the click; invoking the EventCallback also re-renders the receiving parent.
        await OnToggle.InvokeAsync();
    }
}
