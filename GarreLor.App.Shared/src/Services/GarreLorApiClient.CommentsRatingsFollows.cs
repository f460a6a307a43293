/*
 * Wraps the REST calls for story comments, comment likes, story and chapter ratings, paragraph
 * comments and author follows. Each method builds a route from its ids, sends it through the
 * shared httpClient, and turns the outcome into a DTO, an empty list, null or a
 * CommentDeleteResult. The story-comment methods and the story-rating helper read a 2xx body in a
 * nested try, and on a non-2xx status they pick a diagnostic reason by status code and log it with
 * a body excerpt. They also turn exceptions into a logged null or Failed through a
 * transient-or-unexpected pair of catch clauses. The chapter-rating and most paragraph-comment
 * calls only check the status, so their exceptions reach the caller, while the follow calls go
 * through a shared follow helper.
 */
using GarreLor.Shared.DTOs;
using System.Net;
using Microsoft.Extensions.Logging;
using System.Net.Http.Json;

namespace GarreLor.App.Shared.Services;
public partial class GarreLorApiClient : IGarreLorApiClient
{
    /// <summary>
    /// Fetches all comments for a story. Silent-empty-on-failure:
    /// a comments fetch error must not break the story detail page.
    /// </summary>
    public async Task<IReadOnlyList<CommentDto>> GetCommentsAsync(
        int storyId, CancellationToken ct = default)
    {
        // The bare catch below also swallows cancellation, HTTP errors and JSON errors without
        // logging, so the caller sees the same empty list for a failed fetch as for a story with
        // no comments.
        try
        {
            var result = await httpClient.GetFromJsonAsync<List<CommentDto>>($"api/stories/{storyId}/comments", ct);
            // A body that deserialises to null, such as a JSON null, is also turned into an empty
            // list, so callers never receive null.
            return result ?? [];
        }
        catch
        {
            return [];
        }
    }

    /// <summary>
    /// Posts a comment on a story (authenticated). Returns the created
    /// comment on success or null on any failure.
    /// </summary>
    public async Task<CommentDto?> AddCommentAsync(
        int storyId, CreateCommentDto dto, CancellationToken ct = default)
    {
        // There are three exits: the parsed comment on 2xx, null with a Warning on a non-success
        // status, and null from one of the two catch clauses when sending throws.
        try
        {
            var response = await httpClient.PostAsJsonAsync($"api/stories/{storyId}/comments", dto, ct);
            // Every 2xx code takes the parse path; the exact code does not matter here, unlike in
            // the delete methods below.
            if (response.IsSuccessStatusCode)
            {
                CommentDto? created;
                // The nested try keeps a deserialisation failure after a successful POST apart
                // from a transport failure. It is logged at Error with the status and returns null
                // here, so it never reaches the outer catch clauses.
                try
                {
                    created = await response.Content.ReadFromJsonAsync<CommentDto>(ct);
                }
                catch (Exception ex)
                {
                    logger.LogError(ex,
                        "AddCommentAsync: 2xx but body did not deserialise as CommentDto. storyId={StoryId} status={Status}",
                        storyId, (int)response.StatusCode);
                    return null;
                }

                // ReadFromJsonAsync yields null when the payload is JSON null, so a 2xx can still
                // produce no comment; this case is logged at Warning rather than Error.
                if (created is null)
                {
                    logger.LogWarning(
                        "AddCommentAsync: 2xx with empty body — API returned no payload. storyId={StoryId} status={Status}",
                        storyId, (int)response.StatusCode);
                    return null;
                }

                // Only the text length is logged, so a null Text logs as 0 and the comment body
                // never enters the log line; ParentCommentId shows whether it was a reply.
                logger.LogInformation(
                    "AddCommentAsync ok storyId={StoryId} commentId={CommentId} parentId={ParentId} length={Length}",
                    storyId, created.Id, created.ParentCommentId, created.Text?.Length ?? 0);
                return created;
            }

            // The status is cast to int so the switch can use numeric and relational patterns; for
            // example, 502 matches the 500–599 arm and 418 falls to the default arm.
            var status = (int)response.StatusCode;
            // The excerpt is read only on this failure path, after the success branch has already
            // returned, so a successful body is never consumed twice.
            var body = await ReadBodyExcerptAsync(response, ct);
            // The reason text exists only for the log line below; every non-success status returns
            // null in the same way, whatever arm matches.
            var reason = status switch
            {
                401 => "API rejected the request as unauthenticated. The bearer token never reached the API: WebBearerTokenHandler couldn't pull a token from HttpContext (prerender phase) or from the AsyncLocal circuit cache (interactive phase). Verify the page handler reads AuthState.IsLoggedIn / AuthState.CurrentUser before the API call so WebAuth0StateService republishes BlazorCircuitUserContext.Sub into the click handler's ExecutionContext.",
                403 => "API rejected the request as forbidden. POST /comments is plain [Authorize] (no Roles=), so a 403 here points at JWT validation (audience mismatch, signature reject) rather than missing role.",
                400 => "API rejected the request as bad — likely an empty / overly long Text or an invalid ParentCommentId reference.",
                404 => "API returned NotFound — story may not exist or has been unpublished.",
                >= 500 and < 600 => "API returned a server error.",
                _ => "API returned a non-success status.",
            };
            logger.LogWarning(
                "AddCommentAsync failed storyId={StoryId} status={Status} reason={Reason} bodyExcerpt={Body}",
                storyId, status, reason, body);
            return null;
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            // This clause catches only what IsTransientNetworkException accepts, logged at
            // Warning. It must come before the unfiltered clause, which matches every exception
            // and logs at Error.
            logger.LogWarning(ex,
                "AddCommentAsync transient network failure storyId={StoryId}", storyId);
            return null;
        }
        catch (Exception ex)
        {
            logger.LogError(ex,
                "AddCommentAsync unexpected exception storyId={StoryId}", storyId);
            return null;
        }
    }

    /// <summary>
    /// Follows the same flow as AddCommentAsync but sends a PATCH to the comment's own route,
    /// returning the updated comment or null after logging the failure.
    /// </summary>
    public async Task<CommentDto?> UpdateCommentAsync(
        int storyId, int commentId, UpdateCommentDto dto, CancellationToken ct = default)
    {
        try
        {
            var response = await httpClient.PatchAsJsonAsync(
                $"api/stories/{storyId}/comments/{commentId}", dto, ct);

            if (response.IsSuccessStatusCode)
            {
                CommentDto? updated;
                try
                {
                    // As in AddCommentAsync, a parse failure after a 2xx is logged at Error here
                    // and kept out of the outer catch clauses.
                    updated = await response.Content.ReadFromJsonAsync<CommentDto>(ct);
                }
                catch (Exception ex)
                {
                    logger.LogError(ex,
                        "UpdateCommentAsync: 2xx but body did not deserialise as CommentDto. storyId={StoryId} commentId={CommentId} status={Status}",
                        storyId, commentId, (int)response.StatusCode);
                    return null;
                }

                if (updated is null)
                {
                    logger.LogWarning(
                        "UpdateCommentAsync: 2xx with empty body — API returned no payload. storyId={StoryId} commentId={CommentId} status={Status}",
                        storyId, commentId, (int)response.StatusCode);
                    return null;
                }

                // Unlike the add log, this line carries no parent id, only the ids passed in and
                // the new text length.
                logger.LogInformation(
                    "UpdateCommentAsync ok storyId={StoryId} commentId={CommentId} length={Length}",
                    storyId, commentId, updated.Text?.Length ?? 0);
                return updated;
            }

            var status = (int)response.StatusCode;
            var body = await ReadBodyExcerptAsync(response, ct);
            // Same status-to-reason mapping as the add path, but the 403 and 404 texts describe
            // author-or-role editing and a comment that vanished before the edit.
            var reason = status switch
            {
                401 => "API rejected the request as unauthenticated. The bearer token never reached the API: WebBearerTokenHandler couldn't pull a token from HttpContext (prerender) or from the AsyncLocal circuit cache (interactive). Verify the page handler reads AuthState before the API call so BlazorCircuitUserContext.Sub is republished.",
                403 => "API rejected the request as forbidden. PATCH /comments/{id} requires the caller to be either the comment author OR have Developer/Admin/Moderator role. If the user IS an admin, this points at a role-claim mismatch: Auth0 post-login Action emits roles, ASP.NET Core maps them via GarreLorClaims.RoleNamespaced, RolesController checks via User.IsInRole. Verify the JWT carries the role and the API maps it.",
                404 => "API returned NotFound — comment may have been hard-deleted between render and click.",
                400 => "API rejected the request as bad — likely an empty Text or already-deleted comment.",
                >= 500 and < 600 => "API returned a server error.",
                _ => "API returned a non-success status.",
            };
            logger.LogWarning(
                "UpdateCommentAsync failed storyId={StoryId} commentId={CommentId} status={Status} reason={Reason} bodyExcerpt={Body}",
                storyId, commentId, status, reason, body);
            return null;
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex,
                "UpdateCommentAsync transient network failure storyId={StoryId} commentId={CommentId}", storyId, commentId);
            return null;
        }
        catch (Exception ex)
        {
            logger.LogError(ex,
                "UpdateCommentAsync unexpected exception storyId={StoryId} commentId={CommentId}", storyId, commentId);
            return null;
        }
    }

    /// <summary>
    /// Deletes a comment from a story:
    /// - 204 NoContent → hard-delete
    /// - other 2xx → soft-delete
    /// Returns DeleteResult to indicate outcome. Failed == API error (network, 404, 403).
    /// </summary>
    public async Task<CommentDeleteResult> DeleteCommentAsync(
        int storyId, int commentId, CancellationToken ct = default)
    {
        try
        {
            var response = await httpClient.DeleteAsync(
                $"api/stories/{storyId}/comments/{commentId}", ct);

            // 204 must be tested before IsSuccessStatusCode because 204 is itself a success code;
            // with the checks swapped, a 204 would be reported as SoftDeleted. For example, 204
            // gives HardDeleted and 200 gives SoftDeleted.
            if (response.StatusCode == HttpStatusCode.NoContent)
            {
                logger.LogInformation(
                    "DeleteCommentAsync ok-hard storyId={StoryId} commentId={CommentId}",
                    storyId, commentId);
                return CommentDeleteResult.HardDeleted;
            }
            // No body is read on either success branch; only the status code decides the outcome.
            if (response.IsSuccessStatusCode)
            {
                logger.LogInformation(
                    "DeleteCommentAsync ok-soft storyId={StoryId} commentId={CommentId} status={Status}",
                    storyId, commentId, (int)response.StatusCode);
                return CommentDeleteResult.SoftDeleted;
            }

            var status = (int)response.StatusCode;
            // Failure handling matches the add and update paths, except the result is
            // CommentDeleteResult.Failed instead of null.
            var body = await ReadBodyExcerptAsync(response, ct);
            var reason = status switch
            {
                401 => "API rejected the request as unauthenticated. The bearer token never reached the API: WebBearerTokenHandler couldn't pull a token from HttpContext (prerender) or from the AsyncLocal circuit cache (interactive). Verify the page handler reads AuthState before the API call so BlazorCircuitUserContext.Sub is republished.",
                403 => "API rejected the request as forbidden. DELETE /comments/{id} requires the caller to be either the comment author OR have Developer/Admin/Moderator role. If the user IS an admin, this points at a role-claim mismatch: Auth0 post-login Action emits roles, ASP.NET Core maps them via GarreLorClaims.RoleNamespaced, CommentsController checks via User.IsInRole. Verify the JWT carries the role and the API maps it.",
                404 => "API returned NotFound — comment may have been hard-deleted between render and click.",
                >= 500 and < 600 => "API returned a server error.",
                _ => "API returned a non-success status.",
            };
            logger.LogWarning(
                "DeleteCommentAsync failed storyId={StoryId} commentId={CommentId} status={Status} reason={Reason} bodyExcerpt={Body}",
                storyId, commentId, status, reason, body);
            return CommentDeleteResult.Failed;
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            // Transient and unexpected exceptions both map to Failed, so callers cannot tell them
            // from a 4xx or 5xx; only the log level differs.
            logger.LogWarning(ex,
                "DeleteCommentAsync transient network failure storyId={StoryId} commentId={CommentId}", storyId, commentId);
            return CommentDeleteResult.Failed;
        }
        catch (Exception ex)
        {
            logger.LogError(ex,
                "DeleteCommentAsync unexpected exception storyId={StoryId} commentId={CommentId}", storyId, commentId);
            return CommentDeleteResult.Failed;
        }
    }

    /// <summary>
    /// Toggles the current user's like on a comment. Returns the post-toggle
    /// `IsLiked` + `Likes` count, or null on a definite failure (network/4xx/5xx).
    /// The 403 self-like guard surfaces as a null return.
    /// </summary>
    public async Task<CommentLikeDto?> ToggleCommentLikeAsync(
        int storyId, int commentId, CancellationToken ct = default)
    {
        try
        {
            // The like route is posted with no content; the server decides the new state, and the
            // returned DTO carries the post-toggle IsLiked and Likes.
            var response = await httpClient.PostAsync(
                $"api/stories/{storyId}/comments/{commentId}/like", content: null, ct);

            if (response.IsSuccessStatusCode)
            {
                CommentLikeDto? body;
                try
                {
                    body = await response.Content.ReadFromJsonAsync<CommentLikeDto>(ct);
                }
                catch (Exception ex)
                {
                    logger.LogError(ex,
                        "ToggleCommentLikeAsync: 2xx but body did not deserialise as CommentLikeDto. storyId={StoryId} commentId={CommentId} status={Status}",
                        storyId, commentId, (int)response.StatusCode);
                    return null;
                }

                // A JSON null payload lands here and returns null, the same as a failed toggle, so
                // callers keep their current like state in either case.
                if (body is null)
                {
                    logger.LogWarning(
                        "ToggleCommentLikeAsync: 2xx with empty body — API returned no payload. storyId={StoryId} commentId={CommentId} status={Status}",
                        storyId, commentId, (int)response.StatusCode);
                    return null;
                }

                logger.LogInformation(
                    "ToggleCommentLikeAsync ok storyId={StoryId} commentId={CommentId} isLiked={IsLiked} likes={Likes}",
                    storyId, commentId, body.IsLiked, body.Likes);
                return body;
            }

            var status = (int)response.StatusCode;
            var bodyExcerpt = await ReadBodyExcerptAsync(response, ct);
            // The 403 arm covers the self-like guard, so that case is logged at Warning with its
            // body excerpt like any other rejection.
            var reason = status switch
            {
                401 => "API rejected the request as unauthenticated. The bearer token never reached the API: WebBearerTokenHandler couldn't pull a token from HttpContext (prerender) or from the AsyncLocal circuit cache (interactive). Verify the page handler reads AuthState before the API call so BlazorCircuitUserContext.Sub is republished.",
                403 => "API rejected the request as forbidden. Self-likes (comment author liking their own comment) return 403 with body { error: \"cannot_like_own_comment\" } — the UI hides the button, but a stale render or test scenario can still hit this.",
                404 => "API returned NotFound — comment may have been hard-deleted between render and click.",
                >= 500 and < 600 => "API returned a server error.",
                _ => "API returned a non-success status.",
            };
            logger.LogWarning(
                "ToggleCommentLikeAsync failed storyId={StoryId} commentId={CommentId} status={Status} reason={Reason} bodyExcerpt={Body}",
                storyId, commentId, status, reason, bodyExcerpt);
            return null;
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex,
                "ToggleCommentLikeAsync transient network failure storyId={StoryId} commentId={CommentId}",
                storyId, commentId);
            return null;
        }
        catch (Exception ex)
        {
            logger.LogError(ex,
                "ToggleCommentLikeAsync unexpected exception storyId={StoryId} commentId={CommentId}",
                storyId, commentId);
            return null;
        }
    }

    // ── Story rating ─────────────────────────────────────────────────────────

    public async Task<StoryRatingDto?> GetMyRatingAsync(int storyId, CancellationToken ct = default)
    {
        // null on every non-2xx is fine here — the caller treats null as
        // "no existing rating, render default" the same way it would for
        // a 404. Operational noise is logged but not surfaced as an error.
        return await SendRatingRequestAsync(
            operation: "GetMyRating",
            storyId: storyId,
            sendAsync: () => httpClient.GetAsync($"api/stories/{storyId}/rating/my", ct),
            ct: ct,
            allow404AsNoRating: true);
    }

    /// <summary>
    /// The value is sent wrapped in RateStoryRequestDto without a range check here; any rejection
    /// comes back through the helper's non-success path as null, and a 404 is not treated as "no
    /// rating".
    /// </summary>
    public async Task<StoryRatingDto?> SubmitRatingAsync(int storyId, int value, CancellationToken ct = default)
    {
        return await SendRatingRequestAsync(
            operation: "SubmitRating",
            storyId: storyId,
            sendAsync: () => httpClient.PostAsJsonAsync(
                $"api/stories/{storyId}/rating", new RateStoryRequestDto(value), ct),
            ct: ct,
            allow404AsNoRating: false);
    }

    /// <summary>
    /// Shared HTTP transport for the three "returns StoryRatingDto" rating
    /// calls (GetMyRatingAsync / SubmitRatingAsync / DeleteMyRatingAsync):
    /// sends the request, parses a 2xx body and logs failures with a
    /// body excerpt.
    /// </summary>
    /// <param name="allow404AsNoRating">True for GetMyRatingAsync (404 = "no
    /// rating yet", logged at Information and returned as null). False for
    /// SubmitRatingAsync / DeleteMyRatingAsync, where a 404 goes through
    /// the generic non-success path which logs at Warning with the body
    /// excerpt.</param>
    private async Task<StoryRatingDto?> SendRatingRequestAsync(
        string operation,
        int storyId,
        Func<Task<HttpResponseMessage>> sendAsync,
        CancellationToken ct,
        bool allow404AsNoRating)
    {
        // The request is passed as a delegate, so it starts inside this try, and exceptions from
        // building or sending it are handled by the catch clauses below.
        try
        {
            var response = await sendAsync();

            if (response.IsSuccessStatusCode)
            {
                StoryRatingDto? body;
                try
                {
                    // The same ct given to the delegate's request also cancels the body read; a
                    // cancelled read is logged at Error here as a parse failure.
                    body = await response.Content.ReadFromJsonAsync<StoryRatingDto>(ct);
                }
                catch (Exception ex)
                {
                    logger.LogError(ex,
                        "{Operation}Async: 2xx but body did not deserialise as StoryRatingDto. storyId={StoryId} status={Status}",
                        operation, storyId, (int)response.StatusCode);
                    return null;
                }

                // A JSON null payload returns null, which GetMyRatingAsync callers cannot tell
                // apart from "not rated yet".
                if (body is null)
                {
                    logger.LogWarning(
                        "{Operation}Async: 2xx with empty body — API returned no payload. storyId={StoryId} status={Status}",
                        operation, storyId, (int)response.StatusCode);
                    return null;
                }

                // The summary fields are logged on success, so each call records the caller's
                // rating alongside the current average and count.
                logger.LogInformation(
                    "{Operation}Async ok storyId={StoryId} myRating={MyRating} average={Average} ratingCount={RatingCount}",
                    operation, storyId, body.MyRating, body.Average, body.RatingCount);
                return body;
            }

            var status = (int)response.StatusCode;

            // The 404 check comes before the body excerpt is read, so a missing rating costs no
            // extra read and is logged at Information. For example, GetMyRating with a 404 returns
            // null quietly, while SubmitRating with a 404 falls to the switch's NotFound arm and
            // logs a Warning.
            if (allow404AsNoRating && status == 404)
            {
                logger.LogInformation(
                    "{Operation}Async: 404 — user has not rated this story. storyId={StoryId}",
                    operation, storyId);
                return null;
            }

            var bodyExcerpt = await ReadBodyExcerptAsync(response, ct);
            // One reason table serves all three rating operations, so its 400 and 403 texts
            // describe submitting even when the failing call is a get or a delete.
            var reason = status switch
            {
                401 => "API rejected the request as unauthenticated. The bearer token never reached the API: WebBearerTokenHandler couldn't pull a token from HttpContext (prerender) or from the AsyncLocal circuit cache (interactive). Verify the page's OnInitializedAsync / click handler reads AuthState before this call so BlazorCircuitUserContext.Sub is republished.",
                403 => "API rejected the request as forbidden. Self-ratings (story owner rating own story) return 403 — the UI hides the widget, but a stale render can still hit it.",
                404 => "API returned NotFound — story may have been unpublished or deleted.",
                400 => "API rejected the rating value as out of range (must be 1-5).",
                >= 500 and < 600 => "API returned a server error.",
                _ => "API returned a non-success status.",
            };
            logger.LogWarning(
                "{Operation}Async failed storyId={StoryId} status={Status} reason={Reason} bodyExcerpt={Body}",
                operation, storyId, status, reason, bodyExcerpt);
            return null;
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            // The operation name passed in prefixes each message, so one template yields per-call
            // log lines such as SubmitRatingAsync or DeleteMyRatingAsync.
            logger.LogWarning(ex,
                "{Operation}Async transient network failure storyId={StoryId}", operation, storyId);
            return null;
        }
        catch (Exception ex)
        {
            logger.LogError(ex,
                "{Operation}Async unexpected exception storyId={StoryId}", operation, storyId);
            return null;
        }
    }

    /// <summary>
    /// Returns the rating summary the API sends back after the delete; a 404 here is a failure
    /// logged at Warning, not the "no rating" case.
    /// </summary>
    public async Task<StoryRatingDto?> DeleteMyRatingAsync(int storyId, CancellationToken ct = default)
    {
        return await SendRatingRequestAsync(
            operation: "DeleteMyRating",
            storyId: storyId,
            sendAsync: () => httpClient.DeleteAsync($"api/stories/{storyId}/rating", ct),
            ct: ct,
            allow404AsNoRating: false);
    }

    // ── Chapter rating ─────────────────────────────────────────────────────

    public async Task<ChapterRatingDto?> GetMyChapterRatingAsync(int chapterId, CancellationToken ct = default)
    {
        // There is no try here, so network, cancellation and JSON exceptions reach the caller,
        // while a non-2xx status quietly returns null without a log entry.
        var response = await httpClient.GetAsync($"api/chapters/{chapterId}/rating/my", ct);
        if (!response.IsSuccessStatusCode) return null;
        // A JSON null body also gives null, the same value as a non-2xx status.
        return await response.Content.ReadFromJsonAsync<ChapterRatingDto>(ct);
    }

    /// <summary>
    /// The value is sent in RateChapterRequestDto without a range check; only a non-success status
    /// is logged, together with the rejected value.
    /// </summary>
    public async Task<ChapterRatingDto?> SubmitChapterRatingAsync(int chapterId, int value, CancellationToken ct = default)
    {
        var response = await httpClient.PostAsJsonAsync(
            $"api/chapters/{chapterId}/rating", new RateChapterRequestDto(value), ct);
        if (!response.IsSuccessStatusCode)
        {
            logger.LogWarning(
                "SubmitChapterRatingAsync failed chapterId={ChapterId} value={Value} status={Status}",
                chapterId, value, (int)response.StatusCode);
            return null;
        }
        // A success body is read without a guard, so a deserialisation error throws to the caller
        // instead of becoming null.
        return await response.Content.ReadFromJsonAsync<ChapterRatingDto>(ct);
    }

    public async Task<ChapterRatingDto?> ClearChapterRatingAsync(int chapterId, CancellationToken ct = default)
    {
        // Clearing uses DELETE on the rating route and expects the updated rating DTO in the
        // response.
        var response = await httpClient.DeleteAsync($"api/chapters/{chapterId}/rating", ct);
        // As with the get, a failed clear returns null without logging.
        if (!response.IsSuccessStatusCode) return null;
        return await response.Content.ReadFromJsonAsync<ChapterRatingDto>(ct);
    }

    // ── Paragraph (per-element) comments ───────────────────────────────────

    public async Task<IReadOnlyList<PageCommentDto>> GetPageCommentsAsync(
        int chapterId, CancellationToken ct = default)
    {
        // Unlike GetCommentsAsync, failures here are logged at Warning before the empty list is
        // returned; cancellation is caught and logged as well.
        try
        {
            var list = await httpClient.GetFromJsonAsync<List<PageCommentDto>>(
                $"api/chapters/{chapterId}/page-comments", ct);
            // A JSON null body becomes an empty list, so callers always receive a list.
            return list ?? [];
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex,
                "GetPageCommentsAsync threw — returning empty list. ChapterId={ChapterId}", chapterId);
            return [];
        }
    }

    public async Task<PageCommentDto?> AddPageCommentAsync(
        int chapterId, CreatePageCommentDto dto, CancellationToken ct = default)
    {
        // The DTO carries the paragraph id; a send exception is not caught and reaches the caller.
        var response = await httpClient.PostAsJsonAsync(
            $"api/chapters/{chapterId}/page-comments", dto, ct);
        if (!response.IsSuccessStatusCode)
        {
            // The log names the paragraph from the DTO, so a failure can be traced to the element
            // that was commented on.
            logger.LogWarning(
                "AddPageCommentAsync failed chapterId={ChapterId} paragraphId={ParagraphId} status={Status}",
                chapterId, dto.ParagraphId, (int)response.StatusCode);
            return null;
        }
        // A 2xx body is read directly; a JSON null payload gives null, the same as a failed add.
        return await response.Content.ReadFromJsonAsync<PageCommentDto>(ct);
    }

    public async Task<PageCommentDto?> UpdatePageCommentAsync(
        int chapterId, int commentId, string text, CancellationToken ct = default)
    {
        // The body is an anonymous object with a single Text property instead of a DTO; the JSON
        // extensions serialise it with web defaults, so the property goes out camel-cased.
        var response = await httpClient.PatchAsJsonAsync(
            $"api/chapters/{chapterId}/page-comments/{commentId}",
            new { Text = text }, ct);
        // A failed edit returns null without a log entry, unlike the add and delete paths.
        if (!response.IsSuccessStatusCode) return null;
        return await response.Content.ReadFromJsonAsync<PageCommentDto>(ct);
    }

    public async Task<CommentDeleteResult> DeletePageCommentAsync(
        int chapterId, int commentId, CancellationToken ct = default)
    {
        var response = await httpClient.DeleteAsync(
            $"api/chapters/{chapterId}/page-comments/{commentId}", ct);
        // 204 is checked before the general success test for the same reason as in
        // DeleteCommentAsync: otherwise every 204 would be reported as SoftDeleted.
        if (response.StatusCode == HttpStatusCode.NoContent) return CommentDeleteResult.HardDeleted;
        if (response.IsSuccessStatusCode) return CommentDeleteResult.SoftDeleted;

        // Only non-success statuses reach this log; exceptions from DeleteAsync are not caught
        // here and go to the caller.
        logger.LogWarning(
            "DeletePageCommentAsync failed chapterId={ChapterId} commentId={CommentId} status={Status}",
            chapterId, commentId, (int)response.StatusCode);
        return CommentDeleteResult.Failed;
    }

    public async Task<PageCommentLikeResultDto?> TogglePageCommentLikeAsync(
        int chapterId, int commentId, CancellationToken ct = default)
    {
        // Posted with no content, like the story-comment toggle; a non-success status is logged
        // and returns null, while exceptions go to the caller.
        var response = await httpClient.PostAsync(
            $"api/chapters/{chapterId}/page-comments/{commentId}/like", content: null, ct);
        if (!response.IsSuccessStatusCode)
        {
            logger.LogWarning(
                "TogglePageCommentLikeAsync failed chapterId={ChapterId} commentId={CommentId} status={Status}",
                chapterId, commentId, (int)response.StatusCode);
            return null;
        }
        // The result type differs from the story-comment like DTO; a JSON null body returns null,
        // the same as a failure.
        return await response.Content.ReadFromJsonAsync<PageCommentLikeResultDto>(ct);
    }

    // ── Author follow ──────────────────────────────────────────────────────

    public async Task<AuthorFollowStateDto?> GetAuthorFollowStateAsync(
        int authorId, CancellationToken ct = default)
    {
        // The follow-state read is a plain GET passed as a delegate, so the shared follow helper
        // decides how its status and exceptions are handled.
        return await SendAuthorFollowRequestAsync(
            operation: "GetAuthorFollowState",
            authorId: authorId,
            sendAsync: () => httpClient.GetAsync($"api/authors/{authorId}/follow/me", ct),
            ct: ct);
    }

    public async Task<AuthorFollowStateDto?> FollowAuthorAsync(
        int authorId, CancellationToken ct = default)
    {
        // Follow goes through SendRetryableAsync with an empty anonymous object, which serialises
        // to {}, and a reason string explaining why a retry is allowed.
        return await SendAuthorFollowRequestAsync(
            operation: "FollowAuthor",
            authorId: authorId,
            // Idempotent: an already-following caller gets AlreadyFollowing,
            // so the request is safe to retry.
            sendAsync: () => SendRetryableAsync(
                HttpMethod.Post,
                $"api/authors/{authorId}/follow",
                new { },
                reason: "author follow is idempotent (AlreadyFollowing)",
                ct: ct),
            ct: ct);
    }

    public async Task<AuthorFollowStateDto?> UnfollowAuthorAsync(
        int authorId, CancellationToken ct = default)
    {
        // Unfollow uses the same retryable path with DELETE and passes no JSON body; its result is
        // read by the same follow helper as the other two follow methods.
        return await SendAuthorFollowRequestAsync(
            operation: "UnfollowAuthor",
            authorId: authorId,
            // Idempotent: the follow ends up removed either way, so the
            // request is safe to retry.
            sendAsync: () => SendRetryableAsync(
                HttpMethod.Delete,
                $"api/authors/{authorId}/follow",
                jsonBody: null,
                reason: "author unfollow is idempotent (Removed either way)",
                ct: ct),
            ct: ct);
    }
}
