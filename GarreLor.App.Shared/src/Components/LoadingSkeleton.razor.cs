/*
 * Shows a loading placeholder: a `status` region holding a visually hidden, localized label that
 * assistive technology can announce. `Count` decorative spans follow, each sharing the `Variant`
 * modifier class and the same inline style. `Width` and `Height` become CSS custom properties that
 * the stylesheet is expected to read.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Resources;

namespace GarreLor.App.Shared.Components;

public class LoadingSkeleton : ComponentBase
{
    /// <summary>
    /// Skeleton shape, rendered as the <c>loading-skeleton--{Variant}</c> CSS modifier.
    /// Defaults to "block".
    /// </summary>
    [Parameter]
    public string Variant { get; set; } = "block";

    /// <summary>Number of skeleton elements to render. Defaults to 1.</summary>
    [Parameter]
    public int Count { get; set; } = 1;

    /// <summary>Optional width override (e.g. "200px" or "50%"), applied via the <c>--ls-width</c> custom property.</summary>
    [Parameter]
    public string? Width { get; set; }

    /// <summary>Optional height override (e.g. "16px"), applied via the <c>--ls-height</c> custom property.</summary>
    [Parameter]
    public string? Height { get; set; }

    [Inject]
    private IStringLocalizer<ComponentsResource> L { get; set; } = default!;

    /// <summary>
    /// Returns null when both sizes are empty, so Blazor drops the `style` attribute. Values are
    /// inserted exactly as given. For example, Width "50%" and Height "16px" produce
    /// "--ls-width:50%; --ls-height:16px".
    /// </summary>
    private string? InlineStyle
    {
        get
        {
            if (string.IsNullOrEmpty(Width) && string.IsNullOrEmpty(Height))
            {
                return null;
            }

            var parts = new List<string>();
            if (!string.IsNullOrEmpty(Width))
            {
                parts.Add($"--ls-width:{Width}");
            }

            if (!string.IsNullOrEmpty(Height))
            {
                parts.Add($"--ls-height:{Height}");
            }

            return string.Join("; ", parts);
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "loading-skeleton-group");
        builder.AddAttribute(2, "role", "status");

        builder.OpenElement(3, "span");
        builder.AddAttribute(4, "class", "os-visually-hidden");
        builder.AddContent(5, L["LoadingSkeleton_Label"].Value);
        builder.CloseElement();

        // A `Count` of zero or less renders only the hidden label. The spans all share sequence
        // numbers and have no keys, so Blazor matches them by position.
        for (var i = 0; i < Count; i++)
        {
            builder.OpenElement(6, "span");
            builder.AddAttribute(7, "class", $"os-skeleton loading-skeleton loading-skeleton--{Variant}");
            builder.AddAttribute(8, "aria-hidden", "true");
            // Recomputed for each span, but yields the same string every time within one render.
            builder.AddAttribute(9, "style", InlineStyle);
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
