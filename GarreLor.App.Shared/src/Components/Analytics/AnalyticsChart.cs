using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace GarreLor.App.Shared.Components.Analytics;

/// <summary>
/// A presentational chart surface for the analytics dashboards: it renders one chart from an
/// <see cref="AnalyticsChartConfig"/> and receives every number, colour and series name through a
/// parameter. The drawing itself is done by <c>wwwroot/js/analyticsCharts.js</c>; this component
/// only bridges to it.
/// </summary>
/// <remarks>
/// The chart is created after render, never during static prerender, and the host element
/// reserves its height in markup so prerendered and hydrated output agree.
/// </remarks>
public class AnalyticsChart : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// The path is under _content of the shared library, so the script ships as a static web asset
    /// of that library.
    /// </summary>
    private const string ModulePath = "./_content/GarreLor.App.Shared/js/analyticsCharts.js";

    private DotNetObjectReference<AnalyticsChart>? _ref;
    private IJSObjectReference? _module;
    /// <summary>
    /// Set before the import is awaited, so a render that overlaps the pending import does not
    /// start a second one.
    /// </summary>
    private bool _bridgeLoadAttempted;
    private bool _bridgeReady;
    private bool _rendered;

    /// <summary>The JS runtime, DI-injected so the component is unit-testable with a fake runtime.</summary>
    [Inject] private IJSRuntime JS { get; set; } = null!;

    /// <summary>The already-shaped data + semantic colours to draw.</summary>
    [Parameter, EditorRequired] public AnalyticsChartConfig Config { get; set; } = null!;

    /// <summary>
    /// A unique DOM id for this chart instance. Required because the page renders several
    /// <c>AnalyticsChart</c>s and the JS keeps one chart instance per element id.
    /// </summary>
    [Parameter, EditorRequired] public string ElementId { get; set; } = string.Empty;

    /// <summary>Optional visible heading rendered above the chart.</summary>
    [Parameter] public string? Title { get; set; }

    /// <summary>
    /// The accessible text summary of the data, rendered as real page text above the chart.
    /// </summary>
    [Parameter] public string? Caption { get; set; }

    /// <summary>Optional <c>data-testid</c> hook on the caption.</summary>
    [Parameter] public string? CaptionTestId { get; set; }

    /// <summary>
    /// Raised when a chart point is clicked, with <c>(seriesIndex, pointIndex)</c>. The click
    /// handler is only passed to the chart when this callback has a delegate.
    /// </summary>
    [Parameter] public EventCallback<(int SeriesIndex, int PointIndex)> OnPointSelected { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "analytics-chart");
        __builder.AddAttribute(2, "b-9gvjampg2w");

        if (!string.IsNullOrWhiteSpace(Title))
        {
            __builder.OpenElement(3, "h3");
            __builder.AddAttribute(4, "class", "analytics-chart__title");
            __builder.AddAttribute(5, "b-9gvjampg2w");
            __builder.AddContent(6, Title);
            __builder.CloseElement();
        }

        // The caption is genuine page text: it is what prerendering, no-JS clients and screen
        // readers get.
        if (!string.IsNullOrWhiteSpace(Caption))
        {
            __builder.OpenElement(7, "p");
            __builder.AddAttribute(8, "class", "analytics-chart__caption");
            __builder.AddAttribute(9, "data-testid", CaptionTestId);
            __builder.AddAttribute(10, "b-9gvjampg2w");
            __builder.AddContent(11, Caption);
            __builder.CloseElement();
        }

        // Reserve the chart's height in markup: the placeholder is identical whether it is
        // prerendered or hydrated, and the chart renders into this same element, so the
        // loading→loaded transition moves nothing below it.
        __builder.OpenElement(12, "div");
        __builder.AddAttribute(13, "id", ElementId);
        __builder.AddAttribute(14, "class", "analytics-chart__host");
        // Config.Height is interpolated as a pixel count, so a height of 320 yields
        // "min-height:320px".
        __builder.AddAttribute(15, "style", $"min-height:{Config.Height}px");
        __builder.AddAttribute(16, "b-9gvjampg2w");
        __builder.CloseElement();

        __builder.CloseElement();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The DotNetObjectReference is created once and kept for the component's lifetime, so a
        // re-render never disposes the reference an already-mounted chart is bound to.
        _ref ??= DotNetObjectReference.Create(this);

        if (!_bridgeLoadAttempted)
        {
            _bridgeLoadAttempted = true;
            try
            {
                // The module is imported so its script defines garreLorAnalyticsCharts; the calls
                // below go through that global name, not through this module reference.
                var module = await JS.InvokeAsync<IJSObjectReference>("import", ModulePath);
                _module = module;
                _bridgeReady = true;
            }
            catch (JSDisconnectedException)
            {
                // Circuit gone — the chart is decorative, the caption already carries the data.
                return;
            }
            catch (JSException)
            {
                // Bridge unavailable: the chart stays empty and the page supplies any other surface.
            }
            catch (InvalidOperationException)
            {
                // Statically prerendered: no interop is available yet. Clear the flag so the next
                // interactive render retries.
                _bridgeLoadAttempted = false;
                return;
            }
        }

        // Once the bridge is unavailable, never retry — otherwise every parameter change would
        // re-attempt a failed import.
        if (!_bridgeReady)
        {
            // Reached after a failed import, and on the render that caught
            // JSDisconnectedException, since that path returns with the flag still false.
            return;
        }

        // The JS keeps one chart instance per element id, so the first call renders and every
        // later call updates.
        var functionName = _rendered ? "garreLorAnalyticsCharts.update" : "garreLorAnalyticsCharts.render";
        // Set before the call is awaited, so a disconnect during the first render still makes
        // later renders use update.
        _rendered = true;

        try
        {
            await JS.InvokeVoidAsync(
                functionName,
                ElementId,
                Config.ToApexOptionsJson(),
                OnPointSelected.HasDelegate ? _ref : null);
        }
        catch (JSDisconnectedException)
        {
            // Circuit gone mid-call; the caption still carries the data, so nothing is reported.
            return;
        }
    }

    /// <summary>Invoked by the chart bridge when a data point is clicked.</summary>
    [JSInvokable]
    public Task OnPointSelected_Invoke(int seriesIndex, int pointIndex) =>
        OnPointSelected.InvokeAsync(new(seriesIndex, pointIndex));

    public async ValueTask DisposeAsync()
    {
        try
        {
            // Called even when the import never succeeded; the catches below absorb the resulting
            // JS failure.
            await JS.InvokeVoidAsync("garreLorAnalyticsCharts.destroy", ElementId);
        }
        catch (JSDisconnectedException)
        {
        }
        catch (JSException)
        {
            // Best-effort: the bridge may already be gone or absent.
        }
        catch (InvalidOperationException)
        {
            // Statically prerendered: no interop is available, so there is no chart to destroy.
        }

        if (_module is not null)
        {
            try
            {
                await _module.DisposeAsync();
            }
            catch (JSDisconnectedException)
            {
            }
            catch (JSException)
            {
                // Best-effort, as above.
            }
        }

        // Disposed last so the chart is destroyed before its .NET reference goes away.
        _ref?.Dispose();
    }
}
