using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace GarreLor.App.Shared.Components;

/// <summary>
/// Reusable glass surface primitive — the canonical wrapper around <c>.os-glass</c>.
///
/// Set <see cref="Strong"/> to add the <c>os-glass--strong</c> modifier; any
/// extra <see cref="Class"/> and unmatched attributes are passed through to
/// the wrapping element.
/// </summary>
public class GlassSurface : ComponentBase
{
    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public bool Strong { get; set; }
    [Parameter] public string? Class { get; set; }
    [Parameter(CaptureUnmatchedValues = true)] public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // Null or false pieces concatenate as empty, so with Strong off and no Class the value is
        // "os-glass" plus two spaces, which the browser ignores.
        builder.AddAttribute(1, "class", "os-glass " + (Strong ? "os-glass--strong" : null) + " " + Class);
        // Unmatched attributes are added after class, so a "class" passed this way replaces the
        // composed value rather than merging with it.
        builder.AddMultipleAttributes(2, AdditionalAttributes);
        builder.AddContent(3, ChildContent);
        builder.CloseElement();
    }
}
