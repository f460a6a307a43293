using Microsoft.Extensions.Logging;
using GarreLor.Shared.DTOs;
using GarreLor.Shared.Theming;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// Reconciles a signed-in user's per-user theme choice across the
/// two stores the app reads from:
/// <list type="bullet">
///   <item>The per-device store — read/written by
///   <see cref="IThemeService"/>.</item>
///   <item>The server-side user theme
///   (cross-device) — read/written by
///   <see cref="IGarreLorApiClient.GetThemeAsync"/> /
///   <see cref="IGarreLorApiClient.PutThemeAsync"/>.</item>
/// </list>
///
/// <para>
/// <b>Server wins on conflict.</b> A user who switches devices and
/// signs in expects the theme stored on their account, not whatever
/// this device had cached. The local value is only pushed when the
/// server has none and the device has a non-default choice.
/// </para>
/// </summary>
public sealed class ThemeSyncService
{
    private readonly IThemeService _theme;
    private readonly IGarreLorApiClient _api;
    private readonly ILogger<ThemeSyncService> _logger;

    public ThemeSyncService(
        IThemeService theme,
        IGarreLorApiClient api,
        ILogger<ThemeSyncService> logger)
    {
        _theme = theme;
        _api = api;
        _logger = logger;
    }

    /// <summary>
    /// Reconciles the JS-side <see cref="IThemeService"/> with the
    /// server-stored theme for the current user. Idempotent,
    /// best-effort — every fault is logged and swallowed.
    /// </summary>
    public async Task SyncOnSignInAsync(CancellationToken ct = default)
    {
        UpdateThemeRequestDto? serverTheme;
        try
        {
            // A null result here means unreadable, which is treated differently from a DTO whose
            // Theme is empty.
            serverTheme = await _api.GetThemeAsync(ct);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(
                ex,
                "ThemeSyncService.SyncOnSignInAsync: GetThemeAsync threw — leaving local theme intact.");
            return;
        }

        // Server-unreadable → the server might just be unreachable. Leave
        // the local store alone — DO NOT push it back.
        if (serverTheme is null)
        {
            _logger.LogDebug(
                "ThemeSyncService: server theme unreadable, leaving local intact.");
            return;
        }

        // Server has an explicit theme → server wins, apply locally
        // without an extra push.
        if (!string.IsNullOrWhiteSpace(serverTheme.Theme))
        {
            // A missing or unknown server mode is applied as System.
            var mode = ThemeModeNames.TryParse(serverTheme.ThemeMode)
                ?? ThemeMode.System;
            try
            {
                // SetThemeAsync also writes the per-device store through JS, so no PutThemeAsync
                // call is needed on this path.
                await _theme.SetThemeAsync(serverTheme.Theme, mode);
                _logger.LogInformation(
                    "ThemeSyncService: applied server theme={Theme} mode={Mode} on sign-in.",
                    serverTheme.Theme, mode);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(
                    ex,
                    "ThemeSyncService: applying server theme={Theme} mode={Mode} failed.",
                    serverTheme.Theme, mode);
            }
            return;
        }

        // Server has no theme. Decide based on whether the local store
        // has meaningful state:
        //   - Local is the default theme AND system mode → nothing to sync.
        //   - Local has a real value → push it so a device that picked a
        //     theme before signing in doesn't lose that pick.
        var localTheme = _theme.CurrentThemeId;
        var localMode = _theme.CurrentMode;
        // Only the exact pair ("default", System) counts as nothing to push; a default theme with
        // an explicit light or dark mode is still pushed.
        var localIsDefault =
            string.Equals(localTheme, "default", StringComparison.Ordinal)
            && localMode == ThemeMode.System;
        if (localIsDefault)
        {
            _logger.LogDebug(
                "ThemeSyncService: server empty + local is default/system, nothing to sync.");
            return;
        }

        try
        {
            // The local theme id goes up as-is; it came from the ThemeService mirror, which only
            // holds registry ids or "default".
            var pushed = await _api.PutThemeAsync(
                new UpdateThemeRequestDto(localTheme, ThemeModeNames.ToWire(localMode)),
                ct);
            if (pushed)
            {
                _logger.LogInformation(
                    "ThemeSyncService: pushed local theme={Theme} mode={Mode} to server.",
                    localTheme, localMode);
            }
            else
            {
                _logger.LogInformation(
                    "ThemeSyncService: server rejected local theme push — local kept, will retry on next picker submit.");
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(
                ex,
                "ThemeSyncService: pushing local theme={Theme} mode={Mode} threw.",
                localTheme, localMode);
        }
    }
}
