using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace GarreLor.Ads.Abstractions;

/// <summary>
/// Sink for impressions about to reach revenue-share settlement — see <see cref="ImpressionPayload"/> for what the receiving end does with them.
/// </summary>
public interface IRevenueShareImpressionReporter
{
    /// <summary>
    /// Reports one impression. Call sites fire and forget, so implementations are expected not to throw for network failure, HTTP failure, or timeout.
    /// </summary>
    Task ReportAsync(ImpressionPayload payload, CancellationToken cancellationToken = default);
}
