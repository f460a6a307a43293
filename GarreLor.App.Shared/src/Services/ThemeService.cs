using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using GarreLor.Shared.Theming;
using System.Text.Json;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// <see cref="IThemeService"/> implementation. Owns:
/// <list type="bullet">
///   <item>The resolved (JS-side) theme + mode.</item>
///   <item>The C# mirror of that theme (set from boot or after
///   <c>SetThemeAsync</c>).</item>
///   <item>The change event subscribers react to.</item>
///   <item>Boot reconciliation.</item>
/// </list>
/// The DOM-side theme application lives in
/// <c>wwwroot/js/theme.js</c> (<c>garreLorTheme</c>) — Blazor's
/// virtual DOM doesn't own <c>&lt;html&gt;</c>, so the actual
/// <c>data-theme</c> / <c>data-theme-mode</c> attribute writes go
/// through JS.
///
/// <para>
/// <b>Boot snapshot fallback.</b> <see cref="InitializeAsync"/>
/// asks <c>garreLorTheme.initTheme</c> for the resolved theme. When
/// that call fails with a <see cref="JSException"/> (the script is not
/// loaded), we fall through to <c>__osThemeBootSnapshot</c> so the C#
/// mirror still picks up the user's stored theme.
/// </para>
/// </summary>
public class ThemeService : IThemeService
{
    /// <summary>
    /// Tracks the colour scheme the DOM actually resolved, which in system mode can differ from the
    /// user's intent in _mode; only a snapshot's resolvedMode changes it, so it stays false until
    /// one arrives.
    /// </summary>
    private readonly IJSRuntime _js;
    private readonly ILogger<ThemeService> _logger;
    private bool _isDarkResolved;

    /// <summary>JS function name for the boot snapshot
    /// fallback.</summary>
    internal const string BootSnapshotFunction = "__osThemeBootSnapshot";

    /// <summary>The JS call <see cref="InitializeAsync"/>
    /// goes through when the script is already loaded.</summary>
    private const string InitFunction = "garreLorTheme.initTheme";

    /// <summary>The user's stored theme id, as the JS layer sees it.
    /// Defaults to the <c>default</c> theme so a partially-loaded
    /// script (no read yet) doesn't leave an unknown theme on the
    /// C# side.</summary>
    private string _themeId = "default";

    /// <summary>The user's persisted intent — light/dark/system.</summary>
    private ThemeMode _mode = ThemeMode.System;

    public ThemeService(IJSRuntime js, ILogger<ThemeService> logger)
    {
        _js = js;
        _logger = logger;
    }

    public string CurrentThemeId => _themeId;

    public ThemeMode CurrentMode => _mode;

    public bool IsDarkResolved => _isDarkResolved;

    /// <inheritdoc />
    public event Action? OnThemeChanged;

    /// <summary>
    /// Never throws to the caller: every JS failure either leaves the declared defaults or is
    /// routed to the boot-snapshot fallback.
    /// </summary>
    public async Task InitializeAsync()
    {
        try
        {
            // The returned snapshot is an object with theme, mode and resolvedMode strings;
            // anything else is ignored by ApplySnapshot.
            var snapshot = await _js.InvokeAsync<JsonElement>(InitFunction);
            ApplySnapshot(snapshot);
        }
        catch (InvalidOperationException)
        {
            // Unit-test host — no IJSRuntime. Leave the defaults.
        }
        catch (JSException ex)
        {
            // Only JSException reaches the fallback; the test-host and disconnect cases return
            // straight away because a second JS call would fail the same way.
            await TryBootSnapshotFallbackAsync(ex).ConfigureAwait(false);
        }
        catch (JSDisconnectedException)
        {
            // Blazor circuit torn down between invoking JS and
            // the service reading back the resolved value —
            // silent; the circuit's already gone.
        }
        catch (TaskCanceledException)
        {
            // Same lifetime as JSDisconnectedException; no UI to
            // update.
        }
    }

    /// <summary>
    /// Fallback for <see cref="InitializeAsync"/>. Reads the boot
    /// snapshot exposed as <c>__osThemeBootSnapshot</c>. A
    /// <see cref="JSDisconnectedException"/> or
    /// <see cref="TaskCanceledException"/> during the fallback means
    /// the Blazor circuit is already gone; swallowing silently
    /// matches the <c>JSDisconnectedException</c> handling on the
    /// primary path.
    /// </summary>
    /// <param name="cause">
    /// The original <see cref="JSException"/> from the
    /// <c>garreLorTheme.initTheme</c> call. Used as the
    /// <see cref="AggregateException"/>'s first inner when both
    /// calls fail so the operator sees the real reason the script
    /// wasn't loaded.
    /// </param>
    private async Task TryBootSnapshotFallbackAsync(JSException cause)
    {
        try
        {
            // On success this path logs at debug level only, since a late-loading script is
            // recovered from rather than failing.
            var snapshot = await _js.InvokeAsync<JsonElement>(BootSnapshotFunction);
            ApplySnapshot(snapshot);
            _logger.LogDebug(
                "ThemeService.InitializeAsync: {InitFunction} was not loaded yet; recovered {Theme} / {Mode} (resolved {Resolved}) from {Fallback}.",
                InitFunction, _themeId, _mode, _isDarkResolved ? "dark" : "light", BootSnapshotFunction);
        }
        catch (JSDisconnectedException)
        {
            // Blazor circuit torn down between the primary JSException
            // and the fallback call. Mirror the outer-handler policy:
            // no UI to update, so silent.
        }
        catch (TaskCanceledException)
        {
            // Same lifetime as JSDisconnectedException; no UI to
            // update.
        }
        catch (JSException ex)
        {
            // Both calls failed. Log with both causes attached so the
            // operator can tell "script absent" from "snapshot var
            // also absent". The C# mirror stays at the
            // declared defaults — caller sees default/system, which is
            // better than throwing out of OnInitializedAsync.
            _logger.LogWarning(
                new AggregateException(cause, ex),
                "ThemeService.InitializeAsync: neither {InitFunction} nor {Fallback} was callable — the C# theme mirror stays at {Theme} / {Mode}. The applied theme on <html> is unaffected; only server-side theme reads are.",
                InitFunction, BootSnapshotFunction, _themeId, _mode);
        }
    }

    /// <summary>
    /// Persists + applies. The (<paramref name="themeId"/>,
    /// <paramref name="mode"/>) pair is handed to the JS layer, the
    /// resolved state is read back into this service's mirror, an
    /// analytics event is recorded, and the
    /// <see cref="OnThemeChanged"/> event fires.
    /// </summary>
    public async Task SetThemeAsync(string themeId, ThemeMode mode)
    {
        // Resolve the wire id to a concrete id (aliases land on
        // their current id, unknown ids land on `default`) BEFORE
        // touching JS — keeps the C# mirror always at a known
        // value.
        var resolvedThemeId = ThemeRegistry.FindById(
                ThemeRegistry.ResolveLegacyId(themeId))?.Id
            ?? "default";

        // Computed once so the setTheme call and the analytics payload carry the same wire string.
        var modeWire = ThemeModeNames.ToWire(mode);

        try
        {
            await _js.InvokeVoidAsync(
                "garreLorTheme.setTheme",
                resolvedThemeId,
                modeWire);

            // Re-sync from JS so the resolved-dark boolean this
            // service mirrors for downstream services (logo swap,
            // etc.) is the colour-scheme value the DOM actually
            // applied — not a parallel guess. Without this,
            // system-mode users would land on the wrong light/dark
            // logo because we computed `isDark` from the user's
            // intent rather than the actually resolved
            // colour-scheme.
            var resolved = await _js.InvokeAsync<JsonElement>(
                "garreLorTheme.getCurrent");
            // If getCurrent returns a non-object, the mirror keeps its previous values even though
            // setTheme already succeeded.
            ApplySnapshot(resolved);
        }
        catch (InvalidOperationException)
        {
            // Unit-test host — no JS pump. Adopt the caller's
            // resolved values so the C# side stays consistent
            // across the test fixture.
            _themeId = resolvedThemeId;
            // With no JS, _isDarkResolved is left untouched, so it keeps whatever the last
            // snapshot said.
            _mode = mode;
        }
        catch (JSException ex)
        {
            // Non-fatal. Still update the local mirror so the
            // current circuit reflects the requested theme.
            _logger.LogWarning(ex,
                "ThemeService.SetThemeAsync: JS interop failed for theme={Theme} mode={Mode}.",
                resolvedThemeId, mode);
            _themeId = resolvedThemeId;
            _mode = mode;
        }
        catch (JSDisconnectedException)
        {
            // The circuit is gone, so nothing is logged; the mirror is still updated so any
            // remaining reader in this scope sees the request.
            _themeId = resolvedThemeId;
            _mode = mode;
        }

        // Analytics emit is best-effort: the visual change has
        // already landed, so a failure here is ignored.
        try
        {
            // The properties are built by concatenation; resolvedThemeId is always a registry id
            // or "default", so it is never the raw caller input.
            await _js.InvokeVoidAsync(
                "garrelorAnalytics.recordEvent",
                "theme_changed",
                new { propertiesJson = "{\"theme\":\"" + resolvedThemeId + "\",\"mode\":\"" + modeWire + "\"}" });
        }
        catch
        {
            // Analytics is best-effort.
        }

        // Fires after every path, including failed interop, so subscribers always re-read the
        // mirror once per call.
        OnThemeChanged?.Invoke();
    }

    /// <inheritdoc />
    [Obsolete("Use SetThemeAsync(themeId, ThemeMode) for theme-aware callers.")]
    public Task ToggleThemeAsync() =>
        SetThemeAsync(_themeId, _isDarkResolved ? ThemeMode.Light : ThemeMode.Dark);

    /// <inheritdoc />
    [Obsolete("Use SetThemeAsync(themeId, ThemeMode) for theme-aware callers.")]
    public Task SetThemeAsync(bool isDark) =>
        SetThemeAsync(_themeId, isDark ? ThemeMode.Dark : ThemeMode.Light);

    /// <summary>
    /// Mirrors a snapshot returned from the JS layer into the
    /// C# fields. A non-object (e.g. <c>undefined</c>) is
    /// silently ignored rather than blowing up boot.
    /// </summary>
    private void ApplySnapshot(JsonElement snapshot)
    {
        // A missing global on the JS side comes back as undefined, which lands here as a
        // non-object and leaves all three fields unchanged.
        if (snapshot.ValueKind != JsonValueKind.Object)
        {
            return;
        }

        if (snapshot.TryGetProperty("theme", out var theme)
            && theme.ValueKind == JsonValueKind.String)
        {
            var rawTheme = theme.GetString();
            // Legacy ids are mapped first, then checked against the registry; an id the registry
            // does not know becomes "default", never an unknown value.
            _themeId = ThemeRegistry.FindById(
                    ThemeRegistry.ResolveLegacyId(rawTheme))?.Id
                ?? "default";
        }

        if (snapshot.TryGetProperty("mode", out var mode)
            && mode.ValueKind == JsonValueKind.String)
        {
            // An unparseable mode string falls back to System rather than keeping the previous
            // mode.
            _mode = ThemeModeNames.TryParse(mode.GetString())
                ?? ThemeMode.System;
        }

        if (snapshot.TryGetProperty("resolvedMode", out var resolved)
            && resolved.ValueKind == JsonValueKind.String)
        {
            // Ordinal match on "dark"; any other string, including "Dark", counts as light.
            _isDarkResolved = string.Equals(resolved.GetString(), "dark", StringComparison.Ordinal);
        }
    }
}
