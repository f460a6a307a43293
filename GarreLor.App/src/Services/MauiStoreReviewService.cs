/*
 * Decides whether to ask for a Windows Store rating and how. PrimeAsync fetches runtime flags and
 * caches them in _snapshot, which IsEnabled reads, so the prompt stays off until a fetch succeeds.
 * RequestReviewAsync shows the native Store dialog owned by the first app window and maps its
 * status to an outcome. OpenStoreReviewPageAsync opens the Store review page only when a product
 * id is configured. Each of the three turns failures into an off, false or Failed result instead
 * of throwing.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Services;

/// <summary>
/// Windows: native Store rate/review dialog via `StoreContext.RequestRateAndReviewAppAsync`,
/// with the Store review page as a fallback when a product id is configured.
/// </summary>
public sealed class MauiStoreReviewService : IStoreReviewService
{
    private readonly IExternalUrlOpener _urls;
    private readonly IConfiguration _config;
    private readonly IGarreLorApiClient _api;
    private readonly ILogger<MauiStoreReviewService> _logger;

    /// <summary>
    /// Null until PrimeAsync succeeds, and reset to null when a later fetch fails, so IsEnabled
    /// falls back to false.
    /// </summary>
    private RuntimeFlagsSnapshotDto? _snapshot;

    public MauiStoreReviewService(
        IExternalUrlOpener urls,
        IConfiguration config,
        IGarreLorApiClient api,
        ILogger<MauiStoreReviewService> logger)
    {
        _urls = urls;
        _config = config;
        _api = api;
        _logger = logger;
    }

    public async Task PrimeAsync(CancellationToken ct = default)
    {
        try
        {
            _snapshot = await _api.GetRuntimeFlagsAsync(ct);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "StoreReview: runtime-flags fetch failed — the review prompt stays off for this session.");
            _snapshot = null;
        }
    }

    public bool IsEnabled => _snapshot?.StoreReviewPromptWindows ?? false;

    public bool CanOpenStoreReviewPage =>
        !string.IsNullOrWhiteSpace(_config["StoreReview:WindowsStoreProductId"]);

    public async Task<StoreReviewOutcome> RequestReviewAsync(CancellationToken ct = default)
    {
        try
        {
            var storeContext = Windows.Services.Store.StoreContext.GetDefault();
            // With no current app, no handler, or a view that is not a WinUI window, the dialog
            // has no owner and the call returns Failed; an empty window list throws and ends up
            // there too.
            if (Microsoft.Maui.Controls.Application.Current?.Windows[0].Handler?.PlatformView
                    is not Microsoft.Maui.MauiWinUIWindow window)
            {
                return StoreReviewOutcome.Failed;
            }

            var hwnd = WinRT.Interop.WindowNative.GetWindowHandle(window);
            // The owner handle must be set on the context before the request so the Store dialog
            // attaches to this window.
            WinRT.Interop.InitializeWithWindow.Initialize(storeContext, hwnd);

            var result = await storeContext.RequestRateAndReviewAppAsync();
            // Any status other than Succeeded or CanceledByUser maps to Failed.
            return result.Status switch
            {
                Windows.Services.Store.StoreRateAndReviewStatus.Succeeded => StoreReviewOutcome.Requested,
                Windows.Services.Store.StoreRateAndReviewStatus.CanceledByUser => StoreReviewOutcome.Cancelled,
                _ => StoreReviewOutcome.Failed,
            };
        }
        catch
        {
            return StoreReviewOutcome.Failed;
        }
    }

    public async Task<bool> OpenStoreReviewPageAsync(CancellationToken ct = default)
    {
        var productId = _config["StoreReview:WindowsStoreProductId"];
        // Repeats the CanOpenStoreReviewPage check, so a caller that skips it just gets false.
        if (string.IsNullOrWhiteSpace(productId)) return false;
        try
        {
            await _urls.OpenAsync($"ms-windows-store://review/?ProductId={productId}");
            return true;
        }
        catch
        {
            return false;
        }
    }
}
