// Stand-in for Sentry.Maui's SentryMauiOptions (the Sentry.Maui package is not served here).
// Holds the MAUI-only switches that GarreLor.App sets; everything else is the served Sentry package's SentryOptions.
namespace Sentry.Maui;

public class SentryMauiOptions : SentryOptions
{
    /// <summary>Attach a screenshot of the window to error events. No native window exists here, so nothing is attached.</summary>
    public bool AttachScreenshot { get; set; }

    /// <summary>Add the page title to navigation breadcrumbs.</summary>
    public bool IncludeTitleInBreadcrumbs { get; set; }

    /// <summary>Add backgrounding state to lifecycle breadcrumbs.</summary>
    public bool IncludeBackgroundingStateInBreadcrumbs { get; set; }

    /// <summary>Add breadcrumbs for MAUI element events.</summary>
    public bool CreateElementEventsBreadcrumbs { get; set; }
}
