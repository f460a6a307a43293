using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Resources;

namespace GarreLor.App.Shared.Components;

/// <summary>
/// The single "written with AI" badge. One shared component so the product's AI
/// disclosure stays consistent everywhere it appears.
/// </summary>
public class AiImprintBadge : ComponentBase
{
    /// <summary>BEM modifier: <c>card</c> | <c>detail</c> | <c>page</c> | <c>profile</c>.</summary>
    [Parameter] public string Variant { get; set; } = "card";

    /// <summary><c>data-testid</c> for the badge.</summary>
    [Parameter] public string TestId { get; set; } = "ai-imprint-badge";

    /// <summary>
    /// Uses the authors resource set, so both badge strings must exist there.
    /// </summary>
    [Inject] private IStringLocalizer<AuthorsResource> L { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "span");
        // Variant is appended unchecked; a value outside the documented four yields a modifier
        // class with no styling.
        builder.AddAttribute(1, "class", "ai-imprint-badge ai-imprint-badge--" + Variant);
        builder.AddAttribute(2, "data-testid", TestId);
        // The title attribute gives the longer explanation on hover while the content stays short.
        builder.AddAttribute(3, "title", L["AiImprint_BadgeTitle"].Value);
        builder.AddContent(4, L["AiImprint_Badge"].Value);
        builder.CloseElement();
    }
}
