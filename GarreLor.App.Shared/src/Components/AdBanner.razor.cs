using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using GarreLor.Ads.Abstractions;
using GarreLor.App.Shared.Services;

namespace GarreLor.App.Shared.Components;

/// <summary>
/// A display-ad slot, backed by <see cref="IDisplayAdService"/>.
/// </summary>
/// <remarks>
/// <para>
/// <b>Renders nothing unless there is a qualifying ad.</b> An
/// unpopulated empty element would otherwise leave dead space on the
/// page and an invisible element in the prerendered HTML.
/// </para>
/// <para>
/// <b>Ads are gated by <see cref="IAdAudience"/>, evaluated on every
/// instance.</b> When <c>ShouldShowAds</c> is false no slot renders.
/// </para>
/// </remarks>
public class AdBanner : ComponentBase, IDisposable
{
    private BannerAd? _banner;
    private bool _shouldRender;
    private CancellationTokenSource? _cts;
    private bool _disposed;

    [Inject]
    private IServiceProvider Services { get; set; } = null!;

    [Inject]
    private IAdAudience AdAudience { get; set; } = null!;

    [Inject]
    private IDisplayAdService AdService { get; set; } = null!;

    /// <summary>Which placement this slot shows.</summary>
    [Parameter, EditorRequired]
    public AdPlacement Placement { get; set; }

    /// <summary>
    /// Requested width in CSS pixels. <c>0</c> = responsive (fluid),
    /// which is what most slots want.
    /// </summary>
    [Parameter]
    public int Width { get; set; }

    /// <summary>Requested height in CSS pixels. <c>0</c> = responsive (fluid).</summary>
    [Parameter]
    public int Height { get; set; }

    /// <summary>
    /// Id of the story the reader is viewing, for ads that can be
    /// attributed to a specific story. <c>0</c> = no story context;
    /// the generic banner path is used.
    /// </summary>
    [Parameter]
    public int StoryId { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Rendering nothing at all, rather than an empty aside, covers three cases: the audience
        // gate is closed, the load has not finished, or the provider returned no fill.
        if (!_shouldRender || _banner is null) return;

        builder.OpenElement(0, "aside");
        builder.AddAttribute(1, "class", "ad-banner ad-banner--" + _banner.Placement.ToString().ToLowerInvariant());
        builder.AddAttribute(2, "data-ad-provider", AdService.ProviderName);
        builder.AddAttribute(3, "role", "complementary");
        builder.AddAttribute(4, "aria-label", "Advertisement");
        builder.AddMarkupContent(6, "<span class=\"ad-banner__label\">Ad</span>");

        if (_banner.Kind == AdRenderKind.Image &&
            !string.IsNullOrEmpty(_banner.ImageUrl))
        {
            builder.OpenElement(7, "a");
            builder.AddAttribute(8, "class", "ad-banner__link");
            builder.AddAttribute(9, "href", _banner.ClickUrl ?? "#");
            builder.AddAttribute(10, "target", "_blank");
            builder.AddAttribute(11, "rel", "noopener sponsored");
            builder.OpenElement(13, "img");
            builder.AddAttribute(14, "class", "ad-banner__image");
            builder.AddAttribute(15, "src", _banner.ImageUrl);
            builder.AddAttribute(16, "alt", _banner.AltText ?? "Advertisement");
            builder.AddAttribute(17, "width", _banner.Size.Width > 0 ? _banner.Size.Width.ToString() : null);
            builder.AddAttribute(18, "height", _banner.Size.Height > 0 ? _banner.Size.Height.ToString() : null);
            builder.AddAttribute(19, "loading", "lazy");
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (_banner.Kind == AdRenderKind.Html &&
                 !string.IsNullOrEmpty(_banner.Html))
        {
            // The provider's HTML is emitted as raw markup, without encoding.
            builder.AddContent(21, new MarkupString(_banner.Html));
        }
        else
        {
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "ad-banner__placeholder");
            // The placeholder holds the ad's size when it is known. Otherwise it uses full width
            // and 90px, e.g. AdSize(300, 0) gives "width:300px;height:90px;".
            builder.AddAttribute(24, "style",
                $"width:{(_banner.Size.Width > 0 ? _banner.Size.Width + "px" : "100%")};height:{(_banner.Size.Height > 0 ? _banner.Size.Height + "px" : "90px")};");
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        _authState = Services.GetService<IAuthState>();
        // This subscription is removed in Dispose. Without that, the auth service would keep this
        // instance alive and keep calling into it after it is gone.
        if (_authState is not null) _authState.OnAuthChanged += OnAuthChanged;
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        var logger = Services.GetService<ILogger<AdBanner>>();
        // _shouldRender is set before any await, so the very first render already knows whether
        // the slot is gated off.
        _shouldRender = AdAudience.ShouldShowAds;
        if (!_shouldRender)
        {
            // Diagnostics only: this was previously silent, which made a
            // masked slot (gate closed / premium) indistinguishable from
            // one that never loaded.
            logger?.LogDebug(
                "AdBanner {Placement}: ShouldShowAds=false (ads disabled via Ads:Enabled, or the user is premium) — not rendering.",
                Placement);
            return;
        }

        // Tell the story context which story this slot belongs to.
        Services.GetService<IAdStoryContext>()?.Set(Placement, StoryId);

        // ??= keeps one token source per instance across reloads. It is nulled only when ads are
        // turned off, so a later reload creates a fresh one.
        _cts ??= new CancellationTokenSource();
        var ct = _cts.Token;
        try
        {
            // A fixed size is used only when both dimensions are positive. Width 300 with Height 0
            // falls back to Fluid.
            var size = Width > 0 && Height > 0 ? new AdSize(Width, Height) : AdSize.Fluid;

            // When the story is known and the provider supports story
            // attribution, use that path; anonymous callers and providers
            // that don't support it keep the generic banner path.
            _banner = AdService is IStoryAttributableDisplayAdService attributable && StoryId > 0
                ? await attributable.GetBannerAsync(Placement, size, StoryId, ct)
                : await AdService.GetBannerAsync(Placement, size, ct);

            if (_banner is null)
            {
                logger?.LogDebug(
                    "AdBanner {Placement}: provider '{Provider}' returned no fill (see the provider's own no-fill log for the reason).",
                    Placement,
                    AdService.ProviderName);
                return;
            }
            logger?.LogDebug(
                "AdBanner {Placement}: provider '{Provider}' filled ({Kind}).",
                Placement,
                AdService.ProviderName,
                _banner.Kind);
        }
        catch (OperationCanceledException)
        {
            // This per-instance CTS aborts in-flight loads on navigation.
        }
        catch (Exception ex) when (IsTeardownRace(ex, ct))
        {
            // The provider call raced this component's own disposal
            // (navigation away / circuit teardown). The slot is going away
            // anyway — not a fault. Treated like cancellation: swallowed,
            // never surfaced as a warning.
            _banner = null;
            logger?.LogDebug(
                ex,
                "AdBanner {Placement}: load lost the race to the component's own disposal (navigation away / circuit teardown); discarded.",
                Placement);
        }
        catch (Exception ex)
        {
            // Ads are decorative — never let a provider or renderer fault
            // above the banner boundary blank or error the page around the ad.
            _banner = null;
            logger?.LogWarning(
                ex,
                "AdBanner {Placement}: provider '{Provider}' threw while loading; suppressed so the page still renders.",
                Placement,
                AdService.ProviderName);
        }
    }

    /// <summary>
    /// Distinguishes the disposal race from a genuine provider fault
    /// (which must keep surfacing at LogWarning). Judged by the dispose
    /// flag or the token state, or by an
    /// <see cref="ObjectDisposedException"/> with
    /// <c>ObjectName == "IServiceProvider"</c> — never by exception
    /// message text.
    /// </summary>
    private bool IsTeardownRace(Exception ex, CancellationToken ct)
    {
        // Once disposal has started or the token is cancelled, any exception counts as teardown.
        // Otherwise only an ObjectDisposedException for "IServiceProvider" does.
        return !_disposed && !ct.IsCancellationRequested
            ? ex is ObjectDisposedException ode && ode.ObjectName == "IServiceProvider"
            : true;
    }

    private bool _jsInitialized;

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The JS bridge is initialized at most once. A false result from InitializeAsync leaves it
        // to be retried on the next render.
        if (_jsInitialized || !_shouldRender) return;
        // Both services are looked up optionally. A host without either one simply skips the click
        // bridge.
        if (Services.GetService(typeof(IHouseAdClickBridge)) is not IHouseAdClickBridge bridge) return;
        if (Services.GetService(typeof(IJSRuntime)) is not IJSRuntime js) return;
        _jsInitialized = await bridge.InitializeAsync(js);
    }

    private IAuthState? _authState;

    /// <summary>
    /// May fire from a non-render thread, so hop back onto the Blazor sync
    /// context before recomputing — see <see cref="HandleAuthChangedAsync"/>.
    /// </summary>
    private void OnAuthChanged() => _ = InvokeAsync(HandleAuthChangedAsync);

    /// <summary>
    /// Reconciles this instance with the current audience after a sign-in
    /// or subscription change: a reader who no longer qualifies for ads
    /// loses the banner, one who does gets it loaded.
    /// </summary>
    private async Task HandleAuthChangedAsync()
    {
        var showAds = AdAudience.ShouldShowAds;
        // Nothing happens when the gate has not changed, so repeated auth events do not reload a
        // banner that is already showing.
        if (showAds == _shouldRender) return;

        if (!showAds)
        {
            _shouldRender = false;
            _banner = null;
            // The in-flight load is cancelled before the token source is disposed. Nulling it lets
            // a later LoadAsync create a new one.
            _cts?.Cancel();
            _cts?.Dispose();
            _cts = null;
            // Release the provider's cached banner for this placement.
            try { await AdService.ClearBannerAsync(Placement); }
            catch { /* best-effort bookkeeping */ }
        }
        else
        {
            await LoadAsync();
        }
        // StateHasChanged is safe to call directly here because OnAuthChanged routes this method
        // through InvokeAsync.
        StateHasChanged();
    }

    public void Dispose()
    {
        // The flag is set first, so a load that faults during the cancellation below is classified
        // as a teardown race.
        _disposed = true;
        if (_authState is not null)
            _authState.OnAuthChanged -= OnAuthChanged;
        _cts?.Cancel();
        _cts?.Dispose();
    }
}
