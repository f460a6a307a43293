using System;
using System.Net.Http;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// Routes outbound HTTP traffic into two distinct resilience buckets so an
/// admin 5xx burst cannot trip the public breaker (and vice versa). Each outgoing
/// <see cref="HttpRequestMessage"/> is classified into:
/// <list type="bullet">
///   <item><description><see cref="AdminKey"/> — any call whose URL path starts with <c>api/admin/</c>
///   (ignoring leading slashes and case).</description></item>
///   <item><description><see cref="PublicKey"/> — everything else.</description></item>
/// </list>
/// The partition is path-based (not header-opt-in) because the URL root is the cleanest contract.
/// </summary>
public static class ApiResiliencePartition
{
    public const string AdminKey = "admin";
    public const string PublicKey = "public";

    /// <summary>URL path prefix that marks the call as belonging to the admin partition.</summary>
    private const string AdminPathSegment = "api/admin/";

    /// <summary>Picks the partition key for the supplied request. Pure function — no DI — so unit tests can exercise it without a fixture.</summary>
    public static string KeyFor(HttpRequestMessage request)
    {
        ArgumentNullException.ThrowIfNull(request);
        return KeyFor(request.RequestUri);
    }

    /// <summary>URI overload for call sites that already unwrapped the request.</summary>
    public static string KeyFor(Uri? requestUri)
    {
        // A request without a URI falls into the public partition.
        if (requestUri is null)
        {
            return PublicKey;
        }

        // Relative URIs have no AbsolutePath, so the raw string is used; any query string on it
        // does not affect the prefix check.
        var path = requestUri.IsAbsoluteUri
            ? requestUri.AbsolutePath
            : requestUri.OriginalString;

        // Leading slashes are trimmed so "/api/admin/x" and "api/admin/x" match alike. The
        // trailing slash in the prefix means "api/admin" alone or "api/administrators" stays
        // public.
        return path.TrimStart('/').StartsWith(AdminPathSegment, StringComparison.OrdinalIgnoreCase)
            ? AdminKey
            : PublicKey;
    }
}
