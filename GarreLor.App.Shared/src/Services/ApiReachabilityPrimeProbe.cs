using System.Runtime.Versioning;
using Microsoft.Extensions.Logging;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// Answers why a round of cold-cache fetches failed. It makes one cheap round trip to the origin the
/// ads client itself targets.
/// </summary>
/// <remarks>
/// <para>
/// It resolves the client's host and then requests the liveness endpoint. A DNS failure and a slow or failing
/// answer are different findings, and exception types alone cannot tell them apart.
/// </para>
/// </remarks>
public sealed class ApiReachabilityPrimeProbe : IColdCachePrimeProbe
{
    /// <summary>
    /// The liveness endpoint, relative to the ads client's base address.
    /// </summary>
    public const string AlivePath = "api/alive";

    /// <summary>
    /// The shared bound on the DNS lookup and the HTTP request together.
    /// </summary>
    public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(4);

    readonly IHttpClientFactory _httpClientFactory;
    readonly ILogger<ApiReachabilityPrimeProbe> _logger;
    readonly TimeProvider _clock;

    public ApiReachabilityPrimeProbe(IHttpClientFactory httpClientFactory, ILogger<ApiReachabilityPrimeProbe> logger, TimeProvider clock)
    {
        _httpClientFactory = httpClientFactory;
        _logger = logger;
        _clock = clock;
    }

    /// <summary>
    /// Resolves the target's host and probes the liveness endpoint. It never throws. The probe exists
    /// to explain an earlier failure, so its own failure is reported as text.
    /// </summary>
    [UnsupportedOSPlatform("browser")]
    public async Task<string> DescribeAsync(CancellationToken ct)
    {
        try
        {
            // The named client is used so the probe reaches the same base address, and passes
            // through the same handlers, as the ads client whose fetches failed.
            var client = _httpClientFactory.CreateClient("AdsRuntimeConfigClient");
            var host = client.BaseAddress?.Host;
            if (string.IsNullOrEmpty(host)) return "probe skipped: the ads client has no base address";

            // One budget covers both steps: a slow DNS lookup leaves less time for the HTTP
            // request, and the two together never exceed 4 seconds beyond the caller's own token.
            using var budget = new CancellationTokenSource(Timeout, _clock);
            using var linked = CancellationTokenSource.CreateLinkedTokenSource(ct, budget.Token);
            // DNS is resolved separately before the request, so a name that does not resolve is
            // reported as such instead of as a generic connection failure.
            var dns = await DescribeDnsAsync(host, linked.Token).ConfigureAwait(false);
            var http = await DescribeAliveAsync(client, linked.Token).ConfigureAwait(false);
            return $"post-mortem probe of {host}: DNS {dns}; GET /{AlivePath} {http}";
        }
        catch (Exception ex)
        {
            // Logged at debug only, because the returned text already carries the sanitized cause.
            _logger.LogDebug(ex, "ApiReachabilityPrimeProbe: the probe itself threw.");
            return $"probe failed: {ColdCacheFailure.FromException(ex, _clock.GetUtcNow())}";
        }
    }

    [UnsupportedOSPlatform("browser")]
    async Task<string> DescribeDnsAsync(string host, CancellationToken ct)
    {
        var started = _clock.GetTimestamp();
        try
        {
            // Only the count of addresses is reported, never the addresses themselves, so no
            // network location reaches the log.
            var addresses = await System.Net.Dns.GetHostAddressesAsync(host, ct).ConfigureAwait(false);
            var ms = (long)_clock.GetElapsedTime(started).TotalMilliseconds;
            return $"resolved {addresses.Length} address(es) in {ms}ms";
        }
        catch (Exception ex)
        {
            var ms = (long)_clock.GetElapsedTime(started).TotalMilliseconds;
            // A cancellation here may come from the shared 4-second budget or from the caller's
            // token; both are labelled as a timeout.
            return $"FAILED after {ms}ms ({ColdCacheFailure.FromException(ex, _clock.GetUtcNow(), timedOut: ex is OperationCanceledException)})";
        }
    }

    async Task<string> DescribeAliveAsync(HttpClient client, CancellationToken ct)
    {
        var started = _clock.GetTimestamp();
        try
        {
            // Headers-only completion is enough to read the status and avoids buffering whatever
            // body the liveness endpoint returns.
            using var response = await client.GetAsync(AlivePath, HttpCompletionOption.ResponseHeadersRead, ct).ConfigureAwait(false);
            var ms = (long)_clock.GetElapsedTime(started).TotalMilliseconds;
            return $"answered HTTP {(int)response.StatusCode} in {ms}ms";
        }
        catch (Exception ex)
        {
            var ms = (long)_clock.GetElapsedTime(started).TotalMilliseconds;
            return $"FAILED after {ms}ms ({ColdCacheFailure.FromException(ex, _clock.GetUtcNow(), timedOut: ex is OperationCanceledException)})";
        }
    }
}
