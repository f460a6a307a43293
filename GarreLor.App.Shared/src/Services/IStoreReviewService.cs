/*
 * Store review calls: prime the service, check whether it is enabled, request an in-app review, or
 * open the store's review page.
 */
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Services;

public interface IStoreReviewService
{
    Task PrimeAsync(CancellationToken ct = default);
    bool IsEnabled { get; }
    bool CanOpenStoreReviewPage { get; }
    Task<StoreReviewOutcome> RequestReviewAsync(CancellationToken ct = default);
    Task<bool> OpenStoreReviewPageAsync(CancellationToken ct = default);
}
