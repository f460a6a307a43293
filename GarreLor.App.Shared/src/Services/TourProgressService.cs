using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using GarreLor.Shared.Configuration;
using GarreLor.Shared.DTOs.Onboarding;
using GarreLor.Shared.Onboarding;
using System.Globalization;
using System.Threading.Tasks;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// Cross-device tour completion state, backed by the server through
/// <see cref="IGarreLorApiClient"/> with a localStorage marker as a
/// same-device fast path.
///
/// <para>
/// <b>Lifetime.</b> Scoped. A new instance per Blazor circuit; the
/// <see cref="IJSRuntime"/> and <see cref="IGarreLorApiClient"/> injected
/// instances are both circuit-scoped.
/// </para>
///
/// <para>
/// <b>localStorage cache scope.</b> The marker is advisory — it
/// short-circuits a same-device re-play; the server row is the authoritative
/// state. The cache is explicitly <b>cleared</b> on replay (per-tour via
/// <see cref="RestartAsync"/>, full-set via <see cref="RestartAllAsync"/>) so
/// a user who's already played once can replay without the local cache
/// hiding it on the same device.
/// </para>
///
/// <para>
/// <b>Failure modes.</b> localStorage failures are logged and swallowed. When
/// <see cref="ShouldRunAsync"/> gets no progress back from the server it
/// returns false.
/// </para>
/// </summary>
public sealed class TourProgressService : ITourProgressService
{
    /// <summary>
    /// localStorage key prefix. The marker key is <c>os.tour.{tourKey}</c>.
    /// </summary>
    private const string LocalKeyPrefix = "os.tour.";

    private readonly IFeatureFlags _flags;
    private readonly IAuthState _auth;
    private readonly IGarreLorApiClient _api;
    private readonly IJSRuntime _js;
    private readonly ILogger<TourProgressService> _logger;

    /// <inheritdoc />
    public event Action? RestartRequested;

    public TourProgressService(
        IFeatureFlags flags,
        IAuthState auth,
        IGarreLorApiClient api,
        IJSRuntime js,
        ILogger<TourProgressService> logger)
    {
        _flags = flags;
        _auth = auth;
        _api = api;
        _js = js;
        _logger = logger;
    }

    /// <inheritdoc />
    /// <remarks>
    /// Decision order: feature flag → signed in → local marker at the current
    /// version → server progress lookup.
    /// </remarks>
    public async Task<bool> ShouldRunAsync(string tourKey)
    {
        // Cheapest checks come first so signed-out or flag-disabled callers never touch
        // localStorage or the server.
        if (!TourFeatureFlags.IsTourEnabled(_flags, tourKey)) return false;
        // Tours only run for signed-in members.
        if (!_auth.IsLoggedIn) return false;

        // Pre-filter from localStorage: if this device has a marker at the
        // current version, skip the server round-trip entirely. The server is
        // the authoritative source — we still ask it if there's no local
        // marker so a replay from a different device (or after a
        // localStorage clear) picks up the right state.
        var localVersion = await ReadLocalVersionAsync(tourKey);
        // Version 2 is the current tour version; a marker below 2 or one that won't parse falls
        // through to the server, so bumping this number replays the tour.
        if (localVersion is >= 2) return false; // current version.

        // A failed or empty lookup returns false, so the tour stays hidden rather than showing
        // twice when the server is unreachable.
        var progress = await _api.GetTourProgressAsync();
        if (progress is null) return false;

        // A completed key counts as seen unless the server records an older
        // version for it — bumping the version re-plays the tour.
        if (progress.CompletedKeys.Contains(tourKey, StringComparer.Ordinal)
            && (progress.CompletedVersions is null
                || !progress.CompletedVersions.TryGetValue(tourKey, out var serverVersion)
                || serverVersion >= 2))
        {
            // Database says seen but no local marker (this is the
            // "device-B-after-device-A" path). Backfill localStorage so
            // subsequent nav calls hit the fast path.
            await WriteLocalAsync(tourKey);
            // Returns false only after the backfill, so the next call on this device hits the
            // local fast path.
            return false;
        }

        return true;
    }

    /// <inheritdoc />
    /// <remarks>
    /// Server first, local second (so the same device short-circuits).
    /// </remarks>
    public async Task MarkSeenAsync(string tourKey, bool skipped)
    {
        // The server call goes first and is not caught; if it throws, no local marker is written,
        // so the tour isn't hidden on this device without a server record.
        await _api.CompleteTourAsync(tourKey, skipped);
        await WriteLocalAsync(tourKey);
    }

    /// <inheritdoc />
    /// <remarks>
    /// Deletes the server row, then clears the local cache so the next host
    /// call asks the server (which now reports no marker) and re-fires.
    /// </remarks>
    public async Task RestartAsync(string tourKey)
    {
        // The server row is deleted before the local marker so no window exists where the cleared
        // cache could be refilled from a stale server answer.
        await _api.ResetTourAsync(tourKey);
        await ClearLocalAsync(tourKey);
        // Raised only after both stores are cleared, so listeners that re-check ShouldRunAsync see
        // the reset state.
        RestartRequested?.Invoke();
    }

    /// <inheritdoc />
    /// <remarks>
    /// Sweep for the "Replay onboarding" settings button — delete the
    /// cross-device database marker rows, then clear the local cache for
    /// every tour in the registry so the next nav re-fires every tour from a
    /// clean slate.
    /// </remarks>
    public async Task RestartAllAsync()
    {
        await _api.ResetAllToursAsync();

        // Local-clear pass runs over the registry directly: the API handler
        // doesn't return the keys it deleted.
        foreach (var tour in TourRegistry.All)
        {
            // Clears are sequential and each one swallows its own failures, so one blocked key
            // does not stop the rest.
            await ClearLocalAsync(tour.Key);
        }

        RestartRequested?.Invoke();
    }

    /// <summary>
    /// Reads the localStorage value for <paramref name="tourKey"/>.
    /// </summary>
    /// <returns>
    /// The local version when the marker exists, or <c>null</c> when there
    /// is no marker, the value is malformed, or localStorage is unavailable
    /// on this host (unit-test runtime, or a non-browser interop runtime).
    /// </returns>
    private async Task<int?> ReadLocalVersionAsync(string tourKey)
    {
        string? value;
        try
        {
            value = await _js.InvokeAsync<string?>(
                "localStorage.getItem", LocalKey(tourKey));
        }
        catch (InvalidOperationException)
        {
            // Unit-test runtime — no IJSRuntime present. Treat as no marker.
            return null;
        }
        catch (JSException ex)
        {
            // Real localStorage failures (storage disabled, blocked
            // third-party cookies, etc.) — log and treat as no marker so
            // ShouldRunAsync falls through to the server lookup.
            _logger.LogDebug(ex,
                "TourProgressService: localStorage.getItem failed for tourKey={TourKey}.",
                tourKey);
            return null;
        }
        catch (JSDisconnectedException)
        {
            return null;
        }
        catch (TaskCanceledException)
        {
            return null;
        }

        return ParseVersion(value);
    }

    private static int? ParseVersion(string? value)
    {
        // Invariant culture keeps the parse identical in every locale; a null or non-numeric value
        // yields null, which counts as no marker.
        if (!int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var version))
            return null;

        return version;
    }

    /// <summary>
    /// Writes the marker to localStorage. Failures are caught — the server
    /// row is still authoritative, so a localStorage write failure only
    /// costs the fast path on this device.
    /// </summary>
    private async Task WriteLocalAsync(string tourKey)
    {
        try
        {
            // Always writes the current version 2, matching the check in ShouldRunAsync.
            await _js.InvokeVoidAsync(
                "localStorage.setItem", LocalKey(tourKey), 2.ToString(CultureInfo.InvariantCulture));
        }
        catch (InvalidOperationException)
        {
            // Unit-test runtime — operation is a no-op.
        }
        catch (JSException ex)
        {
            // Storage disabled / quota exceeded — server is the authority,
            // the local cache is just a same-device fast path.
            _logger.LogDebug(ex,
                "TourProgressService: localStorage.setItem failed for tourKey={TourKey}. The server row is still the source of truth, so this only costs the local fast path.",
                tourKey);
        }
        catch (JSDisconnectedException)
        {
            // Same lifetime as InvalidOperationException above, just a
            // real circuit rather than a unit-test runtime.
        }
        catch (TaskCanceledException)
        {
            // Nothing to record this round.
        }
    }

    /// <summary>
    /// Clears the local cache for one tour, so the next host call asks the
    /// server fresh and re-fires.
    /// </summary>
    private async Task ClearLocalAsync(string tourKey)
    {
        try
        {
            await _js.InvokeVoidAsync("localStorage.removeItem", LocalKey(tourKey));
        }
        catch (InvalidOperationException)
        {
            // Unit-test runtime — operation is a no-op.
        }
        catch (JSException ex)
        {
            _logger.LogDebug(ex,
                "TourProgressService: localStorage.removeItem failed for tourKey={TourKey}.",
                tourKey);
        }
        catch (JSDisconnectedException)
        {
            // Same lifetime as InvalidOperationException above, just a
            // real circuit rather than a unit-test runtime.
        }
        catch (TaskCanceledException)
        {
            // Same lifetime as JSDisconnectedException; no UI to update.
        }
    }

    private static string LocalKey(string tourKey) => LocalKeyPrefix + tourKey;
}
