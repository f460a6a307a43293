/*
 * Wraps a group of server endpoints as async methods on the partial API client: BLG social-share
 * drafts, shared-voice audio, personal narration renditions, story audio versions, PVC voice
 * enrolment and verification, a finance PDF export and credit-grant options. Each method builds a
 * relative URL with invariant-culture numbers and sends it through one of the class's shared
 * clients. Most calls use httpClient, JSON creation calls use MutationClient, and multipart audio
 * uploads use UploadClient. The response becomes a small typed result. Every method catches
 * exceptions and returns a fallback value (null, false, an empty list or a failure record) instead
 * of throwing. Most failures are logged through the shared logger. The PVC methods address one
 * voice by id across sample upload and removal, submission, captcha download and verification.
 */
using System.Globalization;
using System.Net.Http.Json;
using Microsoft.Extensions.Logging;
using GarreLor.Shared.DTOs;
using GarreLor.Shared.DTOs.Admin;
using GarreLor.Shared.DTOs.BabyLoveGrowth;

namespace GarreLor.App.Shared.Services;

public partial class GarreLorApiClient : IGarreLorApiClient
{
    // ---- BabyLoveGrowth ----

    /// <summary>
    /// Approves a BLG social-share draft and publishes the post via
    /// <c>POST api/admin/blg-articles/social-drafts/{id}/approve</c>.
    /// </summary>
    public async Task<BlgSocialShareDraftApproveResult> ApproveAndPostBlgSocialShareDraftAsync(int draftId, CancellationToken ct = default)
    {
        // The whole exchange sits inside the try, so transport errors and deserialisation errors
        // both end in the ProviderError result of the catch below instead of reaching the caller.
        try
        {
            // Formatting with the invariant culture keeps the path segment independent of the
            // current culture's number settings, such as its negative sign.
            var url = $"api/admin/blg-articles/social-drafts/{draftId.ToString(CultureInfo.InvariantCulture)}/approve";
            // A null content sends an empty POST, so the draft id in the path is the only input
            // the server receives.
            var response = await httpClient.PostAsync(url, null, ct);

            if (response.IsSuccessStatusCode)
            {
                // A 2xx response with a JSON null body deserialises to null. That case falls back
                // to a ProviderError outcome rather than returning null, so callers always get a result
                // object.
                var ok = await response.Content.ReadFromJsonAsync<BlgSocialShareDraftApproveResult>(ct);
                return ok ?? new BlgSocialShareDraftApproveResult(BlgSocialShareDraftApproveOutcome.ProviderError, null, null);
            }

            // The status is cast to int so the switch below can match plain numbers such as 404 or
            // 502.
            var status = (int)response.StatusCode;
            // The failure body is read once as text so both the error code and the human-readable
            // reason can be taken from the same string.
            var bodyText = await response.Content.ReadAsStringAsync(ct);
            var errorCode = TryParseErrorCode(bodyText);
            var reason = TryParseErrorReason(bodyText);
            logger.LogWarning(
                "ApproveAndPostBlgSocialShareDraftAsync failed draftId={DraftId} status={Status} error={Error} reason={Reason}",
                draftId, status, errorCode, reason);

            // The tuple switch matches status and error code together. Any 404 is NotFound
            // whatever its code. A 409 becomes InvalidState only with "wrong_status", and a 502
            // becomes PublishFailed only with "post_failed". Anything else becomes ProviderError,
            // for example (409, null), (500, "x") or (422, "no_connection").
            var outcome = (status, errorCode) switch
            {
                (404, _) => BlgSocialShareDraftApproveOutcome.NotFound,
                (409, "wrong_status") => BlgSocialShareDraftApproveOutcome.InvalidState,
                (422, "no_connection") => BlgSocialShareDraftApproveOutcome.ProviderError,
                (502, "post_failed") => BlgSocialShareDraftApproveOutcome.PublishFailed,
                _ => BlgSocialShareDraftApproveOutcome.ProviderError,
            };
            // On failure the parsed reason is passed back to the caller with the mapped outcome,
            // and the middle value stays null.
            return new BlgSocialShareDraftApproveResult(outcome, null, reason);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "ApproveAndPostBlgSocialShareDraftAsync threw draftId={DraftId} — returning Unknown", draftId);
            // A thrown exception yields the same shape as the null-body success case:
            // ProviderError with no reason.
            return new BlgSocialShareDraftApproveResult(BlgSocialShareDraftApproveOutcome.ProviderError, null, null);
        }
    }

    /// <summary>
    /// Marks a BLG social-share draft as dismissed via
    /// <c>POST api/admin/blg-articles/social-drafts/{id}/dismiss</c>.
    /// Returns <c>true</c> on 2xx, <c>false</c> on any other outcome.
    /// </summary>
    public async Task<bool> DismissBlgSocialShareDraftAsync(int draftId, CancellationToken ct = default)
    {
        // Any exception, including cancellation through ct, is turned into false by the catch
        // below.
        try
        {
            var url = $"api/admin/blg-articles/social-drafts/{draftId.ToString(CultureInfo.InvariantCulture)}/dismiss";
            var response = await httpClient.PostAsync(url, null, ct);
            // Only the status code is logged; the failure body is not read, so callers and logs
            // see no server reason here.
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning("DismissBlgSocialShareDraftAsync failed draftId={DraftId} status={Status}",
                    draftId, (int)response.StatusCode);
                return false;
            }
            return true;
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "DismissBlgSocialShareDraftAsync threw draftId={DraftId} — returning false", draftId);
            return false;
        }
    }

    /// <summary>
    /// Posts the listing id and optional idempotency key as JSON through MutationClient to the
    /// story's shared-voice endpoint. It returns true only on a 2xx. A non-2xx answer is not logged
    /// and simply returns false, while exceptions are logged and also return false.
    /// </summary>
    public async Task<bool> EnableSharedVoiceAudioAsync(
        int storyId,
        int listingId,
        string? idempotencyKey = null,
        CancellationToken ct = default)
    {
        try
        {
            var url = $"api/audio/enable-shared-voice/{storyId.ToString(CultureInfo.InvariantCulture)}";
            // A null idempotencyKey is passed through unchanged inside the request record.
            var body = new EnableSharedVoiceRequest(listingId, idempotencyKey);
            var response = await MutationClient.PostAsJsonAsync(url, body, ct);
            return response.IsSuccessStatusCode;
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "EnableSharedVoiceAudioAsync threw storyId={StoryId} listingId={ListingId} — returning false", storyId, listingId);
            return false;
        }
    }

    // ---- Personal narration renditions ----

    /// <summary>
    /// Issues a personal-narration rendition of the story <paramref name="storyId"/>
    /// in the voice <paramref name="voiceId"/>.
    /// </summary>
    public async Task<int?> CreatePersonalNarrationAsync(int storyId, int voiceId, CancellationToken ct = default)
    {
        try
        {
            // The story id goes into the path and the voice id into the query string, both as
            // invariant-culture digits.
            var url = $"api/personal-narration/{storyId.ToString(CultureInfo.InvariantCulture)}?voiceId={voiceId.ToString(CultureInfo.InvariantCulture)}";
            // The JSON body carries a single null value; the voice choice travels only in the
            // query string.
            var body = new CreatePersonalNarrationRequest(null);
            var response = await MutationClient.PostAsJsonAsync(url, body, ct);

            // On a non-2xx the status and reason phrase are logged, the body is not read, and null
            // is returned.
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning(
                    "CreatePersonalNarrationAsync failed storyId={StoryId} voiceId={VoiceId} status={Status} reason={Reason}.",
                    storyId, voiceId, (int)response.StatusCode, response.ReasonPhrase);
                return null;
            }

            // The inner try separates a 2xx with an unreadable body, logged as an error, from
            // transport failures, which the outer catch logs as a warning.
            CreatePersonalNarrationResponse? payload;
            try
            {
                payload = await response.Content.ReadFromJsonAsync<CreatePersonalNarrationResponse>(ct);
            }
            catch (Exception ex)
            {
                logger.LogError(ex,
                    "CreatePersonalNarrationAsync: 2xx but body did not deserialise. storyId={StoryId} voiceId={VoiceId} status={Status}",
                    storyId, voiceId, (int)response.StatusCode);
                return null;
            }
            // The property pattern rejects both a null payload and a non-positive id. For example,
            // PersonalNarrationId 0 gives null and 57 gives 57, so callers can treat any non-null
            // value as a usable id.
            return payload is { PersonalNarrationId: > 0 } ? payload.PersonalNarrationId : null;
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "CreatePersonalNarrationAsync threw storyId={StoryId} voiceId={VoiceId} — returning null", storyId, voiceId);
            return null;
        }
    }

    /// <summary>
    /// Lists the signed-in parent's personal-narration renditions.
    /// </summary>
    public async Task<IReadOnlyList<PersonalNarrationDto>> GetMyRenditionsAsync(CancellationToken ct = default)
    {
        try
        {
            // GetFromJsonAsync throws on a non-2xx status, so server errors take the catch path
            // and come back as an empty list rather than null.
            var renditions = await httpClient.GetFromJsonAsync<List<PersonalNarrationDto>>(
                "api/personal-narration/mine", ct);
            // A JSON null body also becomes an empty list, so callers never receive null from this
            // method.
            return renditions ?? [];
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "GetMyRenditionsAsync threw — returning empty list");
            return [];
        }
    }

    /// <summary>
    /// Fetches a single personal-narration rendition for audio playback.
    /// </summary>
    public async Task<PersonalNarrationPlaybackDto?> GetPersonalNarrationAsync(int id, CancellationToken ct = default)
    {
        try
        {
            var url = $"api/personal-narration/{id.ToString(CultureInfo.InvariantCulture)}";
            var response = await httpClient.GetAsync(url, ct);
            // A non-2xx returns null without logging, so a missing rendition and a server error
            // look the same to the caller.
            if (!response.IsSuccessStatusCode)
            {
                return null;
            }
            // A 2xx whose body is JSON null also yields null here.
            return await response.Content.ReadFromJsonAsync<PersonalNarrationPlaybackDto>(ct);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "GetPersonalNarrationAsync threw id={Id} — returning null", id);
            return null;
        }
    }

    /// <summary>
    /// Generates a share token for a personal narration.
    /// </summary>
    public async Task<string?> ShareRenditionAsync(int id, CancellationToken ct = default)
    {
        try
        {
            var url = $"api/personal-narration/{id.ToString(CultureInfo.InvariantCulture)}/share";
            var response = await httpClient.PostAsync(url, null, ct);
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning(
                    "ShareRenditionAsync failed id={Id} status={Status} reason={Reason}.",
                    id, (int)response.StatusCode, response.ReasonPhrase);
                return null;
            }
            // The reply is read as raw text and parsed with JsonDocument rather than a DTO,
            // because only one property is needed.
            var responseBody = await response.Content.ReadAsStringAsync(ct);
            // The using disposes the JsonDocument, which holds pooled buffers, once the token
            // string has been copied out.
            using var doc = System.Text.Json.JsonDocument.Parse(responseBody);
            // The lookup of "shareToken" is case-sensitive. A missing property gives null. A
            // non-string value or a non-object root makes the JSON calls throw, and the catch
            // turns that into null.
            return doc.RootElement.TryGetProperty("shareToken", out var tokenEl) ? tokenEl.GetString() : null;
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "ShareRenditionAsync threw id={Id} — returning null", id);
            return null;
        }
    }

    /// <summary>
    /// Revokes the share token for a personal narration.
    /// </summary>
    public async Task<bool> UnshareRenditionAsync(int id, CancellationToken ct = default)
    {
        try
        {
            var url = $"api/personal-narration/{id.ToString(CultureInfo.InvariantCulture)}/share";
            // Unsharing reuses the share URL with DELETE, so the same path both creates and
            // revokes the token.
            var response = await httpClient.DeleteAsync(url, ct);
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning(
                    "UnshareRenditionAsync failed id={Id} status={Status} reason={Reason}.",
                    id, (int)response.StatusCode, response.ReasonPhrase);
            }
            // The result mirrors the status whether or not the warning above was written.
            return response.IsSuccessStatusCode;
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "UnshareRenditionAsync threw id={Id} — returning false", id);
            return false;
        }
    }

    /// <summary>
    /// Fetches a shared narration by share token for public playback.
    /// </summary>
    public async Task<PersonalNarrationPlaybackDto?> GetSharedNarrationAsync(string token, CancellationToken ct = default)
    {
        try
        {
            // Escaping keeps the token inside one path segment; for example "a/b?c" becomes
            // "a%2Fb%3Fc". A null token makes EscapeDataString throw, which the catch turns into
            // null.
            var url = $"api/personal-narration/shared/{Uri.EscapeDataString(token)}";
            var response = await httpClient.GetAsync(url, ct);
            if (!response.IsSuccessStatusCode)
            {
                // Non-2xx answers such as an unknown or revoked token return null without logging.
                return null;
            }
            return await response.Content.ReadFromJsonAsync<PersonalNarrationPlaybackDto>(ct);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "GetSharedNarrationAsync threw — returning null");
            return null;
        }
    }

    // ---- Story audio versions ----

    /// <summary>
    /// Creates an audio version for a story via
    /// <c>POST api/audio/versions/{storyId}</c>.
    /// </summary>
    public async Task<AudioVersionCreateResult> CreateAudioVersionAsync(int storyId, CreateAudioVersionRequest req, CancellationToken ct = default)
    {
        try
        {
            // Creation goes through MutationClient with the request serialised as JSON, under the
            // api/audio/versions path that activate and delete also use.
            var url = $"api/audio/versions/{storyId.ToString(CultureInfo.InvariantCulture)}";
            var response = await MutationClient.PostAsJsonAsync(url, req, ct);

            if (!response.IsSuccessStatusCode)
            {
                // A non-2xx reports failure with the real status code and no audio id or version.
                return new AudioVersionCreateResult(false, (int)response.StatusCode, null, null);
            }

            var body = await response.Content.ReadFromJsonAsync<AudioVersionCreateBody>(ct);
            // A 2xx with a JSON null body still reports success, but with both AudioId and Version
            // null, so callers must check those values separately.
            return new AudioVersionCreateResult(true, (int)response.StatusCode, body?.AudioId, body?.Version);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "CreateAudioVersionAsync threw storyId={StoryId} — returning failure", storyId);
            // Status 0 marks the case where no HTTP response was obtained, distinguishing it from
            // a server rejection.
            return new AudioVersionCreateResult(false, 0, null, null);
        }
    }

    /// <summary>Lists all audio versions for a story.</summary>
    public async Task<IReadOnlyList<AudioVersionDto>> GetAudioVersionsAsync(int storyId, CancellationToken ct = default)
    {
        try
        {
            // Listing uses the api/stories/{id}/audio/versions path rather than the
            // api/audio/versions path used by create, activate and delete.
            var url = $"api/stories/{storyId.ToString(CultureInfo.InvariantCulture)}/audio/versions";
            var result = await httpClient.GetFromJsonAsync<List<AudioVersionDto>>(url, ct);
            return result ?? [];
        }
        catch
        {
            // Every exception, including a non-2xx raised by GetFromJsonAsync, returns an empty
            // list without logging, so an empty result can mean either no versions or a failed
            // call.
            return [];
        }
    }

    /// <summary>Activates a specific audio version.</summary>
    public async Task<bool> ActivateAudioVersionAsync(int storyId, int versionId, CancellationToken ct = default)
    {
        try
        {
            // Both ids are formatted with the invariant culture and the POST carries no body; only
            // the 2xx status is reported back.
            var url = $"api/audio/versions/{storyId.ToString(CultureInfo.InvariantCulture)}/{versionId.ToString(CultureInfo.InvariantCulture)}/activate";
            var response = await httpClient.PostAsync(url, null, ct);
            return response.IsSuccessStatusCode;
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "ActivateAudioVersionAsync threw storyId={StoryId} versionId={VersionId} — returning false", storyId, versionId);
            return false;
        }
    }

    /// <summary>Deletes an audio version.</summary>
    public async Task<bool> DeleteAudioVersionAsync(int storyId, int versionId, CancellationToken ct = default)
    {
        try
        {
            // Deletion targets the same version URL as activation but without the trailing
            // /activate segment, using DELETE.
            var url = $"api/audio/versions/{storyId.ToString(CultureInfo.InvariantCulture)}/{versionId.ToString(CultureInfo.InvariantCulture)}";
            var response = await httpClient.DeleteAsync(url, ct);
            return response.IsSuccessStatusCode;
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "DeleteAudioVersionAsync threw storyId={StoryId} versionId={VersionId} — returning false", storyId, versionId);
            return false;
        }
    }

    // ---- Personal Voice Cloning (PVC) enrolment ----

    // Create blank draft slot for enrolment.
    public async Task<PvcDraftDto?> CreatePvcDraftAsync(CancellationToken ct = default)
    {
        try
        {
            // An empty POST to the collection path creates the draft, and its returned DTO
            // describes the new draft.
            var response = await httpClient.PostAsync("api/pvc-voice", null, ct);
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning(
                    "CreatePvcDraftAsync failed status={Status} reason={Reason}.",
                    (int)response.StatusCode, response.ReasonPhrase);
                return null;
            }
            return await response.Content.ReadFromJsonAsync<PvcDraftDto>(ct);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "CreatePvcDraftAsync threw — returning null");
            return null;
        }
    }

    // Upload a recorded sample clip.
    public async Task<PvcAddSampleResultDto?> AddPvcSampleAsync(
        int voiceId, byte[] audio, string contentType, CancellationToken ct = default)
    {
        try
        {
            // Disposing the form through using also disposes the byte content added to it, after
            // the upload completes.
            using var form = new System.Net.Http.MultipartFormDataContent();
            var content = new System.Net.Http.ByteArrayContent(audio);
            // A content type that fails to parse, such as an empty string, falls back to
            // audio/mpeg, so the part always carries a valid media type.
            content.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.TryParse(contentType, out var parsed)
                ? parsed
                : new System.Net.Http.Headers.MediaTypeHeaderValue("audio/mpeg");
            // The part is always sent as field "audio" with file name "sample.mp3", whatever the
            // actual media type.
            form.Add(content, "audio", "sample.mp3");

            // Samples go through the dedicated upload client.
            var rid = voiceId.ToString(CultureInfo.InvariantCulture);
            var response = await UploadClient.PostAsync(
                "api/pvc-voice/" + rid + "/samples", form, ct);

            if (!response.IsSuccessStatusCode)
            {
                // The failure body starts empty so the log call below still has a value when
                // reading it throws.
                var body = string.Empty;
                try
                {
                    body = await response.Content.ReadAsStringAsync(ct);
                }
                catch
                {
                    // body read failure is non-fatal — log stays useful with status alone
                }

                // Long bodies are cut to their first 500 characters before logging; for example a
                // 1,200-character error page logs only its first 500.
                if (body.Length > 500)
                {
                    body = body.Substring(0, 500);
                }

                logger.LogWarning(
                    "AddPvcSampleAsync failed voiceId={VoiceId} status={Status} reason={Reason} bodyExcerpt={Body}",
                    voiceId, (int)response.StatusCode, response.ReasonPhrase, body);
                return null;
            }

            // A 2xx body is deserialised into the sample result; a JSON null body gives null, the
            // same value used for failures.
            return await response.Content.ReadFromJsonAsync<PvcAddSampleResultDto>(ct);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "AddPvcSampleAsync threw ({ExceptionType}) voiceId={VoiceId} — returning null", ex.GetType().Name, voiceId);
            return null;
        }
    }

    // Remove a recorded sample clip.
    public async Task<PvcDraftDto?> RemovePvcSampleAsync(int voiceId, int sampleId, CancellationToken ct = default)
    {
        try
        {
            var voiceToken = voiceId.ToString(CultureInfo.InvariantCulture);
            var sampleToken = sampleId.ToString(CultureInfo.InvariantCulture);
            // The sample is removed by DELETE on the nested samples path built from both
            // invariant-culture ids.
            var response = await httpClient.DeleteAsync("api/pvc-voice/" + voiceToken + "/samples/" + sampleToken, ct);
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning(
                    "RemovePvcSampleAsync failed voiceId={VoiceId} sampleId={SampleId} status={Status} reason={Reason}.",
                    voiceId, sampleId, (int)response.StatusCode, response.ReasonPhrase);
                return null;
            }
            // On success the server's updated draft is returned, so callers can refresh their
            // sample list from it.
            return await response.Content.ReadFromJsonAsync<PvcDraftDto>(ct);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "RemovePvcSampleAsync threw voiceId={VoiceId} sampleId={SampleId} — returning null", voiceId, sampleId);
            return null;
        }
    }

    // Submit the enrolment for moderation.
    public async Task<PvcSubmitResultDto?> SubmitPvcAsync(int voiceId, CancellationToken ct = default)
    {
        try
        {
            var voiceToken = voiceId.ToString(CultureInfo.InvariantCulture);
            var response = await httpClient.PostAsync("api/pvc-voice/" + voiceToken + "/submit", null, ct);

            // The 422 check comes before the generic success check because 422 is not a 2xx status
            // and would otherwise take the null-returning branch below.
            if (response.StatusCode == System.Net.HttpStatusCode.UnprocessableEntity)
            {
                // 422 has no PvcDraftDto body — carries only "error"
                var errorBody = await response.Content.ReadFromJsonAsync<PvcErrorBody>(ct);
                // A 422 gives a non-null failure result carrying the server's error text and no
                // draft. If that body cannot be parsed, the outer catch returns null instead.
                return new PvcSubmitResultDto(false, errorBody?.Error, null);
            }

            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning(
                    "SubmitPvcAsync failed voiceId={VoiceId} status={Status} reason={Reason}.",
                    voiceId, (int)response.StatusCode, response.ReasonPhrase);
                // Other non-2xx statuses return null, distinct from the non-null rejection result
                // a 422 produces.
                return null;
            }

            // 200 OK carries the updated PvcDraftDto into the success shape
            var dto = await response.Content.ReadFromJsonAsync<PvcDraftDto>(ct);
            // Success wraps the returned draft, which may be null if the body is JSON null.
            return new PvcSubmitResultDto(true, null, dto);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "SubmitPvcAsync threw voiceId={VoiceId} — returning null", voiceId);
            return null;
        }
    }

    // ---- Admin finance PDF export ----

    // Streams GET /api/admin/finance/report.pdf and returns the raw PDF bytes.
    // Returns null on any transport / non-2xx failure so the
    // caller can surface a generic toast without inspecting the HTTP layer.
    public async Task<byte[]?> DownloadFinanceReportAsync(
        DateOnly fromMonth,
        DateOnly toMonth,
        string language,
        CancellationToken ct = default)
    {
        try
        {
            // Dates are formatted with the invariant culture as ISO-8601.
            var query = string.Concat(
                "api/admin/finance/report.pdf",
                "?fromMonth=", fromMonth.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                "&toMonth=",   toMonth.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                "&lang=",      Uri.EscapeDataString(language));

            // The response is disposed by using once the bytes have been read or the failure has
            // been logged.
            using var response = await httpClient.GetAsync(query, ct);
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning(
                    "DownloadFinanceReportAsync failed status={Status} reason={Reason}.",
                    (int)response.StatusCode, response.ReasonPhrase);
                return null;
            }

            // The PDF is buffered fully into memory as a byte array rather than streamed to the
            // caller.
            return await response.Content.ReadAsByteArrayAsync(ct);
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            // Exceptions accepted by the class's transient check are logged at information level;
            // all other exceptions are logged as warnings below, and both return null.
            logger.LogInformation(ex, "DownloadFinanceReportAsync transport error.");
            return null;
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "DownloadFinanceReportAsync unexpected exception.");
            return null;
        }
    }

    // ---- GET CAPTCHA CLIP ----

    // Fetches the CAPTCHA clip bytes for the given voiceId. Returns byte[] (binary audio),
    // not a DTO — this is an audio download, so the method is distinct from the JSON-returning ones above.
    public async Task<byte[]?> GetPvcCaptchaAsync(int voiceId, CancellationToken ct = default)
    {
        try
        {
            var voiceToken = voiceId.ToString(CultureInfo.InvariantCulture);
            // The captcha clip is fetched with a plain GET on the voice's verification path.
            var response = await httpClient.GetAsync("api/pvc-voice/" + voiceToken + "/verification/captcha", ct);
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning(
                    "GetPvcCaptchaAsync failed voiceId={VoiceId} status={Status} reason={Reason}.",
                    voiceId, (int)response.StatusCode, response.ReasonPhrase);
                return null;
            }
            // Return the raw audio bytes — do not deserialize as JSON.
            return await response.Content.ReadAsByteArrayAsync(ct);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "GetPvcCaptchaAsync threw voiceId={VoiceId} — returning null", voiceId);
            return null;
        }
    }

    // ---- SUBMIT CAPTCHA RECORDING ----

    // Submits the parent's recording as MULTIPART FORM FIELD "recording" (matches server [FromForm(Name = "recording")]).
    // Returns PvcVerifyResultDto on 200 or 422. On 402 returns non-null Dto with InsufficientCredits=true (not null).
    // On other non-2xx returns null. All exceptions caught and logged before returning null.
    public async Task<PvcVerifyResultDto?> SubmitPvcVerificationAsync(
        int voiceId, byte[] recording, string contentType, CancellationToken ct = default)
    {
        try
        {
            using var form = new System.Net.Http.MultipartFormDataContent();
            var content = new System.Net.Http.ByteArrayContent(recording);
            // As with sample uploads, a content type that cannot be parsed falls back to
            // audio/mpeg.
            content.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.TryParse(contentType, out var parsed)
                ? parsed
                : new System.Net.Http.Headers.MediaTypeHeaderValue("audio/mpeg");

            // CRITICAL: field name "recording" — server uses [FromForm(Name = "recording")].
            // Do NOT use "file" or "audio".
            form.Add(content, "recording", "captcha-recording.mp3");

            var voiceToken = voiceId.ToString(CultureInfo.InvariantCulture);
            // The recording goes through UploadClient, the same client used for sample clips.
            var response = await UploadClient.PostAsync(
                "api/pvc-voice/" + voiceToken + "/verification", form, ct);

            // 402 = insufficient credits — not verified, not charged.
            if (response.StatusCode == System.Net.HttpStatusCode.PaymentRequired)
            {
                // A 402 body is parsed for the required amount, balance and error. If the body is
                // JSON null, Required and Balance default to 0 and Error to null.
                var insufficientBody = await response.Content.ReadFromJsonAsync<PvcInsufficientCreditsBody>(ct);
                return new PvcVerifyResultDto(
                    Verified: false,
                    Charged: false,
                    InsufficientCredits: true,
                    Required: insufficientBody?.Required ?? 0,
                    Balance: insufficientBody?.Balance ?? 0,
                    Error: insufficientBody?.Error);
            }

            // 422 = verification rejected — reported as not charged, with the server's error.
            if (response.StatusCode == System.Net.HttpStatusCode.UnprocessableEntity)
            {
                // A 422 takes Verified from the body, defaulting to false. Charged, Required and
                // Balance are fixed at false and 0.
                var errorBody = await response.Content.ReadFromJsonAsync<PvcVerifyErrorBody>(ct);
                return new PvcVerifyResultDto(
                    Verified: errorBody?.Verified ?? false,
                    Charged: false,
                    InsufficientCredits: false,
                    Required: 0,
                    Balance: 0,
                    Error: errorBody?.Error);
            }

            // Statuses other than 402, 422 and 2xx are logged and return null.
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning(
                    "SubmitPvcVerificationAsync failed voiceId={VoiceId} status={Status} reason={Reason}.",
                    voiceId, (int)response.StatusCode, response.ReasonPhrase);
                return null;
            }

            // 200 = verified; the body says whether credits were charged.
            var successBody = await response.Content.ReadFromJsonAsync<PvcVerifySuccessBody>(ct);
            // If the success body is JSON null, Verified defaults to true and Charged to false. A
            // 2xx is therefore reported as verified but not charged.
            return new PvcVerifyResultDto(
                Verified: successBody?.Verified ?? true,
                Charged: successBody?.Charged ?? false,
                InsufficientCredits: false,
                Required: 0,
                Balance: 0,
                Error: null);
        }
        catch (Exception ex)
        {
            // The exception type name is logged separately so it shows as its own structured
            // field.
            logger.LogWarning(ex, "SubmitPvcVerificationAsync threw ({ExceptionType}) voiceId={VoiceId} — returning null", ex.GetType().Name, voiceId);
            return null;
        }
    }

    /// <summary>
    /// Fetches the admin credit-grant options as JSON and returns null on any failure. A non-2xx
    /// raised by GetFromJsonAsync goes through the same filters: failures accepted by the class's
    /// transient check are logged as warnings and all others as errors.
    /// </summary>
    public async Task<AdminCreditGrantOptionsDto?> GetCreditGrantOptionsAsync(CancellationToken ct = default)
    {
        try
        {
            return await httpClient.GetFromJsonAsync<AdminCreditGrantOptionsDto>(
                "api/admin/audit/credit-grant/options", ct);
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex, "Transient failure fetching credit-grant options.");
            return null;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to fetch credit-grant options.");
            return null;
        }
    }
}
