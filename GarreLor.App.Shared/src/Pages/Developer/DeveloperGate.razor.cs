/*
 * Renders its child content inside the shared AuthGate with policy "Platform.Developer" and denied
 * test id "developer-gate-denied", leaving to AuthGate what is shown and when.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace GarreLor.App.Shared.Pages.Developer;

/// <summary>
/// Wraps Developer-side pages in the shared
/// <see cref="GarreLor.App.Shared.Components.AuthGate"/> component, bound to the
/// <c>Platform.Developer</c> policy.
/// </summary>
public class DeveloperGate : ComponentBase
{
    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<global::GarreLor.App.Shared.Components.AuthGate>(0);
        builder.AddComponentParameter(1, "Policy", "Platform.Developer");
        builder.AddComponentParameter(2, "DeniedTestId", "developer-gate-denied");
        // AuthGate always receives a non-null fragment, and a null ChildContent renders as nothing
        // inside it.
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(content => content.AddContent(4, ChildContent)));
        builder.CloseComponent();
    }
}
