/*
 * Renders a decorative backdrop that screen readers skip, holding a canvas and exposing the light
 * and dark feature flags as data attributes. After the first render it asks the browser script to
 * initialise the backdrop. Interop failures are swallowed or logged, so the page keeps running.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using GarreLor.App.Shared.Resources;
using GarreLor.Shared.Configuration;

namespace GarreLor.App.Shared.Layout;

public class AnimatedBackground : ComponentBase
{
    [Inject] private ILogger<AnimatedBackground> Logger { get; set; } = null!;
    [Inject] private IJSRuntime JS { get; set; } = null!;
    [Inject] private IFeatureFlags Flags { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "id", "os-animated-bg");
        __builder.AddAttribute(2, "class", "os-animated-bg");
        __builder.AddAttribute(3, "aria-hidden", "true");
        __builder.AddAttribute(4, "data-enabled-light", Flags.AnimatedBackgroundLight ? "true" : "false");
        __builder.AddAttribute(5, "data-enabled-dark", Flags.AnimatedBackgroundDark ? "true" : "false");
        __builder.AddMarkupContent(7, "<canvas class=\"os-animated-bg__canvas\"></canvas>");
        __builder.CloseElement();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Only the first render triggers init, so the script is set up once per component
        // instance.
        if (!firstRender)
        {
            return;
        }

        // Disconnection, cancellation and disposal mean the circuit or page is going away, so they
        // are ignored without logging; a script error is logged at information level only.
        try
        {
            await JS.InvokeVoidAsync("garreLorAnimatedBg.init");
        }
        catch (JSDisconnectedException)
        {
        }
        catch (OperationCanceledException)
        {
        }
        catch (ObjectDisposedException)
        {
        }
        catch (JSException ex)
        {
            Logger.LogInformation(ex, "AnimatedBackground init interop failed — backdrop stays inert (benign, decorative only).");
        }
    }
}
