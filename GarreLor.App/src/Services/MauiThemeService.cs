using System.Text.Json;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using GarreLor.App.Shared.Services;
using GarreLor.App.Shared.Services.Theming;
using GarreLor.Shared.Theming;

namespace GarreLor.App.Services;

/// <summary>
/// MAUI implementation of the shared <see cref="IThemeService"/> abstraction.
///
/// Persists user theme + mode selections in <see cref="Microsoft.Maui.Storage.Preferences"/>. When a
/// preference change arrives, the service also forwards the new state to the Blazor WebView's
/// <c>garreLorTheme</c> JS bridge so the loaded page applies the theme.
///
/// On app launch, <see cref="InitializeAsync"/> is the expected entry point — it reads Preferences,
/// asks JS to initialise the theme, and then pushes the saved preference if it differs.
/// </summary>
public sealed class MauiThemeService : IThemeService
{
    /// <summary>
    /// MAUI.Preferences key under which the user's selected theme id is persisted.
    /// </summary>
    private const string PreferenceKeyTheme = "os-theme";

    /// <summary>
    /// MAUI.Preferences key under which the user's selected <see cref="ThemeMode"/> wire value is persisted.
    /// </summary>
    private const string PreferenceKeyMode = "os-theme-mode";

    private readonly IJSRuntime _js;
    private readonly ILogger<MauiThemeService> _logger;
    private readonly ISeasonalThemeProvider _seasonalThemes;
    /// <summary>
    /// These defaults stay in place until a JS snapshot or a push replaces them.
    /// </summary>
    private bool _isDarkResolved;
    private string _themeId = "default";
    private ThemeMode _mode = ThemeMode.System;

    public MauiThemeService(IJSRuntime js, ILogger<MauiThemeService> logger, ISeasonalThemeProvider seasonalThemes)
    {
        _js = js;
        _logger = logger;
        _seasonalThemes = seasonalThemes;
    }

    public string CurrentThemeId => _themeId;
    public ThemeMode CurrentMode => _mode;
    public bool IsDarkResolved => _isDarkResolved;

    public event Action? OnThemeChanged;

    /// <summary>
    /// Called once at app launch. Reads the user's preferences from MAUI Preferences, asks the
    /// WebView's theme JS bridge to initialise, then pushes the saved preference when it differs.
    /// </summary>
    public async Task InitializeAsync()
    {
        // A missing key or a failed Preferences read both yield null here, never an exception.
        var prefTheme = SafeReadPreference(PreferenceKeyTheme);
        // An absent or unknown mode parses to null, which later means "keep the mode JS reported".
        var prefMode = ThemeModeNames.TryParse(SafeReadPreference(PreferenceKeyMode));

        // Push the seasonal default into JS before initTheme so a user with no stored preference
        // matches the active season.
        try
        {
            var seasonalId = _seasonalThemes.ActiveSeasonalId;
            if (seasonalId is not null)
            {
                await _js.InvokeVoidAsync("garreLorTheme.setSeasonalDefault", seasonalId);
            }

            // The snapshot returned by initTheme fills _themeId, _mode and _isDarkResolved before
            // they are compared with the stored preference.
            var snapshot = await _js.InvokeAsync<JsonElement>("garreLorTheme.initTheme");
            ApplySnapshot(snapshot);
        }
        catch (InvalidOperationException)
        {
            // Blazor not yet rendering — the defaults stay in place.
        }
        catch (JSException ex)
        {
            _logger.LogWarning(ex, "MauiThemeService.InitializeAsync: WebView JS interop failed.");
        }
        catch (JSDisconnectedException)
        {
            // No browser connection; the defaults stay in place.
        }

        // If a MAUI preference exists, prefer it over whatever the WebView had.
        var possibleLegacyId = string.IsNullOrEmpty(prefTheme)
            ? null
            : ThemeRegistry.ResolveLegacyId(prefTheme);
        // A stored id that no longer resolves to a registered theme is ignored, so the WebView's
        // state stands.
        if (possibleLegacyId is not null && ThemeRegistry.FindById(possibleLegacyId) is not null)
        {
            var effectiveMode = prefMode ?? _mode;
            // Pushes only on a real difference, which saves a second JS round trip. Launch never
            // fires OnThemeChanged and never rewrites Preferences.
            if (possibleLegacyId != _themeId || effectiveMode != _mode)
            {
                await PushToJsBridgeAsync(possibleLegacyId, effectiveMode);
            }
        }
    }

    /// <summary>
    /// Applies and persists a user's theme + mode selection on MAUI. Persists both in Preferences,
    /// pushes the theme id and mode to the WebView JS bridge, and fires <see cref="OnThemeChanged"/>.
    /// </summary>
    public async Task SetThemeAsync(string themeId, ThemeMode mode)
    {
        // Legacy ids are mapped first. An unknown id falls back to "default", and that fallback is
        // what gets persisted.
        var resolvedId = ThemeRegistry.ResolveLegacyId(themeId);
        var validated = ThemeRegistry.FindById(resolvedId)?.Id ?? "default";
        // Preferences are written before the JS push, so a failed push still leaves the choice
        // stored for the next launch.
        SafeWritePreference(PreferenceKeyTheme, validated);
        SafeWritePreference(PreferenceKeyMode, ThemeModeNames.ToWire(mode));
        await PushToJsBridgeAsync(validated, mode);
        // Fires even when the push failed, because the failure paths still record the requested id
        // and mode locally.
        OnThemeChanged?.Invoke();
    }

    /// <summary>
    /// Flips against the resolved appearance. System on a dark device therefore becomes an
    /// explicit Light.
    /// </summary>
    [Obsolete("Use SetThemeAsync(themeId, ThemeMode) for theme-aware callers.")]
    public Task ToggleThemeAsync()
        => SetThemeAsync(_themeId, _isDarkResolved ? ThemeMode.Light : ThemeMode.Dark);

    [Obsolete("Use SetThemeAsync(themeId, ThemeMode) for theme-aware callers.")]
    public Task SetThemeAsync(bool isDark)
        => SetThemeAsync(_themeId, isDark ? ThemeMode.Dark : ThemeMode.Light);

    /// <summary>
    /// On any of the three interop failures, the requested values are recorded locally.
    /// _isDarkResolved is left as it was, since no resolved state was read back.
    /// </summary>
    private async Task PushToJsBridgeAsync(string themeId, ThemeMode mode)
    {
        try
        {
            await _js.InvokeVoidAsync("garreLorTheme.setTheme", themeId, ThemeModeNames.ToWire(mode));
            // Read the resolved state back from the JS bridge after setTheme so IsDarkResolved
            // reflects the post-system-resolve state.
            var snapshot = await _js.InvokeAsync<JsonElement>("garreLorTheme.getCurrent");
            ApplySnapshot(snapshot);
        }
        catch (InvalidOperationException)
        {
            // Blazor not yet rendering — Preferences already hold the values.
            _themeId = themeId;
            _mode = mode;
        }
        catch (JSException ex)
        {
            _logger.LogWarning(ex, "MauiThemeService: pushing theme={Theme} mode={Mode} to WebView failed.",
                themeId, mode);
            _themeId = themeId;
            _mode = mode;
        }
        catch (JSDisconnectedException)
        {
            _themeId = themeId;
            _mode = mode;
        }
    }

    private void ApplySnapshot(JsonElement snapshot)
    {
        // Non-object results are ignored. Each property applies only when present and a string, so
        // a partial snapshot updates only those fields.
        if (snapshot.ValueKind != JsonValueKind.Object)
        {
            return;
        }

        if (snapshot.TryGetProperty("theme", out var themeProp) && themeProp.ValueKind == JsonValueKind.String)
        {
            var id = themeProp.GetString();
            // An id from JS that is not registered is normalised to "default".
            _themeId = ThemeRegistry.FindById(ThemeRegistry.ResolveLegacyId(id))?.Id ?? "default";
        }

        if (snapshot.TryGetProperty("mode", out var modeProp) && modeProp.ValueKind == JsonValueKind.String)
        {
            // An unparseable mode resets to System here, whereas InitializeAsync keeps the
            // current mode.
            _mode = ThemeModeNames.TryParse(modeProp.GetString()) ?? ThemeMode.System;
        }

        if (snapshot.TryGetProperty("resolvedMode", out var resolvedProp) && resolvedProp.ValueKind == JsonValueKind.String)
        {
            // The comparison is ordinal and case-sensitive. Only exactly "dark" counts as dark;
            // any other string, including "Dark", means light.
            _isDarkResolved = string.Equals(resolvedProp.GetString(), "dark", StringComparison.Ordinal);
        }
    }

    private static string? SafeReadPreference(string key)
    {
        try
        {
            return Microsoft.Maui.Storage.Preferences.Default.Get<string?>(key, null);
        }
        catch
        {
            // Preferences can be unavailable in unusual MAUI lifecycle moments.
            return null;
        }
    }

    private static void SafeWritePreference(string key, string? value)
    {
        try
        {
            Microsoft.Maui.Storage.Preferences.Default.Set(key, value);
        }
        catch
        {
            // Same fallback as SafeReadPreference. Persistence is best-effort.
        }
    }
}
