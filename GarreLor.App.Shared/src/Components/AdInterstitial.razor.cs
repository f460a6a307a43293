using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using GarreLor.Ads.Abstractions;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;

namespace GarreLor.App.Shared.Components;

/// <summary>
/// Full-screen dismissible ad interstitial for the reading-flow
/// boundaries. A caller renders it with <c>IsOpen</c>, and the
/// parent's <c>OnClosed</c> handler drives navigation.
/// </summary>
/// <remarks>
/// No-fill shows nothing rather than burning a reader's patience.
/// </remarks>
public class AdInterstitial : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Which interstitial placement this instance loads. Defaults
    /// to <see cref="AdPlacement.ReaderInterstitial"/>.
    /// </summary>
    [Parameter]
    public AdPlacement Placement { get; set; } = AdPlacement.ReaderInterstitial;

    [Inject]
    private IStringLocalizer<GeneralResource> L { get; set; } = null!;

    [Inject]
    private IServiceProvider Services { get; set; } = null!;

    [Inject]
    private IAdAudience AdAudience { get; set; } = null!;

    [Inject]
    private IDisplayAdService AdService { get; set; } = null!;

    /// <summary>Hard deadline on the provider's fill response. On
    /// timeout it is treated as no-fill and the interstitial closes, so
    /// the reader continues straight into their next chapter.</summary>
    internal static TimeSpan s_loadTimeout = TimeSpan.FromSeconds(8);

    [Inject]
    private IJSRuntime JS { get; set; } = null!;

    [Parameter]
    public bool IsOpen { get; set; }

    [Parameter]
    public EventCallback OnClosed { get; set; }

    /// <summary>
    /// Id of the story whose reading launched this interstitial, passed
    /// on to the story context. <c>0</c> = no story context.
    /// </summary>
    [Parameter]
    public int StoryId { get; set; }

    private InterstitialAd? _ad;
    private int _remainingSeconds;
    private Timer? _timer;
    private bool _isLoading;

    /// <summary>
    /// Hard cap on the skip-delay countdown, so an interstitial with a
    /// large <c>SkipAfterSeconds</c> can never strand a reader on the
    /// modal.
    /// </summary>
    private const int MaxSkipAfterSeconds = 30;

    /// <summary>
    /// Client-side hard ceiling passed to <c>adInterstitial.js</c>'s
    /// watchdog, which closes the modal independently of the
    /// server-side countdown (<see cref="Tick"/>).
    /// </summary>
    private const int ClientHardCeilingSeconds = 45;

    private ElementReference _rootEl;
    private ElementReference _backdropEl;
    private ElementReference _closeButtonEl;
    private IJSObjectReference? _module;
    private DotNetObjectReference<AdInterstitial>? _selfRef;
    private bool _jsArmed;

    private const string InterstitialModulePath =
        "./_content/GarreLor.App.Shared/js/adInterstitial.js";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // When closed or without an ad, nothing is rendered, so a parent can keep this component
        // mounted between opens.
        if (!IsOpen || _ad is null) return;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "ad-interstitial");
        builder.AddAttribute(2, "role", "dialog");
        builder.AddAttribute(3, "aria-modal", "true");
        builder.AddAttribute(4, "aria-label", L["Ad_InterstitialLabel"].Value);
        builder.AddElementReferenceCapture(6, r => _rootEl = r);

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "ad-interstitial__backdrop");
        builder.AddAttribute(9, "onclick", EventCallback.Factory.Create(this, TryCloseAsync));
        builder.AddElementReferenceCapture(11, r => _backdropEl = r);
        builder.CloseElement();

        builder.AddMarkupContent(12, "\n        ");
        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "ad-interstitial__card");

        builder.OpenElement(16, "span");
        builder.AddAttribute(17, "class", "ad-interstitial__label");
        builder.AddContent(19, L["Ad_InterstitialLabel"].Value);
        builder.CloseElement();

        if (_ad.Kind == AdRenderKind.Image &&
            !string.IsNullOrEmpty(_ad.ImageUrl))
        {
            builder.OpenElement(20, "a");
            builder.AddAttribute(21, "class", "ad-interstitial__link");
            builder.AddAttribute(22, "href", _ad.ClickUrl ?? "#");
            builder.AddAttribute(23, "target", "_blank");
            builder.AddAttribute(24, "rel", "noopener sponsored");
            builder.OpenElement(26, "img");
            builder.AddAttribute(27, "class", "ad-interstitial__image");
            builder.AddAttribute(28, "src", _ad.ImageUrl);
            builder.AddAttribute(29, "alt", _ad.AltText ?? L["Ad_InterstitialLabel"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (_ad.Kind == AdRenderKind.Html &&
                 !string.IsNullOrEmpty(_ad.Html))
        {
            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "ad-interstitial__html");
            builder.AddContent(34, new MarkupString(_ad.Html));
            builder.CloseElement();
        }

        builder.OpenElement(35, "button");
        builder.AddAttribute(36, "class", "os-btn os-btn-primary ad-interstitial__close");
        builder.AddAttribute(37, "type", "button");
        // The close button stays disabled while the countdown runs. TryCloseAsync also refuses
        // while seconds remain, so a backdrop click cannot bypass the delay.
        builder.AddAttribute(38, "disabled", _remainingSeconds > 0);
        builder.AddAttribute(39, "onclick", EventCallback.Factory.Create(this, TryCloseAsync));
        builder.AddElementReferenceCapture(41, r => _closeButtonEl = r);
        if (_remainingSeconds > 0)
        {
            builder.OpenElement(42, "span");
            builder.AddContent(44, L["Ad_InterstitialContinueCountdown", _remainingSeconds].Value);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(45, "span");
            builder.AddContent(47, L["Ad_InterstitialContinue"].Value);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    protected override async Task OnParametersSetAsync()
    {
        // _isLoading stops a parameter update that arrives during the awaited fetch from starting
        // a second concurrent load.
        if (IsOpen && !_isLoading && _ad is null)
        {
            await LoadAsync();
            return;
        }
        // Closed from outside: drop the ad so the next open loads a
        // fresh one.
        if (!IsOpen && _ad is not null)
        {
            await ResetAsync();
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (_ad is not null && !_jsArmed)
        {
            await ArmClientEscapeAsync();
        }
    }

    private async Task LoadAsync()
    {
        _isLoading = true;
        var logger = Services.GetService<ILogger<AdInterstitial>>();
        try
        {
            if (!AdAudience.ShouldShowAds)
            {
                // Diagnostics only: previously silent.
                logger?.LogDebug(
                    "AdInterstitial {Placement}: ShouldShowAds=false (ads disabled or premium user) — closing without an ad.",
                    Placement);
                // Every exit path from a load without an ad invokes OnClosed, so the parent always
                // gets a callback to continue its navigation.
                await OnClosed.InvokeAsync();
                return;
            }

            Services.GetService<IAdStoryContext>()?.Set(Placement, StoryId);
            // The deadline is owned by this method. The filter below swallows only its own
            // timeout, and other cancellations propagate to the caller.
            using var loadCts = new CancellationTokenSource(s_loadTimeout);
            InterstitialAd? ad;
            try
            {
                ad = await AdService.GetInterstitialAsync(Placement, loadCts.Token);
            }
            catch (OperationCanceledException) when (loadCts.IsCancellationRequested)
            {
                // Our own deadline fired: treat it as no-fill and close,
                // never leave the reader on a spinner.
                logger?.LogWarning(
                    "AdInterstitial {Placement}: provider '{Provider}' did not respond within {TimeoutSeconds}s — treating as no-fill so the reader isn't held up.",
                    Placement,
                    AdService.ProviderName,
                    s_loadTimeout.TotalSeconds);
                await OnClosed.InvokeAsync();
                return;
            }
            // A native hand-off sets no _ad, so no countdown timer or JS watchdog is started for
            // it.
            if (ad is not null && ad.IsNativeFullScreenHandOff)
            {
                // The provider already presented a native full-screen ad:
                // close the web shell without rendering anything.
                logger?.LogDebug(
                    "AdInterstitial {Placement}: provider '{Provider}' presented a native full-screen ad — closing the web shell without rendering it.",
                    Placement,
                    AdService.ProviderName);
                await OnClosed.InvokeAsync();
                return;
            }
            _ad = ad;
            if (_ad is null)
            {
                // No fill, disabled zone, error — close and let the
                // caller decide what to do next.
                logger?.LogDebug(
                    "AdInterstitial {Placement}: provider '{Provider}' returned no fill — closing (see the provider's no-fill log for the reason).",
                    Placement,
                    AdService.ProviderName);
                await OnClosed.InvokeAsync();
                return;
            }
            logger?.LogDebug(
                "AdInterstitial {Placement}: provider '{Provider}' filled ({Kind}).",
                Placement,
                AdService.ProviderName,
                _ad.Kind);

            // The countdown is clamped to 0–30 seconds. A SkipAfterSeconds of 120 gives 30, and a
            // negative value gives 0, which means closable immediately.
            _remainingSeconds = Math.Clamp(_ad.SkipAfterSeconds, 0, MaxSkipAfterSeconds);
            if (_remainingSeconds > 0)
            {
                // The timer is one-shot. Tick re-arms it each second with Change, so callbacks
                // never overlap.
                _timer = new Timer(Tick, null, dueTime: 1000, period: Timeout.Infinite);
            }
            StateHasChanged();
        }
        finally
        {
            _isLoading = false;
        }
    }

    private async Task ArmClientEscapeAsync()
    {
        // The flag flips as soon as we attempt — never depend on the
        // promise to clear it, or a failed/disabled module leaves
        // every subsequent ad frame paying a doomed import.
        _jsArmed = true;
        try
        {
            // The element references are only valid after render, which is why arming happens in
            // OnAfterRenderAsync rather than at load time.
            _module ??= await JS.InvokeAsync<IJSObjectReference>(
                "import", InterstitialModulePath);
            if (_module is null) return;
            _selfRef ??= DotNetObjectReference.Create(this);
            await _module.InvokeVoidAsync(
                "arm", _selfRef, _rootEl, _closeButtonEl,
                _backdropEl, _remainingSeconds, ClientHardCeilingSeconds);
        }
        catch (Microsoft.JSInterop.JSException) { }
        catch (System.InvalidOperationException) { }
        catch (Microsoft.JSInterop.JSDisconnectedException) { }
    }

    /// <summary>
    /// Watchdog callback — the Skip countdown elapsed OR the modal has
    /// been up past <see cref="ClientHardCeilingSeconds"/>.
    /// </summary>
    [JSInvokable]
    public async Task NotifyClientForceClosedAsync()
    {
        if (_ad is null) return;
        // The remaining seconds are zeroed first, because TryCloseAsync refuses to close while the
        // countdown is still positive.
        _remainingSeconds = 0;
        await TryCloseAsync();
    }

    private void Tick(object? state)
    {
        if (_remainingSeconds <= 0)
        {
            _timer?.Dispose();
            _timer = null;
            return;
        }
        // Each tick lowers the count by one. With SkipAfterSeconds 3, the ad closes itself on the
        // third tick, about 3 seconds after the fill.
        _remainingSeconds--;
        if (_remainingSeconds <= 0)
        {
            _timer?.Dispose();
            _timer = null;
            // Timer callback runs on a threadpool thread — hop back
            // onto the Blazor sync context before closing the ad,
            // otherwise OnClosed can be invoked while a re-render
            // from elsewhere is mid-flight.
            _ = InvokeAsync(TryCloseAsync);
            return;
        }
        _timer?.Change(dueTime: 1000, period: Timeout.Infinite);
        _ = InvokeAsync(StateHasChanged);
    }

    private async Task TryCloseAsync()
    {
        // TryCloseAsync is shared by the backdrop, the button, the timer and the JS watchdog. The
        // guards make late or duplicate calls do nothing.
        if (_remainingSeconds > 0) return;
        if (_ad is null) return;
        // Resetting before OnClosed means a parent that immediately sets IsOpen to false finds no
        // _ad, so OnParametersSetAsync skips a second ResetAsync.
        await ResetAsync();
        await OnClosed.InvokeAsync();
        StateHasChanged();
    }

    /// <summary>
    /// Tears down this open's transient ad state — the timer, the
    /// loaded ad, and its JS escape listeners — but keeps the imported
    /// <see cref="_module"/> for the next open.
    /// </summary>
    private async Task ResetAsync()
    {
        _timer?.Dispose();
        _timer = null;
        _ad = null;
        _remainingSeconds = 0;
        if (_jsArmed)
        {
            // The flag is cleared before the awaited disarm, so the next open re-arms even if
            // disarm throws.
            _jsArmed = false;
            if (_module is not null)
            {
                try { await _module.InvokeVoidAsync("disarm"); }
                catch { }
            }
        }
    }

    public async ValueTask DisposeAsync()
    {
        // The timer is disposed first, so a pending Tick cannot hop back onto the component after
        // teardown.
        _timer?.Dispose();
        if (_module is not null)
        {
            try
            {
                // Disarm and module disposal are best-effort. On a disconnected circuit both
                // throw, and the exception is swallowed.
                await _module.InvokeVoidAsync("disarm");
                await _module.DisposeAsync();
            }
            catch { }
        }
        _selfRef?.Dispose();
    }
}
