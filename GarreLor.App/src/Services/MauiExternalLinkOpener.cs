using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using GarreLor.App.Shared.Services;

namespace GarreLor.App.Services;

/// <summary>
/// MAUI <see cref="IExternalLinkOpener"/> — hands an <c>http(s)</c> URL to the platform
/// browser via <c>Browser.OpenAsync</c> in the system-preferred launch mode.
/// </summary>
/// <remarks>
/// Never throws: callers use this as a fire-and-forget launch, and a platform launch
/// failure is logged rather than surfaced.
/// </remarks>
public sealed class MauiExternalLinkOpener : IExternalLinkOpener
{
    private readonly ILogger<MauiExternalLinkOpener> _logger;

    public MauiExternalLinkOpener(ILogger<MauiExternalLinkOpener> logger)
    {
        _logger = logger;
    }

    public async Task OpenAsync(string url)
    {
        // Absolute http(s) only — refuse to hand a non-web scheme to the platform
        // launcher.
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri)
            || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
        {
            _logger.LogWarning("Refusing to open a non-http(s) external link.");
            return;
        }

        try
        {
            // Failures are logged at Warning with the exception, but the URL itself is never
            // logged.
            await Browser.Default.OpenAsync(uri, BrowserLaunchMode.SystemPreferred);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Could not open the external link.");
        }
    }
}
