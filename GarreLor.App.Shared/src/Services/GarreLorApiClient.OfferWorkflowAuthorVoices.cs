using System.Net.Http.Headers;
using System.Net.Http.Json;
using Microsoft.Extensions.Logging;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// Typed HTTP client wrapper for all GarreLor.API endpoints that require auth.
/// Registered via AddHttpClient with WebBearerTokenHandler so tokens are
/// forwarded automatically on every request.
/// </summary>
public partial class GarreLorApiClient : IGarreLorApiClient
{
    // ── Speaker offer actions ────────────────────────────────────────────────────

    /// <inheritdoc />
    public Task<bool> DeclineOfferAsync(int id, CancellationToken ct = default) =>
        PostOfferActionAsync($"api/voice-offers/{id}/decline", id, "DeclineOfferAsync", ct);

    /// <inheritdoc />
    public Task<bool> StartWorkAsync(int id, CancellationToken ct = default) =>
        PostOfferActionAsync($"api/voice-offers/{id}/start", id, "StartWorkAsync", ct);

    /// <inheritdoc />
    /// <remarks>
    /// The mobile/web form holds files in memory keyed by chapter id (they came
    /// from the per-file <c>&lt;input type=file&gt;</c> binding), so each part
    /// carries an explicit <c>chapterIds</c> value rather than relying on
    /// positional pairing with the <c>files</c> array. The request always uses
    /// the long-timeout <see cref="UploadClient"/> so a slow upload
    /// cannot starve the default 100 s per-attempt budget. Transport
    /// failures and unexpected exceptions are logged and return null,
    /// consistent with all other methods on this client.
    /// </remarks>
    public async Task<VoiceOfferDeliveryDto?> DeliverWorkAsync(
        int id, IReadOnlyList<VoiceDeliveryUpload> chapters, string? notes, CancellationToken ct = default)
    {
        try
        {
            // Disposing the form disposes every part added to it, including the StreamContent
            // wrappers, and StreamContent disposes the stream it wraps. So each upload.Content
            // stream is closed when this method returns. Callers must not reuse those streams
            // afterwards.
            using var form = new MultipartFormDataContent();
            foreach (var upload in chapters)
            {
                // Each upload adds three parts in a fixed order: a "files" part, then a
                // "chapterIds" part, then a "durations" part. Parts with the same name repeat once
                // per upload, so all three lists have the same length as the chapters list. An
                // empty chapters list sends no file parts at all.
                var fileContent = new StreamContent(upload.Content);
                // Every file is labelled audio/mpeg, whatever the upload's real format or file
                // name.
                fileContent.Headers.ContentType = new MediaTypeHeaderValue("audio/mpeg");
                form.Add(fileContent, "files", upload.FileName);
                // Explicit chapterId parts so the pairing of file and chapter
                // survives form reordering. Invariant culture, no thousands
                // separators.
                form.Add(
                    new StringContent(upload.ChapterId.ToString(System.Globalization.CultureInfo.InvariantCulture)),
                    "chapterIds");
                // Captured MP3 length per file, as invariant seconds with
                // sub-second precision.
                form.Add(
                    new StringContent(upload.DurationSeconds.ToString(System.Globalization.CultureInfo.InvariantCulture)),
                    "durations");
            }
            // Both null and empty notes leave the "notes" part out entirely, so the API cannot
            // tell them apart.
            if (!string.IsNullOrEmpty(notes))
                form.Add(new StringContent(notes), "notes");

            // Only this call goes through UploadClient. Every other request on this path uses the
            // typed client.
            using var response = await UploadClient.PostAsync($"api/voice-offers/{id}/deliver", form, ct);
            if (response.IsSuccessStatusCode)
            {
                VoiceOfferDeliveryDto? dto;
                try
                {
                    dto = await response.Content.ReadFromJsonAsync<VoiceOfferDeliveryDto>(ct);
                }
                catch (Exception parseEx)
                {
                    // 2xx with a body the deserializer refused — the server
                    // already committed the state change, but log it so the
                    // failure is visible in telemetry instead of being a
                    // black box.
                    logger.LogError(parseEx,
                        "DeliverWorkAsync: 2xx but body did not deserialise as VoiceOfferDeliveryDto. offerId={OfferId} status={Status}",
                        id, (int)response.StatusCode);
                    // A null result here does not mean the delivery failed on the server. The
                    // server already returned 2xx, so a retry may create a second delivery.
                    return null;
                }

                if (dto is null)
                {
                    // 2xx with literally no payload. Same telemetry rationale
                    // as the parse-error branch: if this fires in production
                    // we want a log breadcrumb explaining the silent failure.
                    logger.LogWarning(
                        "DeliverWorkAsync: 2xx with empty body — API returned no payload. offerId={OfferId} status={Status}",
                        id, (int)response.StatusCode);
                    // An empty 2xx body and a body that fails to parse both return null, the same
                    // as a non-success status. Callers see one failure shape for all three.
                    return null;
                }

                logger.LogInformation(
                    "DeliverWorkAsync ok offerId={OfferId} deliveryId={DeliveryId} version={Version}",
                    id, dto.Id, dto.Version);
                return dto;
            }

            // For non-success statuses the body excerpt is read before logging, so the log carries
            // the API's own error text.
            LogOfferActionFailure(response, id, "DeliverWorkAsync", await ReadBodyExcerptAsync(response, ct));
            return null;
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            // This catch is filtered and comes first, so transient transport faults log as
            // warnings. Everything else falls through to the error-level catch below.
            logger.LogWarning(ex,
                "DeliverWorkAsync transient network failure offerId={OfferId}", id);
            return null;
        }
        catch (Exception ex)
        {
            logger.LogError(ex,
                "DeliverWorkAsync unexpected exception offerId={OfferId}", id);
            return null;
        }
    }

    /// <inheritdoc />
    public Task<bool> RequestRevisionAsync(int id, RequestRevisionDto dto, CancellationToken ct = default) =>
        PostOfferBodyActionAsync($"api/voice-offers/{id}/request-revision", dto, id, "RequestRevisionAsync", ct);

    /// <inheritdoc />
    /// <remarks>
    /// Unlike every other offer action here, <c>Approve</c> carries a result
    /// body — <c>{payoutPending}</c> — so the generic bool-returning post
    /// can't express it. Mirrors the deliver/success-body deserialise pattern.
    /// </remarks>
    public async Task<ApproveVoiceOfferResultDto?> ApproveWorkAsync(int id, CancellationToken ct = default)
    {
        try
        {
            // Approve posts no body. The result comes only from the response's JSON.
            var response = await httpClient.PostAsync($"api/voice-offers/{id}/approve", content: null, ct);
            if (response.IsSuccessStatusCode)
            {
                ApproveVoiceOfferResultDto? dto;
                try
                {
                    dto = await response.Content.ReadFromJsonAsync<ApproveVoiceOfferResultDto>(ct);
                }
                catch (Exception parseEx)
                {
                    logger.LogError(parseEx,
                        "ApproveWorkAsync: 2xx but body did not deserialise as ApproveVoiceOfferResultDto. offerId={OfferId} status={Status}",
                        id, (int)response.StatusCode);
                    return null;
                }

                // A literal JSON null body deserialises to null rather than throwing. That case is
                // handled here, apart from the parse-error branch.
                if (dto is null)
                {
                    logger.LogWarning(
                        "ApproveWorkAsync: 2xx with empty body — API returned no payload. offerId={OfferId} status={Status}",
                        id, (int)response.StatusCode);
                    return null;
                }

                logger.LogInformation(
                    "ApproveWorkAsync ok offerId={OfferId} payoutPending={PayoutPending}",
                    id, dto.PayoutPending);
                return dto;
            }

            LogOfferActionFailure(response, id, "ApproveWorkAsync", await ReadBodyExcerptAsync(response, ct));
            return null;
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex,
                "ApproveWorkAsync transient network failure offerId={OfferId}", id);
            return null;
        }
        catch (Exception ex)
        {
            logger.LogError(ex,
                "ApproveWorkAsync unexpected exception offerId={OfferId}", id);
            return null;
        }
    }

    /// <inheritdoc />
    /// <remarks>
    /// HttpCompletionOption.ResponseHeadersRead so the response body is
    /// streamed rather than buffered. The caller owns disposal of the
    /// returned stream.
    /// </remarks>
    public async Task<Stream?> GetDeliveryTrackAudioStreamAsync(
        int offerId, int deliveryId, int chapterId, CancellationToken ct = default)
    {
        var url = $"api/voice-offers/{offerId}/deliveries/{deliveryId}/tracks/{chapterId}/audio";
        try
        {
            // ResponseHeadersRead returns as soon as the headers arrive. The body is still on the
            // wire when the stream is handed back.
            var response = await httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, ct);
            if (response.IsSuccessStatusCode)
            {
                logger.LogInformation(
                    "GetDeliveryTrackAudioStreamAsync ok offerId={OfferId} deliveryId={DeliveryId} chapterId={ChapterId}",
                    offerId, deliveryId, chapterId);
                // The response is not disposed on success, because disposing it would close the
                // returned stream. Disposing the stream is the caller's job.
                return await response.Content.ReadAsStreamAsync(ct);
            }

            // The excerpt must be read before Dispose below. Once the response is disposed, its
            // content can no longer be read.
            LogOfferActionFailure(response, offerId, "GetDeliveryTrackAudioStreamAsync", await ReadBodyExcerptAsync(response, ct));
            response.Dispose();
            return null;
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex,
                "GetDeliveryTrackAudioStreamAsync transient network failure offerId={OfferId} deliveryId={DeliveryId} chapterId={ChapterId}",
                offerId, deliveryId, chapterId);
            return null;
        }
        catch (Exception ex)
        {
            logger.LogError(ex,
                "GetDeliveryTrackAudioStreamAsync unexpected exception offerId={OfferId} deliveryId={DeliveryId} chapterId={ChapterId}",
                offerId, deliveryId, chapterId);
            return null;
        }
    }

    /// <inheritdoc />
    /// <remarks>
    /// Uses the offline-covers named client when an IHttpClientFactory is
    /// available and falls back to the typed client otherwise. The relative
    /// path is resolved to an absolute URI against whichever client has a
    /// BaseAddress.
    /// </remarks>
    public async Task<Stream?> GetChapterAudioStreamAsync(
        int storyId, int chapterId, int? audioId = null, CancellationToken ct = default)
    {
        var relUrl = $"api/stories/{storyId}/audio/chapter/{chapterId}";
        if (audioId.HasValue)
            relUrl += "?audioId=" + audioId.Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        // The named client is used only when a factory was injected. Without one, the typed client
        // serves this request too.
        var client = httpClientFactory?.CreateClient("offline-covers") ?? httpClient;

        // Compose an absolute URI from whichever client actually has a
        // BaseAddress, so a misconfigured BaseUrl is visible instead of
        // silently handing HttpClient a relative URI. Logged as an error
        // and returned null.
        var baseAddress = httpClient.BaseAddress ?? client.BaseAddress;
        // The typed client's BaseAddress takes precedence over the named client's, even when the
        // named client sends the request.
        if (baseAddress is null)
        {
            logger.LogError(
                "GetChapterAudioStreamAsync: neither the typed API client nor the offline-covers client " +
                "has a BaseAddress; cannot resolve '{Url}' to an absolute URI story={StoryId} chapter={ChapterId}. " +
                "Check the API base-URL registration on this host.",
                relUrl, storyId, chapterId);
            return null;
        }
        var url = new Uri(baseAddress, relUrl);
        try
        {
            var response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, ct);
            if (response.IsSuccessStatusCode)
            {
                return await response.Content.ReadAsStreamAsync(ct);
            }

            // A non-success status here returns null without any log entry, unlike the offer
            // endpoints.
            response.Dispose();
            return null;
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex,
                "GetChapterAudioStreamAsync transient failure story={StoryId} chapter={ChapterId}",
                storyId, chapterId);
            return null;
        }
        catch (Exception ex)
        {
            logger.LogError(ex,
                "GetChapterAudioStreamAsync unexpected story={StoryId} chapter={ChapterId}",
                storyId, chapterId);
            return null;
        }
    }

    /// <summary>
    /// Payment start follows the same pattern as approve. It returns null for a non-2xx status, an
    /// empty body, a parse error or a thrown exception, and the DTO only on a parsed 2xx.
    /// </summary>
    public async Task<StartOfferPaymentResultDto?> StartOfferPaymentAsync(
        int offerId, CancellationToken ct = default)
    {
        try
        {
            var response = await httpClient.PostAsync(
                $"api/voice-offers/{offerId}/pay", content: null, ct);
            if (response.IsSuccessStatusCode)
            {
                StartOfferPaymentResultDto? dto;
                try
                {
                    dto = await response.Content.ReadFromJsonAsync<StartOfferPaymentResultDto>(ct);
                }
                catch (Exception parseEx)
                {
                    logger.LogError(parseEx,
                        "StartOfferPaymentAsync: 2xx but body did not deserialise as StartOfferPaymentResultDto. offerId={OfferId} status={Status}",
                        offerId, (int)response.StatusCode);
                    return null;
                }

                if (dto is null)
                {
                    logger.LogWarning(
                        "StartOfferPaymentAsync: 2xx with empty body — API returned no payload. offerId={OfferId} status={Status}",
                        offerId, (int)response.StatusCode);
                    return null;
                }

                logger.LogInformation(
                    "StartOfferPaymentAsync ok offerId={OfferId}", offerId);
                return dto;
            }

            LogOfferActionFailure(response, offerId, "StartOfferPaymentAsync", await ReadBodyExcerptAsync(response, ct));
            return null;
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex,
                "StartOfferPaymentAsync transient network failure offerId={OfferId}", offerId);
            return null;
        }
        catch (Exception ex)
        {
            logger.LogError(ex,
                "StartOfferPaymentAsync unexpected exception offerId={OfferId}", offerId);
            return null;
        }
    }

    /// <summary>
    /// Cancel reuses the bodyless bool helper, so it returns true for any 2xx status.
    /// </summary>
    public Task<bool> CancelOfferAsync(int offerId, CancellationToken ct = default) =>
        PostOfferActionAsync($"api/voice-offers/{offerId}/cancel", offerId, "CancelOfferAsync", ct);

    public async Task<StartSpeakerOnboardingResultDto?> StartSpeakerOnboardingAsync(CancellationToken ct = default)
    {
        try
        {
            var response = await httpClient.PostAsync("api/speaker/payout/onboard", content: null, ct);
            if (response.IsSuccessStatusCode)
            {
                StartSpeakerOnboardingResultDto? dto;
                try
                {
                    dto = await response.Content.ReadFromJsonAsync<StartSpeakerOnboardingResultDto>(ct);
                }
                catch (Exception parseEx)
                {
                    logger.LogError(parseEx,
                        "StartSpeakerOnboardingAsync: 2xx but body did not deserialise as StartSpeakerOnboardingResultDto. status={Status}",
                        (int)response.StatusCode);
                    return null;
                }

                if (dto is null)
                {
                    logger.LogWarning(
                        "StartSpeakerOnboardingAsync: 2xx with empty body — API returned no payload. status={Status}",
                        (int)response.StatusCode);
                    return null;
                }

                logger.LogInformation("StartSpeakerOnboardingAsync ok");
                return dto;
            }

            // The status is captured as an int so the switch below can match exact codes and
            // ranges.
            var status = (int)response.StatusCode;
            var body = await ReadBodyExcerptAsync(response, ct);

            // The exact codes 401, 403 and 404 are matched before the 5xx range. Any other status,
            // including 3xx or other 4xx codes, takes the generic fallback text.
            var reason = status switch
            {
                // 401: API rejected as unauthenticated — the bearer token
                // never reached the API. See WebBearerTokenHandler.
                401 => "API rejected the request as unauthenticated. The bearer token never reached the API: WebBearerTokenHandler couldn't pull a token from HttpContext (prerender) or from the AsyncLocal circuit cache (interactive). Verify the page handler reads AuthState before the API call so BlazorCircuitUserContext.Sub is republished.",
                403 => "API rejected the request as forbidden. The caller lacks the Speaker role or no Speaker row resolves for the caller's sub.",
                404 => "API returned NotFound — the feature flag is off or the caller has no speaker profile.",
                >= 500 and < 600 => "API returned a server error.",
                _ => "API returned a non-success status.",
            };

            logger.LogWarning(
                "StartSpeakerOnboardingAsync failed status={Status} reason={Reason} bodyExcerpt={Body}",
                status, reason, body);
            return null;
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex, "StartSpeakerOnboardingAsync transient network failure");
            return null;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "StartSpeakerOnboardingAsync unexpected exception");
            return null;
        }
    }

    /// <summary>
    /// Unlike the other DTO methods, a 2xx with a literal null body returns null here with no
    /// warning logged.
    /// </summary>
    public async Task<SpeakerPayoutStatusDto?> GetSpeakerPayoutStatusAsync(CancellationToken ct = default)
    {
        try
        {
            var response = await httpClient.GetAsync("api/speaker/payout/status", ct);
            if (response.IsSuccessStatusCode)
            {
                try
                {
                    // The parse result is returned as is. A null payload and a parse failure look
                    // the same to the caller.
                    return await response.Content.ReadFromJsonAsync<SpeakerPayoutStatusDto>(ct);
                }
                catch (Exception parseEx)
                {
                    logger.LogError(parseEx,
                        "GetSpeakerPayoutStatusAsync: 2xx but body did not deserialise as SpeakerPayoutStatusDto. status={Status}",
                        (int)response.StatusCode);
                    return null;
                }
            }

            var status = (int)response.StatusCode;
            var body = await ReadBodyExcerptAsync(response, ct);

            // See StartSpeakerOnboardingAsync for the WebBearerTokenHandler 401 notes.
            var reason = status switch
            {
                401 => "API rejected the request as unauthenticated. The bearer token never reached the API: WebBearerTokenHandler couldn't pull a token from HttpContext (prerender) or from the AsyncLocal circuit cache (interactive). Verify the page handler reads AuthState before the API call so BlazorCircuitUserContext.Sub is republished.",
                403 => "API rejected the request as forbidden. The caller lacks the Speaker role or no Speaker row resolves for the caller's sub.",
                404 => "API returned NotFound — the feature flag is off or the caller has no speaker profile.",
                >= 500 and < 600 => "API returned a server error.",
                _ => "API returned a non-success status.",
            };

            logger.LogWarning(
                "GetSpeakerPayoutStatusAsync failed status={Status} reason={Reason} bodyExcerpt={Body}",
                status, reason, body);
            return null;
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex, "GetSpeakerPayoutStatusAsync transient network failure");
            return null;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "GetSpeakerPayoutStatusAsync unexpected exception");
            return null;
        }
    }

    /// <summary>
    /// This helper is shared by all bodyless offer posts. Any 2xx returns true. On a non-success
    /// status it returns whatever LogOfferActionFailure returns, and exceptions return false.
    /// </summary>
    private async Task<bool> PostOfferActionAsync(
        string url, int id, string op, CancellationToken ct)
    {
        try
        {
            var response = await httpClient.PostAsync(url, content: null, ct);
            // The body is read only on failure. Success bodies are never consumed.
            if (response.IsSuccessStatusCode) return true;
            return LogOfferActionFailure(response, id, op, await ReadBodyExcerptAsync(response, ct));
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex,
                "{Op} transient network failure offerId={OfferId}", op, id);
            return false;
        }
        catch (Exception ex)
        {
            logger.LogError(ex,
                "{Op} unexpected exception offerId={OfferId}", op, id);
            return false;
        }
    }

    // ── Author voice corpus ──────────────────────────────────────────────────────

    /// <summary>
    /// Reads the welcome-bonus economics from the API. Returns null on any
    /// failure — the import wizard degrades to the generic "add a spare
    /// voice" copy.
    /// </summary>
    public async Task<VoiceEconomyDto?> GetVoiceEconomyAsync(CancellationToken ct = default)
    {
        try
        {
            // GetFromJsonAsync throws on a non-success status. That exception, parse errors and
            // cancellation all end up in the catch below and come back as null.
            return await httpClient.GetFromJsonAsync<VoiceEconomyDto>("api/author-voice/economy", ct);
        }
        catch (Exception ex)
        {
            // Because this catches every exception, a cancelled token also returns null here
            // instead of throwing.
            logger.LogWarning(ex, "GetVoiceEconomyAsync threw — returning null");
            return null;
        }
    }

    public async Task<IReadOnlyList<AuthorVoiceDto>?> GetAuthorVoicesAsync(CancellationToken ct = default)
    {
        try
        {
            // The GET returns an array (List<AuthorVoiceDto>).
            return await httpClient.GetFromJsonAsync<List<AuthorVoiceDto>>("api/author-voice", ct);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "GetAuthorVoicesAsync threw — returning null");
            return null;
        }
    }

    public async Task<AuthorVoiceStatusDto?> GetAuthorVoiceStatusAsync(CancellationToken ct = default)
    {
        try
        {
            return await httpClient.GetFromJsonAsync<AuthorVoiceStatusDto>(
                "api/author-voice/status", ct);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "GetAuthorVoiceStatusAsync threw — returning null");
            return null;
        }
    }

    /// <summary>
    /// These author-voice actions log only the status and reason phrase, never the body. Any
    /// exception, cancellation included, returns false.
    /// </summary>
    public async Task<bool> SetDefaultVoiceAsync(int voiceId, CancellationToken ct = default)
    {
        try
        {
            var response = await httpClient.PostAsync(
                $"api/author-voice/{voiceId}/set-default", content: null, ct);
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning(
                    "SetDefaultVoiceAsync failed status={Status} reason={Reason}.",
                    (int)response.StatusCode, response.ReasonPhrase);
                return false;
            }
            return true;
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "SetDefaultVoiceAsync threw — returning false.");
            return false;
        }
    }

    public async Task<bool> RenameVoiceAsync(int voiceId, string name, CancellationToken ct = default)
    {
        try
        {
            // The new name is sent as a JSON body on a PUT, unlike set-default, which is a
            // bodyless POST.
            var response = await httpClient.PutAsJsonAsync(
                $"api/author-voice/{voiceId}/name",
                new RenameVoiceRequest(name),
                ct);
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning(
                    "RenameVoiceAsync failed status={Status} reason={Reason}.",
                    (int)response.StatusCode, response.ReasonPhrase);
                return false;
            }
            return true;
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "RenameVoiceAsync threw — returning false.");
            return false;
        }
    }

    /// <summary>
    /// Submits a narration recording to the API together with the consent
    /// version, the language and the captured sample statistics. On success
    /// the response body is deserialised into
    /// <see cref="SubmitRecordingResultDto"/> so the wizard can advance
    /// straight to the review slice without a follow-up list reload. On
    /// any non-success response or a failure the method returns null; the
    /// caller surfaces the failure inline so the author can retry.
    /// <para>
    /// Sent through <see cref="UploadClient"/> so long API-side processing doesn't trip
    /// the default HttpClient timeout. The file is sent via <see cref="ByteArrayContent"/>
    /// over a plain <see cref="MultipartFormDataContent"/> body.
    /// </para>
    /// </summary>
    public async Task<SubmitRecordingResultDto?> SubmitNarrationRecordingAsync(
        byte[] audio, string contentType, int consentVersion, string language,
        VoiceSampleStats stats, bool createNew = false, string? voiceName = null,
        string? idempotencyKey = null, CancellationToken ct = default)
    {
        try
        {
            using var form = new MultipartFormDataContent();
            var byteContent = new ByteArrayContent(audio);
            // A content type that parses, such as "audio/ogg", is kept. Only an unparseable value
            // falls back to audio/webm. The file name below stays "narration.webm" either way.
            byteContent.Headers.ContentType = MediaTypeHeaderValue.TryParse(contentType, out var mediaType)
                ? mediaType
                : new MediaTypeHeaderValue("audio/webm");
            form.Add(byteContent, "audio", "narration.webm");

            // The invariant culture keeps the numbers machine-readable. For example, 12.5 is sent
            // as "12.5" and never as "12,5", whatever the current culture is.
            form.Add(new StringContent(consentVersion.ToString(System.Globalization.CultureInfo.InvariantCulture)), "consentVersion");
            form.Add(new StringContent(language), "language");
            form.Add(new StringContent(stats.DurationSeconds.ToString(System.Globalization.CultureInfo.InvariantCulture)), "durationSeconds");
            form.Add(new StringContent(stats.SampleRate.ToString(System.Globalization.CultureInfo.InvariantCulture)), "sampleRate");
            form.Add(new StringContent(stats.Channels.ToString(System.Globalization.CultureInfo.InvariantCulture)), "channels");
            // Peak dBFS values are usually negative. The invariant culture writes them with a
            // plain leading minus, such as "-3.2".
            form.Add(new StringContent(stats.PeakDbfs.ToString(System.Globalization.CultureInfo.InvariantCulture)), "peakDbfs");
            form.Add(new StringContent(stats.Rms.ToString(System.Globalization.CultureInfo.InvariantCulture)), "rms");

            // createNew=false (default) keeps the single-voice upsert; =true makes the API
            // persist a separate voice per take. Always sent, never omitted.
            form.Add(new StringContent(createNew ? "true" : "false"), "createNew");

            // Optional author-chosen label. Omitted when null so the API falls back
            // to its own default.
            if (voiceName is not null)
                form.Add(new StringContent(voiceName), "name");

            // Replay protection: omitted for a manual recording. When set, the API can
            // recognise a repeated submission instead of creating a duplicate voice.
            if (idempotencyKey is not null)
                form.Add(new StringContent(idempotencyKey), "idempotencyKey");

            // Use UploadClient (not httpClient): the recording submit can run long
            // (upload + API-side processing), which would otherwise hit the
            // default-handler timeout.
            var uploadClient = UploadClient;
            // The log names the client in use. It says "default" when no factory is present,
            // otherwise UploadClientName.
            logger.LogInformation(
                "SubmitNarrationRecordingAsync: uploading {Bytes} bytes contentType={ContentType} durationSec={Duration:F1} sampleRate={SampleRate} via {Client}.",
                audio.Length, contentType, stats.DurationSeconds, stats.SampleRate,
                httpClientFactory is null
                    ? "default"
                    : UploadClientName);

            var response = await uploadClient.PostAsync("api/author-voice/recording", form, ct);
            if (!response.IsSuccessStatusCode)
            {
                // Read the body as a string and log the first 500 chars so the
                // diagnostic surfaces the underlying problem, then return null.
                //
                // ReadAsStringAsync is wrapped in its own try/catch — if the body is missing or
                // unreadable, the caller still gets the "returns null on non-2xx" contract.
                string body = string.Empty;
                // Reading the error body can itself fail. Swallowing that failure keeps the
                // contract of returning null on non-2xx instead of throwing.
                try { body = await response.Content.ReadAsStringAsync(ct); }
                catch { /* body stays empty; log will show empty excerpt instead */ }
                // Bodies longer than 500 characters are cut to their first 500, so a large error
                // page cannot flood the log.
                if (body.Length > 500) body = body[..500];
                logger.LogWarning(
                    "SubmitNarrationRecordingAsync failed status={Status} reason={Reason} bodyExcerpt={Body}",
                    (int)response.StatusCode, response.ReasonPhrase, body);
                return null;
            }

            // A 2xx whose body is JSON null returns null. A body that fails to parse throws and is
            // caught below, so the caller gets null in both cases.
            return await response.Content.ReadFromJsonAsync<SubmitRecordingResultDto>(ct);
        }
        catch (Exception ex)
        {
            // Any failure (timeout, transport fault, JSON deserialisation surprise) must surface
            // as a clean null to the UI rather than escaping into the component's render pipeline.
            logger.LogWarning(ex,
                "SubmitNarrationRecordingAsync threw ({ExceptionType}) — returning null. transient={Transient}",
                ex.GetType().Name, IsTransientNetworkException(ex));
            return null;
        }
    }
}
