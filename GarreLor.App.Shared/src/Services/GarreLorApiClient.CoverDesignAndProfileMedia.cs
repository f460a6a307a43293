/*
 * Wraps the API's cover-design and profile-media endpoints in client calls: saving, previewing and
 * restoring a cover design, uploading cover backgrounds, images, avatars and profile covers,
 * deleting the profile cover, and reading author profile data. Each method builds a relative
 * route, sends it through httpClient (or UploadClient for multipart uploads), and folds the
 * outcome into a nullable DTO, a bool or a small result record. Most methods catch exceptions and
 * log them as Warning or Error depending on IsTransientNetworkException, so callers see null,
 * false, None or status 0. The exceptions are GetProfileDetailsAsync, which has no catch, and
 * PreviewCoverDesignAsync, which rethrows cancellation. The private parsers read error codes from
 * the body excerpts returned by ReadBodyExcerptAsync.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using GarreLor.CoverDesign.Model;
using GarreLor.Shared.DTOs;
using GarreLor.Shared.DTOs.Profile;
using Microsoft.Extensions.Logging;

namespace GarreLor.App.Shared.Services
{
    public partial class GarreLorApiClient : IGarreLorApiClient
    {
        /// <summary>
        /// Pushes the new flat cover-design document to the API and returns
        /// the server's response, or a structured refusal when the body
        /// carries one.
        /// </summary>
        public async Task<SaveCoverDesignResponseDto?> SaveCoverDesignAsync(int storyId, string documentJson, CancellationToken ct = default)
        {
            // The try spans the request, the status checks and every body read, so an exception at
            // any of these steps ends in one of the catch clauses below and the method returns
            // null.
            try
            {
                // The document string is wrapped in SaveCoverDesignRequestDto and sent with PUT.
                // PreviewCoverDesignAsync posts the same request type, so a body that can be saved
                // can also be previewed.
                var response = await httpClient.PutAsJsonAsync(
                    $"api/stories/drafts/{storyId}/cover/design",
                    new SaveCoverDesignRequestDto(documentJson),
                    ct);
                if (response.IsSuccessStatusCode)
                {
                    // On success the DTO comes straight from the body. A literal JSON null body
                    // also yields null here.
                    return await response.Content.ReadFromJsonAsync<SaveCoverDesignResponseDto>(ct);
                }

                // The status is cast to int once, so the pattern checks below and the log fields
                // use plain numbers.
                var status = (int)response.StatusCode;
                // 401/403 are not transient: the bearer token never
                // reached the API, so log it apart from other failures.
                if (status is 401 or 403)
                {
                    // Auth rejection returns null without reading the body, so any refusal payload
                    // the server sent with a 401 or 403 is not inspected.
                    logger.LogWarning(
                        "SaveCoverDesignAsync auth-rejected storyId={StoryId} status={Status}. " +
                        "The bearer token never reached the API: " +
                        "WebBearerTokenHandler couldn't pull a token from HttpContext (prerender) or from the AsyncLocal circuit cache (interactive). " +
                        "Verify the page handler reads AuthState before calling SaveCoverDesignAsync so BlazorCircuitUserContext.Sub is republished.",
                        storyId,
                        status);
                    return null;
                }

                // Non-success responses can still carry a SaveCoverDesignResponseDto whose
                // ErrorCode explains the refusal. For example, a 4xx with a body holding errorCode
                // "abc" is returned to the caller with that code. An empty or non-JSON body makes
                // ReadFromJsonAsync throw, which is caught and logged just below.
                try
                {
                    var structured = await response.Content.ReadFromJsonAsync<SaveCoverDesignResponseDto>(ct);
                    if (structured is not null)
                    {
                        logger.LogWarning(
                            "SaveCoverDesignAsync refused storyId={StoryId} status={Status} errorCode={ErrorCode}.",
                            storyId,
                            status,
                            structured.ErrorCode);
                        return structured;
                    }
                }
                catch (Exception parseException)
                {
                    logger.LogWarning(parseException,
                        "SaveCoverDesignAsync: {Status} body did not deserialise as SaveCoverDesignResponseDto storyId={StoryId}.",
                        status, storyId);
                }

                // Null covers auth rejection, an unparsable failure body and a JSON null body
                // alike. A caller cannot tell these apart from the return value.
                return null;
            }
            catch (Exception ex) when (IsTransientNetworkException(ex))
            {
                // Exceptions that IsTransientNetworkException accepts are logged at Warning with
                // their type name. The caller still only gets null.
                logger.LogWarning(
                    ex,
                    "SaveCoverDesignAsync transient failure storyId={StoryId} type={ExceptionType}.",
                    storyId,
                    ex.GetType().Name);
                return null;
            }
            catch (Exception ex)
            {
                // Any other exception is logged at Error instead. The return value is the same
                // null, so the difference shows only in the logs.
                logger.LogError(
                    ex,
                    "SaveCoverDesignAsync unexpected exception storyId={StoryId} type={ExceptionType}.",
                    storyId,
                    ex.GetType().Name);
                return null;
            }
        }

        /// <summary>
        /// Uploads raw image bytes as a cover-design background and returns
        /// the blob name the server stored them under.
        /// </summary>
        public async Task<CoverUploadResult> UploadCoverDesignBackgroundAsync(
            int storyId,
            Stream content,
            string fileName)
        {
            // This method takes no CancellationToken, so the post, the excerpt read (given
            // default) and the success body read cannot be cancelled by the caller.
            try
            {
                // Disposing the form at the end of the try block also disposes its StreamContent,
                // and with it the caller's stream, so the stream cannot be reused after the call.
                using var form = new MultipartFormDataContent();
                // The image goes in a single multipart part named "file", using the caller's file
                // name and no explicit content type.
                form.Add(new StreamContent(content), "file", fileName);

                // Uploads go through UploadClient rather than httpClient.
                var response = await UploadClient.PostAsync(
                    $"api/stories/drafts/{storyId}/cover/design/background",
                    form);
                if (!response.IsSuccessStatusCode)
                {
                    // The body excerpt is read before branching, so both the auth and the generic
                    // failure logs carry it. It is also the input for the error-code parse.
                    var bodyExcerpt = await ReadBodyExcerptAsync(response, default);
                    var status = (int)response.StatusCode;
                    // Uses the lowercase "error" shape. A body whose code sits under "errorCode"
                    // yields null here.
                    var errorCode = TryParseErrorCode(bodyExcerpt);
                    // 401/403 means the upload silently became a no-op
                    // because the bearer token never reached the API
                    // (session expired or HttpContext is gone).
                    if (status is 401 or 403)
                    {
                        logger.LogWarning(
                            "UploadCoverDesignBackgroundAsync auth-rejected status={Status} storyId={StoryId} fileName={FileName} body={Body}. " +
                            "Session likely expired — the SessionExpiredBanner prompts re-login.",
                            status,
                            storyId,
                            fileName,
                            bodyExcerpt);
                    }
                    else
                    {
                        logger.LogWarning(
                            "UploadCoverDesignBackgroundAsync failed status={Status} storyId={StoryId} fileName={FileName} error={ErrorCode} body={Body}.",
                            status,
                            storyId,
                            fileName,
                            errorCode,
                            bodyExcerpt);
                    }
                    // Failure keeps the real status and any parsed code. For example, a 413 with
                    // body {"error":"abc"} gives (null, "abc", 413), and a 401 with an empty body
                    // gives (null, null, 401).
                    return new CoverUploadResult(null, errorCode, status);
                }

                // A JSON null success body leaves dto null, and the result then carries a null
                // blob name with status 200.
                var dto = await response.Content.ReadFromJsonAsync<UploadCoverDesignBackgroundResponseDto>();
                logger.LogInformation(
                    "UploadCoverDesignBackgroundAsync succeeded storyId={StoryId} fileName={FileName} blobName={BlobName}.",
                    storyId,
                    fileName,
                    dto?.BlobName);
                // The status is recorded as 200 for any 2xx, so a 201 from the server still
                // appears as 200 in the result.
                return new CoverUploadResult(dto?.BlobName, null, 200);
            }
            catch (Exception ex) when (IsTransientNetworkException(ex))
            {
                logger.LogWarning(
                    ex,
                    "UploadCoverDesignBackgroundAsync transient failure storyId={StoryId} fileName={FileName} type={ExceptionType} inner={InnerType} message={Message}.",
                    storyId,
                    fileName,
                    ex.GetType().Name,
                    ex.InnerException?.GetType().Name,
                    ex.Message);
                // Status 0 paired with "network" marks a call that produced no HTTP response.
                return new CoverUploadResult(null, "network", 0);
            }
            catch (Exception ex)
            {
                logger.LogError(
                    ex,
                    "UploadCoverDesignBackgroundAsync unexpected exception storyId={StoryId} fileName={FileName} type={ExceptionType} inner={InnerType} message={Message}.",
                    storyId,
                    fileName,
                    ex.GetType().Name,
                    ex.InnerException?.GetType().Name,
                    ex.Message);
                // Status 0 with "unexpected" separates non-network exceptions from the transient
                // case above.
                return new CoverUploadResult(null, "unexpected", 0);
            }
        }

        /// <summary>
        /// POSTs the revision id of a historic cover-design snapshot to
        /// the restore endpoint and returns the server's response so the
        /// caller can sync local UI state without a follow-up GET.
        /// </summary>
        public async Task<RestoreCoverDesignResponseDto?> RestoreCoverDesignRevisionAsync(int storyId, int revisionId, CancellationToken ct = default)
        {
            try
            {
                // The restore carries no body. Both the story and the revision to restore are
                // identified only by the route.
                var response = await httpClient.PostAsync(
                    $"api/stories/drafts/{storyId}/cover/design/revisions/{revisionId}/restore",
                    content: null,
                    ct);
                if (response.IsSuccessStatusCode)
                {
                    // The successful response DTO is returned as is, so the caller can update its
                    // state from it without another fetch.
                    return await response.Content.ReadFromJsonAsync<RestoreCoverDesignResponseDto>(ct);
                }

                var status = (int)response.StatusCode;
                // As in SaveCoverDesignAsync, a 401 or 403 returns null before the body is looked
                // at.
                if (status is 401 or 403)
                {
                    logger.LogWarning(
                        "RestoreCoverDesignRevisionAsync auth-rejected storyId={StoryId} revisionId={RevisionId} status={Status}. " +
                        "The bearer token never reached the API: " +
                        "WebBearerTokenHandler couldn't pull a token from HttpContext (prerender) or from the AsyncLocal circuit cache (interactive). " +
                        "Verify the page handler reads AuthState before calling RestoreCoverDesignRevisionAsync so BlazorCircuitUserContext.Sub is republished.",
                        storyId,
                        revisionId,
                        status);
                    return null;
                }

                try
                {
                    // A refusal body that deserialises is returned with its ErrorCode, while an
                    // empty or malformed one is logged and falls through to null.
                    var structured = await response.Content.ReadFromJsonAsync<RestoreCoverDesignResponseDto>(ct);
                    if (structured is not null)
                    {
                        logger.LogWarning(
                            "RestoreCoverDesignRevisionAsync refused storyId={StoryId} revisionId={RevisionId} status={Status} errorCode={ErrorCode}.",
                            storyId,
                            revisionId,
                            status,
                            structured.ErrorCode);
                        return structured;
                    }
                }
                catch (Exception parseException)
                {
                    logger.LogWarning(parseException,
                        "RestoreCoverDesignRevisionAsync: {Status} body did not deserialise as RestoreCoverDesignResponseDto storyId={StoryId} revisionId={RevisionId}.",
                        status, storyId, revisionId);
                }

                // Null here means either the failure body did not parse or it parsed to JSON null.
                return null;
            }
            catch (Exception ex) when (IsTransientNetworkException(ex))
            {
                logger.LogWarning(ex,
                    "RestoreCoverDesignRevisionAsync transient failure storyId={StoryId} revisionId={RevisionId} type={ExceptionType}.",
                    storyId, revisionId, ex.GetType().Name);
                return null;
            }
            catch (Exception ex)
            {
                logger.LogError(ex,
                    "RestoreCoverDesignRevisionAsync unexpected exception storyId={StoryId} revisionId={RevisionId} type={ExceptionType}.",
                    storyId, revisionId, ex.GetType().Name);
                return null;
            }
        }

        /// <summary>
        /// Reads only the first value of the X-Cover-Layout response header and hands it to
        /// CoverLayoutReportHeader.TryParse. When the header is absent the result is null, so a
        /// preview without the header simply has no layout report.
        /// </summary>
        private static CoverLayoutReport? ReadCoverLayoutHeader(HttpResponseMessage response)
        {
            if (!response.Headers.TryGetValues("X-Cover-Layout", out var values))
            {
                return null;
            }

            return CoverLayoutReportHeader.TryParse(values.FirstOrDefault());
        }

        /// <summary>
        /// Asks the server to render a one-off cover preview for the
        /// supplied flat-shape cover-design JSON; the response is the
        /// rendered image bytes. Used by the cover editor's Preview
        /// button.
        /// 
        /// Server-side responses map to the result envelope as:
        ///   200 — bytes not null, error null
        ///   401/403 — bytes null, error null
        ///   413/429 — bytes null, error null
        ///   other — bytes null, error: the body's errorCode if present
        /// </summary>
        public async Task<CoverDesignPreviewResult> PreviewCoverDesignAsync(
            int storyId,
            string documentJson,
            CancellationToken ct = default)
        {
            try
            {
                // The preview uses POST with the same request DTO as the save, so the server
                // receives the document in the same shape.
                var response = await httpClient.PostAsJsonAsync(
                    $"api/stories/drafts/{storyId}/cover/design/preview",
                    new SaveCoverDesignRequestDto(documentJson),
                    ct);
                if (!response.IsSuccessStatusCode)
                {
                    var status = (int)response.StatusCode;
                    // An auth rejection maps to None, so the caller gets neither bytes nor an
                    // error code.
                    if (status is 401 or 403)
                    {
                        logger.LogWarning(
                            "PreviewCoverDesignAsync auth-rejected storyId={StoryId} status={Status}. " +
                            "The bearer token never reached the API: " +
                            "WebBearerTokenHandler couldn't pull a token from HttpContext (prerender) or from the AsyncLocal circuit cache (interactive). " +
                            "Verify the page handler reads AuthState before calling PreviewCoverDesignAsync so BlazorCircuitUserContext.Sub is republished.",
                            storyId,
                            status);
                        return CoverDesignPreviewResult.None;
                    }
                    // A 413 or 429 also returns None, without reading the body. Unlike other
                    // failures, no error code is looked for.
                    if (status is 413 or 429)
                    {
                        logger.LogWarning(
                            "PreviewCoverDesignAsync throttled storyId={StoryId} status={Status}.",
                            storyId,
                            status);
                        return CoverDesignPreviewResult.None;
                    }
                    // Only statuses other than 401, 403, 413 and 429 reach the body read, which
                    // uses the caller's token.
                    var bodyExcerpt = await ReadBodyExcerptAsync(response, ct);
                    // Cover-design failures use the camelCase errorCode property, unlike the
                    // upload endpoints, which use "error".
                    var errorCode = TryParseCoverDesignErrorCode(bodyExcerpt);
                    // A body without a recognisable code is logged at Warning. One with a code is
                    // logged at Information, as the server reported it on purpose.
                    if (errorCode is null)
                    {
                        logger.LogWarning(
                            "PreviewCoverDesignAsync failed storyId={StoryId} status={Status} errorCode={ErrorCode} body={Body}.",
                            storyId,
                            status,
                            errorCode,
                            bodyExcerpt);
                    }
                    else
                    {
                        logger.LogInformation(
                            "PreviewCoverDesignAsync failed storyId={StoryId} status={Status} errorCode={ErrorCode} body={Body}.",
                            storyId,
                            status,
                            errorCode,
                            bodyExcerpt);
                    }
                    // For example, a 422 with {"errorCode":"abc"} gives (null, "abc", "image/png",
                    // null), while a 500 with an HTML body gives None. The "image/png" here is a
                    // fixed value, not read from the response.
                    return errorCode is null ? CoverDesignPreviewResult.None : new CoverDesignPreviewResult(null, errorCode, "image/png", null);
                }

                // Takes the media type from the response's Content-Type and falls back to
                // image/png when that header is missing.
                var contentType = response.Content.Headers.ContentType?.MediaType ?? "image/png";
                // The layout header is read from the response headers before the body, and it may
                // be null.
                var layout = ReadCoverLayoutHeader(response);
                // All the image bytes are buffered into one array. On success the error field is
                // null.
                var pngBytes = await response.Content.ReadAsByteArrayAsync(ct);
                return new CoverDesignPreviewResult(pngBytes, null, contentType, layout);
            }
            catch (OperationCanceledException)
            {
                // This clause must come before the general Exception clause. Otherwise that clause
                // would swallow a cancellation and return None, when the caller should see the
                // cancellation exception.
                throw;
            }
            catch (Exception ex) when (IsTransientNetworkException(ex))
            {
                logger.LogWarning(ex,
                    "PreviewCoverDesignAsync transient failure storyId={StoryId} type={ExceptionType}.",
                    storyId, ex.GetType().Name);
                // Transient network failures give None, the same value as auth or throttling
                // failures, and differ only in the log.
                return CoverDesignPreviewResult.None;
            }
            catch (Exception ex)
            {
                logger.LogError(ex,
                    "PreviewCoverDesignAsync unexpected exception storyId={StoryId} type={ExceptionType}.",
                    storyId, ex.GetType().Name);
                return CoverDesignPreviewResult.None;
            }
        }

        /// <summary>
        /// Uploads a user-supplied image to the per-draft cover-design image store.
        ///
        /// Failure mapping:
        ///   200 — non-null DTO, error null
        ///   other — null DTO, error: the body's <c>error</c> code if present,
        ///         status set; 401/403 are logged as auth-rejected.
        ///   network/unexpected exceptions — status 0.
        /// </summary>
        public async Task<CoverDesignImageUploadResult> UploadCoverDesignImageAsync(
            int draftId,
            Stream content,
            string fileName,
            string contentType,
            CancellationToken ct = default)
        {
            try
            {
                // As with the background upload, disposing the form at the end of the try disposes
                // the StreamContent and the caller's stream with it.
                using var form = new MultipartFormDataContent();
                var streamContent = new StreamContent(content);
                // A blank content type is replaced with application/octet-stream. A non-blank
                // value goes to the MediaTypeHeaderValue constructor unchecked, so a malformed one
                // throws here and ends in one of the catch clauses, without sending any request.
                streamContent.Headers.ContentType = new MediaTypeHeaderValue(
                    string.IsNullOrWhiteSpace(contentType)
                        ? "application/octet-stream"
                        : contentType);
                form.Add(streamContent, "file", fileName);

                // The route is built from draftId, and the caller's token is passed, unlike in
                // UploadCoverDesignBackgroundAsync.
                var response = await UploadClient.PostAsync(
                    $"api/stories/drafts/{draftId}/cover/design/image",
                    form,
                    ct);
                if (!response.IsSuccessStatusCode)
                {
                    var bodyExcerpt = await ReadBodyExcerptAsync(response, ct);
                    var status = (int)response.StatusCode;
                    // Parses the lowercase "error" property from the excerpt. A body that is not
                    // JSON leaves errorCode null, while the status is kept.
                    var errorCode = TryParseErrorCode(bodyExcerpt);
                    // 401/403 means the upload silently became a no-op
                    // because the bearer token never reached the API
                    // (session expired or HttpContext is gone).
                    if (status is 401 or 403)
                    {
                        logger.LogWarning(
                            "UploadCoverDesignImageAsync auth-rejected status={Status} draftId={DraftId} fileName={FileName} body={Body}. " +
                            "Session likely expired — the SessionExpiredBanner prompts re-login.",
                            status,
                            draftId,
                            fileName,
                            bodyExcerpt);
                    }
                    else
                    {
                        logger.LogWarning(
                            "UploadCoverDesignImageAsync failed status={Status} draftId={DraftId} fileName={FileName} error={ErrorCode} body={Body}.",
                            status,
                            draftId,
                            fileName,
                            errorCode,
                            bodyExcerpt);
                    }
                    // The DTO is null and the real HTTP status is kept. A 401 or 403 result
                    // differs from other failures only in its log line.
                    return new CoverDesignImageUploadResult(null, errorCode, status);
                }

                var dto = await response.Content.ReadFromJsonAsync<UploadCoverDesignImageResponseDto>(ct);
                logger.LogInformation(
                    "UploadCoverDesignImageAsync succeeded draftId={DraftId} fileName={FileName} blobName={BlobName}.",
                    draftId,
                    fileName,
                    dto?.BlobName);
                // The whole response DTO is returned, not only the blob name, and status 200 is
                // recorded for any 2xx.
                return new CoverDesignImageUploadResult(dto, null, 200);
            }
            catch (Exception ex) when (IsTransientNetworkException(ex))
            {
                logger.LogWarning(
                    ex,
                    "UploadCoverDesignImageAsync transient failure draftId={DraftId} fileName={FileName} type={ExceptionType} inner={InnerType} message={Message}.",
                    draftId,
                    fileName,
                    ex.GetType().Name,
                    ex.InnerException?.GetType().Name,
                    ex.Message);
                // Status 0 with "network" marks a transient failure, and status 0 with
                // "unexpected" below marks any other exception.
                return new CoverDesignImageUploadResult(null, "network", 0);
            }
            catch (Exception ex)
            {
                logger.LogError(
                    ex,
                    "UploadCoverDesignImageAsync unexpected exception draftId={DraftId} fileName={FileName} type={ExceptionType} inner={InnerType} message={Message}.",
                    draftId,
                    fileName,
                    ex.GetType().Name,
                    ex.InnerException?.GetType().Name,
                    ex.Message);
                return new CoverDesignImageUploadResult(null, "unexpected", 0);
            }
        }

        // Reads the camelCase <c>errorCode</c> property of a cover-design
        // error body; returns null when the body is empty, not JSON or
        // has no such property.
        private static string? TryParseCoverDesignErrorCode(string? body)
        {
            // A null or whitespace body returns null without parsing.
            if (string.IsNullOrWhiteSpace(body))
            {
                return null;
            }

            try
            {
                // Disposing the JsonDocument is required to hand back its pooled buffers.
                using var doc = JsonDocument.Parse(body);
                // The root must be a JSON object, so an array or bare string body gives null.
                // TryGetProperty matches names case-sensitively, so "ErrorCode" would not match.
                if (doc.RootElement.ValueKind == JsonValueKind.Object
                    && doc.RootElement.TryGetProperty("errorCode", out var code))
                {
                    // GetString returns null for a JSON null and throws InvalidOperationException
                    // for a number or object. For example, {"errorCode":5} throws here and the
                    // catch below turns it into null.
                    return code.GetString();
                }
            }
            catch
            {
                // body wasn't JSON
            }

            return null;
        }

        // Same idea, but for the lowercase {error:'…'} body shape.
        private static string? TryParseErrorCode(string? body)
        {
            // Same steps as TryParseCoverDesignErrorCode but keyed on "error". For example,
            // {"error":"abc"} gives "abc", and {"errorCode":"abc"} gives null.
            if (string.IsNullOrWhiteSpace(body)) return null;
            try
            {
                using var doc = JsonDocument.Parse(body);
                if (doc.RootElement.ValueKind == JsonValueKind.Object
                    && doc.RootElement.TryGetProperty("error", out var code))
                {
                    return code.GetString();
                }
            }
            catch
            {
                // body wasn't JSON
            }

            return null;
        }

        /// <summary>
        /// Reads a string "reason" property from a JSON object body. It returns null for blank or
        /// non-JSON bodies, non-object roots, a missing property and non-string values, because the
        /// exception GetString throws for those is caught.
        /// </summary>
        private static string? TryParseErrorReason(string? body)
        {
            if (string.IsNullOrWhiteSpace(body)) return null;
            try
            {
                using var doc = JsonDocument.Parse(body);
                if (doc.RootElement.ValueKind == JsonValueKind.Object
                    && doc.RootElement.TryGetProperty("reason", out var reason))
                {
                    return reason.GetString();
                }
            }
            catch
            {
                // body wasn't JSON
            }

            return null;
        }

        /// <summary>
        /// Adds the stream as a multipart part named "file". A blank or unparsable content type is
        /// skipped through TryParse instead of throwing, and the part is then sent without a
        /// Content-Type of its own.
        /// </summary>
        private static void AddFilePart(MultipartFormDataContent content, Stream fileStream, string fileName, string? contentType)
        {
            var streamContent = new StreamContent(fileStream);
            if (!string.IsNullOrWhiteSpace(contentType) && MediaTypeHeaderValue.TryParse(contentType, out var parsedContentType))
            {
                streamContent.Headers.ContentType = parsedContentType;
            }

            content.Add(streamContent, "file", fileName);
        }

        public async Task<string?> UploadAvatarAsync(Stream fileStream, string fileName, string? contentType = null, CancellationToken ct = default)
        {
            try
            {
                // Disposing the multipart content disposes the StreamContent that AddFilePart
                // created, and therefore the caller's fileStream too.
                using var content = new MultipartFormDataContent();
                AddFilePart(content, fileStream, fileName, contentType);

                // Avatar uploads go through UploadClient, and the caller's token applies to the
                // post and to both body reads.
                var response = await UploadClient.PostAsync("api/profile/avatar", content, ct);
                if (!response.IsSuccessStatusCode)
                {
                    var bodyExcerpt = await ReadBodyExcerptAsync(response, ct);
                    var status = (int)response.StatusCode;
                    // 401/403 means the bearer token never reached the
                    // server; log it as auth-rejected rather than as a
                    // generic upload failure.
                    if (status is 401 or 403)
                    {
                        logger.LogWarning(
                            "UploadAvatarAsync auth-rejected status={Status} fileName={FileName} body={Body}. " +
                            "Session likely expired — the SessionExpiredBanner prompts re-login.",
                            status,
                            fileName,
                            bodyExcerpt);
                    }
                    else
                    {
                        logger.LogWarning(
                            "UploadAvatarAsync failed status={Status} fileName={FileName} body={Body}. " +
                            "Server error codes: no_file / file_too_large (>10MB) / " +
                            "invalid_format (undecodable) / avatar_blocked_by_content_safety / storage_error.",
                            status,
                            fileName,
                            bodyExcerpt);
                    }

                    // Every non-success status returns null. The failure reason is recorded only
                    // in the log, not returned.
                    return null;
                }

                var payload = await response.Content.ReadFromJsonAsync<UploadAvatarResponseDto>(ct);
                logger.LogInformation(
                    "UploadAvatarAsync succeeded fileName={FileName} url={Url}.",
                    fileName,
                    payload?.AvatarUrl);
                // Null is also returned when a successful response deserialises to null or carries
                // no AvatarUrl.
                return payload?.AvatarUrl;
            }
            catch (Exception ex) when (IsTransientNetworkException(ex))
            {
                logger.LogWarning(
                    ex,
                    "UploadAvatarAsync transient failure fileName={FileName} type={ExceptionType}.",
                    fileName,
                    ex.GetType().Name);
                return null;
            }
            catch (Exception ex)
            {
                logger.LogError(
                    ex,
                    "UploadAvatarAsync unexpected exception fileName={FileName} type={ExceptionType}.",
                    fileName,
                    ex.GetType().Name);
                return null;
            }
        }

        /// <summary>
        /// Same flow as UploadAvatarAsync, against the profile cover route. It returns the stored
        /// CoverImageUrl, or null for any failure, exception or success body without a URL.
        /// </summary>
        public async Task<string?> UploadProfileCoverAsync(Stream fileStream, string fileName, string? contentType = null, CancellationToken ct = default)
        {
            try
            {
                using var content = new MultipartFormDataContent();
                AddFilePart(content, fileStream, fileName, contentType);

                var response = await UploadClient.PostAsync("api/profile/cover", content, ct);
                if (!response.IsSuccessStatusCode)
                {
                    var bodyExcerpt = await ReadBodyExcerptAsync(response, ct);
                    var status = (int)response.StatusCode;
                    // A 401 or 403 is only logged differently here. Either way the method returns
                    // null like any other failure.
                    if (status is 401 or 403)
                    {
                        logger.LogWarning(
                            "UploadProfileCoverAsync auth-rejected status={Status} fileName={FileName} body={Body}. " +
                            "Session likely expired — the SessionExpiredBanner prompts re-login.",
                            status,
                            fileName,
                            bodyExcerpt);
                    }
                    else
                    {
                        logger.LogWarning(
                            "UploadProfileCoverAsync failed status={Status} fileName={FileName} body={Body}. " +
                            "Server error codes: no_file / file_too_large (>10MB) / " +
                            "invalid_format (undecodable) / profile_cover_blocked_by_content_safety / storage_error.",
                            status,
                            fileName,
                            bodyExcerpt);
                    }

                    return null;
                }

                var payload = await response.Content.ReadFromJsonAsync<UploadProfileCoverResponseDto>(ct);
                logger.LogInformation(
                    "UploadProfileCoverAsync succeeded fileName={FileName} url={Url}.",
                    fileName,
                    payload?.CoverImageUrl);
                return payload?.CoverImageUrl;
            }
            catch (Exception ex) when (IsTransientNetworkException(ex))
            {
                logger.LogWarning(
                    ex,
                    "UploadProfileCoverAsync transient failure fileName={FileName} type={ExceptionType}.",
                    fileName,
                    ex.GetType().Name);
                return null;
            }
            catch (Exception ex)
            {
                logger.LogError(
                    ex,
                    "UploadProfileCoverAsync unexpected exception fileName={FileName} type={ExceptionType}.",
                    fileName,
                    ex.GetType().Name);
                return null;
            }
        }

        /// <summary>
        /// Returns true for any 2xx status. Non-success statuses and all caught exceptions give
        /// false, with the status and body excerpt logged in the first case.
        /// </summary>
        public async Task<bool> DeleteProfileCoverAsync(CancellationToken ct = default)
        {
            try
            {
                // The delete goes through httpClient, not UploadClient, because it sends no
                // multipart body.
                var response = await httpClient.DeleteAsync("api/profile/cover", ct);
                if (!response.IsSuccessStatusCode)
                {
                    var bodyExcerpt = await ReadBodyExcerptAsync(response, ct);
                    logger.LogWarning(
                        "DeleteProfileCoverAsync failed status={Status} body={Body}.",
                        (int)response.StatusCode,
                        bodyExcerpt);
                    return false;
                }

                return true;
            }
            catch (Exception ex) when (IsTransientNetworkException(ex))
            {
                logger.LogWarning(
                    ex,
                    "DeleteProfileCoverAsync transient failure type={ExceptionType}.",
                    ex.GetType().Name);
                return false;
            }
            catch (Exception ex)
            {
                logger.LogError(
                    ex,
                    "DeleteProfileCoverAsync unexpected exception type={ExceptionType}.",
                    ex.GetType().Name);
                return false;
            }
        }

        /// <summary>
        /// Has no try/catch. Network failures, cancellation and deserialisation errors therefore
        /// reach the caller as exceptions, while non-success statuses return null.
        /// </summary>
        public async Task<ProfileDetailsDto?> GetProfileDetailsAsync(int authorId, CancellationToken ct = default)
        {
            var response = await httpClient.GetAsync($"api/authors/{authorId}/profile", ct);
            if (!response.IsSuccessStatusCode)
            {
                // Unknown author or any other failed request
                return null;
            }

            // A JSON null body also yields null, the same as a failed request.
            return await response.Content.ReadFromJsonAsync<ProfileDetailsDto>(ct);
        }

        public async Task<ProfileFollowingDto?> GetAuthorFollowingAsync(int authorId, int skip, int take, CancellationToken ct = default)
        {
            try
            {
                // skip and take go unchecked into the query string, so paging limits are enforced
                // only by the server.
                var response = await httpClient.GetAsync(
                    $"api/authors/{authorId}/following?skip={skip}&take={take}",
                    ct);
                if (!response.IsSuccessStatusCode)
                {
                    return null;
                }

                return await response.Content.ReadFromJsonAsync<ProfileFollowingDto>(ct);
            }
            catch (Exception ex)
            {
                // This catch-all also catches OperationCanceledException, so a cancelled call
                // returns null instead of throwing.
                logger.LogWarning(ex,
                    "GetAuthorFollowingAsync failed for authorId={AuthorId}.",
                    authorId);
                return null;
            }
        }

        /// <summary>
        /// Never returns null. A failed call or a null body gives an empty list, so callers can
        /// iterate the result directly.
        /// </summary>
        public async Task<IReadOnlyList<ProfileHighlightDto>> GetAuthorHighlightsAsync(int authorId, CancellationToken ct = default)
        {
            try
            {
                // GetFromJsonAsync throws HttpRequestException for a non-success status, so an
                // HTTP failure lands in the catch below rather than returning null.
                var highlights = await httpClient.GetFromJsonAsync<List<ProfileHighlightDto>>(
                    $"api/authors/{authorId}/highlights",
                    ct);

                // A literal JSON null body deserialises to null and is replaced by a new empty
                // list.
                return highlights ?? new List<ProfileHighlightDto>();
            }
            catch (Exception ex)
            {
                logger.LogWarning(ex,
                    "GetAuthorHighlightsAsync failed for authorId={AuthorId}.",
                    authorId);
                // Every caught exception, cancellation included, is logged and turned into an
                // empty array. An empty result therefore does not show whether the author has no
                // highlights or the call failed.
                return Array.Empty<ProfileHighlightDto>();
            }
        }
    }
}
