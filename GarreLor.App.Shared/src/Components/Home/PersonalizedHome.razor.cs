/*
 * Renders a personalized Home page as position-ordered rails and loads unresolved rails on demand.
 * BuildRenderTree emits ad banners and payload-filled story rails. Rails that still need loading
 * get a skeleton, or a story rail fed from the _lazy cache once loaded. After each render that
 * still has unloaded tokened rails, OnAfterRenderAsync attaches a JS observer that calls
 * OnRailVisibleAsync, and the first render also starts a delayed fallback fill. Both paths go
 * through FillRailAsync, which caches results in _lazy and re-renders. A lazy rail's first
 * interaction triggers one larger reload, and DisposeAsync tears down the JS handle and .NET
 * reference.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Ads.Abstractions;
using GarreLor.Shared.DTOs;
using static Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers;

namespace GarreLor.App.Shared.Components.Home;

/// <summary>
/// Renders the personalized Home rails in position order. Filled rails render immediately; unresolved
/// rails render a skeleton carrying <c>data-rail-token</c>/<c>data-rail-filled</c> and are filled lazily
/// when the JS observer reports them visible, or by a delayed fallback fill.
/// </summary>
public class PersonalizedHome : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// The localizer is only used by ComposeTitle to build rail titles.
    /// </summary>
    [Inject]
    private IStringLocalizer<HomeRailsResource> LR{ get; set; } = default!;
    [Inject]
    private IJSRuntime JS{ get; set; } = default!;
    [Inject]
    private IGarreLorApiClient Api{ get; set; } = default!;
    [Inject]
    private ILogger<PersonalizedHome> Logger{ get; set; } = default!;

    /// <summary>
    /// The personalized Home payload. Nothing is rendered unless it is personalized.
    /// </summary>
    [Parameter, EditorRequired]
    public PersonalizedHomeDto Dto{ get; set; } = default!;

    /// <summary>
    /// Content rendered after the 10th rail, or after all rails when there are fewer than ten.
    /// </summary>
    [Parameter]
    public RenderFragment? AfterTenthRail{ get; set; }

    /// <summary>
    /// Content emitted right after the first rail, or at the very end when there are no rails.
    /// </summary>
    [Parameter]
    public RenderFragment? AfterFirstRail{ get; set; }

    /// <summary>
    /// Delay in milliseconds before the fallback fill loads rails that are still unfilled.
    /// </summary>
    [Parameter]
    public int FallbackFillMs { get; set; } = 6000;

    /// <summary>
    /// Emits ad banners, filled rails and lazy-rail skeletons keyed by <see cref="RailKey"/>.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        var __d = Dto;
        // A null or non-personalized payload renders nothing, not even the AfterFirstRail or
        // AfterTenthRail fragments.
        if (__d is not null && __d.IsPersonalized)
        {
            // These flags ensure each slot fragment is emitted once per render, either inline or
            // by the end-of-loop checks below.
            var __firstFired = false;
            var __tenthFired = false;
            var __i = 0;
            // Rails are walked by ascending Position regardless of payload order, and __i counts
            // every rail including ad placements, so placements count toward the first and tenth
            // slots.
            foreach (var __rail in __d.Rails.OrderBy(r => r.Position))
            {
                if (__rail.RailType == HomeRailType.Placement)
                {
                    __builder.OpenComponent<AdBanner>(0);
                    // MapAd ignores the rail and returns HomeBetweenSections, so every placement
                    // rail gets the same ad placement.
                    __builder.AddComponentParameter(1, "Placement", TypeCheck<AdPlacement>(MapAd(__rail)));
                    // Keys keep each rail's output matched to the same rail across re-renders, so
                    // a lazy rail that fills updates in place rather than shifting its siblings.
                    __builder.SetKey(RailKey(__rail));
                    __builder.CloseComponent();
                }
                else if (__rail.Filled)
                {
                    __builder.OpenComponent<StoryRail>(2);
                    __builder.AddComponentParameter(3, "Title", TypeCheck<string>(ComposeTitle(__rail)));
                    __builder.AddComponentParameter(4, "Stories", TypeCheck<IReadOnlyList<StoryDto>>(__rail.Stories));
                    __builder.SetKey(RailKey(__rail));
                    __builder.CloseComponent();
                }
                else
                {
                    // A rail without a token gets an empty data-rail-token; FillRailAsync and the
                    // fallback both skip empty tokens, so such a rail stays a skeleton.
                    var __token = __rail.RailToken ?? string.Empty;
                    // A hit in _lazy means the observer, the fallback or a top-up has loaded this
                    // rail's stories.
                    var __filled = _lazy.TryGetValue(__token, out var __s) ? __s : null;
                    __builder.OpenElement(5, "div");
                    __builder.AddAttribute(6, "class", "personalized-home__lazy");
                    __builder.AddAttribute(7, "data-rail-token", __token);
                    // The flag flips from "0" to "1" on the first render after _lazy receives the
                    // token's stories.
                    __builder.AddAttribute(8, "data-rail-filled", __filled is not null ? "1" : "0");
                    __builder.AddAttribute(9, "b-b405yotixp");
                    __builder.SetKey(RailKey(__rail));
                    if (__filled is not null)
                    {
                        __builder.OpenComponent<StoryRail>(10);
                        __builder.AddComponentParameter(11, "Title", TypeCheck<string>(ComposeTitle(__rail)));
                        __builder.AddComponentParameter(12, "Stories", TypeCheck<IReadOnlyList<StoryDto>>(__filled));
                        // Only lazily loaded rails get this callback, so rails filled in the
                        // payload are never topped up.
                        __builder.AddComponentParameter(13, "OnFirstInteraction", TypeCheck<EventCallback>(EventCallback.Factory.Create(this, () => TopUpRailAsync(__token))));
                        __builder.CloseComponent();
                    }
                    else
                    {
                        __builder.OpenElement(14, "div");
                        __builder.AddAttribute(15, "class", "personalized-home__lazy-header");
                        __builder.AddAttribute(16, "b-b405yotixp");
                        __builder.OpenElement(17, "span");
                        __builder.AddAttribute(18, "class", "personalized-home__lazy-title");
                        __builder.AddAttribute(19, "b-b405yotixp");
                        __builder.AddContent(20, ComposeTitle(__rail));
                        __builder.CloseElement();
                        __builder.CloseElement();
                        // A six-card placeholder without its own title, since the header span
                        // above already shows the rail title.
                        __builder.OpenComponent<StoryRowSkeleton>(21);
                        __builder.AddComponentParameter(22, "ShowTitle", TypeCheck<bool>(false));
                        __builder.AddComponentParameter(23, "CardCount", TypeCheck<int>(6));
                        __builder.CloseComponent();
                    }
                    __builder.CloseElement();
                }
                // The tenth rail is index 9; for example, with 12 rails AfterTenthRail appears
                // between the tenth and eleventh rails.
                if (__i == 9 && !__tenthFired)
                {
                    __tenthFired = true;
                    __builder.AddContent(24, AfterTenthRail);
                }
                if (__i == 0 && !__firstFired)
                {
                    __firstFired = true;
                    __builder.AddContent(25, AfterFirstRail);
                }
                __i++;
            }
            // With fewer than ten rails AfterTenthRail follows the last rail; with no rails at all
            // it is emitted before AfterFirstRail.
            if (!__tenthFired)
            {
                __builder.AddContent(26, AfterTenthRail);
            }
            if (!__firstFired)
            {
                __builder.AddContent(27, AfterFirstRail);
            }
        }
    }

    /// <summary>
    /// Maps a token to the stories loaded after the initial payload; FillRailAsync and
    /// TopUpRailAsync write it and BuildRenderTree reads it.
    /// </summary>
    private readonly Dictionary<string, IReadOnlyList<StoryDto>> _lazy = new();
    /// <summary>
    /// Holds tokens with a load in flight, so an observer callback and the fallback don't both load
    /// the same rail.
    /// </summary>
    private readonly HashSet<string> _filling = new();
    /// <summary>
    /// Guards _filling together with the _lazy check in FillRailAsync.
    /// </summary>
    private readonly object _fillLock = new();
    /// <summary>
    /// Records tokens already topped up, so each rail gets at most one larger reload.
    /// </summary>
    private readonly HashSet<string> _toppedUp = new();
    private IJSObjectReference? _jsHandle;
    /// <summary>
    /// Passed to JS so the observer can call OnRailVisibleAsync.
    /// </summary>
    private DotNetObjectReference<PersonalizedHome>? _dotnetRef;

    /// <summary>
    /// Prefers the rail token and otherwise uses type and position; for example, a placement at
    /// position 3 without a token is keyed "Placement:3".
    /// </summary>
    private static object RailKey(HomeRailDto rail) =>
        !string.IsNullOrEmpty(rail.RailToken) ? rail.RailToken : $"{rail.RailType}:{rail.Position}";

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Skips the JS attach once every tokened lazy rail is in _lazy, so renders after all rails
        // have loaded return here; rails without a token don't count.
        if (Dto is null || Dto.Rails.Count(r => r.RailType != HomeRailType.Placement && !r.Filled
                && !string.IsNullOrEmpty(r.RailToken) && !_lazy.ContainsKey(r.RailToken!)) == 0)
        {
            return;
        }
        // The ??= keeps one reference for the component's lifetime instead of creating one per
        // render.
        _dotnetRef ??= DotNetObjectReference.Create(this);
        try
        {
            // Attach the JS observer to the skeletons' data-rail-token elements with a 300px margin.
            _jsHandle = await JS.InvokeAsync<IJSObjectReference>(
                "garreLorLazyRails.attach", _dotnetRef, "300px", FallbackFillMs);
        }
        catch
        {
            // Observation is best-effort; the fallback fill still covers unfilled rails.
        }

        // Only the first render starts the fallback timer; the task is not awaited so the render
        // isn't held up, and FallbackFillAsync catches its own exceptions.
        if (firstRender)
        {
            _ = FallbackFillAsync();
        }
    }

    /// <summary>
    /// After <see cref="FallbackFillMs"/>, fills every lazy rail that is still unfilled, one at a time.
    /// Failures are logged and leave the remaining rails as skeletons.
    /// </summary>
    private async Task FallbackFillAsync()
    {
        try
        {
            await Task.Delay(FallbackFillMs);

            // The list is built after the delay, so rails the observer loaded in the meantime are
            // excluded.
            var unresolved = Dto?.Rails
                .Where(r => r.RailType != HomeRailType.Placement && !r.Filled
                    && !string.IsNullOrEmpty(r.RailToken) && !_lazy.ContainsKey(r.RailToken!))
                .Select(r => r.RailToken!)
                .ToList() ?? new List<string>();
            if (unresolved.Count == 0)
            {
                return;
            }

            Logger.LogInformation(
                "Personalized home: {Count} rail(s) still unfilled after {FallbackMs}ms — the intersection observer never fired for them; filling via the fallback (expected safety net). Tokens: {Tokens}",
                unresolved.Count,
                FallbackFillMs,
                string.Join(",", unresolved));
            // Rails load one at a time, and an exception from one load ends the loop in the catch
            // below, leaving later rails as skeletons.
            foreach (var token in unresolved)
            {
                await FillRailAsync(token);
            }
        }
        catch (ObjectDisposedException)
        {
            // Navigated away before the fallback fired.
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Personalized home: fallback rail fill failed.");
        }
    }

    /// <summary>
    /// Called from the JS lazy-rail observer when a skeleton becomes visible.
    /// </summary>
    [JSInvokable]
    public Task OnRailVisibleAsync(string token) => FillRailAsync(token);

    /// <summary>
    /// Loads a 12-story page for a token, returning early if the token is already loaded or in
    /// flight; API exceptions propagate to the caller after the in-flight mark is cleared.
    /// </summary>
    private async Task FillRailAsync(string token)
    {
        if (string.IsNullOrEmpty(token))
        {
            return;
        }
        lock (_fillLock)
        {
            // Doing the _lazy check and the _filling claim under one lock makes them a single
            // step; Add returns false when another call already claimed the token.
            if (_lazy.ContainsKey(token) || !_filling.Add(token))
            {
                return;
            }
        }
        try
        {
            var sw = System.Diagnostics.Stopwatch.StartNew();
            var stories = await Api.LoadHomeRailAsync(token, 12);
            _lazy[token] = stories;
            Logger.LogInformation(
                "Personalized rail {Token} filled after {ElapsedMs}ms ({Count} stories); skeleton replaced",
                token, sw.ElapsedMilliseconds, stories.Count);
            // InvokeAsync runs StateHasChanged through the component's dispatcher, since this code
            // resumes after an awaited call.
            await InvokeAsync(StateHasChanged);
        }
        finally
        {
            // This runs on failure too, so a failed load can be retried by a later visibility
            // callback.
            lock (_fillLock)
            {
                _filling.Remove(token);
            }
        }
    }

    /// <summary>
    /// Best-effort top-up on the rail's first interaction: reloads the rail with a larger page (12 → 20).
    /// One extra call per rail at most; a failure keeps the existing stories.
    /// </summary>
    private async Task TopUpRailAsync(string token)
    {
        // The token is marked before the call, so a failed top-up isn't retried and the rail keeps
        // its earlier stories.
        if (!_toppedUp.Add(token))
        {
            return;
        }
        try
        {
            // The 20-story page replaces the cached list outright rather than being appended to
            // it.
            var stories = await Api.LoadHomeRailAsync(token, 20);
            _lazy[token] = stories;
            await InvokeAsync(StateHasChanged);
        }
        catch (Exception ex)
        {
            Logger.LogDebug(ex, "Personalized rail {Token} top-up failed; keeping existing stories", token);
        }
    }

    public async ValueTask DisposeAsync()
    {
        // Stops the JS side first and then releases the handle; each step swallows its own errors
        // so the .NET reference below is still disposed.
        if (_jsHandle is not null)
        {
            try
            {
                await _jsHandle.InvokeVoidAsync("dispose");
            }
            catch
            {
                // JS teardown is best-effort.
            }
            try
            {
                await _jsHandle.DisposeAsync();
            }
            catch
            {
                // Disposal is best-effort.
            }
            _jsHandle = null;
        }
        _dotnetRef?.Dispose();
        _dotnetRef = null;
    }

    /// <summary>
    /// The same composed title serves filled rails, lazily loaded rails and skeleton headers.
    /// </summary>
    private string ComposeTitle(HomeRailDto rail) =>
        HomeRailTitles.Compose(rail, LR);

    private static AdPlacement MapAd(HomeRailDto rail) => AdPlacement.HomeBetweenSections;
}
