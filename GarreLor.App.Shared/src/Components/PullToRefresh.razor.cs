using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using GarreLor.App.Shared.Services;

namespace GarreLor.App.Shared.Components;

/// <summary>
/// Pull-down-to-reload for the native app shells. Renders the gesture
/// track + spinner and hands the element to the host script, which calls
/// back into <see cref="OnPullToRefreshAsync"/> on each pull.
///
/// On the web form factor (or when no form factor is registered) it
/// renders nothing and installs nothing host-side.
/// </summary>
public class PullToRefresh : ComponentBase, IAsyncDisposable
{
    private const string ScopeAttribute = "b-z2epw3gz2g";

    /// <summary>
    /// A per-instance token lets the host script keep several mounted instances apart for attach,
    /// complete and teardown.
    /// </summary>
    private readonly string _token = Guid.NewGuid().ToString("N");
    private ElementReference _host;
    private DotNetObjectReference<PullToRefresh>? _dotnetRef;
    private bool _native;
    private bool _attached;

    /// <summary>Fired once per pull; the host script is told the refresh
    /// finished through the matching <c>complete</c> call.</summary>
    [Parameter, EditorRequired]
    public EventCallback OnRefresh { get; set; }

    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private IServiceProvider Services { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Web and unknown form factors render no markup, so there is no element to capture and
        // attach never runs.
        if (!_native)
        {
            return;
        }

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "ptr");
        builder.AddAttribute(2, "aria-hidden", "true");
        builder.AddAttribute(3, "data-testid", "pull-to-refresh");
        builder.AddAttribute(4, ScopeAttribute);
        builder.AddElementReferenceCapture(5, value => _host = value);
        // The scope attribute is written into the raw markup by hand because markup content does
        // not get it added; keep it equal to ScopeAttribute.
        builder.AddMarkupContent(6, "<div class=\"ptr__track\" b-z2epw3gz2g><span class=\"ptr__spinner\" b-z2epw3gz2g></span></div>");
        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        // GetService returns null when no form factor is registered, which is treated as web.
        var ff = Services.GetService<IFormFactor>();
        _native = ff is not null
            && !string.Equals(ff.GetFormFactor(), "Web", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Attach waits for the first render because the element reference is only set once the element
    /// exists in the page.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!_native || _attached || !firstRender)
        {
            return;
        }
        // Set before the await so a re-entrant render cannot attach twice; reset on failure.
        _attached = true;
        try
        {
            // The same object reference is reused across attempts and released in DisposeAsync.
            _dotnetRef ??= DotNetObjectReference.Create(this);
            await JS.InvokeVoidAsync("garreLorPullToRefresh.attach", _token, _host, _dotnetRef);
        }
        catch
        {
            // Host script unavailable: degrade silently instead of
            // breaking the page.
            _attached = false;
        }
    }

    [JSInvokable]
    public async Task OnPullToRefreshAsync()
    {
        // Complete is sent in finally so the host spinner stops even when the refresh handler
        // throws.
        try
        {
            if (OnRefresh.HasDelegate)
            {
                await OnRefresh.InvokeAsync();
            }
        }
        finally
        {
            try
            {
                await JS.InvokeVoidAsync("garreLorPullToRefresh.complete", _token);
            }
            catch
            {
                // Circuit already gone: nothing to notify.
            }
        }
    }

    public async ValueTask DisposeAsync()
    {
        // Teardown is only sent when the component is native, matching the only case where attach
        // could have run.
        if (_native)
        {
            try
            {
                await JS.InvokeVoidAsync("garreLorPullToRefresh.teardown", _token);
            }
            catch
            {
                // Circuit torn down first — nothing left to remove.
            }
        }
        // Disposing the reference after teardown stops the host script from calling back into a
        // disposed component.
        _dotnetRef?.Dispose();
        _dotnetRef = null;
    }
}
