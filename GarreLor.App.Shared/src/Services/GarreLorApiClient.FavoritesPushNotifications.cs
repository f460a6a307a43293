/*
 * Wraps HTTP calls for author and pen-name follows, story favorites, story lookups, subscriptions,
 * the developer claims echo, push-dispatch tests, subscription plans and notifications. Each
 * follow or favorite public method only builds a request delegate and hands it to a shared ladder.
 * The ladder runs the delegate, deserialises a 2xx body, and maps every other outcome to null plus
 * one log entry. List readers reduce failures to an empty list, and the claims call returns a
 * typed result instead. ReadBodyExcerptAsync feeds a short response excerpt into most failure
 * logs, while the push-test methods share ReadPushTestResultAsync to turn an HTTP failure into a
 * result object.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Services;

public partial class GarreLorApiClient : IGarreLorApiClient
{
    /// <summary>
    /// Shared 2xx/non-2xx/transport-fault ladder for the author-follow
    /// surface. Every attempt surfaces in the API log channel exactly once,
    /// with the same event shape (status + reason + body excerpt).
    /// </summary>
    private async Task<AuthorFollowStateDto?> SendAuthorFollowRequestAsync(
        string operation,
        int authorId,
        Func<Task<HttpResponseMessage>> sendAsync,
        CancellationToken ct)
    {
        // A single try covers the whole attempt, so the caller only ever sees a state object or
        // null. Any failure is logged here and never thrown. The only non-null exit is the final
        // return in the success branch.
        try
        {
            // The request is made by calling the delegate inside the try. An exception thrown
            // while building or sending the request therefore lands in one of the two catches
            // below rather than escaping to the caller.
            var response = await sendAsync();

            if (response.IsSuccessStatusCode)
            {
                AuthorFollowStateDto? success;
                // The inner try keeps a malformed 2xx body apart from transport failures. It is
                // logged as an error with the real status, and the outer catches never see it.
                try
                {
                    success = await response.Content.ReadFromJsonAsync<AuthorFollowStateDto>(ct);
                }
                catch (Exception exBody)
                {
                    logger.LogError(exBody,
                        "{Operation}Async: 2xx but body did not deserialise as AuthorFollowStateDto. authorId={AuthorId} status={Status}",
                        operation, authorId, (int)response.StatusCode);
                    return null;
                }
                // ReadFromJsonAsync yields null when the body deserialises to null, for example a
                // JSON literal null. That case is treated as a failed call rather than as a "not
                // following" state.
                if (success is null)
                {
                    logger.LogWarning(
                        "{Operation}Async: 2xx with empty body — API returned no payload. authorId={AuthorId} status={Status}",
                        operation, authorId, (int)response.StatusCode);
                    return null;
                }
                // The success log records both fields of the returned state, so a follow or
                // unfollow can be matched against the follower count the server reported.
                logger.LogInformation(
                    "{Operation}Async ok authorId={AuthorId} isFollowing={IsFollowing} followerCount={FollowerCount}",
                    operation, authorId, success.IsFollowing, success.FollowerCount);
                return success;
            }

            // The code reaches this point for any status outside 200–299, including 3xx codes that
            // the handler did not follow. The numeric code drives the reason text chosen below.
            var status = (int)response.StatusCode;
            // The excerpt is read before logging. ReadBodyExcerptAsync absorbs its own read
            // errors, so a broken body stream cannot turn an HTTP failure into the
            // unexpected-exception branch.
            var body = await ReadBodyExcerptAsync(response, ct);
            // Arms are tried in order, and only 401, 403, 404 and 500–599 get specific text. For
            // example, 404 gives the deleted-author text, 503 gives the server-error text, and 409
            // or 429 fall through to the generic non-success text.
            var reason = status switch
            {
                401 => "API rejected the request as unauthenticated. The bearer token never reached the API: WebBearerTokenHandler couldn't pull a token from HttpContext (prerender) or from the AsyncLocal circuit cache (interactive). Verify the page handler reads AuthState before the API call so BlazorCircuitUserContext.Sub is republished.",
                403 => "API rejected the request as forbidden. Self-follow (author following themselves) is rejected at the repository layer; this 403 also fires for plain auth failures.",
                404 => "API returned NotFound — author may have been deleted or never existed.",
                >= 500 and < 600 => "API returned a server error.",
                _ => "API returned a non-success status.",
            };

            // Exactly one warning is written per failed status, carrying the operation name, id,
            // numeric status, chosen reason and body excerpt in one event.
            logger.LogWarning(
                "{Operation}Async failed authorId={AuthorId} status={Status} reason={Reason} bodyExcerpt={Body}",
                operation, authorId, status, reason, body);
            return null;
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            // Only exceptions that IsTransientNetworkException accepts reach this branch. They are
            // logged as warnings, not errors, and still surface to the caller as null.
            logger.LogWarning(ex,
                "{Operation}Async transient network failure authorId={AuthorId}",
                operation, authorId);
            return null;
        }
        catch (Exception ex)
        {
            // This catch takes every exception the filter above rejected, so any remaining
            // exception also ends as null. That includes one raised through the cancellation
            // token.
            logger.LogError(ex,
                "{Operation}Async unexpected exception authorId={AuthorId}",
                operation, authorId);
            return null;
        }
    }

    /// <summary>
    /// Read whether the current authenticated reader follows the given pseudonym, plus the public
    /// follower count. Calls GET /api/pseudonyms/{pseudonymId}/follow/me.
    /// </summary>
    public async Task<AuthorFollowStateDto?> GetPseudonymFollowStateAsync(int pseudonymId, CancellationToken ct = default)
        => await SendPseudonymFollowRequestAsync(
            operation: "GetPseudonymFollowState",
            pseudonymId: pseudonymId,
            sendAsync: () => httpClient.GetAsync($"api/pseudonyms/{pseudonymId}/follow/me", ct),
            ct: ct);

    /// <summary>
    /// Caller-initiated follow for a pseudonym. Idempotent at the server (re-following returns the
    /// same state with IsFollowing = true), so the request is sent as retryable. 401 surfaces to
    /// the caller as null.
    /// </summary>
    public async Task<AuthorFollowStateDto?> FollowPseudonymAsync(int pseudonymId, CancellationToken ct = default)
        => await SendPseudonymFollowRequestAsync(
            operation: "FollowPseudonym",
            pseudonymId: pseudonymId,
            sendAsync: () => SendRetryableAsync(
                HttpMethod.Post,
                $"api/pseudonyms/{pseudonymId}/follow",
                new System.Net.Http.StringContent("", System.Text.Encoding.UTF8, "text/plain"),
                "pen-name follow is idempotent (AlreadyFollowing)", ct),
            ct: ct);

    /// <summary>
    /// Caller-initiated unfollow. Idempotent — the server returns Removed either way, so the
    /// request is sent as retryable.
    /// </summary>
    public async Task<AuthorFollowStateDto?> UnfollowPseudonymAsync(int pseudonymId, CancellationToken ct = default)
        => await SendPseudonymFollowRequestAsync(
            operation: "UnfollowPseudonym",
            pseudonymId: pseudonymId,
            sendAsync: () => SendRetryableAsync(
                HttpMethod.Delete,
                $"api/pseudonyms/{pseudonymId}/follow",
                null, "pen-name unfollow is idempotent (Removed either way)", ct),
            ct: ct);

    /// <summary>
    /// 2xx/non-2xx/transport-fault ladder for the pen-name follow surface. Mirrors
    /// SendAuthorFollowRequestAsync but logs the pseudonym id and pen-name specific reasons.
    /// </summary>
    private async Task<AuthorFollowStateDto?> SendPseudonymFollowRequestAsync(
        string operation,
        int pseudonymId,
        Func<Task<HttpResponseMessage>> sendAsync,
        CancellationToken ct)
    {
        // This method follows the same flow as the author-follow ladder: one try, null on every
        // outcome except a deserialised 2xx body, and one log entry per attempt. The key in each
        // log is the pseudonym id.
        try
        {
            var response = await sendAsync();

            if (response.IsSuccessStatusCode)
            {
                AuthorFollowStateDto? success;
                try
                {
                    // A deserialisation error on a 2xx response is caught locally and returns null
                    // with the status logged. It does not reach the transport catches.
                    success = await response.Content.ReadFromJsonAsync<AuthorFollowStateDto>(ct);
                }
                catch (Exception exBody)
                {
                    logger.LogError(exBody,
                        "{Operation}Async: 2xx but body did not deserialise as AuthorFollowStateDto. pseudonymId={PseudonymId} status={Status}",
                        operation, pseudonymId, (int)response.StatusCode);
                    return null;
                }
                // A body that deserialises to null is logged as a warning and returned as null,
                // just like a failed status, so callers cannot tell the two apart from the return
                // value alone.
                if (success is null)
                {
                    logger.LogWarning(
                        "{Operation}Async: 2xx with empty body — API returned no payload. pseudonymId={PseudonymId} status={Status}",
                        operation, pseudonymId, (int)response.StatusCode);
                    return null;
                }
                logger.LogInformation(
                    "{Operation}Async ok pseudonymId={PseudonymId} isFollowing={IsFollowing} followerCount={FollowerCount}",
                    operation, pseudonymId, success.IsFollowing, success.FollowerCount);
                return success;
            }

            var status = (int)response.StatusCode;
            var body = await ReadBodyExcerptAsync(response, ct);
            // The arms match the author ladder except for the text. Here 403 has no self-follow
            // note, and 404 names a finalized or missing pseudonym.
            var reason = status switch
            {
                401 => "API rejected the request as unauthenticated. The bearer token never reached the API: WebBearerTokenHandler couldn't pull a token from HttpContext (prerender) or from the AsyncLocal circuit cache (interactive). Verify the page handler reads AuthState before the API call so BlazorCircuitUserContext.Sub is republished.",
                403 => "API rejected the request as forbidden.",
                404 => "API returned NotFound — pseudonym may be finalized or never existed.",
                >= 500 and < 600 => "API returned a server error.",
                _ => "API returned a non-success status.",
            };

            logger.LogWarning(
                "{Operation}Async failed pseudonymId={PseudonymId} status={Status} reason={Reason} bodyExcerpt={Body}",
                operation, pseudonymId, status, reason, body);
            return null;
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            // Transient failures are logged as warnings and return null, so a caller that wants a
            // retry must start one itself.
            logger.LogWarning(ex,
                "{Operation}Async transient network failure pseudonymId={PseudonymId}",
                operation, pseudonymId);
            return null;
        }
        catch (Exception ex)
        {
            // This catch takes any remaining exception, including cancellation, and returns null
            // after an error log.
            logger.LogError(ex,
                "{Operation}Async unexpected exception pseudonymId={PseudonymId}",
                operation, pseudonymId);
            return null;
        }
    }

    /// <summary>
    /// Read whether the current authenticated reader has the given story on their favorites
    /// list, plus the public favorite count. Calls GET /api/stories/{storyId}/favorite/me.
    /// </summary>
    public async Task<StoryFavoriteStateDto?> GetMyFavoriteStateAsync(int storyId, CancellationToken ct = default)
        => await SendFavoriteRequestAsync(
            operation: "GetMyFavoriteState",
            storyId: storyId,
            sendAsync: () => httpClient.GetAsync($"api/stories/{storyId}/favorite/me", ct),
            ct: ct);

    /// <summary>
    /// Caller-initiated add-to-favorites. Idempotent at the server (re-adding returns the
    /// same state with IsFavorited = true), so the request is sent as retryable. 401
    /// surfaces to the caller as null.
    /// </summary>
    public async Task<StoryFavoriteStateDto?> AddFavoriteAsync(int storyId, CancellationToken ct = default)
        => await SendFavoriteRequestAsync(
            operation: "AddFavorite",
            storyId: storyId,
            sendAsync: () => SendRetryableAsync(
                HttpMethod.Post,
                $"api/stories/{storyId}/favorite",
                new System.Net.Http.StringContent("", System.Text.Encoding.UTF8, "text/plain"),
                "favorite add is idempotent (AlreadyFavorited)", ct),
            ct: ct);

    /// <summary>
    /// Caller-initiated remove-from-favorites. Idempotent — the server returns Removed
    /// either way, so the request is sent as retryable.
    /// </summary>
    public async Task<StoryFavoriteStateDto?> RemoveFavoriteAsync(int storyId, CancellationToken ct = default)
        => await SendFavoriteRequestAsync(
            operation: "RemoveFavorite",
            storyId: storyId,
            sendAsync: () => SendRetryableAsync(
                HttpMethod.Delete,
                $"api/stories/{storyId}/favorite",
                null, "favorite remove is idempotent (Removed either way)", ct),
            ct: ct);

    /// <summary>
    /// 2xx/non-2xx/transport-fault ladder shared by the three favorite-surface methods.
    /// Mirrors SendAuthorFollowRequestAsync but logs the story id and favorite specific reasons.
    /// </summary>
    private async Task<StoryFavoriteStateDto?> SendFavoriteRequestAsync(
        string operation,
        int storyId,
        Func<Task<HttpResponseMessage>> sendAsync,
        CancellationToken ct)
    {
        // This ladder has the same shape as the two follow ladders but returns
        // StoryFavoriteStateDto. It backs the get, add and remove favorite methods, and its logs
        // are keyed by story id.
        try
        {
            var response = await sendAsync();

            if (response.IsSuccessStatusCode)
            {
                StoryFavoriteStateDto? success;
                try
                {
                    // The body is read as StoryFavoriteStateDto. A body that does not match that
                    // shape is caught below and reported with the 2xx status.
                    success = await response.Content.ReadFromJsonAsync<StoryFavoriteStateDto>(ct);
                }
                catch (Exception exBody)
                {
                    logger.LogError(exBody,
                        "{Operation}Async: 2xx but body did not deserialise as StoryFavoriteStateDto. storyId={StoryId} status={Status}",
                        operation, storyId, (int)response.StatusCode);
                    return null;
                }
                // A null result after a 2xx response is treated as a failure, not as "not
                // favorited". The caller gets null either way.
                if (success is null)
                {
                    logger.LogWarning(
                        "{Operation}Async: 2xx with empty body — API returned no payload. storyId={StoryId} status={Status}",
                        operation, storyId, (int)response.StatusCode);
                    return null;
                }
                // Only IsFavorited is logged here. The favorite count in the returned object is
                // not written to the log.
                logger.LogInformation(
                    "{Operation}Async ok storyId={StoryId} isFavorited={IsFavorited}",
                    operation, storyId, success.IsFavorited);
                return success;
            }

            var status = (int)response.StatusCode;
            var body = await ReadBodyExcerptAsync(response, ct);
            // The 401 and 403 texts here differ from the follow ladders. For example, 403 points
            // at token validation, because the add and remove endpoints require no role. A 404
            // names a missing or unpublished story.
            var reason = status switch
            {
                401 => "API rejected the request as unauthenticated. The bearer token never reached the API: WebBearerTokenHandler couldn't pull a token from HttpContext (prerender phase) or from the AsyncLocal circuit cache (interactive phase). Verify CoreLayout / AppLayout sets BlazorCircuitUserContext.Sub for this circuit, and that AccessTokenCache holds an entry keyed by that sub.",
                403 => "API rejected the request as forbidden. Add/Remove favorite are plain [Authorize] (no Roles=), so a 403 here points at JWT validation (audience mismatch, signature reject) rather than missing role.",
                404 => "API returned NotFound — story may not exist or has been unpublished.",
                >= 500 and < 600 => "API returned a server error.",
                _ => "API returned a non-success status.",
            };

            // Every non-2xx status produces exactly one warning before null is returned.
            logger.LogWarning(
                "{Operation}Async failed storyId={StoryId} status={Status} reason={Reason} bodyExcerpt={Body}",
                operation, storyId, status, reason, body);
            return null;
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            // Transient failures return null after a warning. The method itself makes no retry at
            // this level.
            logger.LogWarning(ex,
                "{Operation}Async transient network failure storyId={StoryId}",
                operation, storyId);
            return null;
        }
        catch (Exception ex)
        {
            // This catch takes any exception the transient filter rejected, cancellation included,
            // and returns null.
            logger.LogError(ex,
                "{Operation}Async unexpected exception storyId={StoryId}",
                operation, storyId);
            return null;
        }
    }

    /// <summary>
    /// List the current reader's favorited stories. Returns an empty list on any failure
    /// (including an unauthenticated caller). Calls GET /api/favorites.
    /// </summary>
    public async Task<IReadOnlyList<StoryDto>> GetMyFavoritesAsync(CancellationToken ct = default)
    {
        try
        {
            // GetFromJsonAsync throws on a non-success status, so failures here end in the catch
            // below. A 2xx body that deserialises to null becomes a fresh empty list.
            return await httpClient.GetFromJsonAsync<List<StoryDto>>("api/favorites", ct)
                   ?? new List<StoryDto>();
        }
        catch
        {
            // The bare catch takes every exception without logging. An unauthenticated caller, a
            // network error and cancellation all look the same to the caller: an empty list.
            return Array.Empty<StoryDto>();
        }
    }

    /// <summary>
    /// Bulk-resolve stories by id. Returns an empty list on a non-success status or any
    /// failure. Calls GET /api/stories/by-ids?ids=…
    /// </summary>
    public async Task<IReadOnlyList<StoryDto>> GetStoriesByIdsAsync(IReadOnlyCollection<int> ids, CancellationToken ct = default)
    {
        // Empty input shortcut — no request is sent.
        if (ids.Count == 0)
        {
            return Array.Empty<StoryDto>();
        }

        // Ids are joined in the order given, without dropping duplicates. For example, {3, 17, 42}
        // becomes "3,17,42" and the query "ids=3,17,42". InvariantCulture keeps the digits and any
        // minus sign independent of the current culture.
        var idsQuery = string.Join(',', ids.Select(id => id.ToString(System.Globalization.CultureInfo.InvariantCulture)));
        try
        {
            // The joined list goes into a single GET query string, whatever the number of ids.
            var response = await httpClient.GetAsync($"api/stories/by-ids?ids={idsQuery}", ct);
            if (response.IsSuccessStatusCode)
            {
                // A 2xx body that deserialises to null becomes an empty list, so the caller never
                // gets null from this method.
                return await response.Content.ReadFromJsonAsync<List<StoryDto>>(ct)
                       ?? new List<StoryDto>();
            }
            // A failed status is logged with the count of ids requested rather than the ids
            // themselves, and the method then returns an empty list.
            logger.LogWarning(
                "GetStoriesByIdsAsync failed status={Status} idCount={IdCount} — returning empty list.",
                (int)response.StatusCode, ids.Count);
            return Array.Empty<StoryDto>();
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            // A transient network failure is logged as a warning and degrades to an empty list,
            // just like a failed status.
            logger.LogWarning(ex,
                "GetStoriesByIdsAsync transient network failure — returning empty list.");
            return Array.Empty<StoryDto>();
        }
        catch (Exception ex)
        {
            // Any other exception, including one raised through cancellation, is logged as an
            // error and also degrades to an empty list.
            logger.LogError(ex,
                "GetStoriesByIdsAsync unexpected exception — returning empty list.");
            return Array.Empty<StoryDto>();
        }
    }

    /// <summary>
    /// List the stories the current user is subscribed to. Calls
    /// GET /api/users/me/story-subscriptions and degrades to an empty list on any failure.
    /// </summary>
    public async Task<IReadOnlyList<StoryDto>> GetMyStorySubscriptionsAsync(CancellationToken ct = default)
    {
        try
        {
            var response = await httpClient.GetAsync("api/users/me/story-subscriptions", ct);
            if (response.IsSuccessStatusCode)
            {
                // A null deserialisation result is replaced with an empty list, matching the other
                // list readers in this class.
                return await response.Content.ReadFromJsonAsync<List<StoryDto>>(ct)
                       ?? new List<StoryDto>();
            }
            // 404 means serialized stories are off — logged as information, not an error.
            // Anything else is logged at warning severity; the method still degrades to an
            // empty list rather than throwing.
            var status = (int)response.StatusCode;
            if (status == 404)
            {
                // Only 404 is logged at information level. Every other failed status is logged as
                // a warning, and both paths return the same empty list.
                logger.LogInformation(
                    "GetMyStorySubscriptionsAsync 404 — serialized stories are off. Returning empty list.");
            }
            else
            {
                logger.LogWarning(
                    "GetMyStorySubscriptionsAsync failed status={Status} — returning empty list.", status);
            }
            return Array.Empty<StoryDto>();
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            // Network faults that the filter accepts degrade to an empty list after a warning.
            logger.LogWarning(ex,
                "GetMyStorySubscriptionsAsync transient network failure — returning empty list.");
            return Array.Empty<StoryDto>();
        }
        catch (Exception ex)
        {
            // All remaining exceptions, cancellation included, are logged as errors and return an
            // empty list.
            logger.LogError(ex,
                "GetMyStorySubscriptionsAsync unexpected exception — returning empty list.");
            return Array.Empty<StoryDto>();
        }
    }

    /// <summary>
    /// Call /api/developer/me/api-claims and return the typed result. Returns
    /// <c>Success(dto)</c> when the API returned a claims echo. Returns
    /// <c>HttpFailure(status, reason)</c> for a non-success HTTP response or an unreadable
    /// or empty body. Returns <c>TransportFailure(reason)</c> for network faults and
    /// unexpected exceptions.
    /// </summary>
    public async Task<ApiClaimsFetchResult> GetMyApiClaimsAsync(CancellationToken ct = default)
    {
        try
        {
            // Unlike the ladders above, this method reports outcomes through ApiClaimsFetchResult.
            // It therefore keeps the status and reason for the caller instead of collapsing them
            // to null.
            var response = await httpClient.GetAsync("api/developer/me/api-claims", ct);
            if (response.IsSuccessStatusCode)
            {
                ClaimsEchoDto? success;
                try
                {
                    success = await response.Content.ReadFromJsonAsync<ClaimsEchoDto>(ct);
                }
                catch (Exception exBody)
                {
                    logger.LogError(exBody,
                        "GetMyApiClaimsAsync: 200 OK but body did not deserialise as ClaimsEchoDto");
                    // A 2xx body that will not deserialise is reported as an HTTP failure carrying
                    // the real success status, for example 200. The caller therefore sees a 2xx
                    // status inside an HttpFailure.
                    return ApiClaimsFetchResult.HttpFailure(
                        (int)response.StatusCode,
                        "Response body was not a valid ClaimsEchoDto.");
                }
                if (success is null)
                {
                    logger.LogWarning(
                        "GetMyApiClaimsAsync: 200 OK with empty body — API returned no payload");
                    // A body that deserialises to null is likewise reported as HttpFailure with
                    // the 2xx status. This is the same kind of result as a bad body, with
                    // different reason text.
                    return ApiClaimsFetchResult.HttpFailure(
                        (int)response.StatusCode,
                        "API returned 200 OK with an empty body.");
                }
                // The claim count comes from success.Claims.Count, so this line relies on Claims
                // being non-null in a deserialised echo.
                logger.LogInformation(
                    "GetMyApiClaimsAsync ok claimCount={ClaimCount} authType={AuthType} isAuth={IsAuth}",
                    success.Claims.Count, success.AuthenticationType, success.IsAuthenticated);
                return ApiClaimsFetchResult.Success(success);
            }

            // Non-2xx — capture the status + a 200-char body excerpt for the log, then
            // translate to a typed reason for the page banner. We never log the bearer;
            // only the response side.
            var status = (int)response.StatusCode;
            var body = await ReadBodyExcerptAsync(response, ct);
            // This switch has no 404 arm, so a 404 gets the generic non-success text. A 401 or 403
            // gets the token-path and token-validation hints.
            var reason = status switch
            {
                401 => "API rejected the request as unauthenticated. The most common cause is the bearer token never reaching the API: WebBearerTokenHandler couldn't pull a token from HttpContext (prerender phase) or from the AsyncLocal circuit cache (interactive phase). Verify CoreLayout / AppLayout sets BlazorCircuitUserContext.Sub for this circuit.",
                403 => "API rejected the request as forbidden. The /me/api-claims endpoint is plain [Authorize] (no Roles), so a 403 here points at a JWT-validation issue (audience mismatch, signature reject) rather than a missing role. Investigate Auth0 → API trust.",
                >= 500 and < 600 => "API returned a server error.",
                _ => "API returned a non-success status.",
            };

            logger.LogWarning(
                "GetMyApiClaimsAsync failed status={Status} reason={Reason} bodyExcerpt={Body}",
                status, reason, body);
            // The same reason string goes both into the log and into the result, so a page can
            // show the text an operator would find in the log.
            return ApiClaimsFetchResult.HttpFailure(status, reason);
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex, "GetMyApiClaimsAsync transient network failure");
            // The reason includes only the exception type name, for example "Network error
            // reaching the API (HttpRequestException).", and leaves out the exception message.
            return ApiClaimsFetchResult.TransportFailure(
                "Network error reaching the API (" + ex.GetType().Name + ").");
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "GetMyApiClaimsAsync unexpected exception");
            // Exceptions the transient filter rejects, cancellation included, also become
            // TransportFailure, with "Unexpected error" and the type name.
            return ApiClaimsFetchResult.TransportFailure(
                "Unexpected error (" + ex.GetType().Name + ").");
        }
    }

    /// <summary>
    /// Returns a log-sized copy of the response body. Every failure path in this class that logs a
    /// body excerpt uses it. It never throws, because any read error becomes a fixed placeholder
    /// string.
    /// </summary>
    private static async Task<string> ReadBodyExcerptAsync(HttpResponseMessage response, CancellationToken ct)
    {
        try
        {
            var body = await response.Content.ReadAsStringAsync(ct);
            // Length is counted in UTF-16 chars. A 150-char body is returned whole, while a
            // 350-char body returns its first 200 chars plus "…", 201 chars in all.
            return body.Length <= 200 ? body : body[..200] + "…";
        }
        catch
        {
            // Deliberately swallow — the body is breadcrumb, not load-bearing.
            return "(body unavailable)";
        }
    }

    /// <summary>
    /// Push-dispatch test: send to the caller's own active push subscriptions.
    /// Calls POST /api/developer/push/me.
    /// </summary>
    public async Task<PushTestResultDto?> SendPushTestToSelfAsync(PushTestRequestDto dto, CancellationToken ct = default)
    {
        // No try surrounds this call, so transport exceptions and cancellation propagate to the
        // caller. Only HTTP status handling is shared through ReadPushTestResultAsync.
        var response = await httpClient.PostAsJsonAsync("api/developer/push/me", dto, ct);
        return await ReadPushTestResultAsync(response, ct);
    }

    /// <summary>
    /// Push-dispatch test: send to the user identified by <c>dto.Email</c>.
    /// Calls POST /api/developer/push/email.
    /// </summary>
    public async Task<PushTestResultDto?> SendPushTestToEmailAsync(PushTestRequestDto dto, CancellationToken ct = default)
    {
        // This has the same flow as the self test with a different endpoint. Exceptions from
        // PostAsJsonAsync reach the caller unchanged.
        var response = await httpClient.PostAsJsonAsync("api/developer/push/email", dto, ct);
        return await ReadPushTestResultAsync(response, ct);
    }

    /// <summary>
    /// Push-dispatch test: send to every active push subscription in the system.
    /// Calls POST /api/developer/push/all.
    /// </summary>
    public async Task<PushTestResultDto?> SendPushTestToAllAsync(PushTestRequestDto dto, CancellationToken ct = default)
    {
        // This has the same flow again for the broadcast endpoint, so the caller must handle
        // thrown exceptions as well as a failure result.
        var response = await httpClient.PostAsJsonAsync("api/developer/push/all", dto, ct);
        return await ReadPushTestResultAsync(response, ct);
    }

    /// <summary>
    /// Turns a push-test response into a result. A 2xx body is deserialised as is, which can yield
    /// null. Any other status becomes a synthesised result, so callers can show HTTP failures
    /// without a null check.
    /// </summary>
    private static async Task<PushTestResultDto?> ReadPushTestResultAsync(HttpResponseMessage response, CancellationToken ct)
    {
        // On success the result can still be null if the body deserialises to null. A malformed
        // body throws out of this method.
        if (response.IsSuccessStatusCode)
            return await response.Content.ReadFromJsonAsync<PushTestResultDto>(ct);

        int statusCode = (int)response.StatusCode;
        // When no reason phrase is present, the HttpStatusCode name is used instead. For example,
        // 404 gives "NotFound", and a code with no enum name such as 599 gives "599".
        string reason = response.ReasonPhrase ?? response.StatusCode.ToString();
        // The synthesised failure passes 0 and false as the first two constructor arguments, plus
        // text such as "HTTP 404 Not Found" built from the status and reason.
        return new PushTestResultDto(0, false, $"HTTP {statusCode} {reason}");
    }

    public async Task<IReadOnlyList<SubscriptionPlanDto>> GetSubscriptionPlansAsync(CancellationToken ct = default)
    {
        try
        {
            // GetFromJsonAsync throws on a non-success status, and a null body becomes an empty
            // list. Any exception ends in the catch below.
            return await httpClient.GetFromJsonAsync<List<SubscriptionPlanDto>>("api/subscriptionplans", ct)
                   ?? new List<SubscriptionPlanDto>();
        }
        catch
        {
            // Every exception here, including cancellation, returns an empty plan list without
            // writing any log entry.
            return Array.Empty<SubscriptionPlanDto>();
        }
    }

    /// <summary>
    /// List the current reader's notifications. A non-success status and any failure other than
    /// cancellation collapse to an empty list. Calls GET /api/notifications.
    /// </summary>
    public async Task<IReadOnlyList<NotificationDto>> GetNotificationsAsync(CancellationToken ct = default)
    {
        try
        {
            // The using disposes the response once the body has been read or the method exits
            // early.
            using var response = await httpClient.GetAsync("api/notifications", ct);
            if (!response.IsSuccessStatusCode)
            {
                // The excerpt is logged with the status so that a failed poll leaves a trace, and
                // the method then returns an empty list.
                var errorBody = await ReadBodyExcerptAsync(response, ct);
                logger.LogWarning(
                    "GetNotificationsAsync failed status={Status} bodyExcerpt={Body}",
                    (int)response.StatusCode, errorBody);
                return Array.Empty<NotificationDto>();
            }
            // A 2xx body that deserialises to null becomes an empty list rather than null.
            return await response.Content.ReadFromJsonAsync<List<NotificationDto>>(ct)
                   ?? new List<NotificationDto>();
        }
        catch (Exception ex) when (ex is not OperationCanceledException && IsTransientNetworkException(ex))
        {
            // Both filters exclude OperationCanceledException, so a cancelled poll propagates to
            // the caller instead of becoming an empty list.
            logger.LogWarning(ex,
                "GetNotificationsAsync transient network failure — returning empty list.");
            return Array.Empty<NotificationDto>();
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Non-cancellation exceptions the transient filter rejected, such as a malformed body,
            // are logged as errors and return an empty list.
            logger.LogError(ex, "GetNotificationsAsync threw");
            return Array.Empty<NotificationDto>();
        }
    }

    /// <summary>
    /// Mark one of the viewer's notifications as read. POST /api/notifications/{id}/read.
    /// Returns false (rather than throwing) on a non-success status or transport failure so
    /// the caller can re-poll.
    /// </summary>
    public async Task<bool> MarkNotificationReadAsync(int notificationId, CancellationToken ct = default)
    {
        try
        {
            // The POST carries no body, since the notification id in the path is the whole
            // request.
            using var response = await httpClient.PostAsync($"api/notifications/{notificationId}/read", content: null, ct);
            if (!response.IsSuccessStatusCode)
            {
                var errorBody = await ReadBodyExcerptAsync(response, ct);
                logger.LogWarning(
                    "MarkNotificationReadAsync failed notificationId={NotificationId} status={Status} bodyExcerpt={Body}",
                    notificationId, (int)response.StatusCode, errorBody);
                // A failed status returns false after a warning with the body excerpt. It gives no
                // distinction between, for example, 404 and 500.
                return false;
            }
            return true;
        }
        catch (Exception ex) when (ex is not OperationCanceledException && IsTransientNetworkException(ex))
        {
            // Transient failures return false. Cancellation is excluded by the filter and
            // propagates to the caller.
            logger.LogWarning(ex,
                "MarkNotificationReadAsync transient network failure notificationId={NotificationId} — caller can retry.",
                notificationId);
            return false;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Any other non-cancellation exception is logged with the notification id and returns
            // false, the same value as a failed status.
            logger.LogError(ex, "MarkNotificationReadAsync threw notificationId={NotificationId}", notificationId);
            return false;
        }
    }
}
