using Microsoft.Extensions.Logging;
using GarreLor.App.Shared.Auth;

namespace GarreLor.App.Shared.Services.Offline;

/// <summary>
/// Sign-out hook that removes the outgoing user's <b>whole</b> offline library
/// from the device — stories and audio alike — so the next person to sign in on
/// this device cannot read it.
///
/// <para><b>Failures are swallowed, not rethrown.</b> A hook exception would
/// escape out of sign-out, so a purge fault is logged instead.
/// <see cref="IOfflineStoryCache.PurgeAllAsync"/> swallows internally today, but
/// the hook does not rely on that.</para>
/// </summary>
public sealed class OfflineSignOutPurger : ISignOutHook
{
    private readonly IOfflineStoryCache _cache;
    private readonly ILogger<OfflineSignOutPurger> _logger;

    public OfflineSignOutPurger(IOfflineStoryCache cache, ILogger<OfflineSignOutPurger> logger)
    {
        _cache = cache;
        _logger = logger;
    }

    /// <inheritdoc />
    public string Name => "offline-cache-purge";

    /// <inheritdoc />
    public async Task OnSignOutAsync(CancellationToken ct = default)
    {
        try
        {
            // The cancellation token is passed through, but the catch below has no cancellation
            // filter, so a cancelled purge is logged like any other fault.
            await _cache.PurgeAllAsync(ct).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // A purge fault must not escape sign-out. The files are then merely
            // *possibly* left behind, which is recoverable.
            _logger.LogWarning(ex,
                "OfflineSignOutPurger: PurgeAllAsync threw — the outgoing user's offline cache may remain on this device.");
        }
    }
}
