using GarreLor.Ads.Abstractions;
using GarreLor.Ads.House.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// Reports a rendered house ad back to the API.
/// </summary>
/// <remarks>
/// <para>
/// Holds an <see cref="IServiceScopeFactory"/> rather than the API client: <see cref="IGarreLorApiClient"/>
/// is resolved in a fresh scope per report.
/// </para>
/// <para>
/// Called from a render callback, so it must <b>never throw and never block</b>. Fire-and-forget on
/// the thread pool; a failure is only logged.
/// </para>
/// </remarks>
public sealed class HttpHouseAdImpressionSink(
    IServiceScopeFactory scopeFactory,
    ILogger<HttpHouseAdImpressionSink> logger) : IHouseAdImpressionSink
{
    /// <summary>
    /// Returns at once; the report runs later on the thread pool, so the caller never sees its
    /// outcome.
    /// </summary>
    public void RecordImpression(int houseAdId, AdPlacement placement, string language)
    {
        _ = Task.Run(async () =>
        {
            try
            {
                // A fresh scope per report keeps a scoped API client out of this longer-lived sink
                // and disposes it when the report ends.
                using var scope = scopeFactory.CreateScope();
                var apiClient = scope.ServiceProvider.GetRequiredService<IGarreLorApiClient>();
                // The placement goes over the wire as its enum name, so renaming an AdPlacement
                // member changes what the API receives.
                await apiClient.RecordHouseAdImpressionAsync(houseAdId, placement.ToString(), language);
            }
            catch (Exception ex)
            {
                // Metrics are best-effort and the ad has already rendered — losing one impression is
                // strictly better than surfacing an error over an ad.
                logger.LogDebug(
                    ex,
                    "House-ad impression not recorded for {HouseAdId}/{Placement} — metrics only, ad already served.",
                    houseAdId,
                    placement);
            }
        });
    }
}
