/*
 * Wraps the API's voice, credits, shared-voice, moderation and blog-article endpoints as client
 * methods. Each method builds a relative URL, sends it through the shared httpClient or a
 * dedicated client (UploadClient, MutationClient, or a factory-created client), and turns failure
 * into a logged warning or error plus a neutral result: null, false or an empty list. Callers
 * therefore branch on that result rather than catching exceptions, with one exception: the factory
 * call that picks the demo client sits outside its try. The two private offer helpers work as a
 * pair: the poster hands every non-success response to the classifier, which logs it and supplies
 * the false result.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using GarreLor.Domain.Entities;
using GarreLor.Shared.DTOs;
using GarreLor.Shared.DTOs.Admin;
using GarreLor.Shared.DTOs.BabyLoveGrowth;
using GarreLor.Shared.DTOs.Credits;

namespace GarreLor.App.Shared.Services;

public partial class GarreLorApiClient : IGarreLorApiClient
{
    // ——— Voice-Sample Lab ———

    public async Task<VoiceSampleLabResultDto?> PostVoiceSampleLabAsync(
        byte[] audio, string contentType, CancellationToken ct = default)
    {
        try
        {
            // The multipart form is disposed when the method returns, which also disposes the byte
            // content added to it. This happens only after the response body has been read or
            // abandoned.
            using var form = new MultipartFormDataContent();
            var content = new ByteArrayContent(audio);
            // An unparsable content type, such as an empty string, falls back to audio/webm
            // instead of failing the upload.
            content.Headers.ContentType = MediaTypeHeaderValue.TryParse(contentType, out var mt)
                ? mt
                : new MediaTypeHeaderValue("audio/webm");
            // The part is sent under the form field "audio" with the fixed file name "lab-sample",
            // whatever format the bytes are in.
            form.Add(content, "audio", "lab-sample");
            var labClient = UploadClient;
            // The log names the upload client only when a client factory exists, and "default"
            // otherwise.
            logger.LogInformation(
                "PostVoiceSampleLabAsync: uploading {Bytes} bytes contentType={ContentType} via {Client}.",
                audio.Length, contentType, httpClientFactory != null ? UploadClientName : "default");
            var response = await labClient.PostAsync("api/developer/voice-sample-lab", form, ct);
            if (!response.IsSuccessStatusCode)
            {
                string body = string.Empty;
                // Reading the error body is best effort. If it fails, the body stays empty and the
                // warning is still logged.
                try { body = await response.Content.ReadAsStringAsync(ct); } catch { /* swallow — non-success already returns null */ }
                // Keeps the log bounded: a 1,200-character error body is cut to its first 500
                // characters.
                if (body.Length > 500) body = body[..500];
                logger.LogWarning(
                    "PostVoiceSampleLabAsync failed status={Status} reason={Reason} bodyExcerpt={Body}",
                    (int)response.StatusCode, response.ReasonPhrase, body);
                return null;
            }
            // On success the JSON body is deserialized. A literal JSON null yields null, the same
            // result as a failure.
            return await response.Content.ReadFromJsonAsync<VoiceSampleLabResultDto>(ct);
        }
        catch (Exception ex)
        {
            // Classify the transport exception so network/abort failures are distinguishable from real
            // server-side errors in telemetry.
            logger.LogWarning(ex,
                "PostVoiceSampleLabAsync threw ({ExceptionType}) — returning null. transient={Transient}",
                ex.GetType().Name, IsTransientNetworkException(ex));
            return null;
        }
    }

    /// <summary>
    /// Returns once the delete request completes, whatever status the server answers with. Only a
    /// thrown exception is logged, and it is not rethrown.
    /// </summary>
    public async Task DeleteVoiceAsync(int voiceId, CancellationToken ct = default)
    {
        try
        {
            await httpClient.DeleteAsync($"api/author-voice/{voiceId}", ct);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "DeleteVoiceAsync threw for voiceId={VoiceId}", voiceId);
        }
    }

    public async Task<bool> AcceptVoiceConsentAsync(
        int consentVersion, CancellationToken ct = default)
    {
        try
        {
            // The consent version travels in the JSON body, not the URL. Any non-2xx status,
            // including auth rejections, maps to false.
            var response = await httpClient.PostAsJsonAsync(
                "api/author-voice/consent", new AcceptVoiceConsentRequest(consentVersion), ct);
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning("AcceptVoiceConsentAsync failed status={Status} reason={Reason}.",
                    (int)response.StatusCode, response.ReasonPhrase);
                return false;
            }
            return true;
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "AcceptVoiceConsentAsync threw.");
            return false;
        }
    }

    /// Enables audio for a published story in the caller's voice (api/audio/enable-my-voice/{storyId}).
    /// voiceId is optional; without it the server picks the voice. Never throws — false on any failure.
    public async Task<bool> EnableMyVoiceAudioAsync(
        int storyId, int? voiceId = null, CancellationToken ct = default)
    {
        try
        {
            // Formatting with the invariant culture keeps the number free of culture-specific
            // characters. For example, storyId 7 with voiceId 3 gives
            // api/audio/enable-my-voice/7?voiceId=3, and without voiceId the URL ends at /7.
            var query = voiceId.HasValue
                ? $"?voiceId={voiceId.Value.ToString(System.Globalization.CultureInfo.InvariantCulture)}"
                : string.Empty;
            // Mutations go through MutationClient.
            var response = await MutationClient.PostAsync(
                $"api/audio/enable-my-voice/{storyId}{query}", content: null, ct);
            // The response body is ignored. Success is only the 2xx check.
            return response.IsSuccessStatusCode;
        }
        catch
        {
            // The bare catch swallows every exception, including cancellation, without logging. A
            // caller sees false for a thrown request exactly as for a rejected one.
            return false;
        }
    }

    /// Returns the stock demo voice URL, or null on failure. Uses the personal-data-export client
    /// when a client factory is available, the base client otherwise.
    public async Task<string?> GetOrCreateVoiceDemoAsync(CancellationToken ct = default)
    {
        // The client is chosen before the try block, so an exception from the factory's
        // CreateClient reaches the caller instead of becoming null.
        var client = httpClientFactory?.CreateClient(PersonalDataExportClientName) ?? httpClient;
        try
        {
            var response = await client.PostAsync("api/author-voice/demo", content: null, ct);
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning("GetOrCreateVoiceDemoAsync failed status={Status}", (int)response.StatusCode);
                return null;
            }
            // Only the Url property of the response is returned. A JSON null body, or one without
            // a URL, also yields null.
            return (await response.Content.ReadFromJsonAsync<VoiceDemoUrlDto>(ct))?.Url;
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "GetOrCreateVoiceDemoAsync threw ({ExceptionType}) — returning null", ex.GetType().Name);
            return null;
        }
    }

    /// Streams the stock demo audio through the API; null on failure.
    public async Task<Stream?> GetVoiceDemoAudioStreamAsync(CancellationToken ct = default)
    {
        try
        {
            // ResponseHeadersRead makes the call return as soon as the headers arrive, so the
            // audio body is not buffered in memory here.
            var response = await httpClient.GetAsync(
                "api/author-voice/demo/audio", HttpCompletionOption.ResponseHeadersRead, ct);
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning("GetVoiceDemoAudioStreamAsync failed status={Status}", (int)response.StatusCode);
                return null;
            }
            // The returned stream reads the body as it arrives, so the caller takes ownership of
            // it and must dispose it when done.
            return await response.Content.ReadAsStreamAsync(ct);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "GetVoiceDemoAudioStreamAsync threw — returning null");
            return null;
        }
    }

    /// <summary>
    /// A bodiless POST. True means only that the server accepted the request with a 2xx status.
    /// </summary>
    public async Task<bool> RequestVoiceReRecordAsync(
        CancellationToken ct = default)
    {
        try
        {
            var response = await httpClient.PostAsync(
                "api/author-voice/rerecord-request", content: null, ct);
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning("RequestVoiceReRecordAsync failed status={Status} reason={Reason}.",
                    (int)response.StatusCode, response.ReasonPhrase);
                return false;
            }
            return true;
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "RequestVoiceReRecordAsync threw — returning false.");
            return false;
        }
    }

    /// <summary>
    /// Posts a body for an offer action (decline / withdraw / cancel). A non-success status is logged with
    /// a body excerpt and a reason for that status; the method never throws and returns false on any failure.
    /// </summary>
    private async Task<bool> PostOfferBodyActionAsync<TBody>(string url, TBody body, int id, string op, CancellationToken ct)
    {
        try
        {
            // The body is serialized as JSON. Its shape is whatever TBody the offer action passes
            // in.
            var response = await httpClient.PostAsJsonAsync(url, body, ct);
            // LogOfferActionFailure returns false after logging, so the ternary yields true only
            // on a 2xx status. The body excerpt is read before the failure is classified.
            return response.IsSuccessStatusCode
                ? true
                : LogOfferActionFailure(response, id, op, await ReadBodyExcerptAsync(response, ct));
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            // Network/abort failure is distinguishable from a real server error.
            logger.LogWarning(ex, "{Op} transient network failure offerId={OfferId}", op, id);
            return false;
        }
        catch (Exception ex)
        {
            // Logged at error level, unlike the transient case, so that unexpected faults stand
            // out from network drops.
            logger.LogError(ex, "{Op} unexpected exception offerId={OfferId}", op, id);
            return false;
        }
    }

    /// Classifies a failed offer action by its status, logs it and returns false.
    private bool LogOfferActionFailure(HttpResponseMessage response, int id, string op, string bodyExcerpt)
    {
        // The status is classified by its integer code. For example, 409 maps to the Conflict
        // text, 502 and 599 to the server-error text, and 418 or 400 to the generic text.
        var status = (int)response.StatusCode;
        var reason = status switch
        {
            401 => "API rejected the request as unauthenticated. The bearer token never reached the API: WebBearerTokenHandler couldn't pull a token from HttpContext (prerender) or from the AsyncLocal circuit cache (interactive). Verify the page handler reads AuthState before the API call so BlazorCircuitUserContext.Sub is republished.",
            403 => "API rejected the request as forbidden. The caller is not the offer's party (author/speaker) for this action, or lacks the Speaker role on a speaker-only transition.",
            404 => "API returned NotFound — the feature flag is off or the offer id no longer resolves.",
            409 => "API returned Conflict — the VoiceOfferStateMachine rejected this transition from the offer's current status.",
            >= 500 and < 600 => "API returned a server error.",
            _ => "API returned a non-success status.",
        };
        // One warning carries the operation name, offer id, numeric status, chosen reason and body
        // excerpt. A single line is then enough to trace a failed offer action.
        logger.LogWarning(
            "{Op} failed offerId={OfferId} status={Status} reason={Reason} bodyExcerpt={Body}",
            op, id, status, reason, bodyExcerpt);
        return false;
    }

    // ——— Credits ———

    public async Task<CreditBalanceDto?> GetCreditBalanceAsync(CancellationToken ct = default)
    {
        try
        {
            // GetFromJsonAsync throws on a non-2xx status, so an HTTP failure ends in the catch
            // and returns null just as a network error does.
            return await httpClient.GetFromJsonAsync<CreditBalanceDto>("api/credits/balance", ct);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "GetCreditBalanceAsync threw — returning null");
            return null;
        }
    }

    public async Task<IReadOnlyList<CreditPackDto>> GetCreditPacksAsync(CancellationToken ct = default)
    {
        try
        {
            // A JSON null body becomes an empty list through ?? []. An error status throws and
            // also becomes an empty list in the catch.
            return await httpClient.GetFromJsonAsync<List<CreditPackDto>>("api/credits/packs", ct) ?? [];
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "GetCreditPacksAsync threw — returning empty list");
            return [];
        }
    }

    public async Task<string?> CreateCreditCheckoutSessionAsync(string packId, CancellationToken ct = default)
    {
        try
        {
            // The anonymous object serializes as {"packId": ...}. The checkout URL comes back only
            // on success.
            var response = await httpClient.PostAsJsonAsync(
                "api/credits/checkout-session", new { packId }, ct);
            if (!response.IsSuccessStatusCode)
            {
                // Auth rejections (401/403) are logged apart from other failures.
                var statusInt = (int)response.StatusCode;
                // Splits 401 and 403 from every other non-success status in the logs. Both cases
                // still return null.
                if (response.StatusCode is HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden)
                {
                    logger.LogWarning(
                        "CreateCreditCheckoutSessionAsync auth-rejected packId={PackId} status={Status}.",
                        packId, statusInt);
                }
                else
                {
                    logger.LogWarning(
                        "CreateCreditCheckoutSessionAsync failed packId={PackId} status={Status}",
                        packId, statusInt);
                }
                return null;
            }
            // Only the Url of the response DTO is returned. Null here means either a failure or a
            // body that carried no URL.
            return (await response.Content.ReadFromJsonAsync<UrlResponse>(ct))?.Url;
        }
        catch (Exception ex)
        {
            // The result of IsTransientNetworkException decides the log level: warning for
            // transient failures, error for everything else. The return value is null in both
            // cases.
            if (IsTransientNetworkException(ex))
            {
                logger.LogWarning(ex, "CreateCreditCheckoutSessionAsync transient network failure packId={PackId} — caller will see the empty URL and can retry", packId);
            }
            else
            {
                logger.LogError(ex, "CreateCreditCheckoutSessionAsync threw packId={PackId}", packId);
            }
            return null;
        }
    }

    // ——— Shared voices ———

    public async Task<IReadOnlyList<SharedVoiceListingDto>> GetMySharedVoicesAsync(CancellationToken ct = default)
    {
        try
        {
            // The empty-list fallback covers both a JSON null body and, through the catch, any
            // error status or network failure.
            return await httpClient.GetFromJsonAsync<List<SharedVoiceListingDto>>("api/shared-voices", ct) ?? [];
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "GetMySharedVoicesAsync threw — returning empty list");
            return [];
        }
    }

    public async Task<SharedVoiceListingDto?> CreateSharedVoiceAsync(
        int authorVoiceId, int consentVersion, CancellationToken ct = default)
    {
        try
        {
            // The listing is created from an existing author voice and the consent version the
            // user accepted. Both go in the JSON body.
            var response = await httpClient.PostAsJsonAsync(
                "api/shared-voices", new CreateSharedVoiceRequest(authorVoiceId, consentVersion), ct);
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning("CreateSharedVoiceAsync failed authorVoiceId={AuthorVoiceId} status={Status}",
                    authorVoiceId, (int)response.StatusCode);
                return null;
            }
            // The created listing is read back from the response, so the caller gets the server's
            // view of it, including its id.
            return await response.Content.ReadFromJsonAsync<SharedVoiceListingDto>(ct);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "CreateSharedVoiceAsync threw authorVoiceId={AuthorVoiceId} — returning null", authorVoiceId);
            return null;
        }
    }

    public async Task<bool> UnlistSharedVoiceAsync(int id, CancellationToken ct = default)
    {
        try
        {
            // Unlisting is an HTTP DELETE on the listing id. Any non-2xx status maps to false.
            var response = await httpClient.DeleteAsync(
                "api/shared-voices/" + id.ToString(System.Globalization.CultureInfo.InvariantCulture), ct);
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning("UnlistSharedVoiceAsync failed id={Id} status={Status}",
                    id, (int)response.StatusCode);
                return false;
            }
            return true;
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "UnlistSharedVoiceAsync threw id={Id} — returning false", id);
            return false;
        }
    }

    public async Task<SharedVoiceEarningsDto?> GetSharedVoiceEarningsAsync(CancellationToken ct = default)
    {
        try
        {
            // A non-success status throws inside GetFromJsonAsync and ends as null. Null therefore
            // cannot be told apart from a network failure.
            return await httpClient.GetFromJsonAsync<SharedVoiceEarningsDto>("api/shared-voices/earnings", ct);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "GetSharedVoiceEarningsAsync threw — returning null");
            return null;
        }
    }

    public async Task<IReadOnlyList<MarketplaceVoiceDto>> GetVoiceMarketplaceAsync(CancellationToken ct = default)
    {
        try
        {
            // The marketplace list degrades to empty on any failure, so an empty list can also
            // mean the load failed.
            return await httpClient.GetFromJsonAsync<List<MarketplaceVoiceDto>>("api/shared-voices/marketplace", ct) ?? [];
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "GetVoiceMarketplaceAsync threw — returning empty list");
            return [];
        }
    }

    public async Task<Stream?> GetSharedVoiceDemoStreamAsync(int listingId, CancellationToken ct = default)
    {
        // The id is formatted outside the try with the invariant culture. Formatting an int cannot
        // throw, so nothing is lost by doing it before the request.
        var idText = listingId.ToString(System.Globalization.CultureInfo.InvariantCulture);
        try
        {
            // Streams the demo audio from the headers onward. The caller owns the returned stream.
            var response = await httpClient.GetAsync(
                "api/shared-voices/" + idText + "/demo/audio", HttpCompletionOption.ResponseHeadersRead, ct);
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning("GetSharedVoiceDemoStreamAsync failed listingId={ListingId} status={Status}",
                    listingId, (int)response.StatusCode);
                return null;
            }
            return await response.Content.ReadAsStreamAsync(ct);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "GetSharedVoiceDemoStreamAsync threw listingId={ListingId} — returning null", listingId);
            return null;
        }
    }

    // ——— Admin · Shared voice moderation ———

    public async Task<IReadOnlyList<PendingSharedVoiceDto>> GetPendingSharedVoicesAsync(CancellationToken ct = default)
    {
        try
        {
            // The moderation queue also degrades to empty on any failure, so an empty list can
            // mean either no pending items or a failed load.
            return await httpClient.GetFromJsonAsync<List<PendingSharedVoiceDto>>("api/admin/shared-voices/pending", ct) ?? [];
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "GetPendingSharedVoicesAsync threw — returning empty list");
            return [];
        }
    }

    public async Task<Stream?> GetAdminSharedVoiceDemoStreamAsync(int listingId, CancellationToken ct = default)
    {
        var idText = listingId.ToString(System.Globalization.CultureInfo.InvariantCulture);
        try
        {
            // Same streaming pattern as the public demo, but against the admin route for the
            // listing. The caller owns the stream.
            var response = await httpClient.GetAsync(
                "api/admin/shared-voices/" + idText + "/demo/audio", HttpCompletionOption.ResponseHeadersRead, ct);
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning("GetAdminSharedVoiceDemoStreamAsync failed listingId={ListingId} status={Status}",
                    listingId, (int)response.StatusCode);
                return null;
            }
            return await response.Content.ReadAsStreamAsync(ct);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "GetAdminSharedVoiceDemoStreamAsync threw listingId={ListingId} — returning null", listingId);
            return null;
        }
    }

    public async Task<bool> ApproveSharedVoiceAsync(int id, CancellationToken ct = default)
    {
        try
        {
            // Approval is a bodiless POST to the listing's approve route. A 2xx status is the only
            // success signal.
            var response = await httpClient.PostAsync(
                "api/admin/shared-voices/" + id.ToString(System.Globalization.CultureInfo.InvariantCulture) + "/approve",
                content: null, ct);
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning("ApproveSharedVoiceAsync failed id={Id} status={Status}",
                    id, (int)response.StatusCode);
                return false;
            }
            return true;
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "ApproveSharedVoiceAsync threw id={Id} — returning false", id);
            return false;
        }
    }

    public async Task<bool> RejectSharedVoiceAsync(int id, string reason, CancellationToken ct = default)
    {
        try
        {
            // The moderator's reason is sent in the JSON body. The reason string is passed through
            // unchecked, so validation is left to the server.
            var response = await httpClient.PostAsJsonAsync(
                "api/admin/shared-voices/" + id.ToString(System.Globalization.CultureInfo.InvariantCulture) + "/reject",
                new SharedVoiceModerationRequest(reason), ct);
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning("RejectSharedVoiceAsync failed id={Id} status={Status}",
                    id, (int)response.StatusCode);
                return false;
            }
            return true;
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "RejectSharedVoiceAsync threw id={Id} — returning false", id);
            return false;
        }
    }

    public async Task<bool> SuspendSharedVoiceAsync(int id, string reason, CancellationToken ct = default)
    {
        try
        {
            // Suspension uses the same request shape and reason body as rejection, only on the
            // suspend route.
            var response = await httpClient.PostAsJsonAsync(
                "api/admin/shared-voices/" + id.ToString(System.Globalization.CultureInfo.InvariantCulture) + "/suspend",
                new SharedVoiceModerationRequest(reason), ct);
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning("SuspendSharedVoiceAsync failed id={Id} status={Status}",
                    id, (int)response.StatusCode);
                return false;
            }
            return true;
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "SuspendSharedVoiceAsync threw id={Id} — returning false", id);
            return false;
        }
    }

    // ——— Admin · Blog articles ———

    public async Task<BlgArticleListPageDto?> GetBlgArticlesAsync(
        BlgArticleStatus? status, string? language, int page, int pageSize, CancellationToken ct = default)
    {
        try
        {
            // Optional filters are added only when set. Page and pageSize are always sent.
            var query = new List<string>();
            if (status.HasValue)
            {
                // The status filter is sent as the enum's integer value, not its name.
                query.Add($"status={(int)status.Value}");
            }
            if (!string.IsNullOrWhiteSpace(language))
            {
                // The language is URL-escaped. Whitespace-only or empty values are dropped rather
                // than sent.
                query.Add("language=" + Uri.EscapeDataString(language));
            }
            query.Add($"page={page}");
            query.Add($"pageSize={pageSize}");
            // For example, with no status, language "pt BR", page 2 and pageSize 20, the URL is
            // api/admin/blg-articles?language=pt%20BR&page=2&pageSize=20.
            var url = "api/admin/blg-articles?" + string.Join('&', query);
            var response = await httpClient.GetAsync(url, ct);
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning(
                    "GetBlgArticlesAsync failed status={Status} — returning null so the page can distinguish a load failure from an empty queue",
                    (int)response.StatusCode);
                // Unlike the list methods above, this one returns null rather than an empty page
                // on failure.
                return null;
            }
            return await response.Content.ReadFromJsonAsync<BlgArticleListPageDto>(ct);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "GetBlgArticlesAsync threw — returning null");
            return null;
        }
    }
}
