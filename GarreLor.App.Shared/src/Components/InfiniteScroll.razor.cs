using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace GarreLor.App.Shared.Components;

/// <summary>
/// "Load more" link + scroll-near-bottom auto-load. The link keeps a real
/// <c>href</c> as a fallback; in-page clicks are handled by the component.
/// An IntersectionObserver loads more items automatically within
/// <see cref="RootMargin"/> of the bottom of the viewport.
///
/// The observer itself lives in the <c>garreLorInfiniteScroll</c> JS module;
/// this component only owns lifecycle (attach on render when HasMore,
/// detach when HasMore flips to false, tear down on Dispose) and forwards
/// intersection events to the parent's <see cref="OnLoadMore"/> callback.
/// </summary>
public class InfiniteScroll : ComponentBase, IAsyncDisposable
{
    private const string Scope = "b-hcd1lfajbv";

    [Inject] private IStringLocalizer<Resources.GeneralResource> L { get; set; } = default!;
    [Inject] private IJSRuntime JS { get; set; } = default!;

    /// <summary>
    /// Filter-preserving target URL for the link — e.g. <c>/authors?sort=name&amp;page=2</c>.
    /// Clicks are handled in-page; the href serves as the navigation fallback.
    /// </summary>
    [Parameter, EditorRequired] public string NextHref { get; set; } = "#";

    /// <summary>
    /// True when there are more items to load. When false the whole footer
    /// (link + sentinel) is not rendered.
    /// </summary>
    [Parameter, EditorRequired] public bool HasMore { get; set; }

    /// <summary>
    /// True while the host is fetching the next page. Drives the spinner
    /// state and the button's <c>aria-busy</c> attribute, and gates a
    /// second IO trigger while a fetch is already in flight.
    /// </summary>
    [Parameter] public bool IsLoading { get; set; }

    /// <summary>
    /// Invoked when the user clicks the link or the sentinel intersects
    /// the viewport.
    /// </summary>
    [Parameter] public EventCallback OnLoadMore { get; set; }

    /// <summary>
    /// IO rootMargin — how far below the viewport to start firing the
    /// intersection callback. Default <c>300px</c>.
    /// </summary>
    [Parameter] public string RootMargin { get; set; } = "300px";

    // Per-instance key for the JS observer registry: 32 lowercase hex chars.
    private readonly string _token = Guid.NewGuid().ToString("N");
    /// <summary>
    /// Captured only while HasMore renders the sentinel. The attach call in OnAfterRenderAsync runs
    /// after that render, so the reference is populated by then.
    /// </summary>
    private ElementReference _sentinel;
    private DotNetObjectReference<InfiniteScroll>? _dotnetRef;
    private bool _observerAttached;
    // Whether HasMore was true on the previous render; a false → true flip
    // re-attaches the observer.
    private bool _wasVisible;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Nothing renders when there is nothing more to load. OnAfterRenderAsync then detaches the
        // observer if one was attached.
        if (!HasMore)
            return;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "infinite-scroll");
        builder.AddAttribute(2, "data-testid", "infinite-scroll-root");
        builder.AddAttribute(3, Scope);

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "infinite-scroll__sentinel");
        builder.AddAttribute(6, "aria-hidden", "true");
        builder.AddAttribute(7, "data-testid", "infinite-scroll-sentinel");
        builder.AddAttribute(8, Scope);
        builder.AddElementReferenceCapture(9, value => _sentinel = value);
        builder.CloseElement();
        builder.AddMarkupContent(10, "\r\n\r\n        ");

        builder.OpenElement(11, "a");
        builder.AddAttribute(12, "class", "infinite-scroll__more");
        builder.AddAttribute(13, "href", NextHref);
        builder.AddAttribute(14, "data-testid", "infinite-scroll-more");
        builder.AddAttribute(15, "role", "button");
        builder.AddAttribute(16, "aria-busy", IsLoading ? "true" : "false");
        builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClickAsync));
        // Default navigation is suppressed so the click loads in place. The href only matters when
        // interactivity is unavailable.
        builder.AddEventPreventDefaultAttribute(18, "onclick", true);
        builder.AddAttribute(19, Scope);
        if (IsLoading)
        {
            builder.AddMarkupContent(20, "<span class=\"infinite-scroll__spinner\" aria-hidden=\"true\" b-hcd1lfajbv></span>\r\n                ");
            builder.OpenElement(21, "span");
            builder.AddAttribute(22, Scope);
            builder.AddContent(23, L["InfiniteScroll_Loading"].Value);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(24, "span");
            builder.AddAttribute(25, Scope);
            builder.AddContent(26, L["InfiniteScroll_LoadMore"].Value);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (HasMore)
        {
            // Attach on first render, after HasMore turned back on, or when
            // an earlier attach failed.
            if (firstRender
                || !_wasVisible
                || !_observerAttached)
            {
                // The flags are set before the await so a render that completes during the JS call
                // does not start a second attach. The catch resets them so the next render
                // retries.
                _observerAttached = true;
                _wasVisible = true;
                try
                {
                    // One reference is reused across re-attaches and is released only in
                    // DisposeAsync.
                    _dotnetRef ??= DotNetObjectReference.Create(this);
                    await JS.InvokeVoidAsync(
                        "garreLorInfiniteScroll.attach",
                        _token,
                        _sentinel,
                        _dotnetRef,
                        RootMargin);
                }
                catch
                {
                    // Swallow — the page is still functional via
                    // the <a href> fallback.
                    _observerAttached = false;
                }
            }
        }
        else if (_observerAttached)
        {
            // Cleared before the await for the same reason as on attach. A failed detach is not
            // retried.
            _observerAttached = false;
            _wasVisible = false;
            try
            {
                await JS.InvokeVoidAsync("garreLorInfiniteScroll.detach", _token);
            }
            catch
            {
                // Tolerated for the same reason as the attach path.
            }
        }
        else
        {
            // Keep observer-tracking consistent across renders that don't
            // change HasMore or attach state.
            _wasVisible = HasMore;
        }
    }

    /// <summary>
    /// Called from the JS observer on IO entry. Filters out
    /// premature fires while a fetch is already in flight and fires the
    /// parent's <see cref="OnLoadMore"/> otherwise. The <c>IsLoading</c>
    /// check matters because the observer reports a new entry every time
    /// the sentinel re-enters the viewport after more items have been
    /// appended below it — without the guard, two back-to-back appends
    /// could chain-load pages faster than the network.
    /// </summary>
    [JSInvokable]
    public async Task OnSentinelIntersectAsync()
    {
        // Re-checked here because the JS callback can arrive after the parent has already started
        // a fetch or run out of items.
        if (IsLoading || !HasMore)
            return;

        if (OnLoadMore.HasDelegate)
        {
            await OnLoadMore.InvokeAsync();
        }
    }

    /// <summary>
    /// Link click (default navigation is prevented): loads the next page
    /// through the <c>OnLoadMore</c> callback.
    /// </summary>
    private async Task OnClickAsync()
    {
        // Same guard as the observer path, so a click during a fetch does not request the same
        // page twice.
        if (IsLoading || !HasMore)
            return;

        if (OnLoadMore.HasDelegate)
        {
            await OnLoadMore.InvokeAsync();
        }
    }

    public async ValueTask DisposeAsync()
    {
        try
        {
            // Teardown is keyed by the per-instance token, so other instances on the page keep
            // their observers.
            await JS.InvokeVoidAsync("garreLorInfiniteScroll.teardown", _token);
        }
        catch
        {
            // JS runtime already gone (e.g. navigation away).
        }

        // Disposed after teardown so JS stops holding a reference it could still invoke.
        _dotnetRef?.Dispose();
        _dotnetRef = null;
    }
}
