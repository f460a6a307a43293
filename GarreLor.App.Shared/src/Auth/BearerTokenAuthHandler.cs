using System.Net;
using System.Net.Http.Headers;
using GarreLor.App.Shared.Services;
using Microsoft.Extensions.Logging;

namespace GarreLor.App.Shared.Auth;

/// <summary>
/// Attaches the signed-in user's access token to every outgoing API request, so
/// the API can authenticate and attribute the call.
///
/// <para>If no token can be obtained the request is sent WITHOUT an Authorization
/// header rather than failing here, and the backend answers on its anonymous
/// terms.</para>
///
/// <para><b>401-refresh-and-retry.</b> When the API answers an authenticated
/// request with 401, this handler forces ONE token refresh and replays the request
/// exactly once with the fresh token:</para>
/// <list type="number">
///   <item><description>it forces a refresh via
///   <see cref="IAuthState.ForceRefreshTokensAsync"/>;</description></item>
///   <item><description>on a NEW token it clones the request (a consumed
///   <see cref="HttpRequestMessage"/> cannot be resent) and retries once;</description></item>
///   <item><description>the retry happens at most ONCE per request — the clone's
///   own 401 is surfaced, never looped.</description></item>
/// </list>
///
/// Anonymous requests are never retried: with no token attached there is nothing
/// to refresh on behalf of the caller.
/// </summary>
public class BearerTokenAuthHandler : DelegatingHandler
{
    /// <summary>Largest request body buffered for a post-refresh replay.</summary>
    public const int MaxBufferedRetryBodyBytes = 1024 * 1024;

    /// <summary>
    /// A request body snapshotted before the first send. An
    /// <see cref="HttpRequestMessage"/> cannot be resent once its content has been
    /// consumed, so the bytes are kept to rebuild the request for the retry.
    ///
    /// <para>The content headers (including <c>Content-Type</c>) are kept as a
    /// list so the retry can re-apply them to the rebuilt body.</para>
    /// </summary>
    private sealed record BufferedBody(
        byte[]? Bytes,
        IReadOnlyList<KeyValuePair<string, IEnumerable<string>>> Headers);

    private readonly IAuthState _authState;
    private readonly IAccessTokenStore _tokens;
    private readonly ILogger<BearerTokenAuthHandler> _logger;

    public BearerTokenAuthHandler(
        IAuthState authState, IAccessTokenStore tokens, ILogger<BearerTokenAuthHandler> logger)
    {
        _authState = authState;
        _tokens = tokens;
        _logger = logger;
    }

    protected override async Task<HttpResponseMessage> SendAsync(
        HttpRequestMessage request, CancellationToken cancellationToken)
    {
        var token = await AttachTokenAsync(request, cancellationToken).ConfigureAwait(false);

        // Snapshot the body BEFORE the first send, and only on the path the 401-retry
        // can actually take. An HttpRequestMessage cannot be resent once its content
        // has been consumed, so buffer it up front.
        // Gated on token != null so anonymous requests — which are never
        // retried — keep their bodies untouched and pay nothing.
        var body = token is null ? null : await TryBufferBodyAsync(request, cancellationToken).ConfigureAwait(false);

        var response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);

        if (response.StatusCode != HttpStatusCode.Unauthorized)
        {
            return response;
        }

        if (token is null)
        {
            // No Authorization header: the request went anonymous, so there is
            // nothing to refresh on this request's behalf — and retrying would
            // only repeat it.
            _logger.LogDebug(
                "BearerTokenAuthHandler: 401 on an unauthenticated request — no token was attached, not retrying. RequestUri={RequestUri}",
                request.RequestUri);
            return response;
        }

        // Only a non-null body means buffering failed; a body-less request gets an empty snapshot,
        // so it passes this check and can still be retried.
        if (request.Content is not null && body is null)
        {
            // A body existed but could not be buffered (a stream, multipart
            // content, over the cap, or a read failure), so it cannot be replayed.
            _logger.LogWarning(
                "BearerTokenAuthHandler: 401 on a request whose body could not be buffered (stream or multipart) — not retrying. RequestUri={RequestUri}",
                request.RequestUri);
            return response;
        }

        _logger.LogWarning(
            "BearerTokenAuthHandler: the API answered 401 for an authenticated request — forcing a token refresh and retrying once. RequestUri={RequestUri}",
            request.RequestUri);

        string? refreshedToken;
        try
        {
            // A false result means no refresh happened, so replaying would send the same rejected
            // credentials again.
            if (!await _authState
                    .ForceRefreshTokensAsync(cancellationToken)
                    .ConfigureAwait(false))
            {
                _logger.LogWarning(
                    "BearerTokenAuthHandler: the forced token refresh did not produce a new token — the 401 stands. RequestUri={RequestUri}",
                    request.RequestUri);

                return response;
            }

            // The token is read again after the refresh because ForceRefreshTokensAsync reports
            // only success, not the new value.
            refreshedToken = await _tokens
                .GetAccessTokenAsync(cancellationToken)
                .ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // A refresh failure must never cost the request the response it
            // already has — return the original 401.
            _logger.LogWarning(ex,
                "BearerTokenAuthHandler: the forced token refresh threw — returning the original 401. RequestUri={RequestUri}",
                request.RequestUri);
            return response;
        }

        // An ordinal comparison with the attached token stops a refresh that reports success but
        // hands back the old token from causing an identical replay.
        if (string.IsNullOrEmpty(refreshedToken)
            || string.Equals(refreshedToken, token, StringComparison.Ordinal))
        {
            // The refresh could not mint a NEW token — so re-sending would be
            // identical to the request that was just rejected.
            _logger.LogWarning(
                "BearerTokenAuthHandler: the refresh returned the same (or no) token — not replaying the request. RequestUri={RequestUri}",
                request.RequestUri);

            return response;
        }

        // The retry is a new message because the original has already been sent; the bytes
        // snapshotted before the first send are its only copy of the body.
        var retry = CloneRequest(request, body);
        try
        {
            // The copied headers still hold the old Bearer value, so this assignment replaces it.
            retry.Headers.Authorization = new AuthenticationHeaderValue("Bearer", refreshedToken);

            // The ONLY place a 401 is requested again — the clone is distinct
            // from the failed request, so this cannot recurse.
            var replay = await base.SendAsync(retry, cancellationToken)
                .ConfigureAwait(false);

            // A second 401 is only logged and then returned; this path never starts another
            // refresh.
            if (replay.StatusCode == HttpStatusCode.Unauthorized)
            {
                _logger.LogWarning(
                    "BearerTokenAuthHandler: the retry after a forced refresh was ALSO 401 — the session is not usable. RequestUri={RequestUri}",
                    request.RequestUri);
            }
            else
            {
                _logger.LogInformation(
                    "BearerTokenAuthHandler: the retry after a forced refresh answered {Status}. RequestUri={RequestUri}",
                    (int)replay.StatusCode, request.RequestUri);
            }

            // Release the superseded 401 only after the replay has answered.
            response.Dispose();

            return replay;
        }
        finally
        {
            (retry as IDisposable)?.Dispose();
        }
    }

    /// <summary>
    /// Refreshes + reads the token and attaches it. Returns the token that was
    /// attached (for the 401-retry decision), or <c>null</c> when the request went
    /// out anonymously — either because no token could be obtained or because
    /// acquisition failed.
    /// </summary>
    private async Task<string?> AttachTokenAsync(HttpRequestMessage request, CancellationToken ct)
    {
        try
        {
            // The refresh runs before the read so that a token near expiry is renewed before it is
            // attached.
            await _authState.EnsureFreshTokensAsync(ct).ConfigureAwait(false);
            var accessToken = await _tokens.GetAccessTokenAsync(ct).ConfigureAwait(false);

            if (string.IsNullOrEmpty(accessToken))
            {
                // No token: send without an Authorization header and let the
                // backend answer anonymously.
                return null;
            }

            // The token returned here is later compared with the refreshed one to decide whether a
            // retry would differ.
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            return accessToken;
        }
        catch (Exception ex)
        {
            // A token read failure must NEVER cost the request — send it
            // anonymous and let the backend answer on its anonymous terms.
            _logger.LogWarning(ex,
                "BearerTokenAuthHandler: token read failed — request proceeds unauthenticated. RequestUri={RequestUri}",
                request.RequestUri);
            return null;
        }
    }

    /// <summary>
    /// Snapshots the request body for a possible post-refresh replay, or returns
    /// <c>null</c> when it cannot be replayed (stream or multipart content, a body
    /// over <see cref="MaxBufferedRetryBodyBytes"/>, or a read failure). A
    /// <c>null</c> result is not an error: a 401 on such a request is simply
    /// returned without a retry.
    /// </summary>
    private async Task<BufferedBody?> TryBufferBodyAsync(
        HttpRequestMessage request, CancellationToken ct)
    {
        var content = request.Content;
        if (content is null)
        {
            // A body-less authenticated request retries losslessly with just the
            // method, URI, version and headers.
            return new BufferedBody(
                null, Array.Empty<KeyValuePair<string, IEnumerable<string>>>());
        }

        // Never buffer stream or multipart content; checked by type alone.
        if (content is StreamContent or MultipartContent)
        {
            return null;
        }

        var declared = content.Headers.ContentLength;
        // A declared length over the cap skips buffering without reading the body. A body with no
        // declared length is read in full and is not checked against the cap.
        if (declared is long knownLength and > MaxBufferedRetryBodyBytes)
        {
            return null;
        }

        try
        {
            var bytes = await content.ReadAsByteArrayAsync(ct).ConfigureAwait(false);

            // The headers are captured before the original content is disposed, so Content-Type
            // and the others survive the swap.
            var headers = content.Headers.ToList();

            // The original content is consumed now, so the request keeps a
            // replacement built from the same bytes and headers.
            var replacement = new ByteArrayContent(bytes);
            foreach (var (name, values) in headers)
            {
                replacement.Headers.TryAddWithoutValidation(name, values);
            }

            // The first send uses this replacement, because the original content was consumed by
            // the read.
            request.Content = replacement;
            // The original is disposed only after its bytes and headers have been copied out.
            content.Dispose();

            return new BufferedBody(bytes, headers);
        }
        catch (Exception ex)
        {
            // A body that cannot be read simply goes unretried.
            _logger.LogWarning(ex,
                "BearerTokenAuthHandler: could not buffer the request body — a 401 will not be retried. RequestUri={RequestUri}",
                request.RequestUri);
            return null;
        }
    }

    /// <summary>
    /// Builds a copy of a request that is safe to send after the original has been
    /// consumed. Copies the method, URI, version, header collection, options, and
    /// (when a body was buffered) a fresh content rebuilt from the snapshot.
    /// </summary>
    private static HttpRequestMessage CloneRequest(HttpRequestMessage request, BufferedBody? body)
    {
        var clone = new HttpRequestMessage(request.Method, request.RequestUri)
        {
            Version = request.Version,
            VersionPolicy = request.VersionPolicy,
        };

        foreach (var (name, values) in request.Headers)
        {
            clone.Headers.TryAddWithoutValidation(name, values);
        }

        foreach (var (key, value) in request.Options)
        {
            // Options are copied under object-typed keys, so the values carry over but the
            // original typed keys are not reused.
            clone.Options.Set(new HttpRequestOptionsKey<object?>(key), value);
        }

        // A null Bytes value means the request had no body, so the clone is sent without content.
        var bytes = body?.Bytes;
        if (bytes is not null)
        {
            var content = new ByteArrayContent(bytes);
            foreach (var (name, values) in body!.Headers)
            {
                // Content-Type is carried over with the other content headers.
                content.Headers.TryAddWithoutValidation(name, values);
            }

            clone.Content = content;
        }

        return clone;
    }
}
