namespace GarreLor.App.Shared.Services;

/// <summary>
/// Pure decision + URL logic for the Media.net loader script, extracted so
/// the placement gates and the built URL are unit-testable without any
/// Blazor runtime.
/// </summary>
public static class MediaNetLoaderPlanner
{
    /// <summary>
    /// Media.net's library version.
    /// </summary>
    public const string DefaultVersionId = "3121199";

    /// <summary>
    /// The loader renders only on a surface that is not ad-free, with ads
    /// enabled, the Media.net display line active and a customer id set.
    /// </summary>
    public static bool ShouldRenderLoader(
        bool isAdFreeSurface,
        bool adsEnabled,
        bool mediaNetDisplayActive,
        string? customerId)
        => !isAdFreeSurface && adsEnabled && mediaNetDisplayActive
           && !string.IsNullOrWhiteSpace(customerId);

    /// <summary>Builds the loader URL from the customer id and test-mode flag.</summary>
    public static string BuildLoaderUrl(string? customerId, bool testMode) =>
        string.IsNullOrWhiteSpace(customerId)
            ? string.Empty
            : $"//contextual.media.net/dmedianet.js?cid={customerId}"
              + (testMode ? "&medianet_test=1" : string.Empty);
}
