using System.Diagnostics;
using System.Text;

namespace GarreLor.App.Shared.Services.Iap;

/// <summary>
/// Decorate any <see cref="IIapPurchaseBridge"/> with the structured diagnostic
/// trace. Every call in and out of the native store is bracketed, so a failed
/// purchase leaves behind the trail of calls that led to it — including the calls
/// that <em>did</em> succeed, which a pass/fail log cannot show.
///
/// A backend's method is allowed to never return at all — Amazon's purchase
/// callback in particular is a broadcast with no delivery guarantee — so the
/// purchase call is watched. A quiet watchdog warning fires at
/// <see cref="WatchdogTimeout"/>: that is real evidence if the request is
/// abandoned, and on its own it only means the store is slow. The wait is not
/// cancelled on the watchdog: the caller owns its own deadline and returns from
/// that instead.
/// </summary>
/// <remarks>
/// <para>
/// The watchdog warning carries enough context to tell a genuinely dead response
/// from a response that is merely late: whether the app is in the foreground,
/// whether it left the foreground at all, whether the store's SDK has delivered
/// any callback since the request went out, and what the SDK still considers
/// pending.
/// </para>
/// <para>
/// The same context is also written when the caller gives up on the request, so
/// the record written last describes where the purchase actually ended up.
/// </para>
/// </remarks>
public sealed class DiagnosticIapPurchaseBridge : IIapPurchaseBridge
{
    /// <summary>
    /// Trail reason of the watchdog warning raised when a purchase request has gone
    /// unanswered.
    /// </summary>
    public const string NoStoreResponseReason = "no_store_response";

    /// <summary>
    /// Trail reason of the failure raised when the caller gives up on a request with the
    /// store's answer still outstanding.
    /// </summary>
    public const string CallerCancelledReason = "caller_cancelled";

    /// <summary>
    /// How long a purchase request may go unanswered before a watchdog trail is
    /// written. The watchdog records and the wait continues.
    /// </summary>
    public static readonly TimeSpan WatchdogTimeout = TimeSpan.FromSeconds(90);

    private readonly IIapPurchaseBridge _inner;
    private readonly IIapDiagnostics _diagnostics;
    private readonly IAppForegroundState _foreground;
    private readonly TimeSpan _watchdog;

    public DiagnosticIapPurchaseBridge(
        IIapPurchaseBridge inner,
        IIapDiagnostics diagnostics,
        TimeSpan? watchdog = null,
        IAppForegroundState? foreground = null)
    {
        _inner = inner;
        _diagnostics = diagnostics;
        _watchdog = watchdog ?? WatchdogTimeout;

        // Hosts without lifecycle wiring are treated as always foreground, which is the
        // honest reading for a long-running page that does not observe pause/resume.
        _foreground = foreground ?? AlwaysForegroundState.Instance;
    }

    public bool IsNativelyAvailable => _inner.IsNativelyAvailable;

    public bool IsAvailableFor(IapProductKind kind) => _inner.IsAvailableFor(kind);

    public string? StoreProvider => _inner.StoreProvider;

    public async Task<IapPurchaseAttempt> PurchaseAsync(string productId, IapProductKind kind, CancellationToken ct)
    {
        var context = new IapDiagnosticContext(
            Provider: _inner.StoreProvider,
            ProductId: productId,
            RequestId: IapTelemetryRedaction.NewCorrelationId(),
            Kind: kind.ToString());

        if (!_inner.IsAvailableFor(kind))
        {
            // Surfaced before the store is asked anything.
            await _diagnostics.CaptureAsync(
                "purchase.request",
                "bridge_unavailable_for_kind",
                $"Purchase of {productId} was requested but the store bridge cannot sell {kind} on this build.",
                IapDiagnosticLevel.Error,
                context).ConfigureAwait(false);

            // Returns without calling the inner purchase, so no request state or watchdog is
            // created for this attempt.
            return IapPurchaseAttempt.Unavailable();
        }

        _diagnostics.Trail(
            "purchase.request",
            $"Requesting purchase of {productId} ({kind}) from {_inner.StoreProvider ?? "(no provider)"}.",
            context);

        // Captured before the store is asked, so the foreground and transition baseline reflect
        // the moment the request went out.
        var request = PurchaseRequestState.Start(_foreground);

        IapPurchaseAttempt attempt;
        try
        {
            // The inner call starts before the watchdog is attached, so the watchdog's elapsed
            // time counts from just after the request state was captured.
            attempt = await AwaitWithWatchdogAsync(_inner.PurchaseAsync(productId, kind, ct), context, request, ct)
                .ConfigureAwait(false);
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            // The caller gave up on a request to which the store has still not
            // answered; this must be recorded before the cancellation travels on.
            await CaptureAbandonedAsync(productId, context, request).ConfigureAwait(false);
            throw;
        }
        catch (Exception e)
        {
            await _diagnostics.CaptureAsync(
                "purchase.response",
                "bridge_threw",
                $"The store bridge threw during the purchase of {productId}: {e.GetType().Name}: {e.Message}",
                IapDiagnosticLevel.Error,
                context with { ElapsedMs = request.ElapsedMs }).ConfigureAwait(false);

            throw;
        }

        switch (attempt.Outcome)
        {
            case IapPurchaseOutcome.Purchased:
                _diagnostics.Trail(
                    "purchase.response",
                    $"The store completed the purchase of {productId} after {request.ElapsedMs} ms.",
                    context with
                    {
                        Provider = attempt.Result?.Provider ?? context.Provider,
                        ElapsedMs = request.ElapsedMs,
                    });
                break;

            case IapPurchaseOutcome.Cancelled:
                // A store that reports Cancelled after the caller's token fired can't be told
                // apart from an abandoned wait, so it is recorded as abandoned too; only with the
                // token still live is it read as the customer closing the sheet.
                if (ct.IsCancellationRequested)
                {
                    // The caller has given up on the request: recorded as abandoned
                    // rather than as a customer dismissal.
                    await CaptureAbandonedAsync(productId, context, request).ConfigureAwait(false);
                }
                else
                {
                    _diagnostics.Trail(
                        "purchase.response",
                        $"The customer dismissed the store sheet for {productId} after {request.ElapsedMs} ms.",
                        // Cancellation here is the store's own answer — the sheet was
                        // dismissed with the request token still live.
                        context with { ElapsedMs = request.ElapsedMs });
                }
                break;

            // Any outcome other than Purchased or Cancelled reaches this branch, so a new outcome
            // value would be recorded as a refusal to sell.
            default:
                // Reported "unavailable" with the token still live is the store
                // refusing to sell at all.
                await _diagnostics.CaptureAsync(
                    "purchase.response",
                    "store_reported_unavailable",
                    $"The store refused to sell {productId}: the purchase sheet never completed. On a store-billing-only build there is no fallback rail, so the customer sees an error.",
                    IapDiagnosticLevel.Error,
                    context with { ElapsedMs = request.ElapsedMs }).ConfigureAwait(false);
                break;
        }

        return attempt;
    }

    public async Task FinishAsync(IapPurchaseResult purchase, CancellationToken ct)
    {
        // Correlation comes from the receipt rather than a new id, so the settle record can be
        // matched to the purchase that produced it.
        var context = ContextFor(purchase);

        try
        {
            await _inner.FinishAsync(purchase, ct).ConfigureAwait(false);

            // Written only after the inner finish returns, so a settle that throws never also
            // leaves a success trail.
            _diagnostics.Trail(
                "finish",
                $"Settled {purchase.ProductId} with the store.",
                context);
        }
        catch (Exception e)
        {
            await _diagnostics.CaptureAsync(
                "finish",
                "finish_threw",
                $"Settling {purchase.ProductId} with the store threw {e.GetType().Name}: {e.Message}",
                IapDiagnosticLevel.Warning,
                context).ConfigureAwait(false);

            // Rethrown after the capture so the caller still decides whether to retry the
            // settlement; the diagnostic is a side record only.
            throw;
        }
    }

    public async Task<IReadOnlyList<IapPurchaseResult>> GetUnfinishedAsync(CancellationToken ct)
    {
        var context = new IapDiagnosticContext(Provider: _inner.StoreProvider);

        try
        {
            var purchases = await _inner.GetUnfinishedAsync(ct).ConfigureAwait(false);

            _diagnostics.Trail(
                "drain",
                $"The store reported {purchases.Count} unsettled purchase(s).",
                context);

            return purchases;
        }
        catch (Exception e)
        {
            await _diagnostics.CaptureAsync(
                "drain",
                "drain_threw",
                $"Draining unsettled purchases threw {e.GetType().Name}: {e.Message}",
                IapDiagnosticLevel.Warning,
                context).ConfigureAwait(false);

            throw;
        }
    }

    public async Task<IReadOnlyDictionary<string, IapProductAvailabilityResult>> QueryProductAvailabilityAsync(
        IReadOnlyCollection<string> productIds,
        CancellationToken ct)
    {
        var context = new IapDiagnosticContext(Provider: _inner.StoreProvider);

        // Written before the call so the trail shows the probe was attempted even if the store
        // never answers it.
        _diagnostics.Trail(
            "productdata",
            $"Pre-tap availability probe for {productIds.Count} SKU(s).",
            context);

        try
        {
            return await _inner.QueryProductAvailabilityAsync(productIds, ct).ConfigureAwait(false);
        }
        catch (Exception e)
        {
            await _diagnostics.CaptureAsync(
                "productdata",
                "probe_threw",
                $"Pre-tap product-data probe threw {e.GetType().Name}: {e.Message}",
                IapDiagnosticLevel.Warning,
                context).ConfigureAwait(false);

            throw;
        }
    }

    public async Task<IReadOnlyDictionary<string, IapProductInfo>> GetProductInfoAsync(
        IReadOnlyCollection<string> productIds,
        IapProductKind kind,
        CancellationToken ct)
    {
        var context = new IapDiagnosticContext(Provider: _inner.StoreProvider);

        _diagnostics.Trail(
            "productdata",
            $"Store price lookup for {productIds.Count} SKU(s) ({kind}).",
            context);

        try
        {
            return await _inner.GetProductInfoAsync(productIds, kind, ct).ConfigureAwait(false);
        }
        catch (Exception e)
        {
            await _diagnostics.CaptureAsync(
                "productdata",
                "product_info_threw",
                $"Store price lookup threw {e.GetType().Name}: {e.Message}",
                IapDiagnosticLevel.Warning,
                context).ConfigureAwait(false);

            throw;
        }
    }

    /// <summary>
    /// Waits on the purchase, warning once at the watchdog threshold if it has not
    /// answered by then. The wait always continues afterwards. The warning's level
    /// stays <see cref="IapDiagnosticLevel.Warning"/>: a slow store on its own is
    /// expected noise.
    /// </summary>
    private async Task<IapPurchaseAttempt> AwaitWithWatchdogAsync(
        Task<IapPurchaseAttempt> purchase,
        IapDiagnosticContext context,
        PurchaseRequestState request,
        CancellationToken ct)
    {
        // Linked to the caller's token so the delay ends early when the caller cancels; disposing
        // this source when the method returns leaves no timer running after the purchase settles.
        using var watchdogCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
        var watchdog = Task.Delay(_watchdog, watchdogCts.Token);

        if (await Task.WhenAny(purchase, watchdog).ConfigureAwait(false) == purchase)
        {
            // Stops the delay timer once the store has answered, so no watchdog task is left
            // pending after a fast purchase.
            watchdogCts.Cancel();
            // Awaiting the finished task rethrows the purchase's own exception, so PurchaseAsync's
            // catch blocks see the real failure.
            return await purchase.ConfigureAwait(false);
        }

        // The watchdog finished first. If that was only the caller's cancellation,
        // no warning is written and the purchase's own outcome (or exception) is
        // carried onward.
        if (watchdog.IsCanceled || ct.IsCancellationRequested)
        {
            // The caller's token fired before the store answered; awaiting the purchase lets its
            // own OperationCanceledException reach the caller-cancelled capture in PurchaseAsync
            // instead of also writing a timeout warning.
            return await purchase.ConfigureAwait(false);
        }

        // The cast yields null for bridges that do not expose SDK activity; Describe then notes
        // that no activity is reported and leaves the pending counts out.
        var situation = request.Describe(_foreground, _inner as IIapStoreActivitySource);

        await _diagnostics.CaptureAsync(
            "purchase.timeout",
            NoStoreResponseReason,
            $"The store has not answered the purchase of {context.ProductId} after {_watchdog.TotalSeconds:0} seconds. " +
                "The request may never be answered at all — Amazon's purchase callback is a broadcast with no delivery guarantee. " +
                "Still waiting; the caller's own deadline ends the wait. " + situation.Narrative,
            IapDiagnosticLevel.Warning,
            situation.Enrich(context)).ConfigureAwait(false);

        // The watchdog only writes a record; the wait goes on until the store answers or the
        // caller's token throws, so with the default 90 s a purchase answered at 120 s still
        // returns normally.
        return await purchase.ConfigureAwait(false);
    }

    /// <summary>
    /// Records that the caller gave up on a purchase request while the store was still
    /// waiting to answer (<see cref="CallerCancelledReason"/>). Shared by the two ways
    /// that happens — the purchase throwing a cancellation, and the store reporting a
    /// cancellation after the caller's token was cancelled.
    ///
    /// The situation is described anew, so this record reflects where the purchase
    /// actually ended up.
    /// </summary>
    private Task CaptureAbandonedAsync(
        string productId,
        IapDiagnosticContext context,
        PurchaseRequestState request)
    {
        // Described again rather than reusing the watchdog's situation, so an abandoned request
        // records the foreground and callback state at the moment the caller gave up.
        var situation = request.Describe(_foreground, _inner as IIapStoreActivitySource);

        return _diagnostics.CaptureAsync(
            "purchase.timeout",
            CallerCancelledReason,
            $"The purchase of {productId} was given up after {request.ElapsedMs} ms without the store " +
                "answering: the caller's deadline ran out. If the customer completes it in the store's dialog " +
                "after this, only the resume-time drain can still credit it. " + situation.Narrative,
            IapDiagnosticLevel.Error,
            situation.Enrich(context));
    }

    private static IapDiagnosticContext ContextFor(IapPurchaseResult purchase) => new(
        Provider: purchase.Provider,
        ProductId: purchase.ProductId,
        RequestId: IapTelemetryRedaction.Correlate(purchase.Receipt),
        Kind: purchase.Kind.ToString());

    /// <summary>
    /// What was happening while a purchase request was outstanding: the app's
    /// foreground state and how it changed, plus the store SDK's own record of its
    /// callbacks and its pending queue where the bridge can report one.
    ///
    /// The values are evaluated when the situation is described, so each record
    /// describes the moment it was written.
    /// </summary>
    private sealed record Situation(
        long ElapsedMs,
        bool InForeground,
        int ForegroundTransitions,
        string? LastStoreCallback,
        int? PendingRequests,
        string Narrative)
    {
        /// <summary>
        /// Carries the whole situation inside a diagnostic context.
        /// </summary>
        public IapDiagnosticContext Enrich(IapDiagnosticContext context) => context with
        {
            ElapsedMs = ElapsedMs,
            InForeground = InForeground,
            ForegroundTransitions = ForegroundTransitions,
            LastStoreCallback = LastStoreCallback,
            PendingRequests = PendingRequests,
        };
    }

    /// <inheritdoc cref="Situation"/>
    private sealed class PurchaseRequestState
    {
        private readonly bool _foregroundAtRequest;
        private readonly long _transitionsAtRequest;
        /// <summary>
        /// The monotonic timestamp drives elapsed time, while the wall-clock start is kept
        /// separately because store callback times are wall-clock values and are compared against
        /// it.
        /// </summary>
        private readonly long _startedTicks = Stopwatch.GetTimestamp();
        private readonly DateTimeOffset _startedAt = DateTimeOffset.UtcNow;

        private PurchaseRequestState(bool foregroundAtRequest, long transitionsAtRequest)
        {
            _foregroundAtRequest = foregroundAtRequest;
            _transitionsAtRequest = transitionsAtRequest;
        }

        public static PurchaseRequestState Start(IAppForegroundState foreground) =>
            new(IsInForeground(foreground), TransitionCount(foreground));

        public long ElapsedMs => (long)Stopwatch.GetElapsedTime(_startedTicks).TotalMilliseconds;

        public Situation Describe(IAppForegroundState foreground, IIapStoreActivitySource? activity)
        {
            var inForeground = IsInForeground(foreground);
            // Clamped so the record never reports a transition count that cannot exist.
            var transitionsSinceRequest = (int)Math.Clamp(TransitionCount(foreground) - _transitionsAtRequest, 0, int.MaxValue);
            var snapshot = Snapshot(activity);

            var narrative = new StringBuilder();
            narrative.Append(ForegroundSentence(inForeground, transitionsSinceRequest));
            narrative.Append(' ');
            narrative.Append(CallbackSentence(snapshot));
            // The pending sentence is added only when a snapshot exists, since without one the
            // counts are unknown rather than zero.
            if (snapshot is not null)
            {
                narrative.Append(' ');
                narrative.Append(PendingSentence(snapshot));
            }

            return new Situation(
                ElapsedMs: ElapsedMs,
                InForeground: inForeground,
                ForegroundTransitions: transitionsSinceRequest,
                LastStoreCallback: snapshot is null ? null : snapshot.LastCallbackKind ?? "none",
                PendingRequests: snapshot?.PendingRequests,
                Narrative: narrative.ToString());
        }

        private string ForegroundSentence(bool inForeground, int transitions)
        {
            var state = $"Foreground now: {(inForeground ? "yes" : "no")}; at request: {(_foregroundAtRequest ? "yes" : "no")}; " +
                $"lifecycle transitions since: {transitions}.";

            // Exactly one transition from foreground to background means the app left once and has
            // not returned, the pattern of a store dialog still open in front of it.
            if (_foregroundAtRequest && !inForeground && transitions == 1)
            {
                return state + " The app went to the background once and is still there — " +
                    "what a customer still inside the store's own dialog looks like.";
            }

            // Two or more transitions while back in the foreground means the app came back; an
            // even count with no answer points to a lost callback.
            if (_foregroundAtRequest && inForeground && transitions >= 2)
            {
                return state + " The app left and re-entered the foreground, so the store's dialog has " +
                    "closed and its answer never arrived.";
            }

            return state;
        }

        private string CallbackSentence(IapStoreActivitySnapshot? snapshot)
        {
            if (snapshot is null)
            {
                return "The bridge does not report SDK activity.";
            }

            if (snapshot.LastCallbackKind is null || snapshot.LastCallbackAt is null)
            {
                return "The store SDK has delivered no callback of any kind this process.";
            }

            var since = DateTimeOffset.UtcNow - snapshot.LastCallbackAt.Value;
            // Tells whether the SDK has been silent since this request or has answered something
            // for it; a callback after the start rules out a fully dead SDK.
            var relation = snapshot.LastCallbackAt.Value >= _startedAt ? "after" : "before";

            // Clamped at zero so a callback timestamp slightly ahead of this clock never prints a
            // negative age.
            return $"Last store callback: {snapshot.LastCallbackKind}, {Math.Max(0L, (long)since.TotalSeconds)} s " +
                $"ago, {relation} this request went out.";
        }

        private static string PendingSentence(IapStoreActivitySnapshot snapshot) =>
            $"Pending at the store: {snapshot.PendingPurchaseRequests} purchase request(s), {snapshot.PendingRequests} request(s) in total.";

        /// <summary>
        /// A failing lifecycle source reads as foreground, matching the constructor's default for
        /// hosts without lifecycle wiring, so the diagnostics never throw from here.
        /// </summary>
        private static bool IsInForeground(IAppForegroundState foreground)
        {
            try
            {
                return foreground.IsInForeground;
            }
            catch
            {
                return true;
            }
        }

        /// <summary>
        /// A failing counter reads as zero; used both at request and at describe time, a failure on
        /// either side gives a difference the clamp keeps at zero or above.
        /// </summary>
        private static long TransitionCount(IAppForegroundState foreground)
        {
            try
            {
                return foreground.TransitionCount;
            }
            catch
            {
                return 0;
            }
        }

        // An implementation that cannot report its own queue must not be able to break
        // the diagnostics around a purchase.
        private static IapStoreActivitySnapshot? Snapshot(IIapStoreActivitySource? activity)
        {
            try
            {
                return activity?.DescribeStoreActivity();
            }
            catch
            {
                return null;
            }
        }
    }
}
