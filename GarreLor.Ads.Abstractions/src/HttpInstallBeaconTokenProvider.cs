using System.Net.Http.Json;
using Microsoft.Extensions.Logging;

namespace GarreLor.Ads.Abstractions;

/// <summary>
/// Mints the install-beacon token from the GarreLor API (<see cref="InstallBeaconTokenWire.MintRelativeUrl"/>) through the
/// <see cref="HttpClientName"/> client and holds it until it expires or is invalidated. Concurrent callers share one mint.
/// </summary>
public sealed class HttpInstallBeaconTokenProvider : IInstallBeaconTokenProvider
{
    /// <summary>The named HTTP client the token is minted with; the host gives it the API base address.</summary>
    public const string HttpClientName = "GarreLor.Ads.InstallBeaconToken";

    private readonly IHttpClientFactory _httpClientFactory;
    private readonly TimeProvider _time;
    private readonly ILogger<HttpInstallBeaconTokenProvider> _logger;
    private readonly SemaphoreSlim _mintLock = new(1, 1);
    private HeldToken? _held;

    public HttpInstallBeaconTokenProvider(
        IHttpClientFactory httpClientFactory,
        TimeProvider time,
        ILogger<HttpInstallBeaconTokenProvider> logger)
    {
        _httpClientFactory = httpClientFactory;
        _time = time;
        _logger = logger;
    }

    public async Task<string> GetTokenAsync(CancellationToken cancellationToken = default)
    {
        if (Current() is { } token)
        {
            return token;
        }

        await _mintLock.WaitAsync(cancellationToken);
        try
        {
            // Another caller may have minted while this one waited.
            if (Current() is { } minted)
            {
                return minted;
            }

            var http = _httpClientFactory.CreateClient(HttpClientName);
            using var response = await http.PostAsync(InstallBeaconTokenWire.MintRelativeUrl, content: null, cancellationToken);
            response.EnsureSuccessStatusCode();
            var body = await response.Content.ReadFromJsonAsync<InstallBeaconTokenResponse>(cancellationToken);
            if (string.IsNullOrWhiteSpace(body?.Token))
            {
                throw new InvalidOperationException("The install-beacon token endpoint answered without a token.");
            }

            Volatile.Write(ref _held, new HeldToken(body.Token, body.ExpiresAt));
            _logger.LogDebug("Minted an install-beacon token (expires {ExpiresAt}).", body.ExpiresAt);
            return body.Token;
        }
        finally
        {
            _mintLock.Release();
        }
    }

    public void Invalidate() => Volatile.Write(ref _held, null);

    /// <summary>The held token, or <see langword="null"/> when none is held or it has expired.</summary>
    private string? Current()
    {
        var held = Volatile.Read(ref _held);
        if (held is null)
        {
            return null;
        }

        return held.ExpiresAt is { } expiresAt && _time.GetUtcNow() >= expiresAt ? null : held.Token;
    }

    private sealed record HeldToken(string Token, DateTimeOffset? ExpiresAt);

    /// <summary>The mint endpoint's answer: the token and, when it has one, its expiry.</summary>
    private sealed record InstallBeaconTokenResponse(string? Token, DateTimeOffset? ExpiresAt);
}
