/*
 * Renders a search input with a label visible only to screen readers and a decorative icon, and
 * works as a controlled input. The shown text comes from Value, each input event reports the new
 * text through ValueChanged, and pressing Enter raises OnSearch with no argument. The label is
 * tied to the input through an id generated once per instance.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace GarreLor.App.Shared.Components;

/// <summary>
/// Reusable OS-chrome search input box. Renders an explicit &lt;label&gt; + &lt;input&gt;
/// pair, with the label visible to screen readers only.
/// </summary>
public class SearchBar : ComponentBase
{
    private const string SearchIconMarkup =
        "<span class=\"search-bar__icon\" aria-hidden=\"true\">" +
        "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\">" +
        "<circle cx=\"11\" cy=\"11\" r=\"8\"></circle>" +
        "<line x1=\"21\" y1=\"21\" x2=\"16.65\" y2=\"16.65\"></line></svg></span>";

    // Generated once per instance, giving label [for] a stable value.
    private readonly string _inputId = $"search-{Guid.NewGuid():N}";

    [Parameter]
    public string Value { get; set; } = string.Empty;

    [Parameter]
    public EventCallback<string> ValueChanged { get; set; }

    [Parameter]
    public string Placeholder { get; set; } = string.Empty;

    [Parameter]
    public EventCallback OnSearch { get; set; }

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "search-bar");
        builder.AddAttribute(2, "role", "search");

        builder.OpenElement(3, "label");
        // The for attribute and the input's id share the per-instance value, so several search
        // bars on one page each keep their own label.
        builder.AddAttribute(4, "for", _inputId);
        builder.AddAttribute(5, "class", "sr-only");
        // The label text repeats the placeholder, so both always read the same.
        builder.AddContent(6, Placeholder);
        builder.CloseElement();

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "search-bar__inner");
        builder.AddMarkupContent(9, SearchIconMarkup);

        builder.OpenElement(10, "input");
        builder.AddAttribute(11, "id", _inputId);
        builder.AddAttribute(12, "type", "search");
        builder.AddAttribute(13, "class", "search-bar__input os-input");
        builder.AddAttribute(14, "placeholder", Placeholder);
        // The value attribute comes only from the parameter; typed text reaches the parent solely
        // through ValueChanged.
        builder.AddAttribute(15, "value", Value);
        builder.AddAttribute(16, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleInput));
        builder.AddAttribute(17, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyDown));
        builder.AddAttribute(18, "autocomplete", "off");
        builder.AddAttribute(19, "spellcheck", "false");
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    private async Task HandleInput(ChangeEventArgs e)
    {
        // A null event value becomes an empty string, so the parent never receives null.
        var value = e.Value?.ToString() ?? string.Empty;
        await ValueChanged.InvokeAsync(value);
    }

    private async Task HandleKeyDown(KeyboardEventArgs e)
    {
        // Only Enter starts a search. The callback carries no text, so the parent uses the value
        // it already received through ValueChanged.
        if (e.Key == "Enter")
        {
            await OnSearch.InvokeAsync();
        }
    }
}
