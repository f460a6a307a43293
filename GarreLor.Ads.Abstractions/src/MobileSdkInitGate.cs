using Microsoft.Extensions.Logging;

namespace GarreLor.Ads.Abstractions;

/// <summary>
/// Brings a mobile ad SDK up at most once per process: concurrent callers share one initialisation attempt, a failed attempt is retried by a later request, and after the attempt budget is spent — or after a permanent failure — the gate gives up until the app restarts.
/// </summary>
public sealed class MobileSdkInitGate : IDisposable
{
    public const int DefaultMaxAttempts = 3;

    /// <summary>
    /// Capacity 1 makes this a mutex. Only one initialisation runs at a time, and the async wait
    /// does not block threads.
    /// </summary>
    private readonly SemaphoreSlim _initLock = new(1, 1);
    private readonly string _sdkName;
    private readonly Func<CancellationToken, Task<MobileSdkInitOutcome>> _initialize;
    private readonly ILogger _logger;
    private readonly string? _giveUpHint;
    private readonly int _maxAttempts;
    /// <summary>
    /// These fields are written only while the lock is held. The public getters read them with
    /// Volatile.Read, so lock-free callers see the latest values.
    /// </summary>
    private bool _initialized;
    private int _attempts;
    private bool _gaveUp;

    public MobileSdkInitGate(
        string sdkName,
        Func<CancellationToken, Task<MobileSdkInitOutcome>> initialize,
        ILogger logger,
        string? giveUpHint = null, int maxAttempts = DefaultMaxAttempts)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(sdkName);
        ArgumentNullException.ThrowIfNull(initialize);
        ArgumentNullException.ThrowIfNull(logger);
        // With a budget of at least 1, the first call always gets one real attempt.
        ArgumentOutOfRangeException.ThrowIfLessThan(maxAttempts, 1);
        _sdkName = sdkName;
        _initialize = initialize;
        _logger = logger;
        _giveUpHint = giveUpHint;
        _maxAttempts = maxAttempts;
    }

    /// <summary>True once this process has brought the SDK up.</summary>
    public bool IsInitialized => Volatile.Read(ref _initialized);

    /// <summary>
    /// Initialisation attempts made so far in this process.
    /// </summary>
    public int Attempts => Volatile.Read(ref _attempts);

    /// <summary>True once the gate has stopped retrying — every request this process serves afterwards is a no-fill until the app restarts.</summary>
    public bool HasGivenUp => Volatile.Read(ref _gaveUp);

    /// <summary>
    /// Runs the SDK's initialisation, serialized by <see cref="_initLock"/> so concurrent callers share a result rather than racing two initialisations of the same SDK.
    /// A failed attempt leaves the SDK uninitialised; a later call re-attempts until the attempt budget is spent.
    /// Returns true only once the SDK is initialised; every banner and interstitial ad resolution gates on that single flag.
    /// </summary>
    public async Task<bool> EnsureInitializedAsync(CancellationToken ct = default)
    {
        // Fast path. Once the SDK is up, callers return without touching the semaphore.
        if (IsInitialized)
        {
            return true;
        }

        // Plain read. A stale false only sends the caller to the locked re-check below.
        if (_gaveUp)
        {
            return false;
        }

        // Read the counter before queueing: a caller that waited behind an attempt which then failed returns that result instead of starting another attempt of its own.
        int attemptsOnEntry = Volatile.Read(ref _attempts);
        try
        {
            // If the wait is cancelled, OperationCanceledException propagates. The lock is not
            // held at that point, so nothing needs releasing.
            await _initLock.WaitAsync(ct);
        } catch (ObjectDisposedException)
        {
            // Disposed while waiting: the same answer as every other no-fill path.
            return false;
        }

        try
        {
            // Re-checked under the lock, because the state may have changed while this caller was
            // queued.
            if (IsInitialized)
            {
                return true;
            }

            if (_gaveUp)
            {
                return false;
            }

            // For example, if three callers queue behind a failing first attempt, all three return
            // false here. Without this check they would spend the remaining budget in one burst.
            if (_attempts != attemptsOnEntry)
            {
                // Another caller already made and failed an attempt while this one was queued.
                return false;
            }

            MobileSdkInitOutcome outcome;
            try
            {
                outcome = await _initialize(ct);
            } catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                // The caller's own cancellation propagates without spending an attempt.
                throw;
            } catch (Exception ex)
            {
                // The attempt number is logged as _attempts + 1 because the counter is incremented
                // only after the outcome is known.
                LoggerExtensions.LogError(_logger, ex, "{Sdk}: initialisation threw on attempt {Attempt} of {Max}.", _sdkName, _attempts + 1, _maxAttempts);
                outcome = MobileSdkInitOutcome.Failed;
            }

            // Any other exception counts against the budget exactly like a Failed outcome.
            _attempts++;
            if (outcome == MobileSdkInitOutcome.Succeeded)
            {
                _initialized = true;
                return true;
            }

            if (outcome == MobileSdkInitOutcome.PermanentlyUnavailable)
            {
                _gaveUp = true;
                LoggerExtensions.LogError(_logger, "{Sdk}: the SDK cannot be initialised in this process — giving up without retrying, because nothing a retry could change is involved. Every banner and interstitial request is a no-fill until the app restarts.{Hint}", _sdkName, HintSuffix);
                return false;
            }

            // With the default budget of 3, the third consecutive failure gives up. The first two
            // failures each log a warning and leave retrying to a later request.
            if (_attempts >= _maxAttempts)
            {
                _gaveUp = true;
                LoggerExtensions.LogError(_logger, "{Sdk}: the SDK failed to initialise {Attempts} times — giving up for this process. Every banner and interstitial request is a no-fill until the app restarts.{Hint}", _sdkName, _attempts, HintSuffix);
            } else
            {
                LoggerExtensions.LogWarning(_logger, "{Sdk}: the SDK did not come up on attempt {Attempt} of {Max} — this request is a no-fill; a later one retries.", _sdkName, _attempts, _maxAttempts);
            }

            return false;
        } finally
        {
            try
            {
                // Release runs on every exit from the locked section, including early returns, so
                // a failed attempt never leaves the gate locked.
                _initLock.Release();
            } catch (ObjectDisposedException)
            {
                // Disposed while we held the lock — there is nothing left to signal to.
            }
        }
    }

    /// <summary>Host-supplied next step for the SDK that just gave up — empty when the constructor was given none.</summary>
    private string HintSuffix => string.IsNullOrWhiteSpace(_giveUpHint) ? string.Empty : $" {_giveUpHint}";

    public void Dispose()
    {
        // Pending and later waiters get ObjectDisposedException, which EnsureInitializedAsync
        // turns into false.
        _initLock.Dispose();
    }
}
