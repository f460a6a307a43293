/*
 * Wraps HTTP calls for the rohtext dead-letter admin endpoints, speaker listings, speaker
 * administration and invites, and voice offers. Each response becomes a list, DTO, id, flag or
 * null, and in most methods failures do not reach the caller. Success is decided only by
 * IsSuccessStatusCode. On failure, most methods read an excerpt through ReadBodyExcerptAsync and
 * log it, the write methods with a reason text picked by a status switch. Exceptions are split by
 * IsTransientNetworkException into Warning and Error logs. GetSpeakerAsync, GetAdminSpeakerAsync
 * and GetVoiceOfferAsync have no try block, so their exceptions propagate to the caller.
 */
using Microsoft.Extensions.Logging;
using GarreLor.Shared.DTOs;
using GarreLor.Shared.DTOs.Rohtext;
using System.Net.Http.Json;
using System.Text.Json;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// Real API client backed by HttpClient.
/// </summary>
public partial class GarreLorApiClient : IGarreLorApiClient
{
    /// <summary>
    /// Lists dead-lettered rohtext requests. The API
    /// returns an empty array when the queue is empty; transport / auth failures are logged and
    /// swallowed so the Failures admin page can still render its (empty) table.
    /// </summary>
    public async Task<IReadOnlyList<RohtextDlqMessageDto>> ListRohtextDlqAsync(
        CancellationToken ct = default)
    {
        // The catch below takes every exception, cancellation through ct included, so a failed or
        // cancelled call still hands the admin page an empty array.
        try
        {
            var response = await httpClient.GetAsync("api/admin/rohtext/dlq", ct);
            // A non-2xx status is logged only as its number, for example 403, with no body read.
            // It maps to the same empty array as an empty queue, so callers cannot tell the two
            // apart.
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning("ListRohtextDlqAsync got {Status}",
                    (int)response.StatusCode);
                return Array.Empty<RohtextDlqMessageDto>();
            }
            var rows = await response.Content
                .ReadFromJsonAsync<IReadOnlyList<RohtextDlqMessageDto>>(ct);
            // A body of literal JSON null deserialises to null, and the coalesce turns it into an
            // empty array.
            return rows ?? Array.Empty<RohtextDlqMessageDto>();
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "ListRohtextDlqAsync failed");
            return Array.Empty<RohtextDlqMessageDto>();
        }
    }

    /// <summary>Replays a single dead-lettered rohtext request by id.</summary>
    public async Task<bool> ReplayRohtextDlqMessageAsync(string messageId, CancellationToken ct = default)
    {
        try
        {
            // EscapeDataString keeps the id to one path segment, so "a/b" goes out as "a%2Fb". A
            // null id makes it throw ArgumentNullException, which the catch below turns into
            // false.
            var url = "api/admin/rohtext/dlq/replay/" + Uri.EscapeDataString(messageId);
            // Posts with no request body, so the id in the route is the only input the API
            // receives.
            var response = await httpClient.PostAsync(url, content: null, ct);
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning("ReplayRohtextDlqMessageAsync({MessageId}) got {Status}",
                    messageId, (int)response.StatusCode);
                return false;
            }
            // Any 2xx counts as a successful replay, and the response body is never read.
            return true;
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "ReplayRohtextDlqMessageAsync({MessageId}) failed", messageId);
            return false;
        }
    }

    /// <summary>
    /// Any failure becomes an empty list. GetFromJsonAsync throws HttpRequestException for non-2xx
    /// statuses, and the bare catch swallows that along with a null language, cancellation and JSON
    /// errors.
    /// </summary>
    public async Task<IReadOnlyList<SpeakerCardDto>> GetSpeakersAsync(string language, CancellationToken ct = default)
    {
        try
        {
            // For a JSON null body, the target-typed new() builds an empty List<SpeakerCardDto>.
            return await httpClient.GetFromJsonAsync<List<SpeakerCardDto>>(
                $"api/speakers?language={Uri.EscapeDataString(language)}", ct)
                ?? new();
        }
        catch
        {
            return Array.Empty<SpeakerCardDto>();
        }
    }

    /// <summary>
    /// Has no try block: a non-2xx status such as 404 returns null, but transport, cancellation and
    /// deserialisation exceptions propagate. Both slug and language are escaped, so a slug "a b" is
    /// sent as "a%20b".
    /// </summary>
    public async Task<SpeakerDetailDto?> GetSpeakerAsync(string slug, string language, CancellationToken ct = default)
    {
        var r = await httpClient.GetAsync($"api/speakers/{Uri.EscapeDataString(slug)}?language={Uri.EscapeDataString(language)}", ct);
        if (!r.IsSuccessStatusCode) return null;
        return await r.Content.ReadFromJsonAsync<SpeakerDetailDto>(ct);
    }

    /// <summary>
    /// Has the same empty-list fallback as GetSpeakersAsync, but logs why. A non-2xx is logged with
    /// its status and body excerpt, and exceptions are logged by kind.
    /// </summary>
    public async Task<IReadOnlyList<AdminSpeakerDto>> GetAdminSpeakersAsync(CancellationToken ct = default)
    {
        try
        {
            var response = await httpClient.GetAsync("api/admin/speakers", ct);
            if (!response.IsSuccessStatusCode)
            {
                var body = await ReadBodyExcerptAsync(response, ct);
                logger.LogWarning(
                    "GetAdminSpeakersAsync failed status={Status} bodyExcerpt={Body}",
                    (int)response.StatusCode, body);
                return Array.Empty<AdminSpeakerDto>();
            }
            // A JSON null body yields an empty list rather than null.
            return await response.Content.ReadFromJsonAsync<List<AdminSpeakerDto>>(ct) ?? new();
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            // Exceptions for which IsTransientNetworkException returns true are logged at Warning
            // here. Every other exception falls through to the next catch and is logged at Error.
            // The same split recurs in each method below that uses it.
            logger.LogWarning(ex, "GetAdminSpeakersAsync transient network failure");
            return Array.Empty<AdminSpeakerDto>();
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "GetAdminSpeakersAsync unexpected exception");
            return Array.Empty<AdminSpeakerDto>();
        }
    }

    /// <summary>
    /// Has the same contract as GetSpeakerAsync: null for any non-2xx, and exceptions propagate.
    /// The int id is formatted into the route without escaping, since it cannot contain reserved
    /// characters.
    /// </summary>
    public async Task<AdminSpeakerDto?> GetAdminSpeakerAsync(int id, CancellationToken ct = default)
    {
        var r = await httpClient.GetAsync($"api/admin/speakers/{id}", ct);
        if (!r.IsSuccessStatusCode) return null;
        return await r.Content.ReadFromJsonAsync<AdminSpeakerDto>(ct);
    }

    /// <summary>
    /// Returns the new speaker id on success and null for every failure. The cause reaches only the
    /// log, never the caller.
    /// </summary>
    public async Task<int?> CreateSpeakerAsync(CreateSpeakerDto dto, CancellationToken ct = default)
    {
        try
        {
            var response = await httpClient.PostAsJsonAsync("api/admin/speakers", dto, ct);
            if (response.IsSuccessStatusCode)
            {
                try
                {
                    // The 2xx body must be a bare JSON number, so a body of 42 yields 42. An
                    // object or empty body throws here, and the inner catch returns null, so the
                    // outer catches never see this deserialisation error.
                    var newId = await response.Content.ReadFromJsonAsync<int>(ct);
                    logger.LogInformation(
                        "CreateSpeakerAsync ok newSpeakerId={SpeakerId}", newId);
                    return newId;
                }
                catch (Exception ex)
                {
                    logger.LogError(ex,
                        "CreateSpeakerAsync: 2xx but body did not deserialise as int. status={Status}",
                        (int)response.StatusCode);
                    return null;
                }
            }
            // Reached only for non-2xx responses. The excerpt is read before the switch so that
            // status, reason and body go into one log entry.
            var status = (int)response.StatusCode;
            var body = await ReadBodyExcerptAsync(response, ct);
            // The switch only picks log text and never changes the null result. For example, 503
            // matches the 500–599 arm, while 404 or 409 fall to the default arm because this
            // method has no arm for them.
            var reason = status switch
            {
                400 => "API rejected the request as bad — likely a duplicate slug or invalid field.",
                401 => "API rejected the request as unauthenticated. The bearer token never reached the API: " +
                    "WebBearerTokenHandler couldn't pull a token from HttpContext (prerender) or from the " +
                    "AsyncLocal circuit cache (interactive). Verify the page handler reads AuthState before " +
                    "the API call so BlazorCircuitUserContext.Sub is republished.",
                403 => "API rejected the request as forbidden. POST /admin/speakers requires Developer/Admin — " +
                    "a 403 here points at a role-claim mismatch (JWT lacks the namespaced role).",
                >= 500 and < 600 => "API returned a server error.",
                _ => "API returned a non-success status.",
            };
            logger.LogWarning(
                "CreateSpeakerAsync failed status={Status} reason={Reason} bodyExcerpt={Body}",
                status, reason, body);
            return null;
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex, "CreateSpeakerAsync transient network failure");
            return null;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "CreateSpeakerAsync unexpected exception");
            return null;
        }
    }

    /// <summary>
    /// Any 2xx returns true without reading the body. Every failure path returns false, so callers
    /// learn only success or failure.
    /// </summary>
    public async Task<bool> UpdateSpeakerAsync(int id, UpdateSpeakerDto dto, CancellationToken ct = default)
    {
        try
        {
            var response = await httpClient.PutAsJsonAsync($"api/admin/speakers/{id}", dto, ct);
            if (response.IsSuccessStatusCode)
            {
                return true;
            }
            var status = (int)response.StatusCode;
            var body = await ReadBodyExcerptAsync(response, ct);
            // Unlike the switch in CreateSpeakerAsync, this one has a 404 arm for a vanished id
            // and no 400 arm, so a 400 logs the generic reason.
            var reason = status switch
            {
                401 => "API rejected the request as unauthenticated. The bearer token never reached the API: " +
                    "WebBearerTokenHandler couldn't pull a token from HttpContext (prerender) or from the " +
                    "AsyncLocal circuit cache (interactive). Verify the page handler reads AuthState before " +
                    "the API call so BlazorCircuitUserContext.Sub is republished.",
                403 => "API rejected the request as forbidden. PUT /admin/speakers/{id} requires Developer/Admin — " +
                    "a 403 here points at a role-claim mismatch.",
                404 => "API returned NotFound — the speaker id no longer resolves.",
                >= 500 and < 600 => "API returned a server error.",
                _ => "API returned a non-success status.",
            };
            logger.LogWarning(
                "UpdateSpeakerAsync failed speakerId={SpeakerId} status={Status} reason={Reason} bodyExcerpt={Body}",
                id, status, reason, body);
            return false;
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex, "UpdateSpeakerAsync transient network failure speakerId={SpeakerId}", id);
            return false;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "UpdateSpeakerAsync unexpected exception speakerId={SpeakerId}", id);
            return false;
        }
    }

    /// <summary>
    /// Null stands for every failure: a non-2xx status, a null payload, a malformed body or an
    /// exception.
    /// </summary>
    public async Task<SpeakerInviteResultDto?> InviteSpeakerAsync(int id, InviteSpeakerDto dto, CancellationToken ct = default)
    {
        try
        {
            var response = await httpClient.PostAsJsonAsync($"api/admin/speakers/{id}/invite", dto, ct);
            if (response.IsSuccessStatusCode)
            {
                try
                {
                    var invite = await response.Content.ReadFromJsonAsync<SpeakerInviteResultDto>(ct);
                    // A 2xx whose body deserialises to null, that is JSON null, is logged at
                    // Warning. A malformed body throws instead and is logged at Error by the inner
                    // catch below.
                    if (invite is null)
                    {
                        logger.LogWarning(
                            "InviteSpeakerAsync: 2xx with empty body — API returned no payload. speakerId={SpeakerId} status={Status}",
                            id, (int)response.StatusCode);
                        return null;
                    }
                    logger.LogInformation("InviteSpeakerAsync ok speakerId={SpeakerId}", id);
                    return invite;
                }
                catch (Exception ex)
                {
                    logger.LogError(ex,
                        "InviteSpeakerAsync: 2xx but body did not deserialise as SpeakerInviteResultDto. speakerId={SpeakerId} status={Status}",
                        id, (int)response.StatusCode);
                    return null;
                }
            }
            var status = (int)response.StatusCode;
            var body = await ReadBodyExcerptAsync(response, ct);
            // Adds a 400 arm for a missing email and a 409 arm for an already invited speaker to
            // the arms used by UpdateSpeakerAsync.
            var reason = status switch
            {
                400 => "API rejected the request as bad — the email was missing or empty.",
                401 => "API rejected the request as unauthenticated. The bearer token never reached the API: " +
                    "WebBearerTokenHandler couldn't pull a token from HttpContext (prerender) or from the " +
                    "AsyncLocal circuit cache (interactive). Verify the page handler reads AuthState before " +
                    "the API call so BlazorCircuitUserContext.Sub is republished.",
                403 => "API rejected the request as forbidden. POST /admin/speakers/{id}/invite requires Developer/Admin — " +
                    "a 403 here points at a role-claim mismatch.",
                404 => "API returned NotFound — the speaker id no longer resolves.",
                409 => "API returned Conflict — the speaker is already invited (UserId already set).",
                >= 500 and < 600 => "API returned a server error.",
                _ => "API returned a non-success status.",
            };
            logger.LogWarning(
                "InviteSpeakerAsync failed speakerId={SpeakerId} status={Status} reason={Reason} bodyExcerpt={Body}",
                id, status, reason, body);
            return null;
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex, "InviteSpeakerAsync transient network failure speakerId={SpeakerId}", id);
            return null;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "InviteSpeakerAsync unexpected exception speakerId={SpeakerId}", id);
            return null;
        }
    }

    /// <summary>
    /// Posts no body, only the speaker id in the route. Result handling matches InviteSpeakerAsync:
    /// invite on success and null otherwise.
    /// </summary>
    public async Task<SpeakerInviteResultDto?> ResendSpeakerInviteAsync(int speakerId, CancellationToken ct = default)
    {
        try
        {
            var response = await httpClient.PostAsync($"api/admin/speakers/{speakerId}/invite/resend", null, ct);
            if (response.IsSuccessStatusCode)
            {
                try
                {
                    var invite = await response.Content.ReadFromJsonAsync<SpeakerInviteResultDto>(ct);
                    if (invite is null)
                    {
                        logger.LogWarning(
                            "ResendSpeakerInviteAsync: 2xx with empty body — API returned no payload. speakerId={SpeakerId} status={Status}",
                            speakerId, (int)response.StatusCode);
                        return null;
                    }
                    logger.LogInformation("ResendSpeakerInviteAsync ok speakerId={SpeakerId}", speakerId);
                    return invite;
                }
                catch (Exception ex)
                {
                    logger.LogError(ex,
                        "ResendSpeakerInviteAsync: 2xx but body did not deserialise as SpeakerInviteResultDto. speakerId={SpeakerId} status={Status}",
                        speakerId, (int)response.StatusCode);
                    return null;
                }
            }
            var status = (int)response.StatusCode;
            var body = await ReadBodyExcerptAsync(response, ct);
            // Has no 400 arm. A 409 here logs the accepted-or-never-invited text instead of the
            // already-invited text used by InviteSpeakerAsync.
            var reason = status switch
            {
                401 => "API rejected the request as unauthenticated. The bearer token never reached the API: " +
                    "WebBearerTokenHandler couldn't pull a token from HttpContext (prerender) or from the " +
                    "AsyncLocal circuit cache (interactive). Verify the page handler reads AuthState before " +
                    "the API call so BlazorCircuitUserContext.Sub is republished.",
                403 => "API rejected the request as forbidden. POST /admin/speakers/{id}/invite/resend requires Developer/Admin — " +
                    "a 403 here points at a role-claim mismatch.",
                404 => "API returned NotFound — the speaker id no longer resolves.",
                409 => "API returned Conflict — the speaker has already accepted, or was never invited.",
                >= 500 and < 600 => "API returned a server error.",
                _ => "API returned a non-success status.",
            };
            logger.LogWarning(
                "ResendSpeakerInviteAsync failed speakerId={SpeakerId} status={Status} reason={Reason} bodyExcerpt={Body}",
                speakerId, status, reason, body);
            return null;
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex, "ResendSpeakerInviteAsync transient network failure speakerId={SpeakerId}", speakerId);
            return null;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "ResendSpeakerInviteAsync unexpected exception speakerId={SpeakerId}", speakerId);
            return null;
        }
    }

    /// <summary>
    /// Speaker-side accept handshake: posts the invite token to the API.
    /// </summary>
    public async Task<AcceptInviteResultDto?> AcceptSpeakerInviteAsync(string token, CancellationToken ct = default)
    {
        try
        {
            // The token travels in a JSON body wrapped in AcceptInviteRequestDto, not in the
            // route, so it needs no URL escaping.
            var response = await httpClient.PostAsJsonAsync(
                "api/speaker/accept", new AcceptInviteRequestDto(token), ct);
            if (response.IsSuccessStatusCode)
            {
                try
                {
                    var accept = await response.Content.ReadFromJsonAsync<AcceptInviteResultDto>(ct);
                    if (accept is null)
                    {
                        logger.LogWarning(
                            "AcceptSpeakerInviteAsync: 2xx with empty body — API returned no payload. status={Status}",
                            (int)response.StatusCode);
                        return null;
                    }
                    // Only SpeakerId from the result is logged on success, and the token itself is
                    // never logged.
                    logger.LogInformation("AcceptSpeakerInviteAsync ok speakerId={SpeakerId}", accept.SpeakerId);
                    return accept;
                }
                catch (Exception ex)
                {
                    logger.LogError(ex,
                        "AcceptSpeakerInviteAsync: 2xx but body did not deserialise as AcceptInviteResultDto. status={Status}",
                        (int)response.StatusCode);
                    return null;
                }
            }
            var status = (int)response.StatusCode;
            var body = await ReadBodyExcerptAsync(response, ct);
            // This switch alone has a 410 arm for an expired token, and its 403 text concerns a
            // sub mismatch rather than a missing role.
            var reason = status switch
            {
                400 => "API rejected the request as bad — the token was missing or empty.",
                401 => "API rejected the request as unauthenticated. The bearer token never reached the API: " +
                    "WebBearerTokenHandler couldn't pull a token from HttpContext (prerender) or from the " +
                    "AsyncLocal circuit cache (interactive). Verify the page handler reads AuthState before " +
                    "the API call so BlazorCircuitUserContext.Sub is republished.",
                403 => "API rejected the request as forbidden. The signed-in sub does not match the invited speaker's UserId.",
                404 => "API returned NotFound — the invite token is unknown.",
                410 => "API returned Gone — the invite token has expired; the admin must re-send.",
                >= 500 and < 600 => "API returned a server error.",
                _ => "API returned a non-success status.",
            };
            // An unknown token (404) is logged at Debug rather than as a warning.
            if (status == 404)
            {
                logger.LogDebug(
                    "AcceptSpeakerInviteAsync failed status={Status} reason={Reason} bodyExcerpt={Body}",
                    status, reason, body);
            }
            else
            {
                // Every non-404 failure, 410 included, is logged at Warning before the null
                // result.
                logger.LogWarning(
                    "AcceptSpeakerInviteAsync failed status={Status} reason={Reason} bodyExcerpt={Body}",
                    status, reason, body);
            }
            return null;
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex, "AcceptSpeakerInviteAsync transient network failure");
            return null;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "AcceptSpeakerInviteAsync unexpected exception");
            return null;
        }
    }

    /// <summary>
    /// The 2xx body is read as a full VoiceOfferDetailDto, but only its Id is returned and the rest
    /// is discarded. Every failure returns null.
    /// </summary>
    public async Task<int?> CreateVoiceOfferAsync(
        CreateVoiceOfferRequestDto dto, CancellationToken ct = default)
    {
        try
        {
            var response = await httpClient.PostAsJsonAsync("api/voice-offers", dto, ct);
            if (response.IsSuccessStatusCode)
            {
                try
                {
                    var detail = await response.Content.ReadFromJsonAsync<VoiceOfferDetailDto>(ct);
                    if (detail is null)
                    {
                        logger.LogWarning(
                            "CreateVoiceOfferAsync: 2xx with empty body — API returned no payload. status={Status}",
                            (int)response.StatusCode);
                        return null;
                    }
                    logger.LogInformation(
                        "CreateVoiceOfferAsync ok offerId={OfferId}", detail.Id);
                    // A 2xx with a detail whose Id is 0 would still be returned as 0, not null,
                    // because only a null payload is rejected.
                    return detail.Id;
                }
                catch (Exception ex)
                {
                    logger.LogError(ex,
                        "CreateVoiceOfferAsync: 2xx but body did not deserialise as VoiceOfferDetailDto. status={Status}",
                        (int)response.StatusCode);
                    return null;
                }
            }
            var status = (int)response.StatusCode;
            var body = await ReadBodyExcerptAsync(response, ct);
            // The 403 and 404 arms carry texts specific to offer creation. Like the other
            // switches, they affect only the log entry.
            var reason = status switch
            {
                401 => "API rejected the request as unauthenticated. The bearer token never reached the API: " +
                    "WebBearerTokenHandler couldn't pull a token from HttpContext (prerender) or from the " +
                    "AsyncLocal circuit cache (interactive). Verify the page handler reads AuthState before " +
                    "the API call so BlazorCircuitUserContext.Sub is republished.",
                403 => "API rejected the request as forbidden. ResolveAuthorAsync returned null — " +
                    "the JWT lacks a sub claim or the Author row couldn't be resolved.",
                404 => "API returned NotFound — the feature flag is off, the draft doesn't belong to " +
                    "the caller, or the targeted speaker isn't Active.",
                >= 500 and < 600 => "API returned a server error.",
                _ => "API returned a non-success status.",
            };
            logger.LogWarning(
                "CreateVoiceOfferAsync failed status={Status} reason={Reason} bodyExcerpt={Body}",
                status, reason, body);
            return null;
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex, "CreateVoiceOfferAsync transient network failure");
            return null;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "CreateVoiceOfferAsync unexpected exception");
            return null;
        }
    }

    /// <summary>
    /// Has the same contract as GetSpeakersAsync: an empty list on any failure, cancellation
    /// included. The route carries no filter parameters from this client.
    /// </summary>
    public async Task<IReadOnlyList<VoiceOfferSummaryDto>> GetMyVoiceOffersAsync(CancellationToken ct = default)
    {
        try
        {
            return await httpClient.GetFromJsonAsync<List<VoiceOfferSummaryDto>>(
                "api/voice-offers", ct) ?? new List<VoiceOfferSummaryDto>();
        }
        catch
        {
            return Array.Empty<VoiceOfferSummaryDto>();
        }
    }

    /// <summary>
    /// Has the same contract as GetSpeakerAsync: null for non-2xx, and exceptions reach the caller.
    /// </summary>
    public async Task<VoiceOfferDetailDto?> GetVoiceOfferAsync(int id, CancellationToken ct = default)
    {
        var r = await httpClient.GetAsync($"api/voice-offers/{id}", ct);
        if (!r.IsSuccessStatusCode) return null;
        return await r.Content.ReadFromJsonAsync<VoiceOfferDetailDto>(ct);
    }

    /// <summary>
    /// Differs from GetMyVoiceOffersAsync only in the inbox route. Both return empty lists on
    /// failure, so an error looks the same as an empty inbox.
    /// </summary>
    public async Task<IReadOnlyList<VoiceOfferSummaryDto>> GetSpeakerInboxAsync(CancellationToken ct = default)
    {
        try
        {
            return await httpClient.GetFromJsonAsync<List<VoiceOfferSummaryDto>>(
                "api/voice-offers/inbox", ct) ?? new List<VoiceOfferSummaryDto>();
        }
        catch
        {
            return Array.Empty<VoiceOfferSummaryDto>();
        }
    }

    /// <summary>
    /// Message and quote send a JSON body through PostOfferBodyActionAsync. The route, offer id and
    /// nameof method name are all passed, so the name stays correct if the method is renamed.
    /// </summary>
    public Task<bool> PostOfferMessageAsync(
        int id, PostOfferMessageDto dto, CancellationToken ct = default) =>
        PostOfferBodyActionAsync($"api/voice-offers/{id}/messages", dto, id, nameof(PostOfferMessageAsync), ct);

    public Task<bool> QuoteOfferAsync(
        int id, SpeakerQuoteDto dto, CancellationToken ct = default) =>
        PostOfferBodyActionAsync($"api/voice-offers/{id}/quote", dto, id, nameof(QuoteOfferAsync), ct);

    /// <summary>
    /// Accept, reject and withdraw send no body through PostOfferActionAsync. They differ only in
    /// the final route segment, so a new action needs just another route and name.
    /// </summary>
    public Task<bool> AcceptOfferAsync(int id, CancellationToken ct = default) =>
        PostOfferActionAsync($"api/voice-offers/{id}/accept", id, nameof(AcceptOfferAsync), ct);

    public Task<bool> RejectOfferAsync(int id, CancellationToken ct = default) =>
        PostOfferActionAsync($"api/voice-offers/{id}/reject", id, nameof(RejectOfferAsync), ct);

    public Task<bool> WithdrawOfferAsync(int id, CancellationToken ct = default) =>
        PostOfferActionAsync($"api/voice-offers/{id}/withdraw", id, nameof(WithdrawOfferAsync), ct);
}
