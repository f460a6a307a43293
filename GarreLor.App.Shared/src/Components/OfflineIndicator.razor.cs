/*
 * Shows an offline banner while a connectivity service reports Offline, with a Retry button that
 * runs an active probe. The services are resolved optionally, so without a connectivity service it
 * never subscribes and renders nothing. The status is read once at initialization, read again
 * after the connectivity service initializes on first render, and then tracked through
 * StatusChanged events. Retry probes, reads the status again, flags "still offline" or raises
 * OnReconnected, and re-renders. Disposal cancels an in-flight probe and unsubscribes, so the
 * service no longer calls back into this component.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.App.Shared.Services.Offline;
using GarreLor.Offline.Abstractions;

namespace GarreLor.App.Shared.Components;

public class OfflineIndicator : ComponentBase, IDisposable
{
    [Inject] private IServiceProvider Services { get; set; } = default!;
    [Inject] private IStringLocalizer<OfflineResource> L { get; set; } = default!;

    /// <summary>
    /// Null when no implementation is registered; the banner then never appears.
    /// </summary>
    private IConnectivityState? _connectivity;
    /// <summary>
    /// Null disables Retry; the button is not rendered.
    /// </summary>
    private IConnectivityProbe? _probe;
    private IAuthState? _authState;
    /// <summary>
    /// Sole switch for whether anything renders.
    /// </summary>
    private bool _offline;
    /// <summary>
    /// True while a probe runs; it blocks re-entry into RetryAsync and disables the button.
    /// </summary>
    private bool _probing;
    /// <summary>
    /// True only after a retry ended still offline; cleared when a new retry starts or the status
    /// turns online.
    /// </summary>
    private bool _stillOffline;
    /// <summary>
    /// Makes Dispose idempotent; a second Cancel on the already-disposed token source would throw
    /// ObjectDisposedException.
    /// </summary>
    private bool _disposed;
    /// <summary>
    /// Its token goes to the probe so disposal aborts a probe in flight.
    /// </summary>
    private readonly CancellationTokenSource _disposeCts = new();

    [Parameter] public EventCallback OnReconnected { get; set; }

    protected override void OnInitialized()
    {
        // GetService returns null for unregistered services, unlike GetRequiredService, which
        // throws.
        _connectivity = Services.GetService<IConnectivityState>();
        _probe = Services.GetService<IConnectivityProbe>();
        _authState = Services.GetService<IAuthState>();

        if (_connectivity is null)
            return;

        _connectivity.StatusChanged += HandleStatusChanged;
        // Seeds the first render with the current status before InitializeAsync has run.
        _offline = _connectivity.Status == ConnectivityStatus.Offline;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender || _connectivity is null)
            return;

        // The status can change during initialization, so it is read again and a re-render is
        // requested only when it differs from what was rendered.
        await _connectivity.InitializeAsync();
        var offline = _connectivity.Status == ConnectivityStatus.Offline;
        if (offline != _offline)
        {
            _offline = offline;
            StateHasChanged();
        }
    }

    private void HandleStatusChanged()
    {
        // A fresh status event always clears the still-offline note when online, and leaves it
        // when still offline.
        _offline = _connectivity?.Status == ConnectivityStatus.Offline;
        if (!_offline)
            _stillOffline = false;
        // The connectivity event can fire on a background thread; marshal the
        // re-render onto the UI context.
        _ = InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Runs an active connectivity probe on demand when the user taps Retry.
    /// A failed probe is treated as inconclusive; the indicator then reflects
    /// the current connectivity status.
    /// </summary>
    private async Task RetryAsync()
    {
        var isLoggedIn = _authState?.IsLoggedIn;
        // Ignores taps while a probe is running.
        if (_probing || _probe is null)
            return;

        // The spinner is shown and the old still-offline note cleared before awaiting, so the user
        // sees the retry start.
        _probing = true;
        _stillOffline = false;
        StateHasChanged();

        try
        {
            // Probe the server directly. The outcome is read from the
            // connectivity status below.
            await _probe.ProbeAsync(_disposeCts.Token);
        }
        catch (OperationCanceledException) when (_disposeCts.IsCancellationRequested)
        {
            // The component is being disposed; returning skips state updates, callbacks and
            // StateHasChanged on a torn-down component, while finally still resets _probing.
            return;
        }
        catch (Exception)
        {
            // Inconclusive probe — fall through to the status check.
        }
        finally
        {
            _probing = false;
        }

        // The probe result itself is not used; for example, if the status is still Offline, both
        // flags become true and the still-offline note shows, while Online clears both, fires
        // OnReconnected and removes the banner on the next render.
        _offline = _connectivity?.Status == ConnectivityStatus.Offline;
        _stillOffline = _offline;
        if (!_offline)
            await OnReconnected.InvokeAsync();

        StateHasChanged();
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Online renders nothing at all, not even the wrapper div.
        if (!_offline)
            return;

        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "offline-indicator");
        __builder.AddAttribute(2, "data-testid", "offline-indicator");
        __builder.AddMarkupContent(3, "<svg class=\"offline-indicator__icon\" xmlns=\"http://www.w3.org/2000/svg\" width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\"><path d=\"M1 1l22 22\"></path>\r\n            <path d=\"M16.72 11.06A10.94 10.94 0 0 1 19 12.55\"></path>\r\n            <path d=\"M5 12.55a10.94 10.94 0 0 1 5.17-2.39\"></path>\r\n            <path d=\"M10.71 5.05A16 16 0 0 1 22.58 9\"></path>\r\n            <path d=\"M1.42 9a15.91 15.91 0 0 1 4.7-2.88\"></path>\r\n            <path d=\"M8.53 16.11a6 6 0 0 1 6.95 0\"></path>\r\n            <line x1=\"12\" y1=\"20\" x2=\"12.01\" y2=\"20\"></line></svg>\r\n        ");
        __builder.OpenElement(4, "span");
        __builder.AddAttribute(5, "class", "offline-indicator__text");
        __builder.AddAttribute(6, "role", "status");
        __builder.AddAttribute(7, "aria-live", "polite");
        __builder.OpenElement(8, "span");
        __builder.AddContent(9, L["Offline_Message"]);
        __builder.CloseElement();
        if (_stillOffline)
        {
            __builder.OpenElement(10, "span");
            __builder.AddAttribute(11, "class", "offline-indicator__still");
            __builder.AddAttribute(12, "data-testid", "offline-indicator-still-offline");
            __builder.AddContent(13, L["Offline_StillOffline"]);
            __builder.CloseElement();
        }
        __builder.CloseElement();
        if (_probe is not null)
        {
            __builder.OpenElement(14, "button");
            __builder.AddAttribute(15, "type", "button");
            __builder.AddAttribute(16, "class", "offline-indicator__retry");
            __builder.AddAttribute(17, "data-testid", "offline-indicator-retry");
            // Blazor omits a boolean attribute when its value is false, so the button is enabled
            // except during a probe.
            __builder.AddAttribute(18, "disabled", _probing);
            __builder.AddAttribute(19, "aria-busy", _probing ? "true" : "false");
            __builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RetryAsync));
            if (_probing)
            {
                __builder.AddMarkupContent(21, "<span class=\"offline-indicator__spinner\" aria-hidden=\"true\"></span>\r\n                    ");
                __builder.OpenElement(22, "span");
                __builder.AddContent(23, L["Offline_Retrying"]);
                __builder.CloseElement();
            }
            else
            {
                __builder.OpenElement(24, "span");
                __builder.AddContent(25, L["Offline_Retry"]);
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }

        __builder.CloseElement();
    }

    public void Dispose()
    {
        if (_disposed)
            return;
        _disposed = true;
        // Cancel comes before Dispose because a disposed token source cannot be cancelled.
        _disposeCts.Cancel();
        _disposeCts.Dispose();
        if (_connectivity is not null)
            _connectivity.StatusChanged -= HandleStatusChanged;
    }
}
