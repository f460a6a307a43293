/*
 * Shows a route's onboarding tour as an overlay of step cards pointing at page anchors. On first
 * render, on navigation and on a restart request, TryStartForCurrentRouteAsync looks up a
 * definition for the route, asks the progress service whether it should run, imports a JS module
 * and walks the steps: scroll the anchor into view, poll its rect, then render a TourOverlay at
 * it. The run's state lives in the fields from _tourDef to _runCts. CleanupTourAsync clears that
 * state and cancels the run token, which every later await re-checks so that a superseded run
 * writes nothing. Finishing or skipping records the tour as seen, abandoning records nothing, and
 * OnAnchorMoved lets the module refresh the current step's rect.
 */
using System.Runtime.Versioning;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.Onboarding;

namespace GarreLor.App.Shared.Components.Onboarding;

public class TourHost : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Loaded through the JS "import" identifier, which returns the module as an object reference.
    /// </summary>
    private const string ModulePath = "./_content/GarreLor.App.Shared/js/tour.js";

    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private ITourProgressService Tours { get; set; } = default!;
    [Inject] private IAuthState AuthState { get; set; } = default!;
    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private ILogger<TourHost> Logger { get; set; } = default!;

    /// <summary>
    /// Set only once a run has passed its observe step; together with _currentRect it decides
    /// whether anything renders.
    /// </summary>
    private TourDefinition? _tourDef;
    /// <summary>
    /// Index into _tourDef.Steps of the step on screen; reset to 0 by every cleanup.
    /// </summary>
    private int _stepIndex;
    /// <summary>
    /// Stays null until the first step measures, so a started tour is invisible while its anchor is
    /// still being polled.
    /// </summary>
    private AnchorRect? _currentRect;
    private IJSObjectReference? _module;
    private DotNetObjectReference<TourHost>? _selfRef;
    /// <summary>
    /// Owned by the current run; each async step captures its token and re-checks it after awaiting
    /// to learn whether cleanup superseded it.
    /// </summary>
    private CancellationTokenSource? _runCts;

    // When the module import fails, the start is deferred to the next render
    // and OnAfterRenderAsync drives another attempt. The number of deferrals is
    // capped; past the cap the tour waits for the next navigation or reload,
    // and nothing is recorded.
    private const int MaxStartDeferrals = 3;
    /// <summary>
    /// Set by a failed import and consumed by the next OnAfterRenderAsync.
    /// </summary>
    private bool _startDeferred;
    /// <summary>
    /// Counts failed imports across attempts and returns to 0 only after an import succeeds, so
    /// once the cap is hit, later failures give up at once.
    /// </summary>
    private int _startDeferrals;

    /// <summary>
    /// Renders the overlay only when both a definition and a rect are set. Callbacks bound to this
    /// component trigger a re-render of it after each Next, Back or Skip.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        if (_tourDef is not null && _currentRect is not null)
        {
            var step = _tourDef.Steps[_stepIndex];

            __builder.OpenComponent<TourOverlay>(0);
            __builder.AddComponentParameter(1, nameof(TourOverlay.Rect), _currentRect);
            __builder.AddComponentParameter(2, nameof(TourOverlay.Step), step);
            __builder.AddComponentParameter(3, nameof(TourOverlay.StepNumber), _stepIndex + 1);
            __builder.AddComponentParameter(4, nameof(TourOverlay.StepCount), _tourDef.Steps.Count);
            __builder.AddComponentParameter(5, nameof(TourOverlay.OnNext), EventCallback.Factory.Create(this, HandleNextAsync));
            __builder.AddComponentParameter(6, nameof(TourOverlay.OnBack), EventCallback.Factory.Create(this, HandleBackAsync));
            __builder.AddComponentParameter(7, nameof(TourOverlay.OnSkip), EventCallback.Factory.Create(this, HandleSkipAsync));
            __builder.CloseComponent();
        }
    }

    protected override void OnInitialized()
    {
        // Both subscriptions are removed in DisposeAsync.
        Navigation.LocationChanged += HandleLocationChanged;
        Tours.RestartRequested += HandleRestartRequested;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // After the first render, a start runs only when a failed import asked for a deferral. For
        // example, a first-render failure sets the flag, requests a render, and that render
        // retries the start here.
        if (!firstRender && !_startDeferred) return;
        // Cleared before awaiting so that the retry can set it again if it fails too.
        _startDeferred = false;
        await TryStartForCurrentRouteAsync();
    }

    /// <summary>
    /// An async void handler cannot surface exceptions to the event source, so all of them are
    /// caught here; disposal and cancellation end the handler quietly.
    /// </summary>
    private async void HandleLocationChanged(object? sender, LocationChangedEventArgs e)
    {
        try
        {
            // The old page's tour is recorded and torn down before the new route's tour can take
            // over the shared fields.
            await HandleNavigatingAwayAsync();
            await TryStartForCurrentRouteAsync();
            await InvokeAsync(StateHasChanged);
        }
        catch (ObjectDisposedException) { }
        catch (OperationCanceledException) { }
        catch (Exception ex)
        {
            Logger.LogError(ex, "TourHost: unhandled exception in the LocationChanged handler. This is a backstop — the underlying fault still needs fixing.");
        }
    }

    private async Task HandleNavigatingAwayAsync()
    {
        // Both values are read before cleanup nulls the fields they come from.
        var previousKey = _tourDef?.Key;
        var hadRenderedAStep = _currentRect is not null;

        await CleanupTourAsync();

        // Leaving a page while a step was on screen counts as skipping the tour;
        // a tour that never rendered a step writes no state.
        if (previousKey is not null & hadRenderedAStep)
        {
            _ = AuthState.IsLoggedIn;
            await Tours.MarkSeenAsync(previousKey, true);
        }
    }

    private async void HandleRestartRequested()
    {
        try
        {
            await CleanupTourAsync();
            await TryStartForCurrentRouteAsync();
            await InvokeAsync(StateHasChanged);
        }
        catch (ObjectDisposedException) { }
        catch (OperationCanceledException) { }
        catch (Exception ex)
        {
            Logger.LogError(ex, "TourHost: unhandled exception in the RestartRequested handler. This is a backstop — the underlying fault still needs fixing.");
        }
    }

    private async Task TryStartForCurrentRouteAsync()
    {
        var path = "/" + Navigation.ToBaseRelativePath(Navigation.Uri).Split('?')[0].Split('#')[0];
        var def = TourRegistry.ForRoute(path);
        if (def is null) return;
        // Returning here leaves any tour on screen untouched; cleanup happens only once a tour is
        // actually going to start.
        if (!await Tours.ShouldRunAsync(def.Key)) return;

        // Stop anything that was on screen before this start can itself fail.
        await CleanupTourAsync();

        IJSObjectReference module;
        try
        {
            module = await JS
                .InvokeAsync<IJSObjectReference>(
                    "import", ModulePath);
        }
        catch (JSDisconnectedException ex)
        {
            // The circuit already left, so no retry can ever land.
            Logger.LogDebug(ex, "TourHost: the circuit was already gone when the tour module for {TourKey} was imported.", def.Key);
            return;
        }
        catch (Exception ex) when (ex is JSException
                                   or InvalidOperationException)
        {
            // With a cap of 3, the first three failures each defer and request a render; the
            // fourth logs a warning and stops.
            if (_startDeferrals < MaxStartDeferrals)
            {
                _startDeferrals++;
                _startDeferred = true;
                Logger.LogInformation(ex, "TourHost: deferring the start of tour {TourKey} to the next render — the module import failed with {ExceptionType} (attempt {Attempt} of {MaxAttempts}). Nothing is recorded, so the tour is still owed to the user.", def.Key, ex.GetType().Name, _startDeferrals, MaxStartDeferrals);
                // A render is needed so that OnAfterRenderAsync runs and sees _startDeferred.
                await InvokeAsync(StateHasChanged);
            }
            else
            {
                Logger.LogWarning(ex, "TourHost: giving up on starting tour {TourKey} after {MaxAttempts} deferred attempts — the module import kept failing with {ExceptionType}. Still nothing recorded.", def.Key, MaxStartDeferrals, ex.GetType().Name);
            }

            return;
        }

        _startDeferrals = 0;

        // The module and this run's token are committed before any further await,
        // so a concurrent cleanup sees and cancels this run.
        _module = module;
        _runCts = new CancellationTokenSource();
        var runToken = _runCts.Token;

        // Handed to the module so that it can call this component's JSInvokable methods.
        _selfRef = DotNetObjectReference.Create(this);

        try
        {
            // Observe failures are swallowed: the tour still runs, only without move
            // notifications.
            await module
                .InvokeVoidAsync("observe", _selfRef);
        }
        catch (JSException) { }
        catch (JSDisconnectedException) { }
        catch (ObjectDisposedException) { }

        // Cancelled while the observer was being wired: this run must not commit the def.
        if (runToken.IsCancellationRequested) return;

        _tourDef = def;
        // The walk starts at the first step, moving forward.
        await StartStepAsync(module, runToken, index: 0, direction: 1);
    }

    // Shows steps[index], skipping optional ones whose anchor is missing, in `direction` (+1 forward, -1 backward).
    // Falling off the start ends the walk; falling off the end finishes the tour.
    private async Task StartStepAsync(IJSObjectReference module, CancellationToken runToken, int index, int direction)
    {
        if (_tourDef is null || runToken.IsCancellationRequested) return;
        // Going back past step 0 changes nothing, so the step already on screen stays.
        if (index < 0) return;

        // Moving forward past the last step counts as completion: with 3 steps, Next on index 2
        // asks for index 3 and records skipped = false.
        if (index >= _tourDef.Steps.Count)
        {
            await FinishAsync(skipped: false);
            return;
        }

        var step = _tourDef.Steps[index];

        // Scroll failures are ignored; the measure below decides whether the step can be shown.
        try { await module.InvokeVoidAsync("scrollIntoView", step.AnchorTestId); }
        catch (JSException) { }
        catch (JSDisconnectedException) { }
        catch (ObjectDisposedException) { }

        var rect = await MeasureWithRetryAsync(module, step.AnchorTestId, runToken);

        // The run ended while the measure was in flight: write no state.
        if (runToken.IsCancellationRequested)
        {
            Logger.LogDebug("TourHost: discarding a superseded measure of {AnchorTestId} for tour {TourKey} — the run was cancelled while the measure was in flight, so it writes no state and no completion.", step.AnchorTestId, _tourDef?.Key);
            return;
        }

        if (rect is null)
        {
            // A missing required anchor abandons the tour without recording it, so the tour stays
            // owed to the user.
            if (step.Required)
            {
                await AbandonAsync();
                return;
            }

            // An optional step whose anchor is missing is dropped and the walk continues in `direction`.
            await StartStepAsync(module, runToken, index + direction, direction);
            return;
        }

        // The index and rect change together only after a successful measure, so the overlay never
        // pairs a step with another step's rect.
        _stepIndex = index;
        _currentRect = rect;

        // Goes through InvokeAsync because this may run from event handlers outside the renderer's
        // context.
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Polls "measure" until it returns a rect, waiting s_anchorRetryInterval between calls for at
    /// most s_anchorRetryTimeout; with 150 ms and 2 s that is about 14 calls. Returns null on
    /// timeout, run cancellation or interop failure.
    /// </summary>
    private async Task<AnchorRect?> MeasureWithRetryAsync(IJSObjectReference module, string anchorTestId, CancellationToken runToken)
    {
        // A run that is already over must not use the module reference captured before it ended.
        if (runToken.IsCancellationRequested) return null;

        try
        {
            // Linking the sources means either the run's cancellation or the timeout ends the
            // polling.
            using var cts = CancellationTokenSource.CreateLinkedTokenSource(runToken);
            cts.CancelAfter(s_anchorRetryTimeout);

            while (true)
            {
                AnchorRect? rect;
                try
                {
                    rect = await module
                        .InvokeAsync<AnchorRect?>("measure", anchorTestId);
                }
                catch (JSException) { return null; }
                catch (JSDisconnectedException) { return null; }
                catch (ObjectDisposedException)
                {
                    // The module was disposed while this attempt was in flight.
                    LogModuleWentAway(anchorTestId, runToken);
                    return null;
                }
                catch (OperationCanceledException)
                {
                    return null;
                }

                // Run cancellation is checked before the result, so a rect from a superseded run
                // is dropped even when it is non-null.
                if (runToken.IsCancellationRequested) return null;
                if (rect is not null) return rect;
                // The timeout is checked only after a null result, so a rect that arrives late is
                // still used.
                if (cts.IsCancellationRequested) return null;

                try
                {
                    await Task.Delay(s_anchorRetryInterval, cts.Token);
                }
                catch (OperationCanceledException)
                {
                    return null;
                }
            }
        }
        catch (ObjectDisposedException)
        {
            LogModuleWentAway(anchorTestId, runToken);
            return null;
        }
    }

    /// <summary>
    /// Logs at debug level when the run was already cancelled and at warning level otherwise.
    /// </summary>
    private void LogModuleWentAway(string anchorTestId, CancellationToken runToken)
    {
        if (runToken.IsCancellationRequested)
        {
            Logger.LogDebug("TourHost: the tour module went away while measuring {AnchorTestId} for tour {TourKey} — expected: this run was superseded or the component was disposed.", anchorTestId, _tourDef?.Key);
            return;
        }

        Logger.LogWarning("TourHost: a LIVE tour run lost its JS module while measuring {AnchorTestId} for tour {TourKey}. This should be unreachable — see #2764. If this line appears in Sentry, the run-token discipline has a hole.", anchorTestId, _tourDef?.Key);
    }

    private async Task ContinueAsync(int index, int direction)
    {
        _ = AuthState.IsLoggedIn;

        // Captured as locals before the first await; a missing run token counts as cancelled.
        var module = _module;
        var runToken = _runCts?.Token ?? new CancellationToken(canceled: true);
        if (module is null)
        {
            // Used only for the log message; the bounds check keeps an empty or cleared tour from
            // throwing.
            var stepAnchor = _tourDef is not null && _stepIndex >= 0 && _stepIndex < _tourDef.Steps.Count
                ? _tourDef.Steps[_stepIndex].AnchorTestId
                : "(no step)";
            LogModuleWentAway(stepAnchor, runToken);
            return;
        }

        await StartStepAsync(module, runToken, index, direction);
    }

    /// <summary>
    /// A missing optional step on the way is skipped in the same direction as the button.
    /// </summary>
    private Task HandleNextAsync() => ContinueAsync(_stepIndex + 1, direction: 1);

    private Task HandleBackAsync() => ContinueAsync(_stepIndex - 1, direction: -1);

    /// <summary>
    /// Skipping records the tour with skipped = true.
    /// </summary>
    private Task HandleSkipAsync() => FinishAsync(skipped: true);

    /// <summary>
    /// Nothing is recorded, unlike FinishAsync, so the tour can run again later.
    /// </summary>
    private async Task AbandonAsync()
    {
        Logger.LogDebug("TourHost: abandoned tour {TourKey} at step {StepIndex} — a required anchor never appeared.", _tourDef?.Key, _stepIndex);
        await CleanupTourAsync();
        await InvokeAsync(StateHasChanged);
    }

    private async Task FinishAsync(bool skipped)
    {
        // Read before cleanup nulls _tourDef; if the tour was already cleaned up, nothing is
        // recorded.
        var key = _tourDef?.Key;
        await CleanupTourAsync();

        if (key is not null)
        {
            _ = AuthState.IsLoggedIn;
            await Tours.MarkSeenAsync(key, skipped);
        }

        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Cancels the run first so that in-flight awaits see cancellation, then clears the view state,
    /// then releases the module and the self reference. Each field is nulled before it is released,
    /// so a second call does nothing.
    /// </summary>
    private async Task CleanupTourAsync()
    {
        if (_runCts is not null)
        {
            var cts = _runCts;
            _runCts = null;
            // Cancel can run the token's callbacks synchronously, such as a pending retry delay;
            // _runCts is already null by then.
            try { cts.Cancel(); }
            catch (ObjectDisposedException) { }
            cts.Dispose();
        }

        _tourDef = null;
        _stepIndex = 0;
        _currentRect = null;

        if (_module is not null)
        {
            var module = _module;
            _module = null;

            // dispose() runs before DisposeAsync so the module can release its own listeners.
            try { await module.InvokeVoidAsync("dispose"); }
            catch (JSDisconnectedException) { }
            catch (JSException) { }
            catch (ObjectDisposedException) { }

            try { await module.DisposeAsync(); }
            catch (JSDisconnectedException) { }
            catch (JSException) { }
            catch (ObjectDisposedException) { }
        }

        // Released on every cleanup, even when no module was ever set.
        _selfRef?.Dispose();
        _selfRef = null;
    }

    /// <summary>
    /// Re-measures the current step once, without retries. The tour and module are read before the
    /// await, and the token is checked again afterwards so that a result from a torn-down run is
    /// discarded.
    /// </summary>
    [JSInvokable]
    public async Task OnAnchorMoved()
    {
        var def = _tourDef;
        var module = _module;
        // No token at all means no run: react as if cancelled.
        var runToken = _runCts?.Token ?? new CancellationToken(canceled: true);

        if (def is null || module is null)
        {
            Logger.LogDebug("TourHost: OnAnchorMoved arrived with no active tour ({TourKey}) — teardown already ran; ignoring.", def?.Key);
            return;
        }

        // Torn down: don't start a measure against a disposed module.
        if (runToken.IsCancellationRequested) return;

        var currentIndex = _stepIndex;
        // Guards against an index that no longer fits the snapshot of the definition.
        if (currentIndex < 0 || currentIndex >= def.Steps.Count) return;

        var step = def.Steps[currentIndex];

        AnchorRect? rect;
        try
        {
            rect = await module
                .InvokeAsync<AnchorRect?>("measure", step.AnchorTestId);
        }
        catch (JSException) { return; }
        catch (JSDisconnectedException) { return; }
        catch (ObjectDisposedException)
        {
            LogModuleWentAway(step.AnchorTestId, runToken);
            return;
        }
        catch (OperationCanceledException)
        {
            Logger.LogDebug("TourHost: the browser never answered the re-measure of {AnchorTestId} for tour {TourKey} before the interop timeout — the page went away mid-measure; nothing to paint.", step.AnchorTestId, def.Key);
            return;
        }

        // The run was cancelled while the measure was in flight: the rect is stale.
        if (runToken.IsCancellationRequested) return;

        // A missing anchor on a re-measure keeps the last rect on screen; it does not abandon the
        // tour.
        if (rect is null) return;

        _currentRect = rect;
        await InvokeAsync(StateHasChanged);
    }

    public async ValueTask DisposeAsync()
    {
        // Unsubscribing first keeps a late navigation or restart from starting a new run during
        // teardown.
        Navigation.LocationChanged -= HandleLocationChanged;
        Tours.RestartRequested -= HandleRestartRequested;
        await CleanupTourAsync();
    }

    // Polling interval and overall timeout for measuring a step's anchor.
    internal static TimeSpan s_anchorRetryInterval = TimeSpan.FromMilliseconds(150);
    /// <summary>
    /// With these values the anchor gets about two seconds to appear before a step is dropped or
    /// the tour is abandoned.
    /// </summary>
    internal static TimeSpan s_anchorRetryTimeout = TimeSpan.FromSeconds(2);
}
