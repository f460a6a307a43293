/*
 * Wraps the admin HTTP endpoints for newsletter runs, release announcements, app-store version
 * overrides, campaigns and saved segments. Every method builds a relative URL, sends one request
 * through the class's httpClient field, logs any non-success status through logger, and
 * deserializes a 2xx body from JSON. The methods report failure in three ways, so callers must
 * know which one applies. The newsletter runs, campaign and segment reads, and link stats throw
 * HttpRequestException carrying the status code. Most writes and the remaining reads return null
 * or false. The release history returns an empty list even when an exception was caught.
 */
using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using GarreLor.Shared.DTOs;
using GarreLor.Shared.DTOs.Campaigns;
using Microsoft.Extensions.Logging;

namespace GarreLor.App.Shared.Services
{
    /// <summary>
    /// Typed <see cref="HttpClient"/> implementation of <see cref="IGarreLorApiClient"/>.
    /// Lives in the shared UI assembly so every platform host (Web, Desktop,
    /// MAUI) reuses the same wire-level transport instead of re-implementing
    /// it per host.
    /// </summary>
    public partial class GarreLorApiClient : IGarreLorApiClient
    {
        /// <inheritdoc />
        public async Task<NewsletterRunSummaryDto> RunNewsletterDailyNowAsync(CancellationToken ct = default)
        {
            using var response = await httpClient.PostAsync("api/admin/newsletters/run-daily-now", content: null, ct);
            // IsSuccessStatusCode covers the whole 200–299 range, so any 2xx, not only 200,
            // reaches the deserialization.
            if (!response.IsSuccessStatusCode)
            {
                // Auth failures (401 Unauthorized, 403 Forbidden) are logged at Debug and every
                // other non-success status at Error. Both branches then fall through to the same
                // throw, so the log level is the only difference.
                if (response.StatusCode == HttpStatusCode.Unauthorized ||
                    response.StatusCode == HttpStatusCode.Forbidden)
                {
                    logger.LogDebug("RunNewsletterDailyNowAsync failed status={Status} reason={Reason}.", (int)response.StatusCode, response.ReasonPhrase);
                }
                else
                {
                    logger.LogError("RunNewsletterDailyNowAsync failed status={Status} reason={Reason}.", (int)response.StatusCode, response.ReasonPhrase);
                }
                // The status code is passed into the exception so callers can branch on
                // HttpRequestException.StatusCode. For example, a 403 with reason "Forbidden"
                // produces the message "RunNewsletterDailyNowAsync failed: 403 Forbidden" and
                // StatusCode Forbidden.
                throw new HttpRequestException($"RunNewsletterDailyNowAsync failed: {(int)response.StatusCode} {response.ReasonPhrase}", inner: null, statusCode: response.StatusCode);
            }

            // On success the body is read as the run summary, using the same cancellation token as
            // the request.
            return await response.Content.ReadFromJsonAsync<NewsletterRunSummaryDto>(ct);
        }

        /// <inheritdoc />
        public async Task<NewsletterRunSummaryDto> RunNewsletterWeeklyNowAsync(CancellationToken ct = default)
        {
            // Mirrors the daily run step for step; only the route and the method name in the log
            // and exception text differ.
            using var response = await httpClient.PostAsync("api/admin/newsletters/run-weekly-now", content: null, ct);
            if (!response.IsSuccessStatusCode)
            {
                // Same split as the daily run: 401/403 go to Debug, any other failure goes to
                // Error, and then the method throws.
                if (response.StatusCode == HttpStatusCode.Unauthorized ||
                    response.StatusCode == HttpStatusCode.Forbidden)
                {
                    logger.LogDebug("RunNewsletterWeeklyNowAsync failed status={Status} reason={Reason}.", (int)response.StatusCode, response.ReasonPhrase);
                }
                else
                {
                    logger.LogError("RunNewsletterWeeklyNowAsync failed status={Status} reason={Reason}.", (int)response.StatusCode, response.ReasonPhrase);
                }
                // Callers see the same exception shape as the daily run, with StatusCode set to
                // the response's status.
                throw new HttpRequestException($"RunNewsletterWeeklyNowAsync failed: {(int)response.StatusCode} {response.ReasonPhrase}", inner: null, statusCode: response.StatusCode);
            }

            return await response.Content.ReadFromJsonAsync<NewsletterRunSummaryDto>(ct);
        }

        // --- Release announcements (admin console) -------------------------

        /// <summary>
        /// Fetches the persisted release-announcement recipient list and toggle state.
        /// Single round-trip for the admin console's first paint.
        /// </summary>
        public async Task<ReleaseAnnouncementAdminViewDto?> GetReleaseAnnouncementAdminAsync(CancellationToken ct = default)
        {
            // Unlike the throwing methods, a non-success status here, 401/403 included, is logged
            // at Warning and turned into a null result.
            var response = await httpClient.GetAsync("api/admin/release-announcements", ct);
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning("GetReleaseAnnouncementAdminAsync failed status={Status} reason={Reason}.",
                    (int)response.StatusCode, response.ReasonPhrase);
                // Null is the only failure signal, so the caller cannot tell a forbidden request
                // from a server error.
                return null;
            }
            // The body is deserialized only when the status was 2xx.
            return await response.Content.ReadFromJsonAsync<ReleaseAnnouncementAdminViewDto>(ct);
        }

        /// <summary>
        /// Adds a new release-announcement recipient. Returns <c>true</c> when
        /// the request succeeded (200/201); leaves the UI to refresh the list.
        /// </summary>
        public async Task<bool> AddReleaseRecipientAsync(AddReleaseRecipientDto dto, CancellationToken ct = default)
        {
            // PostAsJsonAsync serializes the DTO as the JSON request body. Any status in 200–299
            // counts as success, not only 200 or 201.
            using var response = await httpClient.PostAsJsonAsync("api/admin/release-announcements/recipients", dto, ct);
            if (!response.IsSuccessStatusCode)
                logger.LogWarning("AddReleaseRecipientAsync failed status={Status} reason={Reason}.",
                    (int)response.StatusCode, response.ReasonPhrase);
            // The same IsSuccessStatusCode value drives both the log guard and the result, so
            // false always comes with a Warning entry.
            return response.IsSuccessStatusCode;
        }

        /// <summary>Toggles the per-recipient Include-in-release checkbox.</summary>
        public async Task<bool> UpdateReleaseRecipientAsync(int id, UpdateReleaseRecipientDto dto, CancellationToken ct = default)
        {
            // The id becomes a path segment; for example, id 7 targets
            // api/admin/release-announcements/recipients/7 with the DTO as the JSON body.
            using var response = await httpClient.PutAsJsonAsync($"api/admin/release-announcements/recipients/{id}", dto, ct);
            if (!response.IsSuccessStatusCode)
                logger.LogWarning("UpdateReleaseRecipientAsync({Id}) failed status={Status} reason={Reason}.",
                    id, (int)response.StatusCode, response.ReasonPhrase);
            // Returns false for any non-2xx status, including 404 for an unknown id.
            return response.IsSuccessStatusCode;
        }

        /// <summary>Removes a recipient row.</summary>
        public async Task<bool> DeleteReleaseRecipientAsync(int id, CancellationToken ct = default)
        {
            // DELETE sends no body; the id in the path alone selects the row.
            using var response = await httpClient.DeleteAsync($"api/admin/release-announcements/recipients/{id}", ct);
            if (!response.IsSuccessStatusCode)
                logger.LogWarning("DeleteReleaseRecipientAsync({Id}) failed status={Status} reason={Reason}.",
                    id, (int)response.StatusCode, response.ReasonPhrase);
            // A failed delete is reported only as false plus a Warning log entry; the status code
            // is not returned.
            return response.IsSuccessStatusCode;
        }

        /// <summary>Persists the auto-send toggle.</summary>
        public async Task<bool> UpdateReleaseSettingsAsync(UpdateReleaseSettingsDto dto, CancellationToken ct = default)
        {
            // PUT with the settings DTO as the JSON body; the result follows the same boolean
            // pattern as the recipient methods.
            using var response = await httpClient.PutAsJsonAsync("api/admin/release-announcements/settings", dto, ct);
            if (!response.IsSuccessStatusCode)
                logger.LogWarning("UpdateReleaseSettingsAsync failed status={Status} reason={Reason}.",
                    (int)response.StatusCode, response.ReasonPhrase);
            return response.IsSuccessStatusCode;
        }

        /// <summary>Fires a one-off test send to the configured test recipient.</summary>
        public async Task<bool> SendReleaseTestAsync(CancellationToken ct = default)
        {
            // POST with no body; the endpoint route alone triggers the send.
            using var response = await httpClient.PostAsync("api/admin/release-announcements/test", content: null, ct);
            if (!response.IsSuccessStatusCode)
                logger.LogWarning("SendReleaseTestAsync failed status={Status} reason={Reason}.",
                    (int)response.StatusCode, response.ReasonPhrase);
            // True means only that the server answered with a 2xx status.
            return response.IsSuccessStatusCode;
        }

        /// <inheritdoc />
        public async Task<IReadOnlyList<ReleaseAnnouncementLogDto>> GetReleaseHistoryAsync(int take = 10, CancellationToken ct = default)
        {
            // This method never lets an exception escape. Any failure ends as an empty list, so an
            // empty result can mean either "no history" or "the request failed".
            try
            {
                // `take` goes into the query string; the default 10 gives
                // api/admin/release-announcements/history?take=10. GetFromJsonAsync throws
                // HttpRequestException on a non-2xx status, and the catches below handle it.
                var response = await httpClient.GetFromJsonAsync<List<ReleaseAnnouncementLogDto>>($"api/admin/release-announcements/history?take={take}", ct);
                // A JSON null body becomes an empty list, so a successful call never returns null.
                return response ?? new List<ReleaseAnnouncementLogDto>();
            }
            catch (Exception ex) when (IsTransientNetworkException(ex))
            {
                // The IsTransientNetworkException filter decides the log level only. Exceptions it
                // accepts are logged at Warning, and the result is still an empty array.
                logger.LogWarning(ex, "Transient failure fetching release announcement history.");
                return Array.Empty<ReleaseAnnouncementLogDto>();
            }
            catch (Exception ex)
            {
                // Anything the filter rejected is logged at Error. Because this catch is
                // unfiltered, a cancellation of ct also lands here unless the filter accepted it,
                // and then ends as an empty array instead of propagating.
                logger.LogError(ex, "Failed to fetch release announcement history.");
                return Array.Empty<ReleaseAnnouncementLogDto>();
            }
        }

        /// <summary>Fetches the lag-detector snapshot for every configured store.</summary>
        public async Task<IReadOnlyList<AppStoreVersionDto>?> GetAppStoreVersionsAsync(CancellationToken ct = default)
        {
            // As with the admin view fetch, a non-success status becomes null after a Warning log
            // entry rather than an exception.
            var response = await httpClient.GetAsync("api/admin/release-announcements/store-versions", ct);
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning("GetAppStoreVersionsAsync failed status={Status} reason={Reason}.",
                    (int)response.StatusCode, response.ReasonPhrase);
                return null;
            }
            // The body is read as a JSON array into a List, which is returned through the
            // IReadOnlyList signature.
            return await response.Content.ReadFromJsonAsync<List<AppStoreVersionDto>>(ct);
        }

        /// <summary>
        /// Sets or clears an admin-managed version override. Passing <c>null</c>
        /// for <paramref name="version"/> clears it; the next auto-poll refills
        /// the cache from the live store.
        /// </summary>
        public async Task<AppStoreVersionDto?> SetAppStoreVersionOverrideAsync(
            string storeKey, string? version, CancellationToken ct = default)
        {
            // storeKey is inserted into the path as given. The version travels inside a
            // SetAppStoreVersionOverrideRequest body, so a null version is sent as a null Version
            // property rather than as an empty body.
            using var response = await httpClient.PutAsJsonAsync(
                $"api/admin/release-announcements/store-versions/{storeKey}",
                new SetAppStoreVersionOverrideRequest { Version = version },
                ct);
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning("SetAppStoreVersionOverrideAsync({StoreKey}) failed status={Status} reason={Reason}.",
                    storeKey, (int)response.StatusCode, response.ReasonPhrase);
                // Null signals failure; on success the server's updated snapshot for that store is
                // returned in its place.
                return null;
            }
            return await response.Content.ReadFromJsonAsync<AppStoreVersionDto>(ct);
        }

        /// <inheritdoc cref="IGarreLorApiClient.ListCampaignsAsync"/>
        /// <remarks>
        /// Throws an <see cref="HttpRequestException"/> (with
        /// <see cref="HttpRequestException.StatusCode"/> set) on transport
        /// failure so callers can branch on <c>HttpStatusCode.NotFound</c>
        /// — the explicit "Campaigns API not deployed yet" signal — instead
        /// of treating every error as an empty list. <see cref="TaskCanceledException"/>
        /// is deliberately not wrapped so user navigation cancellation
        /// stays cheap.
        /// </remarks>
        public async Task<IReadOnlyList<CampaignSummaryDto>> ListCampaignsAsync(CancellationToken ct = default)
        {
            // Any non-2xx status ends in a throw below; only a 2xx response reaches
            // deserialization.
            var response = await httpClient.GetAsync("api/admin/campaigns", ct);
            if (!response.IsSuccessStatusCode)
            {
                // 401/403 are logged quietly at Debug and every other status at Error. Both
                // branches throw afterwards, so callers see the status either way.
                if (response.StatusCode == HttpStatusCode.Unauthorized ||
                    response.StatusCode == HttpStatusCode.Forbidden)
                {
                    logger.LogDebug("ListCampaignsAsync failed status={Status} reason={Reason}.",
                        (int)response.StatusCode, response.ReasonPhrase);
                }
                else
                {
                    logger.LogError("ListCampaignsAsync failed status={Status} reason={Reason}.",
                        (int)response.StatusCode, response.ReasonPhrase);
                }
                // The exception is raised for any non-success status, not only for network faults,
                // and StatusCode carries the HTTP status, for example NotFound.
                throw new HttpRequestException(
                    $"ListCampaignsAsync failed: {(int)response.StatusCode} {response.ReasonPhrase}",
                    inner: null,
                    statusCode: response.StatusCode);
            }
            // A null body is replaced with an empty list, so a successful call always yields a
            // non-null collection.
            return await response.Content.ReadFromJsonAsync<List<CampaignSummaryDto>>(ct)
                ?? new List<CampaignSummaryDto>();
        }

        /// <inheritdoc cref="IGarreLorApiClient.GetCampaignAsync"/>
        /// <remarks>
        /// Throws <see cref="HttpRequestException"/> (with
        /// <see cref="HttpRequestException.StatusCode"/> = NotFound for an
        /// unknown id) on transport failure; callers branch on the status
        /// rather than catching every error as null.
        /// </remarks>
        public async Task<CampaignDetailDto?> GetCampaignAsync(int id, CancellationToken ct = default)
        {
            // The id becomes the last path segment, for example api/admin/campaigns/42 for id 42.
            var response = await httpClient.GetAsync($"api/admin/campaigns/{id}", ct);
            if (!response.IsSuccessStatusCode)
            {
                // Same logging split as the list call: Debug for 401/403, Error otherwise, then a
                // throw carrying the status code.
                if (response.StatusCode == HttpStatusCode.Unauthorized ||
                    response.StatusCode == HttpStatusCode.Forbidden)
                {
                    logger.LogDebug("GetCampaignAsync({Id}) failed status={Status} reason={Reason}.",
                        id, (int)response.StatusCode, response.ReasonPhrase);
                }
                else
                {
                    logger.LogError("GetCampaignAsync({Id}) failed status={Status} reason={Reason}.",
                        id, (int)response.StatusCode, response.ReasonPhrase);
                }
                throw new HttpRequestException(
                    $"GetCampaignAsync failed: {(int)response.StatusCode} {response.ReasonPhrase}",
                    inner: null,
                    statusCode: response.StatusCode);
            }
            // Only reached on 2xx; the declared nullable result reflects what ReadFromJsonAsync
            // can return for a JSON null body.
            return await response.Content.ReadFromJsonAsync<CampaignDetailDto>(ct);
        }

        /// <summary>Creates a new draft campaign. Returns the persisted detail or null on failure.</summary>
        public async Task<CampaignDetailDto?> CreateCampaignAsync(SaveCampaignRequest request, CancellationToken ct = default)
        {
            // The request is serialized as the JSON body. Failure returns null instead of
            // throwing, unlike the campaign reads above.
            using var response = await httpClient.PostAsJsonAsync("api/admin/campaigns", request, ct);
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning("CreateCampaignAsync failed status={Status} reason={Reason}.",
                    (int)response.StatusCode, response.ReasonPhrase);
                return null;
            }
            // The returned detail is the server's persisted copy, not the request that was sent.
            return await response.Content.ReadFromJsonAsync<CampaignDetailDto>(ct);
        }

        /// <summary>Replaces an editable campaign draft. Returns the persisted detail or null on failure.</summary>
        public async Task<CampaignDetailDto?> UpdateCampaignAsync(int id, SaveCampaignRequest request, CancellationToken ct = default)
        {
            // PUT to the campaign's own path; the whole request object is sent as the new body.
            using var response = await httpClient.PutAsJsonAsync($"api/admin/campaigns/{id}", request, ct);
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning("UpdateCampaignAsync({Id}) failed status={Status} reason={Reason}.",
                    id, (int)response.StatusCode, response.ReasonPhrase);
                // A non-2xx status, such as 404 for an unknown id, yields null after a Warning log
                // entry.
                return null;
            }
            return await response.Content.ReadFromJsonAsync<CampaignDetailDto>(ct);
        }

        /// <summary>Deletes a campaign. Returns true on a 2xx response.</summary>
        public async Task<bool> DeleteCampaignAsync(int id, CancellationToken ct = default)
        {
            // Deleting reports only success or failure; the status code is visible just in the log
            // entry.
            using var response = await httpClient.DeleteAsync($"api/admin/campaigns/{id}", ct);
            if (!response.IsSuccessStatusCode)
                logger.LogWarning("DeleteCampaignAsync({Id}) failed status={Status} reason={Reason}.",
                    id, (int)response.StatusCode, response.ReasonPhrase);
            return response.IsSuccessStatusCode;
        }

        /// <summary>Counts the contacts an audience definition resolves to. Returns null on failure.</summary>
        public async Task<AudienceCountDto?> CountCampaignAudienceAsync(AudienceDefinitionDto definition, CancellationToken ct = default)
        {
            // The audience definition is sent as a POST body because a count needs the full
            // definition, not a single id in the route.
            using var response = await httpClient.PostAsJsonAsync("api/admin/campaigns/audience/count", definition, ct);
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning("CountCampaignAudienceAsync failed status={Status} reason={Reason}.",
                    (int)response.StatusCode, response.ReasonPhrase);
                // Null marks failure, so callers must not read a null here as a count of zero.
                return null;
            }
            return await response.Content.ReadFromJsonAsync<AudienceCountDto>(ct);
        }

        /// <inheritdoc cref="IGarreLorApiClient.GetCampaignLinkStatsAsync"/>
        /// <remarks>
        /// Throws <see cref="HttpRequestException"/> (with
        /// <see cref="HttpRequestException.StatusCode"/> set) on non-success
        /// responses so callers can branch on NotFound instead of treating
        /// every error as an empty list. Returns an empty list on a 2xx
        /// response whose body is null.
        /// </remarks>
        public async Task<IReadOnlyList<CampaignLinkStatDto>> GetCampaignLinkStatsAsync(int id, int limit = 20, CancellationToken ct = default)
        {
            // `limit` goes into the query string; with the defaults and id 3 the URL is
            // api/admin/campaigns/3/link-stats?limit=20.
            var response = await httpClient.GetAsync($"api/admin/campaigns/{id}/link-stats?limit={limit}", ct);
            if (!response.IsSuccessStatusCode)
            {
                // Same policy as the other throwing reads, written as single-line branches: Debug
                // for 401/403, Error for the rest.
                if (response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.Forbidden)
                    logger.LogDebug("GetCampaignLinkStatsAsync({Id}) failed status={Status} reason={Reason}.", id, (int)response.StatusCode, response.ReasonPhrase);
                else
                    logger.LogError("GetCampaignLinkStatsAsync({Id}) failed status={Status} reason={Reason}.", id, (int)response.StatusCode, response.ReasonPhrase);
                // The status code rides on the exception so callers can branch on it.
                throw new HttpRequestException($"GetCampaignLinkStatsAsync failed: {(int)response.StatusCode} {response.ReasonPhrase}", inner: null, statusCode: response.StatusCode);
            }
            // A JSON null body falls back to an empty list.
            return await response.Content.ReadFromJsonAsync<List<CampaignLinkStatDto>>(ct) ?? new List<CampaignLinkStatDto>();
        }

        /// <summary>Fetches a page of one campaign's recipients, optionally filtered to a delivery status.</summary>
        public async Task<CampaignRecipientPageDto?> GetCampaignRecipientsAsync(int id, int page = 1, int pageSize = 50, string? status = null, CancellationToken ct = default)
        {
            // With id 5 and the defaults this yields
            // api/admin/campaigns/5/recipients?page=1&pageSize=50. page and pageSize are sent
            // unvalidated, so the server decides how to treat values such as 0.
            var url = $"api/admin/campaigns/{id}/recipients?page={page}&pageSize={pageSize}";
            // A null, empty or whitespace status leaves the filter out entirely. Any other value
            // is percent-encoded, so "soft bounce" becomes "&status=soft%20bounce".
            if (!string.IsNullOrWhiteSpace(status)) url += "&status=" + Uri.EscapeDataString(status);
            // The finished URL is sent as a GET; a failure below returns null instead of throwing.
            var response = await httpClient.GetAsync(url, ct);
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning("GetCampaignRecipientsAsync({Id}) failed status={Status} reason={Reason}.",
                    id, (int)response.StatusCode, response.ReasonPhrase);
                return null;
            }
            // The page DTO is taken from the body as the server returns it.
            return await response.Content.ReadFromJsonAsync<CampaignRecipientPageDto>(ct);
        }

        /// <inheritdoc cref="IGarreLorApiClient.ListCampaignSegmentsAsync"/>
        public async Task<IReadOnlyList<CampaignSegmentDto>> ListCampaignSegmentsAsync(CancellationToken ct = default)
        {
            // Throws on non-success like the campaign list, so callers can tell an error apart
            // from an empty segment list.
            var response = await httpClient.GetAsync("api/admin/campaigns/segments", ct);
            if (!response.IsSuccessStatusCode)
            {
                // 401/403 go to Debug and everything else to Error; both paths throw.
                if (response.StatusCode == HttpStatusCode.Unauthorized ||
                    response.StatusCode == HttpStatusCode.Forbidden)
                {
                    logger.LogDebug("ListCampaignSegmentsAsync failed status={Status} reason={Reason}.",
                        (int)response.StatusCode, response.ReasonPhrase);
                }
                else
                {
                    logger.LogError("ListCampaignSegmentsAsync failed status={Status} reason={Reason}.",
                        (int)response.StatusCode, response.ReasonPhrase);
                }
                throw new HttpRequestException(
                    $"ListCampaignSegmentsAsync failed: {(int)response.StatusCode} {response.ReasonPhrase}",
                    inner: null,
                    statusCode: response.StatusCode);
            }
            // A null body becomes an empty list, so a 2xx call always yields a non-null
            // collection.
            return await response.Content.ReadFromJsonAsync<List<CampaignSegmentDto>>(ct)
                ?? new List<CampaignSegmentDto>();
        }

        /// <inheritdoc cref="IGarreLorApiClient.GetCampaignSegmentAsync"/>
        public async Task<CampaignSegmentDto?> GetCampaignSegmentAsync(int id, CancellationToken ct = default)
        {
            // The segment id is the last path segment, for example api/admin/campaigns/segments/9.
            var response = await httpClient.GetAsync($"api/admin/campaigns/segments/{id}", ct);
            if (!response.IsSuccessStatusCode)
            {
                // Same Debug/Error split as the other throwing reads, followed by an exception
                // carrying the status.
                if (response.StatusCode == HttpStatusCode.Unauthorized ||
                    response.StatusCode == HttpStatusCode.Forbidden)
                {
                    logger.LogDebug("GetCampaignSegmentAsync({Id}) failed status={Status} reason={Reason}.",
                        id, (int)response.StatusCode, response.ReasonPhrase);
                }
                else
                {
                    logger.LogError("GetCampaignSegmentAsync({Id}) failed status={Status} reason={Reason}.",
                        id, (int)response.StatusCode, response.ReasonPhrase);
                }
                throw new HttpRequestException(
                    $"GetCampaignSegmentAsync failed: {(int)response.StatusCode} {response.ReasonPhrase}",
                    inner: null,
                    statusCode: response.StatusCode);
            }
            // Reached only on 2xx; the result is whatever the JSON body deserializes to.
            return await response.Content.ReadFromJsonAsync<CampaignSegmentDto>(ct);
        }

        /// <summary>Creates a saved segment. Returns the persisted detail or null on failure.</summary>
        public async Task<CampaignSegmentDto?> CreateCampaignSegmentAsync(SaveCampaignSegmentRequest request, CancellationToken ct = default)
        {
            // POST to the segments collection with the request as JSON; a non-2xx status returns
            // null.
            using var response = await httpClient.PostAsJsonAsync("api/admin/campaigns/segments", request, ct);
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning("CreateCampaignSegmentAsync failed status={Status} reason={Reason}.",
                    (int)response.StatusCode, response.ReasonPhrase);
                return null;
            }
            return await response.Content.ReadFromJsonAsync<CampaignSegmentDto>(ct);
        }

        /// <summary>Updates a saved segment. Returns the persisted detail or null on failure.</summary>
        public async Task<CampaignSegmentDto?> UpdateCampaignSegmentAsync(int id, SaveCampaignSegmentRequest request, CancellationToken ct = default)
        {
            // PUT to the segment's own path; failure is reported as null after a Warning log
            // entry.
            using var response = await httpClient.PutAsJsonAsync($"api/admin/campaigns/segments/{id}", request, ct);
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning("UpdateCampaignSegmentAsync({Id}) failed status={Status} reason={Reason}.",
                    id, (int)response.StatusCode, response.ReasonPhrase);
                return null;
            }
            return await response.Content.ReadFromJsonAsync<CampaignSegmentDto>(ct);
        }

        /// <summary>Deletes a saved segment. Returns true on a 2xx response.</summary>
        public async Task<bool> DeleteCampaignSegmentAsync(int id, CancellationToken ct = default)
        {
            // Segment deletion uses the same boolean pattern as campaign deletion.
            using var response = await httpClient.DeleteAsync($"api/admin/campaigns/segments/{id}", ct);
            if (!response.IsSuccessStatusCode)
                logger.LogWarning("DeleteCampaignSegmentAsync({Id}) failed status={Status} reason={Reason}.",
                    id, (int)response.StatusCode, response.ReasonPhrase);
            return response.IsSuccessStatusCode;
        }

        /// <summary>Returns a send-free preview (rendered message + recipient and suppression counts). Null on failure.</summary>
        public async Task<CampaignPreviewDto?> PreviewCampaignAsync(CampaignPreviewRequest request, CancellationToken ct = default)
        {
            // The preview request is posted as JSON; only the returned preview data comes back,
            // and no campaign id is involved.
            using var response = await httpClient.PostAsJsonAsync("api/admin/campaigns/preview", request, ct);
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning("PreviewCampaignAsync failed status={Status} reason={Reason}.",
                    (int)response.StatusCode, response.ReasonPhrase);
                // Null on any non-2xx status, so the caller must handle a missing preview.
                return null;
            }
            return await response.Content.ReadFromJsonAsync<CampaignPreviewDto>(ct);
        }

        /// <summary>Queues a campaign for immediate delivery. Returns true on a 2xx response (202 Accepted).</summary>
        public async Task<bool> SendCampaignAsync(int id, CancellationToken ct = default)
        {
            // POST with no body; the campaign id in the route selects what to send. Any 2xx counts
            // as success, and 202 is one of them.
            using var response = await httpClient.PostAsync($"api/admin/campaigns/{id}/send", content: null, ct);
            if (!response.IsSuccessStatusCode)
                logger.LogWarning("SendCampaignAsync({Id}) failed status={Status} reason={Reason}.",
                    id, (int)response.StatusCode, response.ReasonPhrase);
            // False covers every non-2xx status, such as 404 for an unknown id.
            return response.IsSuccessStatusCode;
        }

        /// <summary>Resumes a paused campaign (clears its abort flag). Returns true on a 2xx response.</summary>
        public async Task<bool> ResumeCampaignAsync(int id, CancellationToken ct = default)
        {
            // Same shape as the send call, targeting the resume route for the given id.
            using var response = await httpClient.PostAsync($"api/admin/campaigns/{id}/resume", content: null, ct);
            if (!response.IsSuccessStatusCode)
                logger.LogWarning("ResumeCampaignAsync({Id}) failed status={Status} reason={Reason}.",
                    id, (int)response.StatusCode, response.ReasonPhrase);
            // True means only that the server accepted the request with a 2xx status.
            return response.IsSuccessStatusCode;
        }
    }
}
