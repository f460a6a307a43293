// Part of the Microsoft.AspNetCore.Components.WebView.Maui stand-in: the document the server renders for every page
// address: the host page's markup, with each root component rendered interactively on the server (no prerendering:
// the components first render in the browser's circuit, as they would first render in a web view).
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Microsoft.AspNetCore.Components.WebView.Maui;

internal sealed class BlazorWebViewHostPage : IComponent
{
    private static readonly IComponentRenderMode ServerRenderMode = new InteractiveServerRenderMode(prerender: false);

    private RenderHandle _renderHandle;

    [Inject]
    public HostPageDocument Document { get; set; } = default!;

    public void Attach(RenderHandle renderHandle) => _renderHandle = renderHandle;

    public Task SetParametersAsync(ParameterView parameters)
    {
        _renderHandle.Render(BuildRenderTree);
        return Task.CompletedTask;
    }

    private void BuildRenderTree(RenderTreeBuilder builder)
    {
        foreach (var segment in Document.Segments)
        {
            builder.OpenRegion(0);
            if (segment.Component is { ComponentType: { } componentType } component)
            {
                builder.OpenComponent(0, componentType);
                foreach (var (name, value) in component.Parameters ?? new Dictionary<string, object?>())
                    builder.AddComponentParameter(1, name, value);
                builder.AddComponentRenderMode(ServerRenderMode);
                builder.CloseComponent();
            }
            else
            {
                builder.AddMarkupContent(2, segment.Markup);
            }

            builder.CloseRegion();
        }
    }
}
