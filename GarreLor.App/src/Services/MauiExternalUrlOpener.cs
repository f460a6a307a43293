using Microsoft.Maui.ApplicationModel;
using GarreLor.App.Shared.Services;

namespace GarreLor.App.Services;

/// <summary>
/// MAUI <see cref="IExternalUrlOpener"/> — hands a URL to the platform default
/// handler via <c>Launcher.OpenAsync</c> (browser, mail client, or
/// another app per the OS "preferred handler" setting).
/// </summary>
public sealed class MauiExternalUrlOpener : IExternalUrlOpener
{
    public Task OpenAsync(string url)
    {
        // No scheme check and no exception handling; launcher failures propagate to the caller.
        return Launcher.Default.OpenAsync(url);
    }
}
