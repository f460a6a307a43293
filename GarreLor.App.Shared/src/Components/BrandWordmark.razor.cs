using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace GarreLor.App.Shared.Components;

/// <summary>
/// The two-tone brand wordmark. The split is carried entirely by the
/// <c>os-wordmark__alletor</c> / <c>os-wordmark__story</c> spans + CSS classes.
/// </summary>
public class BrandWordmark : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The sequence numbers 0 and 1 must stay fixed constants so the renderer's diffing can
        // match the two spans between renders.
        builder.AddMarkupContent(0, "<span class=\"os-wordmark__alletor\">Alletor</span>");
        builder.AddMarkupContent(1, "<span class=\"os-wordmark__story\">Story</span>");
    }
}
