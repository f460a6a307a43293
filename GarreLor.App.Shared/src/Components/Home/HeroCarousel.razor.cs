using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Components.Home;

/// <summary>
/// Home extra-slides host: scroll-snap carousel of compact
/// <see cref="HeroBanner"/> slides with dot navigation. A JS module attached
/// after the first render drives the slide interval and dot jumps; this class
/// wires it up, forwards dot clicks and disposes it.
/// </summary>
public partial class HeroCarousel : ComponentBase, IAsyncDisposable
{
    private const string ModulePath = "./_content/GarreLor.App.Shared/js/heroCarousel.js";
    /// <summary>
    /// Slide interval in milliseconds handed to the JS module's attach call.
    /// </summary>
    private const int IntervalMs = 7000;

    /// <summary>The extra slides, rendered in the caller's order.</summary>
    [Parameter, EditorRequired]
    public IReadOnlyList<HeroItemDto> Items { get; set; } = Array.Empty<HeroItemDto>();

    [Parameter, EditorRequired]
    public string Title { get; set; } = string.Empty;

    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private Microsoft.Extensions.Localization.IStringLocalizer<GarreLor.App.Shared.Resources.HomeResource> L { get; set; } = default!;

    private ElementReference _track;
    private IJSObjectReference? _module;
    private IJSObjectReference? _handle;

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Attach happens once, after the first render, so _track is bound; with no items there is
        // nothing to drive and no module is loaded.
        if (!firstRender || Items.Count == 0) return;
        // Interop failures, a lost circuit or prerendering without JS, leave _handle null so dot
        // clicks become no-ops instead of crashing the render.
        try
        {
            _module = await JS.InvokeAsync<IJSObjectReference>("import", ModulePath);
            _handle = await _module.InvokeAsync<IJSObjectReference>("attach", _track, IntervalMs);
        }
        catch (JSDisconnectedException) { }
        catch (JSException) { }
        catch (InvalidOperationException) { }
    }

    private async Task GoToAsync(int index)
    {
        // Null until attach succeeds, so clicks before or without JS do nothing.
        if (_handle is null) return;
        try { await _handle.InvokeVoidAsync("goTo", index); }
        catch (JSDisconnectedException) { }
    }

    /// <summary>
    /// The JS-side dispose runs before the handle reference is released, so the module's timer is
    /// stopped while the handle is still valid.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        if (_handle is not null)
        {
            try { await _handle.InvokeVoidAsync("dispose"); }
            catch (JSDisconnectedException) { }
            catch (JSException) { }
            // Runs even if the dispose call failed, so the reference is always released.
            try { await _handle.DisposeAsync(); }
            catch (JSDisconnectedException) { }
            catch (JSException) { }
            // Clearing both fields makes a repeated DisposeAsync a no-op.
            _handle = null;
        }
        if (_module is not null)
        {
            try { await _module.DisposeAsync(); }
            catch (JSDisconnectedException) { }
            catch (JSException) { }
            _module = null;
        }
    }
}
