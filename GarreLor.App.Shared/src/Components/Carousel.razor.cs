/*
 * Renders a looping, horizontally scrolling card list with previous and next buttons, and hands
 * the track element to the garreLorCarousel page script after the first render. The script's
 * returned handle is the only link back to it. Later renders call refresh on that handle when the
 * item count has changed. Disposal tells the script to tear down and then releases both interop
 * references. The script reports the first user interaction through a .NET object reference, and
 * the component passes it on at most once. If the script is missing, the markup still renders,
 * with the clone runs left hidden.
 */
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using GarreLor.App.Shared.Resources;

namespace GarreLor.App.Shared.Components;

/// <summary>
/// Looping card track driven by the garreLorCarousel page script; the real items sit between a run
/// of tail clones and a run of head clones.
/// </summary>
public class Carousel<TItem> : ComponentBase, IAsyncDisposable
{
    [Inject] private IJSRuntime JS { get; set; } = null!;
    [Inject] private IStringLocalizer<GeneralResource> L { get; set; } = null!;
    /// <summary>
    /// Filled in by the element reference capture in BuildRenderTree, so it only points at a real
    /// element after a render, which is why attaching waits for OnAfterRenderAsync.
    /// </summary>
    private ElementReference _track;
    /// <summary>
    /// Stays null before the first render or when attach threw; refresh and dispose are skipped in
    /// that case.
    /// </summary>
    private IJSObjectReference? _handle;
    /// <summary>
    /// Passed to the script so it can call NotifyFirstInteractionAsync; it must outlive the handle
    /// and is released last in DisposeAsync.
    /// </summary>
    private DotNetObjectReference<Carousel<TItem>>? _selfRef;
    private bool _firstInteractionRaised;
    /// <summary>
    /// Item count the script last saw; for example, going from 5 to 7 items triggers one refresh,
    /// and later renders with 7 items trigger none.
    /// </summary>
    private int _renderedCount;

    /// <summary>
    /// Number of boundary clones rendered on each end, capped at eight; none
    /// when there is at most one item.
    /// </summary>
    private int CloneCount => Items.Count > 1 ? Math.Min(Items.Count, 8) : 0;

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // Created before the attach call because the script receives it as an argument.
            _selfRef = DotNetObjectReference.Create(this);
            try
            {
                _handle = await JS.InvokeAsync<IJSObjectReference>(
                    "garreLorCarousel.attach", _track, _selfRef);
            }
            catch
            {
                // Carousel script not available — the track still renders
                // without it.
            }
            // Recorded even when attach failed, but refresh also needs a non-null handle, so
            // nothing is called without the script.
            _renderedCount = Items.Count;
        }
        else if (_handle is not null && _renderedCount != Items.Count)
        {
            // Updated before the await, so a render that finishes while refresh is still pending
            // sees matching counts and does not queue a second refresh.
            _renderedCount = Items.Count;
            try { await _handle.InvokeVoidAsync("refresh"); } catch { /* handle may be torn down */ }
        }
    }

    /// <summary>
    /// The script calls this by the string name rather than the C# method name, so renaming the
    /// method is harmless but changing the string breaks the callback.
    /// </summary>
    [JSInvokable("OnFirstInteraction")]
    public async Task NotifyFirstInteractionAsync()
    {
        // Once per component instance; repeated reports from the script are ignored.
        if (_firstInteractionRaised)
            return;
        _firstInteractionRaised = true;
        await OnFirstInteraction.InvokeAsync();
    }

    /// <summary>
    /// Order matters: the script is told to dispose while the handle is still valid, then the JS
    /// object is released, then the .NET reference, so the script cannot call back into a disposed
    /// component. Failures are swallowed because the JS side may already be gone.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        if (_handle is not null)
        {
            try { await _handle.InvokeVoidAsync("dispose"); } catch { }
            try { await _handle.DisposeAsync(); } catch { }
        }
        _selfRef?.Dispose();
    }

    /// <summary>
    /// Defaults to an empty array so CloneCount and the render loops work before the parameter is
    /// set.
    /// </summary>
    [Parameter, EditorRequired]
    public IReadOnlyList<TItem> Items { get; set; } = Array.Empty<TItem>();

    /// <summary>
    /// Renders one card. Used for every real item and for the
    /// <see cref="CloneCount"/> clones at either end of the track.
    /// </summary>
    [Parameter, EditorRequired]
    public RenderFragment<TItem> ItemTemplate { get; set; } = default!;

    /// <summary>
    /// Optional class added to the track alongside the scroll-row class.
    /// </summary>
    [Parameter]
    public string? TrackClass { get; set; }

    /// <summary>
    /// Accessible name for the list track.
    /// </summary>
    [Parameter, EditorRequired]
    public string AriaLabel { get; set; } = string.Empty;

    /// <summary>
    /// Fired once, on the first user interaction reported by the carousel script.
    /// </summary>
    [Parameter]
    public EventCallback OnFirstInteraction { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "torsazo");
        __builder.OpenElement(2, "button");
        __builder.AddAttribute(3, "type", "button");
        __builder.AddAttribute(4, "class", "torsazo__arrow torsazo__arrow--prev");
        // Valueless attribute; these buttons get no onclick handler in this component.
        __builder.AddAttribute(5, "data-carousel-prev");
        __builder.AddAttribute(6, "aria-label", L["Carousel_Previous"]);
        // Keeps both arrows out of the keyboard tab order.
        __builder.AddAttribute(7, "tabindex", "-1");
        __builder.AddMarkupContent(8, "<svg width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.4\" stroke-linecap=\"round\" aria-hidden=\"true\"><path d=\"M15 5l-7 7 7 7\"></path></svg>");
        __builder.CloseElement();

        __builder.OpenElement(9, "div");
        // A null TrackClass just leaves a trailing space in the class list.
        __builder.AddAttribute(10, "class", "torsazo__track scroll-row " + TrackClass);
        __builder.AddAttribute(11, "role", "list");
        __builder.AddAttribute(12, "aria-label", AriaLabel);
        __builder.AddElementReferenceCapture(13, value => _track = value);
        if (CloneCount > 0)
        {
            __builder.OpenElement(14, "span");
            __builder.AddAttribute(15, "data-clone", "tail");
            __builder.AddAttribute(16, "class", "torsazo__clones");
            // Clone runs start hidden from layout and from assistive technology, and their items
            // are also taken out of the tab order.
            __builder.AddAttribute(17, "style", "display:none");
            __builder.AddAttribute(18, "aria-hidden", "true");
            // Takes the last CloneCount items; with 10 items CloneCount is 8, Skip(2) yields items
            // 2 to 9, and the head run below takes items 0 to 7. With 3 items, both runs hold all
            // three.
            foreach (var item in Items.Skip(Items.Count - CloneCount))
            {
                __builder.OpenElement(19, "span");
                __builder.AddAttribute(20, "class", "torsazo__item scroll-row__item");
                __builder.AddAttribute(21, "tabindex", "-1");
                __builder.AddContent(22, ItemTemplate(item));
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
        __builder.OpenElement(23, "span");
        __builder.AddAttribute(24, "data-real");
        __builder.AddAttribute(25, "class", "torsazo__real");
        foreach (var item in Items)
        {
            __builder.OpenElement(26, "span");
            __builder.AddAttribute(27, "class", "torsazo__item scroll-row__item");
            // Only real items carry the listitem role, so screen readers count each item once.
            __builder.AddAttribute(28, "role", "listitem");
            __builder.AddContent(29, ItemTemplate(item));
            __builder.CloseElement();
        }
        __builder.CloseElement();
        if (CloneCount > 0)
        {
            __builder.OpenElement(30, "span");
            __builder.AddAttribute(31, "data-clone", "head");
            __builder.AddAttribute(32, "class", "torsazo__clones");
            __builder.AddAttribute(33, "style", "display:none");
            __builder.AddAttribute(34, "aria-hidden", "true");
            foreach (var item in Items.Take(CloneCount))
            {
                __builder.OpenElement(35, "span");
                __builder.AddAttribute(36, "class", "torsazo__item scroll-row__item");
                __builder.AddAttribute(37, "tabindex", "-1");
                __builder.AddContent(38, ItemTemplate(item));
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
        __builder.CloseElement();

        __builder.OpenElement(39, "button");
        __builder.AddAttribute(40, "type", "button");
        __builder.AddAttribute(41, "class", "torsazo__arrow torsazo__arrow--next");
        __builder.AddAttribute(42, "data-carousel-next");
        __builder.AddAttribute(43, "aria-label", L["Carousel_Next"]);
        __builder.AddAttribute(44, "tabindex", "-1");
        __builder.AddMarkupContent(45, "<svg width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.4\" stroke-linecap=\"round\" aria-hidden=\"true\"><path d=\"M9 5l7 7-7 7\"></path></svg>");
        __builder.CloseElement();
        __builder.CloseElement();
    }
}
