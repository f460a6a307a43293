using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace GarreLor.App.Shared.Services.Iap;

/// <summary>
/// Drains unfinished store purchases on the right events.
/// </summary>
/// <remarks>
/// A credit grant needs a signed-in user, so a purchase that completes while
/// nobody is signed in has nowhere to land. This coordinator asks the
/// <see cref="ICreditPurchasePlatform"/> to drain unfinished purchases on
/// resume, and again on sign-in when an earlier drain was skipped for want of
/// a user.
/// <para/>
/// With nobody signed in no drain runs: the skip is recorded — as a
/// <see cref="SkippedNotSignedInReason"/> warning when the store reports
/// unfinished purchases, otherwise as a trail entry — and a retry is armed
/// for the next sign-in.
/// </remarks>
public sealed class PurchaseDrainCoordinator : IDisposable
{
    /// <summary>
    /// Diagnostic reason attached to a drain that was skipped because nobody
    /// was signed in — the silent failure this reason surfaces.
    /// Exposed so the attach decision can be designed against a contract
    /// rather than a string literal, and so a test can assert the exact
    /// reason the Diagnostics page reports.
    /// </summary>
    public const string SkippedNotSignedInReason = "drain_skipped_not_signed_in";

    /// <summary>
    /// The coordinator only reads these; it neither owns nor disposes any of them.
    /// </summary>
    private readonly IAuthState _authState;
    private readonly IServiceScopeFactory _scopeFactory;
    private readonly IIapPurchaseBridge _bridge;
    private readonly IIapDiagnostics _diagnostics;
    private readonly ILogger<PurchaseDrainCoordinator> _logger;

    // Only one drain runs at a time; first caller wins, the rest are dropped.
    private readonly SemaphoreSlim _gate = new(1, 1);

    // Flag locks guard the state flags only — never held across an await.
    private readonly object _subscribeGate = new();

    // 1 while a drain has been skipped for want of a signed-in user. Swapped
    // with Interlocked.Exchange rather than read-then-cleared, so the sign-in
    // that clears it can never race a second skip into losing it.
    private int _deferred;
    /// <summary>
    /// Read and written only under the subscribe lock, so Start, DrainOnResumeAsync and Dispose
    /// agree on whether the handler is attached.
    /// </summary>
    private bool _subscribed;

    public PurchaseDrainCoordinator(
        IAuthState authState,
        IServiceScopeFactory scopeFactory,
        IIapPurchaseBridge bridge,
        IIapDiagnostics diagnostics,
        ILogger<PurchaseDrainCoordinator> logger)
    {
        _authState = authState;
        _scopeFactory = scopeFactory;
        _bridge = bridge;
        _diagnostics = diagnostics;
        _logger = logger;
    }

    /// <summary>
    /// Subscribes to auth changes so a drain stranded by a launch without a
    /// user is retried the moment one signs in. Idempotent; does not drain —
    /// the caller decides when a drain is allowed to start (cold launch has a
    /// strictly ordered boot sequence).
    /// </summary>
    public void Start()
    {
        EnsureSubscribed();
    }

    /// <summary>
    /// Re-drains purchases that completed while the app was away — the
    /// activity resumed.
    /// </summary>
    public Task DrainOnResumeAsync(CancellationToken ct = default)
    {
        EnsureSubscribed();
        return RunAsync("resume", ct);
    }

    private void EnsureSubscribed()
    {
        lock (_subscribeGate)
        {
            if (_subscribed)
            {
                return;
            }

            _subscribed = true;
            // Subscribed at most once, so one sign-in never queues two drains.
            _authState.OnAuthChanged += HandleAuthChanged;
        }
    }

    private void HandleAuthChanged()
    {
        try
        {
            // Sign-out also raises the event; only a signed-in state can receive a grant.
            if (!_authState.IsLoggedIn)
            {
                return;
            }

            // Only re-drain because of a drain that was actually skipped.
            // Sign-in also fires on every ordinary session establishment,
            // which must not spend a verify and a queue round trip per launch.
            if (Interlocked.Exchange(ref _deferred, 0) == 0)
            {
                return;
            }

            // Event handlers cannot await; the task is handed to ObserveAsync so its fault is
            // logged, and no token is passed because no caller is left to cancel it.
            _ = ObserveAsync(RunAsync("sign-in", CancellationToken.None));
        }
        catch (Exception ex)
        {
            // An event handler that throws takes the auth broadcast down with it.
            _logger.LogWarning(ex, "PurchaseDrainCoordinator: re-arming the purchase drain on auth change failed.");
        }
    }

    // Observe the fire-and-forget task so a fault is logged rather than lost.
    private async Task ObserveAsync(Task task)
    {
        try
        {
            await task.ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "PurchaseDrainCoordinator: the re-armed purchase drain faulted.");
        }
    }

    private async Task RunAsync(string trigger, CancellationToken ct)
    {
        try
        {
            // Checked first and outside the gate: with nobody signed in there
            // is nothing to deliver to, so the skip is only reported.
            if (!_authState.IsLoggedIn)
            {
                // Armed before the report is awaited, so a sign-in during a slow count still sees
                // the flag and retries.
                Interlocked.Exchange(ref _deferred, 1);
                await ReportSkipAsync(trigger, ct).ConfigureAwait(false);
                return;
            }

            // A zero timeout means a second caller never waits: it records a trail entry and
            // returns while the running drain covers its purchases.
            if (!await _gate.WaitAsync(0, ct).ConfigureAwait(false))
            {
                _diagnostics.Trail(
                    "drain",
                    $"A {trigger} purchase drain was skipped because one is already running.",
                    new IapDiagnosticContext(Provider: _bridge.StoreProvider));
                return;
            }

            try
            {
                // Cleared inside the gate: this drain covers any earlier skip, so the next sign-in
                // must not start another.
                Interlocked.Exchange(ref _deferred, 0);

                // The platform is resolved from a fresh scope per drain because the coordinator
                // outlives any one scope; a missing platform makes the drain a no-op.
                using var scope = _scopeFactory.CreateScope();
                var platform = scope.ServiceProvider.GetService<ICreditPurchasePlatform>();
                if (platform is null)
                {
                    return;
                }

                _diagnostics.Trail(
                    "drain",
                    $"Draining unfinished purchases ({trigger}) for the signed-in user.",
                    new IapDiagnosticContext(Provider: _bridge.StoreProvider));

                await platform.DrainUnfinishedAsync(ct).ConfigureAwait(false);
            }
            finally
            {
                // Released in finally so a faulted or cancelled drain never leaves later drains
                // locked out.
                _gate.Release();
            }
        }
        catch (Exception ex)
        {
            // Every drain failure stops here and becomes a warning, so neither resume nor the
            // sign-in handler ever sees an exception.
            _logger.LogWarning(ex, "PurchaseDrainCoordinator: the {Trigger} purchase drain failed.", trigger);
        }
    }

    /// <summary>
    /// Records the skip. It is a warning when the store reports unfinished
    /// purchases, and a trail entry otherwise.
    /// </summary>
    private async Task ReportSkipAsync(string trigger, CancellationToken ct)
    {
        var pending = await CountPendingAsync(ct).ConfigureAwait(false);
        var context = new IapDiagnosticContext(Provider: _bridge.StoreProvider);

        // A null count means unknown, not zero, and gets its own wording.
        var queueState = pending switch
        {
            0 => "the store reports no unfinished purchases",
            1 => "the store reports 1 unfinished purchase",
            null => "the store could not be asked how many purchases are unfinished",
            int count => $"the store reports {count} unfinished purchases",
        };

        // The message may reach user-visible diagnostics, so it carries no
        // identifiers.
        var message =
            $"The {trigger} purchase drain was skipped because no user is signed in yet — {queueState}. " +
            "Any stranded purchase will be settled as soon as the session is restored or the user signs in.";

        // Only a known count above zero escalates to a captured warning; zero and unknown both
        // fall through to a trail entry.
        if (pending is > 0)
        {
            _logger.LogWarning(
                "PurchaseDrainCoordinator: {Trigger} drain skipped, nobody signed in, {Pending} purchase(s) unfinished.",
                trigger,
                pending);

            await _diagnostics.CaptureAsync(
                    "drain",
                    SkippedNotSignedInReason,
                    message,
                    IapDiagnosticLevel.Warning,
                    context)
                .ConfigureAwait(false);

            return;
        }

        _logger.LogDebug(
            "PurchaseDrainCoordinator: {Trigger} drain skipped, nobody signed in, nothing unfinished.",
            trigger);

        _diagnostics.Trail("drain", message, context);
    }

    /// <summary>
    /// The number of store-unfinished purchases, or <c>null</c> when it cannot
    /// be learnt. The count is a best-effort hint, never control flow.
    /// </summary>
    private async Task<int?> CountPendingAsync(CancellationToken ct)
    {
        // With no native store there is nothing to ask, so the count is unknown rather than zero.
        if (!_bridge.IsNativelyAvailable)
        {
            return null;
        }

        try
        {
            var unfinished = await _bridge.GetUnfinishedAsync(ct).ConfigureAwait(false);
            // A null list counts as unknown, not as zero purchases.
            return unfinished?.Count;
        }
        catch (Exception ex)
        {
            _logger.LogDebug(ex, "PurchaseDrainCoordinator: could not count unfinished purchases for the skip report.");
            // A failed count only weakens the skip report, so it is logged at debug level and
            // never stops the skip.
            return null;
        }
    }

    /// <inheritdoc />
    public void Dispose()
    {
        lock (_subscribeGate)
        {
            if (_subscribed)
            {
                _subscribed = false;
                _authState.OnAuthChanged -= HandleAuthChanged;
            }
        }

        // Disposed after unsubscribing so a late auth event cannot start a drain against a
        // disposed gate.
        _gate.Dispose();
    }
}
