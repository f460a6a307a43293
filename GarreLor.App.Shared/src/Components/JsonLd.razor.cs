using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace GarreLor.App.Shared.Components;

/// <summary>
/// Emits a JSON-LD <c>&lt;script type="application/ld+json"&gt;</c> block in the document head.
/// Use one <see cref="JsonLd"/> instance per page; combining multiple schemas (for example
/// <c>CreativeWorkSeries</c> + <c>BreadcrumbList</c> for serialized stories) is done by
/// passing a <c>["a", {"b": ...}]</c>-shaped JSON document via <see cref="Json"/>.
/// Pass an inline whitespace-free JSON payload at <see cref="Json"/>; the
/// component writes every <c>&lt;</c> as the JSON escape <c>\u003c</c> so the
/// payload cannot end the script element, and does no other formatting when
/// splicing it into the script tag, so the caller must produce well-formed JSON.
/// </summary>
public class JsonLd : ComponentBase
{
    /// <summary>Raw JSON document (already minified) to emit as the contents of a <c>&lt;script type="application/ld+json"&gt;</c> element.</summary>
    [Parameter, EditorRequired]
    public string Json { get; set; } = string.Empty;

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        RenderFragment scriptContent = content =>
        {
            content.OpenElement(2, "script");
            content.AddAttribute(3, "type", "application/ld+json");
            // The payload goes in as raw markup, so only the less-than escape stands between a
            // string value and an early end of the script element.
            content.AddContent(4, new MarkupString(EscapeForScriptElement(Json)));
            content.CloseElement();
        };

        // Rendering through HeadContent moves the script into the document head, wherever this
        // component sits in the page.
        __builder.OpenComponent<HeadContent>(0);
        __builder.AddAttribute(1, "ChildContent", scriptContent);
        __builder.CloseComponent();
    }

    private static string EscapeForScriptElement(string json) =>
        (json ?? string.Empty).Replace("<", "\\u003c", StringComparison.Ordinal);
}
