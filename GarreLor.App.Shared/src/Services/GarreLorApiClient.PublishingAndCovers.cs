/*
 * Wraps the story API's publishing, serialization, subscription, tag search and cover endpoints as
 * async methods that turn a call into one HTTP request and map the outcome to a bool, a nullable
 * DTO or a result record. Plain reads and updates go through httpClient, publish and chapter
 * release through MutationClient, cover uploads through UploadClient, and chapter delete through
 * SendRetryableAsync, all logging to the shared logger. Apart from ReorderDraftChaptersAsync,
 * which has no catch, and DeleteDraftChapterAsync, which lets a requested cancellation escape,
 * each public method catches exceptions and reports them as false, null, an empty list or a failed
 * result. The publish and both serialization methods share NormalizeInstallmentDate, so a
 * next-installment date reaches the server as midnight of its calendar day marked Utc. On the
 * cover side, GenerateDraftCoversAsync fills a gallery, GetDraftCoversAsync reads it back, and
 * SelectDraftCoverAsync turns one candidate into the draft's cover.
 */
using System.Net.Http.Json;
using System.Threading;
using Microsoft.Extensions.Logging;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Services;

public partial class GarreLorApiClient : IGarreLorApiClient
{
    /// <summary>
    /// Deletes a draft chapter: returns true on success, false on any failure.
    /// Only a cancellation requested through <paramref name="ct"/> propagates.
    /// </summary>
    public async Task<bool> DeleteDraftChapterAsync(int draftId, int chapterId, CancellationToken ct = default)
    {
        // Declared outside the try so the status check after the catch can read it; once the catch
        // returns, the code below runs only when a response actually arrived.
        HttpResponseMessage response;
        try
        {
            // Unlike the other calls here, the delete goes through SendRetryableAsync with no JSON
            // body and a reason string. Anything it throws is handled by the filtered catch below.
            response = await SendRetryableAsync(
                HttpMethod.Delete,
                $"api/stories/drafts/{draftId}/chapters/{chapterId}",
                jsonBody: null,
                reason: "chapter delete is idempotent on the server (AlreadyDeleted -> 204)",
                ct);
        }
        catch (Exception ex) when (!ct.IsCancellationRequested)
        {
            // The filter matches only while ct is not cancelled, so an OperationCanceledException
            // from a requested cancellation reaches the caller. Any other exception, including a
            // timeout that fires while ct is unsignalled, is logged and becomes false.
            logger.LogWarning(ex, "DeleteDraftChapterAsync threw draftId={DraftId} chapterId={ChapterId} — reporting it as not deleted; the caller reloads the chapter list.", draftId, chapterId);
            return false;
        }

        // A non-2xx status is the second failure path. The body excerpt is read only here, so the
        // log carries the server's reason next to the numeric status.
        if (!response.IsSuccessStatusCode)
        {
            var body = await ReadBodyExcerptAsync(response, ct);
            logger.LogWarning("DeleteDraftChapterAsync failed draftId={DraftId} chapterId={ChapterId} status={Status} bodyExcerpt={Body}",
                draftId, chapterId, (int)response.StatusCode, body);
            return false;
        }
        // IsSuccessStatusCode covers 200–299, so a 204 with an empty body counts as deleted.
        return true;
    }

    /// <summary>
    /// Sends the new order as a JSON PUT on httpClient. With no try/catch, network exceptions and
    /// cancellation reach the caller; only a non-2xx status is turned into a logged false.
    /// </summary>
    public async Task<bool> ReorderDraftChaptersAsync(int draftId, ReorderChaptersDto dto, CancellationToken ct = default)
    {
        var response = await httpClient.PutAsJsonAsync($"api/stories/drafts/{draftId}/chapters/order", dto, ct);
        if (!response.IsSuccessStatusCode)
        {
            var body = await ReadBodyExcerptAsync(response, ct);
            logger.LogWarning("ReorderDraftChaptersAsync failed draftId={DraftId} status={Status} bodyExcerpt={Body}",
                draftId, (int)response.StatusCode, body);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Returns a PublishResultDto on every path: the server's own DTO for 2xx and 400, otherwise a
    /// failed DTO whose only error sits under the "_general" key. Because the catch has no filter,
    /// even a cancelled ct ends in a failed DTO rather than an exception.
    /// </summary>
    public async Task<PublishResultDto> PublishDraftAsync(
        int draftId,
        string? slug = null,
        EnableAudioRequestDto? audio = null,
        int? pseudonymId = null,
        bool? isSerialized = null,
        DateTime? nextInstallmentExpectedAt = null,
        CancellationToken ct = default)
    {
        // The serialization intent rides the publish request together with the
        // normalized next-installment date.
        var request = new PublishRequestDto(
            slug,
            audio,
            pseudonymId,
            isSerialized,
            NormalizeInstallmentDate(nextInstallmentExpectedAt));
        // Publish is NOT idempotent, so it is sent once without retries. Any
        // failure is turned into a failed result instead of escaping into Blazor.
        try
        {
            // Publish uses MutationClient, not httpClient, and the serialized request carries
            // every optional argument, including nulls, as fields of PublishRequestDto.
            var response = await MutationClient.PostAsJsonAsync($"api/stories/drafts/{draftId}/publish", request, ct);
            // Server returns 400 with PublishResultDto for validation errors.
            if (!response.IsSuccessStatusCode && response.StatusCode != System.Net.HttpStatusCode.BadRequest)
            {
                // Defensive: surface as a non-success PublishResultDto so the UI shows a
                // generic error instead of crashing. The most common cause is a 401/403
                // (bearer token missing) or a server error.
                logger.LogWarning(
                    "PublishDraftAsync non-success draftId={DraftId} status={Status}. " +
                    "Most likely cause: bearer token not attached (401/403) or server crash (5xx). " +
                    "Returning a safe failure DTO so the wizard surfaces a generic 'try again' toast " +
                    "instead of throwing into the click handler and terminating the circuit.",
                    draftId, (int)response.StatusCode);
                // Reached for every non-2xx status except 400, such as 401, 404 or 503. Each one
                // gets the same generic message, and the real status appears only in the log.
                return new PublishResultDto(false, new Dictionary<string, string>
                {
                    ["_general"] = "Publish failed. Please try again.",
                });
            }
            // Both 2xx and 400 are parsed as PublishResultDto, so the server's validation errors
            // reach the wizard unchanged. A JSON null body gives the "Network error" fallback,
            // while an empty or malformed body throws and lands in the catch.
            return await response.Content.ReadFromJsonAsync<PublishResultDto>(ct)
                ?? new PublishResultDto(false, new Dictionary<string, string> { ["_general"] = "Network error" });
        }
        catch (Exception ex)
        {
            // Keep the wizard alive on any exception; transient network failures
            // are logged at Warning, everything else at Error.
            if (IsTransientNetworkException(ex))
                logger.LogWarning(ex, "PublishDraftAsync transient network failure draftId={DraftId}", draftId);
            else
                logger.LogError(ex, "PublishDraftAsync threw — circuit-terminating exception suppressed. draftId={DraftId}", draftId);
            // The same failure DTO as the status branch above, so the caller sees one shape
            // whether the request failed with a status or with an exception.
            return new PublishResultDto(false, new Dictionary<string, string>
            {
                ["_general"] = "Publish failed. Please try again.",
            });
        }
    }

    /// <summary>
    /// pseudonymId may be null and is sent as-is inside SetAttributionRequestDto. A non-2xx status
    /// returns false without a log line, unlike the methods that read a body excerpt. Exceptions,
    /// cancellation included, are logged and return false.
    /// </summary>
    public async Task<bool> SetStoryAttributionAsync(int storyId, int? pseudonymId, CancellationToken ct = default)
    {
        try
        {
            var body = new SetAttributionRequestDto(pseudonymId);
            var response = await httpClient.PutAsJsonAsync($"api/stories/{storyId}/attribution", body, ct);
            // True for any 2xx; the response body is not read.
            return response.IsSuccessStatusCode;
        }
        catch (Exception ex)
        {
            // The unfiltered catch also takes OperationCanceledException, so a cancelled call is
            // logged here as a failure.
            logger.LogWarning(ex, "SetStoryAttributionAsync failed for story {StoryId}", storyId);
            return false;
        }
    }

    /// <summary>
    /// Same shape as SetStoryAttributionAsync: a JSON PUT whose result is only the status code,
    /// with exceptions swallowed into false.
    /// </summary>
    public async Task<bool> SetAllowPersonalNarrationsAsync(int storyId, bool allow, CancellationToken ct = default)
    {
        try
        {
            var body = new SetAllowPersonalNarrationsRequest(allow);
            var response = await httpClient.PutAsJsonAsync(
                $"api/stories/{storyId}/allow-personal-narrations", body, ct);
            return response.IsSuccessStatusCode;
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "SetAllowPersonalNarrationsAsync failed for story {StoryId}", storyId);
            return false;
        }
    }

    /// <summary>
    /// Releases one chapter through MutationClient. A non-2xx status is logged with the body
    /// excerpt and any exception is logged without it; both paths return false.
    /// </summary>
    public async Task<bool> ReleaseChapterAsync(int storyId, int chapterId, CancellationToken ct = default)
    {
        try
        {
            // Passing null content sends the POST with no body; the IDs travel only in the route.
            var response = await MutationClient.PostAsync($"api/stories/{storyId}/chapters/{chapterId}/release", null, ct);
            if (!response.IsSuccessStatusCode)
            {
                var body = await ReadBodyExcerptAsync(response, ct);
                logger.LogWarning("ReleaseChapterAsync failed storyId={StoryId} chapterId={ChapterId} status={Status} bodyExcerpt={Body}",
                    storyId, chapterId, (int)response.StatusCode, body);
                return false;
            }
            return true;
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "ReleaseChapterAsync failed for story {StoryId} chapter {ChapterId}", storyId, chapterId);
            return false;
        }
    }

    /// <summary>
    /// The date is optional; null passes through NormalizeInstallmentDate unchanged and is
    /// serialized as null in ConvertToSerialRequestDto.
    /// </summary>
    public async Task<bool> ConvertStoryToSerialAsync(
        int storyId,
        DateTime? nextInstallmentExpectedAt = null,
        CancellationToken ct = default)
    {
        try
        {
            // Building the request inside the try means a failure while normalizing or serializing
            // also ends as false.
            var request = new ConvertToSerialRequestDto(NormalizeInstallmentDate(nextInstallmentExpectedAt));
            var response = await httpClient.PostAsJsonAsync(
                $"api/stories/{storyId}/serialization/convert", request, ct);
            if (!response.IsSuccessStatusCode)
            {
                var body = await ReadBodyExcerptAsync(response, ct);
                logger.LogWarning(
                    "ConvertStoryToSerialAsync failed storyId={StoryId} status={Status} bodyExcerpt={Body}",
                    storyId, (int)response.StatusCode, body);
                return false;
            }
            return true;
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "ConvertStoryToSerialAsync failed for story {StoryId}", storyId);
            return false;
        }
    }

    /// <summary>
    /// Unlike ConvertStoryToSerialAsync, the date parameter has no default, so callers must pass it
    /// even when it is null; the flag and the normalized date go together in one PUT.
    /// </summary>
    public async Task<bool> SetStorySerializationAsync(
        int storyId,
        bool isSerialized,
        DateTime? nextInstallmentExpectedAt,
        CancellationToken ct = default)
    {
        try
        {
            var request = new SetSerializationRequestDto(
                isSerialized,
                NormalizeInstallmentDate(nextInstallmentExpectedAt));
            var response = await httpClient.PutAsJsonAsync(
                $"api/stories/{storyId}/serialization", request, ct);
            if (!response.IsSuccessStatusCode)
            {
                var body = await ReadBodyExcerptAsync(response, ct);
                logger.LogWarning(
                    "SetStorySerializationAsync failed storyId={StoryId} isSerialized={IsSerialized} status={Status} bodyExcerpt={Body}",
                    storyId, isSerialized, (int)response.StatusCode, body);
                return false;
            }
            return true;
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "SetStorySerializationAsync failed for story {StoryId}", storyId);
            return false;
        }
    }

    /// <summary>
    /// Keeps only the calendar day: the time is dropped and Kind is set to Utc. For example, 18:45
    /// Local on some day becomes 00:00 Utc on that same day. Null passes through unchanged.
    /// </summary>
    private static DateTime? NormalizeInstallmentDate(DateTime? value)
    {
        if (value is null)
        {
            return null;
        }
        // SpecifyKind only relabels Kind without converting the instant. ToUniversalTime could
        // move a late-evening local value onto the next or previous day.
        return DateTime.SpecifyKind(value.Value.Date, DateTimeKind.Utc);
    }

    /// <summary>
    /// POST with no body creates the subscription. A non-2xx status and an exception both return
    /// false, so callers cannot tell from the bool which one happened.
    /// </summary>
    public async Task<bool> SubscribeToStoryAsync(int storyId, CancellationToken ct = default)
    {
        try
        {
            var response = await httpClient.PostAsync($"api/stories/{storyId}/subscription", content: null, ct);
            if (!response.IsSuccessStatusCode)
            {
                var body = await ReadBodyExcerptAsync(response, ct);
                logger.LogWarning("SubscribeToStoryAsync failed storyId={StoryId} status={Status} bodyExcerpt={Body}",
                    storyId, (int)response.StatusCode, body);
                return false;
            }
            return true;
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "SubscribeToStoryAsync failed for story {StoryId}", storyId);
            return false;
        }
    }

    public async Task<bool> UnsubscribeFromStoryAsync(int storyId, CancellationToken ct = default)
    {
        try
        {
            // The same route as the subscribe call with DELETE, so the pair toggles one server
            // resource.
            var response = await httpClient.DeleteAsync($"api/stories/{storyId}/subscription", ct);
            if (!response.IsSuccessStatusCode)
            {
                var body = await ReadBodyExcerptAsync(response, ct);
                logger.LogWarning("UnsubscribeFromStoryAsync failed storyId={StoryId} status={Status} bodyExcerpt={Body}",
                    storyId, (int)response.StatusCode, body);
                return false;
            }
            return true;
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "UnsubscribeFromStoryAsync failed for story {StoryId}", storyId);
            return false;
        }
    }

    /// <summary>
    /// false stands for not subscribed, a non-2xx status, a JSON null body, a null IsSubscribed
    /// source and any exception alike.
    /// </summary>
    public async Task<bool> IsSubscribedToStoryAsync(int storyId, CancellationToken ct = default)
    {
        try
        {
            var response = await httpClient.GetAsync($"api/stories/{storyId}/subscription", ct);
            if (!response.IsSuccessStatusCode)
            {
                var body = await ReadBodyExcerptAsync(response, ct);
                logger.LogWarning("IsSubscribedToStoryAsync failed storyId={StoryId} status={Status} bodyExcerpt={Body}",
                    storyId, (int)response.StatusCode, body);
                return false;
            }
            var dto = await response.Content.ReadFromJsonAsync<StorySubscriptionDto>(ct);
            // A null dto falls back to false rather than throwing.
            return dto?.IsSubscribed ?? false;
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "IsSubscribedToStoryAsync failed for story {StoryId}", storyId);
            return false;
        }
    }

    /// <summary>Tag autocomplete for the draft editor's tag input.</summary>
    public async Task<IReadOnlyList<TagDto>> SearchTagsAsync(string query, int limit = 10, CancellationToken ct = default)
    {
        try
        {
            // A null query becomes an empty q. EscapeDataString percent-encodes the text, so "sci
            // fi&x" is sent as "sci%20fi%26x" and cannot add query parameters. limit is sent
            // unchecked.
            var uri = $"api/tags?q={Uri.EscapeDataString(query ?? string.Empty)}&limit={limit}";
            // A JSON null body becomes a new empty list.
            return await httpClient.GetFromJsonAsync<List<TagDto>>(uri, ct) ?? new List<TagDto>();
        }
        catch
        {
            // The bare catch swallows everything, cancellation and JSON errors included, so the
            // autocomplete sees an empty result instead of an error.
            return Array.Empty<TagDto>();
        }
    }

    /// <summary>AI-generate a back-cover synopsis for a draft story. Non-idempotent
    /// (re-running replaces the synopsis), so single attempt — mirrors
    /// <see cref="PublishDraftAsync"/>.</summary>
    public async Task<bool> GenerateDraftDescriptionAsync(int draftId, string tone, CancellationToken ct = default)
    {
        try
        {
            // Only the status is reported; the generated text is not read from this response.
            var response = await httpClient.PostAsJsonAsync(
                $"api/stories/drafts/{draftId}/generate-description",
                new GenerateDescriptionRequestDto(tone), ct);
            return response.IsSuccessStatusCode;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>Cheap status poll. Returns null on any non-success.</summary>
    public async Task<CoverGenerationStatusDto?> GetCoverStatusAsync(int draftId, CancellationToken ct = default)
    {
        try
        {
            // Any non-2xx status gives null, and the bare catch maps exceptions, cancellation and
            // bad JSON to null as well, so a poller sees a single "no status" outcome.
            var response = await httpClient.GetAsync($"api/stories/drafts/{draftId}/cover-status", ct);
            if (!response.IsSuccessStatusCode) return null;
            return await response.Content.ReadFromJsonAsync<CoverGenerationStatusDto>(ct);
        }
        catch { return null; }
    }

    /// <summary>Fetch the gallery without generating. Returns null on error.</summary>
    public async Task<CoverCandidatesListDto?> GetDraftCoversAsync(int draftId, CancellationToken ct = default)
    {
        try
        {
            // The same null-on-anything pattern as GetCoverStatusAsync, reading the stored gallery
            // without starting a generation.
            var response = await httpClient.GetAsync($"api/stories/drafts/{draftId}/covers", ct);
            if (!response.IsSuccessStatusCode) return null;
            return await response.Content.ReadFromJsonAsync<CoverCandidatesListDto>(ct);
        }
        catch { return null; }
    }

    /// <summary>
    /// Generate cover candidates (gallery). Returns the generated candidates on success,
    /// an empty response on rate-limit (429), the server's response body on conflict (409),
    /// or null on any other failure. A candidate is picked as the story's cover via
    /// <see cref="SelectDraftCoverAsync"/>.
    /// </summary>
    /// <param name="useDescription">Intent for the description→cover control: true=Chained,
    /// false=Independent, null=Off.</param>
    public async Task<GenerateCoversResponseDto?> GenerateDraftCoversAsync(int draftId, string tone, string? refinement, bool useCategoryContext, string? customText, bool? useDescription = null, bool transparent = false, bool composeFullCover = false, CancellationToken ct = default)
    {
        try
        {
            // The parameters map one-to-one, in order, onto GenerateCoversRequestDto, so the
            // default transparent and composeFullCover values of false are sent explicitly.
            var response = await httpClient.PostAsJsonAsync(
                $"api/stories/drafts/{draftId}/generate-covers",
                new GenerateCoversRequestDto(tone, refinement, useCategoryContext, customText, useDescription, transparent, composeFullCover), ct);
            // 429 = a generation limit was reached. Return an empty response instead of null
            // so the caller can tell the limit apart from a failure.
            if (response.StatusCode == System.Net.HttpStatusCode.TooManyRequests)
                return new GenerateCoversResponseDto(System.Array.Empty<CoverCandidateDto>(), 0);
            // 409 = per-story cap reached; the response body carries the current gallery,
            // so surface it to the caller.
            if (response.StatusCode == System.Net.HttpStatusCode.Conflict)
                return await response.Content.ReadFromJsonAsync<GenerateCoversResponseDto>(ct)
                    ?? new GenerateCoversResponseDto(System.Array.Empty<CoverCandidateDto>(), 0);
            // Order matters: 429 and 409 are checked before IsSuccessStatusCode, otherwise both
            // would collapse into null here.
            if (!response.IsSuccessStatusCode) return null;
            // A 2xx with a JSON null body also returns null, which the caller cannot tell apart
            // from a failure.
            return await response.Content.ReadFromJsonAsync<GenerateCoversResponseDto>(ct);
        }
        catch
        {
            // Covers cancellation as well as malformed 409 or 2xx bodies, since ReadFromJsonAsync
            // throws on invalid JSON.
            return null;
        }
    }

    /// <summary>
    /// POST with no body, returning the parsed EnsureCoverResponseDto on 2xx and null on any other
    /// status or any exception, without logging.
    /// </summary>
    public async Task<EnsureCoverResponseDto?> EnsureDraftCoverAsync(int draftId, CancellationToken ct = default)
    {
        try
        {
            var response = await httpClient.PostAsync(
                $"api/stories/drafts/{draftId}/ensure-cover", content: null, ct);
            if (!response.IsSuccessStatusCode) return null;
            return await response.Content.ReadFromJsonAsync<EnsureCoverResponseDto>(ct);
        }
        catch { return null; }
    }

    /// <summary>Promote a cached gallery candidate to the draft's cover.
    /// Returns the new URL on success, or null on failure.</summary>
    public async Task<string?> SelectDraftCoverAsync(int draftId, int candidateId, CancellationToken ct = default)
    {
        try
        {
            // Only candidateId travels in the body; the draft is named by the route.
            var response = await httpClient.PostAsJsonAsync(
                $"api/stories/drafts/{draftId}/select-cover",
                new SelectCoverRequestDto(candidateId), ct);
            if (!response.IsSuccessStatusCode)
            {
                // Log the status and body excerpt so a selection that fails is diagnosable
                // instead of being returned as null silently.
                var body = await ReadBodyExcerptAsync(response, ct);
                logger.LogWarning(
                    "SelectDraftCoverAsync failed draftId={DraftId} candidateId={CandidateId} status={Status} body={Body}.",
                    draftId, candidateId, (int)response.StatusCode, body);
                return null;
            }
            var json = await response.Content.ReadFromJsonAsync<SelectCoverResponseDto>(ct);
            // A 2xx with a null body or a null CoverUrl also returns null, the same value as a
            // failure.
            return json?.CoverUrl;
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            // Transient network failures are logged at Warning.
            logger.LogWarning(ex,
                "SelectDraftCoverAsync transient failure draftId={DraftId} type={ExceptionType}.",
                draftId, ex.GetType().Name);
            // The transient filter is tried first. Exceptions it rejects fall through to the
            // Error-level catch below, so both catches return null and differ only in log level.
            return null;
        }
        catch (Exception ex)
        {
            logger.LogError(ex,
                "SelectDraftCoverAsync unexpected exception draftId={DraftId} type={ExceptionType}.",
                draftId, ex.GetType().Name);
            return null;
        }
    }

    /// <summary>Category-cover gallery for a draft. Null on read failure.</summary>
    public async Task<CategoryCoversListDto?> GetCategoryCoversAsync(int draftId, CancellationToken ct = default)
    {
        try
        {
            // Reads the category gallery. Any non-2xx status, exception or cancellation gives
            // null, and none of them is logged.
            var response = await httpClient.GetAsync($"api/stories/drafts/{draftId}/category-covers", ct);
            if (!response.IsSuccessStatusCode) return null;
            return await response.Content.ReadFromJsonAsync<CategoryCoversListDto>(ct);
        }
        catch { return null; }
    }

    /// <summary>Persist the selected category gallery entry as the story's category cover.
    /// Returns the stored URL on success, or null on failure — mirrors <see cref="SelectDraftCoverAsync"/>.</summary>
    public async Task<string?> SetCategoryCoverAsync(int draftId, string blobName, CancellationToken ct = default)
    {
        try
        {
            // The chosen entry is named by blobName in SetCategoryCoverRequestDto, not by a
            // candidate id as in SelectDraftCoverAsync.
            var response = await httpClient.PostAsJsonAsync(
                $"api/stories/drafts/{draftId}/category-cover",
                new SetCategoryCoverRequestDto(blobName), ct);
            if (!response.IsSuccessStatusCode)
            {
                var body = await ReadBodyExcerptAsync(response, ct);
                logger.LogWarning(
                    "SetCategoryCoverAsync failed draftId={DraftId} blob={Blob} status={Status} body={Body}.",
                    draftId, blobName, (int)response.StatusCode, body);
                return null;
            }
            // The reply is read as SelectCoverResponseDto, so success takes its URL from the same
            // CoverUrl field as SelectDraftCoverAsync.
            var json = await response.Content.ReadFromJsonAsync<SelectCoverResponseDto>(ct);
            return json?.CoverUrl;
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex, "SetCategoryCoverAsync transient failure draftId={DraftId}.", draftId);
            return null;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "SetCategoryCoverAsync unexpected exception draftId={DraftId}.", draftId);
            return null;
        }
    }

    /// <inheritdoc />
    public async Task<CoverUploadResult> UploadCoverAsync(int draftId, Stream fileStream, string fileName, CancellationToken ct = default)
    {
        try
        {
            // Disposing the multipart content after the request also disposes its StreamContent
            // and therefore fileStream, so the caller's stream is closed when this method returns.
            using var content = new MultipartFormDataContent();
            // The form field is named "file" and carries the caller's fileName; the stream is
            // wrapped, not copied first.
            content.Add(new StreamContent(fileStream), name: "file", fileName: fileName);
            // Uploads go through UploadClient rather than httpClient.
            var response = await UploadClient.PostAsync(
                $"api/stories/drafts/{draftId}/upload-cover", content, ct);
            if (!response.IsSuccessStatusCode)
            {
                var body = await ReadBodyExcerptAsync(response, ct);
                var statusCode = (int)response.StatusCode;
                // errorCode is parsed on both the auth branch and the general branch and returned
                // in either case; only the log wording depends on the status.
                var errorCode = TryParseErrorCode(body);
                // 401/403 are expected when the user's session has gone stale, so they
                // get their own message pointing at the re-login prompt.
                if (statusCode is 401 or 403)
                {
                    logger.LogWarning(
                        "UploadCoverAsync auth-rejected status={Status} draftId={DraftId} fileName={FileName} body={Body}. Session likely expired — the SessionExpiredBanner prompts re-login.",
                        statusCode, draftId, fileName, body);
                }
                else
                {
                    logger.LogWarning(
                        "UploadCoverAsync failed status={Status} draftId={DraftId} fileName={FileName} error={ErrorCode} body={Body}. Server error codes: no_file / file_too_large (>5MB) / invalid_format (undecodable) / cover_blocked_by_content_safety / not_a_draft / storage_error.",
                        statusCode, draftId, fileName, errorCode, body);
                }
                // Carries no URL, the parsed code and the real HTTP status, for example (null,
                // code, 403) for a stale session.
                return new CoverUploadResult(null, errorCode, statusCode);
            }
            var json = await response.Content.ReadFromJsonAsync<UploadCoverResponseDto>(ct);
            logger.LogInformation(
                "UploadCoverAsync succeeded draftId={DraftId} fileName={FileName} url={Url}.",
                draftId, fileName, json?.CoverUrl);
            // Success reports 200 whatever the actual 2xx status was, and the URL is null if the
            // body parses to null.
            return new CoverUploadResult(json?.CoverUrl, null, 200);
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            // Transient network failures are logged at Warning.
            logger.LogWarning(ex,
                "UploadCoverAsync transient failure draftId={DraftId} fileName={FileName} type={ExceptionType} inner={InnerType} message={Message}.",
                draftId, fileName, ex.GetType().Name, ex.InnerException?.GetType().Name, ex.Message);
            // Exception paths report status 0 with a fixed code, "network" here and "unexpected"
            // below, so callers can tell them apart from HTTP failures, which always carry a real
            // status.
            return new CoverUploadResult(null, "network", 0);
        }
        catch (Exception ex)
        {
            logger.LogError(ex,
                "UploadCoverAsync unexpected exception draftId={DraftId} fileName={FileName} type={ExceptionType} inner={InnerType} message={Message}.",
                draftId, fileName, ex.GetType().Name, ex.InnerException?.GetType().Name, ex.Message);
            // Cancellation ends here too unless IsTransientNetworkException matches it, so a
            // cancelled upload returns a result instead of throwing.
            return new CoverUploadResult(null, "unexpected", 0);
        }
    }

    /// <inheritdoc />
    public async Task<CoverDesignStateDto?> GetCoverDesignAsync(int storyId, CancellationToken ct = default)
    {
        try
        {
            // storyId fills the drafts/{id} slot of the route, the same position that draftId
            // fills in the other cover calls.
            var response = await httpClient.GetAsync($"api/stories/drafts/{storyId}/cover/design", ct);
            if (!response.IsSuccessStatusCode)
            {
                // A 401 here means no bearer token was forwarded. The caller treats null
                // silently, so log it once at Warning to make the cause visible.
                if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    logger.LogWarning(
                        "GetCoverDesignAsync auth-rejected storyId={StoryId} status=401. The bearer token never reached the API: WebBearerTokenHandler couldn't pull a token from HttpContext (prerender) or from the AsyncLocal circuit cache (interactive). Verify the page handler reads AuthState before calling GetCoverDesignAsync so BlazorCircuitUserContext.Sub is republished.",
                        storyId);
                }
                // Every non-2xx status returns null, but only 401 writes a log line; 403, 404 and
                // 5xx return null without one.
                return null;
            }
            // A JSON null body also yields null, the same value the failure paths return.
            return await response.Content.ReadFromJsonAsync<CoverDesignStateDto>(ct);
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex,
                "GetCoverDesignAsync transient failure storyId={StoryId} type={ExceptionType}.",
                storyId, ex.GetType().Name);
            return null;
        }
        catch (Exception ex)
        {
            // Anything the transient filter rejects ends here, so this method returns null for
            // every exception instead of propagating.
            logger.LogError(ex,
                "GetCoverDesignAsync unexpected exception storyId={StoryId} type={ExceptionType}.",
                storyId, ex.GetType().Name);
            return null;
        }
    }
}
