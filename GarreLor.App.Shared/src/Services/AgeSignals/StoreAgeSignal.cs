using System.Net.Http.Headers;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using GarreLor.Ads.Google.Mobile;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Services.AgeSignals;

/// <summary>
/// Resolves the store age-bucket signal and exposes it through a synchronous
/// bracket property. Re-resolves on every auth transition.
/// <para>
/// Until resolution completes (or when the platform cannot answer) the
/// bracket is <see cref="StoreAgeBracket.Unknown"/>.
/// </para>
/// </summary>
public sealed class StoreAgeSignal : IStoreAgeSignal, IDisposable
{
    private readonly IStoreAgeSignalProvider _provider;
    private readonly IRuntimeFlagsSnapshotProvider _flagsProvider;
    private readonly IAuthState _authState;
    private readonly ILogger<StoreAgeSignal> _logger;
    private readonly SemaphoreSlim _resolveLock = new(1, 1);
    private bool _disposed;

    public StoreAgeSignal(
        IStoreAgeSignalProvider provider,
        IRuntimeFlagsSnapshotProvider flagsProvider,
        IAuthState authState,
        ILogger<StoreAgeSignal> logger)
    {
        _provider = provider;
        _flagsProvider = flagsProvider;
        _authState = authState;
        _logger = logger;

        _authState.OnAuthChanged += HandleAuthChanged;
    }

    public StoreAgeBracket Bracket { get; private set; } = StoreAgeBracket.Unknown;
    public bool HasResolved { get; private set; }

    public event Action? Changed;

    /// <summary>
    /// The lock makes concurrent calls run one after another, so a slower earlier query cannot
    /// overwrite a newer result.
    /// </summary>
    public async Task ResolveAsync(CancellationToken ct = default)
    {
        await _resolveLock.WaitAsync(ct).ConfigureAwait(false);
        bool changed;
        try
        {
            var bracket = StoreAgeBracket.Unknown;

            // Read the CURRENT snapshot (a concurrent fetch may have just replaced it).
            var flags = _flagsProvider.Current;
            // With no flag snapshot yet, the provider is still queried; only an explicit disabled
            // flag skips it and leaves Unknown.
            if (flags is null || flags.StoreAgeSignals)
            {
                try
                {
                    bracket = await _provider.QueryAsync(ct).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    _logger.LogInformation(ex,
                        "Store age signal provider failed; treating as Unknown.");
                }
            }

            // The first resolution always counts as a change, even when the result is Unknown, so
            // listeners learn that resolution finished.
            changed = bracket != Bracket || !HasResolved;
            Bracket = bracket;
            HasResolved = true;
        }
        finally
        {
            _resolveLock.Release();
        }

        // Raised after releasing the lock so handlers that call ResolveAsync again do not
        // deadlock.
        if (changed)
            Changed?.Invoke();
    }

    public void Dispose()
    {
        _disposed = true;
        _authState.OnAuthChanged -= HandleAuthChanged;

        _resolveLock.Dispose();
    }

    private void HandleAuthChanged()
    {
        if (_disposed)
            return;

        // Fire-and-forget: the auth event handler is synchronous, and the bracket is re-resolved
        // for the new account in the background.
        _ = ResolveAfterAuthChangeAsync();
    }

    private async Task ResolveAfterAuthChangeAsync()
    {
        try
        {
            await ResolveAsync().ConfigureAwait(false);
        }
        catch (ObjectDisposedException)
        {
            // Disposed between the check and the call — nothing to do.
        }
    }
}

/// <summary>
/// Sets the <c>X-OS-Age-Bracket</c> header on outgoing API requests when the
/// store signal is resolved as <see cref="StoreAgeBracket.Under13"/>.
/// </summary>
public sealed class AgeBracketHandler : DelegatingHandler
{
    private readonly IServiceProvider _services;
    /// <summary>
    /// Cached after first use; the handler keeps one signal instance for its lifetime.
    /// </summary>
    private IStoreAgeSignal? _signal;

    public AgeBracketHandler(IServiceProvider services) => _services = services;

    protected override Task<HttpResponseMessage> SendAsync(
        HttpRequestMessage request, CancellationToken cancellationToken)
    {
        // Resolve lazily — at construction the signal service may not exist yet.
        var signal = _signal ??= _services.GetRequiredService<IStoreAgeSignal>();

        if (signal.Bracket == StoreAgeBracket.Under13
            && !request.Headers.Contains("X-OS-Age-Bracket"))
        {
            request.Headers.TryAddWithoutValidation("X-OS-Age-Bracket", "under13");
        }

        return base.SendAsync(request, cancellationToken);
    }
}

/// <summary>
/// Normalizes a store age range into the app's bracket.
/// </summary>
public static class AgeRangeBracketMapper
{
    /// <summary>
    /// An upper bound <c>&lt;= 12</c> maps to <see cref="StoreAgeBracket.Under13"/>;
    /// otherwise a lower bound <c>&gt;= 13</c> maps to
    /// <see cref="StoreAgeBracket.AgedUp"/>; anything else is
    /// <see cref="StoreAgeBracket.Unknown"/>.
    /// </summary>
    public static StoreAgeBracket Map(int? ageLower, int? ageUpper)
    {
        // The upper bound is checked first, so a range of 10–12 gives Under13 regardless of the
        // lower bound. Null bounds fall through, e.g. (null, null) gives Unknown.
        if (ageUpper is <= 12)
            return StoreAgeBracket.Under13;

        if (ageLower is >= 13)
            return StoreAgeBracket.AgedUp;

        return StoreAgeBracket.Unknown;
    }
}
