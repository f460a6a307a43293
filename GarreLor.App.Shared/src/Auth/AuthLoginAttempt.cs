using System.Collections.Concurrent;
using System.Diagnostics;

namespace GarreLor.App.Shared.Auth;

/// <summary>
/// One login attempt, from the moment <c>LoginAsync</c> is called until it returns or the UI gives
/// up on it — the unit of correlation the callback signal hangs off.
/// </summary>
/// <remarks>
/// <para>
/// <b>Why this is a class and not a bool.</b> A callback may be delivered more than once; a
/// boolean could not tell the first arrival from a re-delivery, so deliveries are counted and the
/// first arrival's timing is kept.
/// </para>
/// <para>
/// <b>"Consumed" is not "an error occurred".</b> It only records that the auth provider took the
/// callback, whatever the outcome of the login itself.
/// </para>
/// </remarks>
public sealed class AuthLoginAttempt
{
    private readonly TimeProvider _clock;
    private readonly long _startedTimestamp;
    private readonly Lock _gate = new();

    private bool _delivered;
    private bool _consumed;
    private int _deliveryCount;
    private TimeSpan? _timeToDelivery;
    private TimeSpan? _timeToConsumption;
    private string? _scheme;
    private string? _host;

    public AuthLoginAttempt(long id, AuthCallbackTransport transport, TimeProvider? clock = null)
    {
        Id = id;
        Transport = transport;
        _clock = clock ?? TimeProvider.System;
        // The start is taken from the injected clock, so every duration uses the same origin.
        _startedTimestamp = _clock.GetTimestamp();
    }

    /// <summary>
    /// Process-local, monotonic. Disambiguates attempts that share a connection and a screen hint,
    /// which an event aggregator otherwise collapses into one issue.
    /// </summary>
    public long Id { get; }

    /// <summary>What was <i>instrumented</i> — never what ran. The discriminator passed to
    /// <see cref="AuthTimeoutDiagnosis.Describe"/>.</summary>
    public AuthCallbackTransport Transport { get; }

    /// <summary>Time since the attempt began, measured on the attempt's clock.</summary>
    public TimeSpan Elapsed => _clock.GetElapsedTime(_startedTimestamp);

    /// <summary><c>true</c> once the OS delivered an auth callback to this app. This is the single
    /// fact that tells a routing problem apart from an abandoned browser session.</summary>
    public bool CallbackDelivered
    {
        get
        {
            lock (_gate)
            {
                return _delivered;
            }
        }
    }

    /// <summary><c>true</c> once the auth provider consumed the callback. Meaningless while
    /// <see cref="Transport"/> cannot observe it.</summary>
    public bool CallbackConsumed
    {
        get
        {
            lock (_gate)
            {
                return _consumed;
            }
        }
    }

    /// <summary>How many times the OS delivered. Normally 0 or 1; 2+ means the delivery path is
    /// double-registered.</summary>
    public int CallbackDeliveryCount
    {
        get
        {
            lock (_gate)
            {
                return _deliveryCount;
            }
        }
    }

    /// <summary>When the callback arrived, measured from <see cref="Elapsed"/>'s origin. Null
    /// until it does.</summary>
    public TimeSpan? TimeToCallbackDelivery
    {
        get
        {
            lock (_gate)
            {
                return _timeToDelivery;
            }
        }
    }

    /// <summary>When the auth provider consumed the callback, same origin. Null until it does.</summary>
    public TimeSpan? TimeToCallbackConsumption
    {
        get
        {
            lock (_gate)
            {
                return _timeToConsumption;
            }
        }
    }

    /// <summary>Scheme of the received callback URL. Null until delivered. Never carries the
    /// authorization code, which lives in the query string.</summary>
    public string? CallbackScheme
    {
        get
        {
            lock (_gate)
            {
                return _scheme;
            }
        }
    }

    /// <summary>Host of the received callback URL — the app's own package, never a query value.
    /// Null until delivered.</summary>
    public string? CallbackHost
    {
        get
        {
            lock (_gate)
            {
                return _host;
            }
        }
    }

    /// <summary>
    /// Records an OS delivery. Re-deliveries are counted but never overwrite the FIRST arrival.
    /// </summary>
    /// <param name="scheme">The callback URL's scheme — the app's own, never the query string.</param>
    /// <param name="host">The callback URL's host — the app's own package, never the query string.</param>
    public void RecordCallbackDelivered(string scheme, string host)
    {
        lock (_gate)
        {
            // Incremented before the early return, so re-deliveries are counted while the first
            // arrival's timing, scheme and host stay.
            _deliveryCount++;

            if (_delivered)
            {
                return;
            }

            _delivered = true;
            _timeToDelivery = _clock.GetElapsedTime(_startedTimestamp);
            _scheme = scheme;
            _host = host;
        }
    }

    /// <summary>
    /// Records that the auth provider accepted the callback.
    /// </summary>
    /// <remarks>
    /// Also implies <see cref="CallbackDelivered"/>: when no delivery was recorded yet, one is
    /// recorded now.
    /// </remarks>
    public void RecordCallbackConsumed()
    {
        lock (_gate)
        {
            // A consumption with no prior delivery also records one delivery at the same instant,
            // so consumed never appears undelivered.
            if (!_delivered)
            {
                _delivered = true;
                _deliveryCount++;
                _timeToDelivery = _clock.GetElapsedTime(_startedTimestamp);
            }

            // Repeat consumptions are ignored and keep the first consumption time.
            if (_consumed)
            {
                return;
            }

            _consumed = true;
            _timeToConsumption = _clock.GetElapsedTime(_startedTimestamp);
        }
    }
}
