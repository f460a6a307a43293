using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using GarreLor.Ads.Google.Mobile;

namespace GarreLor.App.Shared.Services.AgeSignals;

/// <summary>
/// Viewer birth-date source for the minor-ads posture: reads the app-wide
/// identity (<see cref="IAuthState"/>) and the account profile
/// (<see cref="GarreLor.Shared.DTOs.ProfileCompletionStatusDto.BirthDate"/>).
/// <para>
/// Anything unknown — signed out, no profile, or a failed fetch — leaves the
/// birth date unset.
/// </para>
/// </summary>
public sealed class AuthStateAdViewerAgeSource : IAdViewerAgeSource, IDisposable
{
    private readonly IServiceProvider _services;
    private readonly IAuthState _authState;
    private readonly ILogger<AuthStateAdViewerAgeSource> _logger;
    private readonly SemaphoreSlim _refreshLock = new(1, 1);
    private readonly Lock _gate = new();
    private DateOnly? _birthDate;
    private bool _disposed;

    public AuthStateAdViewerAgeSource(
        IServiceProvider services,
        IAuthState authState,
        ILogger<AuthStateAdViewerAgeSource> logger)
    {
        _services = services;
        _authState = authState;
        _logger = logger;

        _authState.OnAuthChanged += HandleAuthChanged;
    }

    public DateOnly? ViewerBirthDate
    {
        get
        {
            lock (_gate)
                return _birthDate;
        }
    }

    public async Task RefreshAsync(CancellationToken ct = default)
    {
        if (_disposed)
            return;

        // Serialized so an older profile fetch cannot finish after a newer one and write a stale
        // birth date.
        await _refreshLock.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            // Signed out clears the birth date without calling the API.
            if (!_authState.IsLoggedIn)
            {
                Set(null);
                return;
            }

            var api = _services.GetRequiredService<IGarreLorApiClient>();
            var status = await api.GetProfileCompletionStatusAsync(ct).ConfigureAwait(false);
            // A null status or a null birth date both leave the age unset.
            Set(status?.BirthDate);
        }
        catch (Exception ex)
        {
            // Unknown age is a sanctioned state (signed out / no profile).
            _logger.LogInformation(ex,
                "Could not read the viewer's birth date for the minor-ads posture; " +
                "treating the viewer's age as unknown.");
            // On any failure the previous account's birth date is cleared rather than kept.
            Set(null);
        }
        finally
        {
            _refreshLock.Release();
        }
    }

    private void Set(DateOnly? birthDate)
    {
        lock (_gate)
            _birthDate = birthDate;
    }

    public void Dispose()
    {
        _disposed = true;
        _authState.OnAuthChanged -= HandleAuthChanged;

        _refreshLock.Dispose();
    }

    private void HandleAuthChanged()
    {
        if (_disposed)
            return;

        // Fire-and-forget refresh for the new identity; the event handler cannot await.
        _ = RefreshAfterAuthChangeAsync();
    }

    private async Task RefreshAfterAuthChangeAsync()
    {
        try
        {
            await RefreshAsync().ConfigureAwait(false);
        }
        catch (ObjectDisposedException)
        {
            // Disposed between the check and the call — nothing to do.
        }
    }
}
