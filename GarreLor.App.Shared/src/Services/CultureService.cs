using Microsoft.JSInterop;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// Persists and applies the user's culture choice: stores it via JS interop and reloads the page so the new
/// <see cref="System.Globalization.CultureInfo"/> takes effect for every component.
/// </summary>
public sealed class CultureService : ICultureService
{
    private readonly IJSRuntime _jsRuntime;

    public string CurrentCulture
    {
        get
        {
            var current = System.Globalization.CultureInfo.CurrentUICulture.Name;
            // Reading the thread's UI culture means an unsupported system locale still reports
            // en-US instead of leaking an unlisted name to callers.
            return IsSupportedCulture(current) ? current : "en-US";
        }
    }

    public string[] SupportedCultures => s_supportedCultures;

    public event Action? OnCultureChanged;

    public CultureService(IJSRuntime jsRuntime) => _jsRuntime = jsRuntime;

    /// <summary>
    /// A JS disconnect or interop that isn't ready yet (prerendering) is swallowed, so the culture
    /// stays whatever the thread already had.
    /// </summary>
    public async Task InitializeAsync()
    {
        // An unsupported stored value falls back to en-US rather than becoming the active culture.
        try
        {
            ApplyCulture(ResolveValidCulture(await _jsRuntime.InvokeAsync<string>("garreLorCulture.getCulture")));
        }
        catch (JSDisconnectedException) { }
        catch (InvalidOperationException) { }
    }

    public async Task SetCultureAsync(string culture)
    {
        // Validate first and persist exactly the validated locale.
        var resolved = ResolveValidCulture(culture);

        try
        {
            // Persistence failures are ignored, so the in-memory switch and notification below
            // still happen even when storage is unavailable.
            await _jsRuntime.InvokeVoidAsync("garreLorCulture.setCulture", resolved);
        }
        catch (JSDisconnectedException) { }
        catch (InvalidOperationException) { }

        // Listeners must see the new culture when they are notified.
        ApplyCulture(resolved);
        OnCultureChanged?.Invoke();

        // Reloading re-initialises every component with the stored culture.
        try
        {
            await _jsRuntime.InvokeVoidAsync("garreLorCulture.reload");
        }
        catch (JSDisconnectedException) { }
        catch (InvalidOperationException) { }
    }

    internal static string ResolveValidCulture(string? culture)
        => culture is not null && IsSupportedCulture(culture) ? culture : "en-US";

    /// <summary>
    /// Matching ignores case, so "de-de" passes here and is later handed to CultureInfo and to
    /// storage exactly as the caller wrote it.
    /// </summary>
    internal static bool IsSupportedCulture(string? culture)
        => !string.IsNullOrEmpty(culture)
           && Array.Exists(s_supportedCultures, c => c.Equals(culture, StringComparison.OrdinalIgnoreCase));

    private static void ApplyCulture(string culture)
    {
        var cultureInfo = new System.Globalization.CultureInfo(culture);
        // Both defaults are set so formatting (CurrentCulture) and resource lookup
        // (CurrentUICulture) never disagree. The defaults, not the current culture of this async
        // flow, outlive the awaited caller and reach every later render and request.
        System.Globalization.CultureInfo.DefaultThreadCurrentCulture = cultureInfo;
        System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = cultureInfo;
    }

    // en-US is the default culture.
    private static readonly string[] s_supportedCultures = ["en-US", "de-DE"];
}
