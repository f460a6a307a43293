namespace GarreLor.Shared.DTOs;

/// <summary>
/// Result envelope returned by <c>IApiClaimsFetcher.FetchAsync</c>. On a 200 the
/// <see cref="Echo"/> is populated and <see cref="StatusCode"/> is 200. On any
/// non-2xx response or transport error, <see cref="Echo"/> is null and
/// <see cref="StatusCode"/> / <see cref="Reason"/> carry the diagnostic. Splitting success
/// from failure lets callers branch without consuming HTTP and exceptions on the expected
/// 401 path (which fires on every anonymous visit to /claims).
/// </summary>
public sealed record ApiClaimsFetchResult(
    ClaimsEchoDto? Echo,
    int? StatusCode,
    string? Reason)
{
    /// <summary>
    /// Success is keyed on Echo alone, not StatusCode, so a record built through the constructor
    /// with a non-null Echo counts as success whatever its status.
    /// </summary>
    public bool IsSuccess => Echo is not null;

    /// <summary>
    /// Always stamps 200, so a successful result never reports any other 2xx code.
    /// </summary>
    public static ApiClaimsFetchResult Success(ClaimsEchoDto echo)
        => new(echo, 200, null);

    /// <summary>
    /// Echo is null here, so IsSuccess is false even if statusCode is itself a 2xx value.
    /// </summary>
    public static ApiClaimsFetchResult HttpFailure(int statusCode, string reason)
        => new(null, statusCode, reason);

    /// <summary>
    /// StatusCode stays null, which is how callers tell a transport error from an HTTP failure.
    /// </summary>
    public static ApiClaimsFetchResult TransportFailure(string reason)
        => new(null, null, reason);
}
