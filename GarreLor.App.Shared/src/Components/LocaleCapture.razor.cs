using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using GarreLor.App.Shared.Services;

namespace GarreLor.App.Shared.Components;

/// <summary>
/// Headless component that, on the first authenticated render, captures the browser's locale
/// once per session and pushes it to the server via <see cref="IGarreLorApiClient.SetPreferredLanguageAsync"/>.
/// Also captures the browser timezone. Emits nothing to the render tree (renders an empty fragment).
/// </summary>
public class LocaleCapture : ComponentBase
{
    [Inject] private ILogger<LocaleCapture> Logger { get; set; } = default!;
    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private IGarreLorApiClient ApiClient { get; set; } = default!;
    [Inject] private IAuthState AuthState { get; set; } = default!;

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder __builder) { /* no UI */ }

    /// <inheritdoc />
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Runs only after the first render, so JS interop is available, and only for signed-in
        // readers, since the API calls save to their account.
        if (!firstRender || !AuthState.IsLoggedIn)
        {
            return;
        }

        try
        {
            // The browser-side flag stops repeat uploads; it is set only after both saves succeed,
            // so a failure leaves it unset and the next signed-in first render tries again.
            var synced = await JS.InvokeAsync<bool>("garreLorCulture.isLocaleSynced");
            if (synced)
            {
                return;
            }

            // Timezone
            var tz = await JS.InvokeAsync<string>("garreLorCulture.getTimeZone");

            // Language: capture browser culture and update the person's preferred language
            var culture = await JS.InvokeAsync<string>("garreLorCulture.getCulture");

            // Blank values are skipped rather than sent, but the synced flag is still set
            // afterwards, so a blank time zone or culture is not asked for again.
            if (!string.IsNullOrWhiteSpace(tz))
            {
                await ApiClient.SetTimeZoneAsync(tz, true);
            }

            if (!string.IsNullOrWhiteSpace(culture))
            {
                await ApiClient.SetPreferredLanguageAsync(culture);
            }

            // Marked last, so an exception in either API call skips it and leaves the capture to
            // be retried.
            await JS.InvokeVoidAsync("garreLorCulture.markLocaleSynced");
        }
        catch (Exception ex)
        {
            // Any failure, whether interop is unavailable or an API call errors, is logged at
            // Debug and swallowed so a page render never fails over this.
            Logger.LogDebug(ex, "LocaleCapture: sign-in locale capture failed (non-fatal).");
        }
    }
}
