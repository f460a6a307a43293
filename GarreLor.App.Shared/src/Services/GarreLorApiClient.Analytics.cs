/*
 * Wraps the HTTP calls behind analytics event upload, admin and per-author analytics reports,
 * reviewer dashboard figures, recommendations, personal-data export, status and erasure, and
 * revenue-share reads. Most report calls build a relative URL and add the optional since/until
 * bounds as escaped round-trip strings. BuildAnalyticsUrl handles paths that have no query yet,
 * and AppendRange handles paths that already carry ?scope=. The URL then goes to
 * GetAnalyticsAsync, which returns default on a transient transport exception and throws
 * HttpRequestException on a non-success status; list-returning wrappers turn a null result into an
 * empty list. The personal-data and revenue-share methods catch every exception themselves and
 * return null or an empty collection instead. Event batches go through SendRetryableAsync and
 * report success as a bool. Every call uses the shared httpClient and logger, except that the
 * export may use a named client from httpClientFactory.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using GarreLor.Shared.DTOs;
using GarreLor.Shared.DTOs.RevenueShare;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// Admin Analytics Explorer, per-author self-serve insights, reviewer
/// dashboard, recommendations, personal-data requests and revenue share.
/// Analytics GETs return the empty default on a transient transport
/// failure and throw <see cref="HttpRequestException"/> on a non-success
/// status.
/// </summary>
public partial class GarreLorApiClient {

    /// <summary>
    /// Posts the batch through SendRetryableAsync and reports whether the server accepted it. A
    /// false return means the batch was dropped, not queued, so a caller that wants another attempt
    /// must resubmit it. batch.Events is read only in the two logging paths.
    /// </summary>
    public async Task<bool> SubmitAnalyticsEventsAsync(SubmitAnalyticsBatchDto batch, CancellationToken ct)
    {
        try
        {
            // The using declaration disposes the response when the try block exits, on both the
            // success return and the rejection return.
            using var response = await SendRetryableAsync(
                HttpMethod.Post,
                "api/analytics/events",
                batch,
                "analytics batches are at-least-once by design (same as the Web flush)",
                ct);
            if (response.IsSuccessStatusCode) return true;
            // Drop on non-success. Batches are at-least-once by design,
            // so dropping is the contract.
            logger.LogDebug(
                "Analytics batch rejected status={Status} events={Count}",
                (int)response.StatusCode, batch.Events.Count);
            return false;
        }
        catch (Exception ex) when (!ct.IsCancellationRequested)
        {
            logger.LogDebug(ex,
                "Analytics batch transport failure (events={Count}); dropping.",
                batch.Events.Count);
            return false;
        }
    }

    public Task<AnalyticsReadVsListenDto?> GetAnalyticsReadVsListenAsync(
        DateTime? sinceUtc, DateTime? untilUtc, CancellationToken ct)
    {
        // This path has no query of its own, so BuildAnalyticsUrl opens the query itself. With
        // both bounds null, the bare path is requested.
        var url = BuildAnalyticsUrl("api/admin/analytics/read-vs-listen", sinceUtc, untilUtc);
        return GetAnalyticsAsync<AnalyticsReadVsListenDto>(url, ct);
    }

    public Task<AnalyticsCoverageDto?> GetAnalyticsCoverageAsync(CancellationToken ct)
        => GetAnalyticsAsync<AnalyticsCoverageDto>("api/admin/analytics/audio-coverage", ct);

    /// <summary>
    /// Awaiting here lets a null from GetAnalyticsAsync (a transient failure or a JSON null body)
    /// become an empty list, so callers never see null. A non-success status still throws.
    /// </summary>
    public async Task<IReadOnlyList<AnalyticsCategoryCoverageDto>> GetAnalyticsCoverageByCategoryAsync(CancellationToken ct)
        => await GetAnalyticsAsync<List<AnalyticsCategoryCoverageDto>>("api/admin/analytics/audio-coverage-by-category", ct)
           ?? new List<AnalyticsCategoryCoverageDto>();

    public Task<AnalyticsExplorerNodeDto?> GetAnalyticsExplorerNodeAsync(
        string scope, int? id, DateTime? sinceUtc, DateTime? untilUtc, CancellationToken ct)
    {
        // The scope text is percent-escaped and the int id goes in raw: scope "story" with id 7
        // gives explorer?scope=story&id=7, and a null id drops the id parameter. The query is
        // already open, so the range is added through AppendRange, which only ever adds '&'.
        var url = "api/admin/analytics/explorer?scope=" + Uri.EscapeDataString(scope)
            + (id.HasValue ? $"&id={id.Value}" : string.Empty);
        url = AppendRange(url, sinceUtc, untilUtc);
        return GetAnalyticsAsync<AnalyticsExplorerNodeDto>(url, ct);
    }

    // ---------------- Per-author self-serve insights ---------------- //
    // The /api/authors/me/insights* endpoint family is scoped to the
    // calling author. The wire shape mirrors the admin variant so both
    // reports bind to the same DTO classes.

    public Task<AnalyticsExplorerNodeDto?> GetAuthorInsightsNodeAsync(
        string scope, int? id, DateTime? sinceUtc, DateTime? untilUtc, CancellationToken ct)
    {
        // Same URL shape as the admin explorer call, but under the me/insights path, so no author
        // id appears in the URL.
        var url = "api/authors/me/insights?scope=" + Uri.EscapeDataString(scope)
            + (id.HasValue ? $"&id={id.Value}" : string.Empty);
        url = AppendRange(url, sinceUtc, untilUtc);
        return GetAnalyticsAsync<AnalyticsExplorerNodeDto>(url, ct);
    }

    public async Task<IReadOnlyList<AnalyticsReadingHeatmapCellDto>> GetAuthorInsightsHeatmapAsync(
        string scope, int? id, DateTime? sinceUtc, DateTime? untilUtc, CancellationToken ct)
    {
        var url = "api/authors/me/insights/heatmap?scope=" + Uri.EscapeDataString(scope)
            + (id.HasValue ? $"&id={id.Value}" : "");
        url = AppendRange(url, sinceUtc, untilUtc);
        return await GetAnalyticsAsync<List<AnalyticsReadingHeatmapCellDto>>(url, ct)
               ?? new List<AnalyticsReadingHeatmapCellDto>();
    }

    public async Task<IReadOnlyList<AnalyticsPlatformSliceDto>> GetAuthorInsightsPlatformMixAsync(
        string scope, int? id, DateTime? sinceUtc, DateTime? untilUtc, CancellationToken ct)
    {
        var url = "api/authors/me/insights/platform-mix?scope=" + Uri.EscapeDataString(scope)
            + (id.HasValue ? $"&id={id.Value}" : "");
        url = AppendRange(url, sinceUtc, untilUtc);
        return await GetAnalyticsAsync<List<AnalyticsPlatformSliceDto>>(url, ct)
               ?? new List<AnalyticsPlatformSliceDto>();
    }

    public async Task<IReadOnlyList<AnalyticsCountrySliceDto>> GetAuthorInsightsGeoAsync(
        string scope, int? id, DateTime? sinceUtc, DateTime? untilUtc, CancellationToken ct)
    {
        var url = "api/authors/me/insights/geo?scope=" + Uri.EscapeDataString(scope)
            + (id.HasValue ? $"&id={id.Value}" : "");
        url = AppendRange(url, sinceUtc, untilUtc);
        return await GetAnalyticsAsync<List<AnalyticsCountrySliceDto>>(url, ct)
               ?? new List<AnalyticsCountrySliceDto>();
    }

    public Task<AnalyticsReadVsListenDto?> GetAuthorInsightsReadVsListenAsync(
        string scope, int? id, DateTime? sinceUtc, DateTime? untilUtc, CancellationToken ct)
    {
        var url = "api/authors/me/insights/read-vs-listen?scope=" + Uri.EscapeDataString(scope)
            + (id.HasValue ? $"&id={id.Value}" : "");
        url = AppendRange(url, sinceUtc, untilUtc);
        return GetAnalyticsAsync<AnalyticsReadVsListenDto>(url, ct);
    }

    public Task<AnalyticsReadingSpeedDto?> GetAuthorInsightsReadingSpeedAsync(
        string scope, int? id, DateTime? sinceUtc, DateTime? untilUtc, CancellationToken ct)
    {
        var url = "api/authors/me/insights/reading-speed?scope=" + Uri.EscapeDataString(scope)
            + (id.HasValue ? $"&id={id.Value}" : "");
        url = AppendRange(url, sinceUtc, untilUtc);
        return GetAnalyticsAsync<AnalyticsReadingSpeedDto>(url, ct);
    }

    public async Task<IReadOnlyList<AnalyticsReadingTrendPointDto>> GetAuthorInsightsTrendAsync(
        string scope, int? id, string bucket, DateTime? sinceUtc, DateTime? untilUtc, CancellationToken ct)
    {
        // bucket is escaped like scope and always sent, so it goes before the optional range. An
        // empty bucket string still sends "&bucket=" with no value.
        var url = "api/authors/me/insights/trend?scope=" + Uri.EscapeDataString(scope)
            + (id.HasValue ? $"&id={id.Value}" : "")
            + "&bucket=" + Uri.EscapeDataString(bucket);
        url = AppendRange(url, sinceUtc, untilUtc);
        return await GetAnalyticsAsync<List<AnalyticsReadingTrendPointDto>>(url, ct)
               ?? new List<AnalyticsReadingTrendPointDto>();
    }

    public async Task<int> GetAuthorInsightsReadOnAsync(
        string scope, int? id, DateTime? sinceUtc, DateTime? untilUtc, CancellationToken ct)
    {
        var url = "api/authors/me/insights/read-on?scope=" + Uri.EscapeDataString(scope)
            + (id.HasValue ? $"&id={id.Value}" : "");
        url = AppendRange(url, sinceUtc, untilUtc);
        // For the value type int, T? in GetAnalyticsAsync is plain int. A transient transport
        // failure therefore returns 0, which looks the same as a real count of zero.
        return await GetAnalyticsAsync<int>(url, ct);
    }

    public async Task<IReadOnlyList<AnalyticsTrafficSourceSliceDto>> GetAuthorInsightsTrafficSourceAsync(
        string scope, int? id, DateTime? sinceUtc, DateTime? untilUtc, CancellationToken ct)
    {
        var url = "api/authors/me/insights/traffic-source?scope=" + Uri.EscapeDataString(scope)
            + (id.HasValue ? $"&id={id.Value}" : "");
        url = AppendRange(url, sinceUtc, untilUtc);
        return await GetAnalyticsAsync<List<AnalyticsTrafficSourceSliceDto>>(url, ct)
               ?? new List<AnalyticsTrafficSourceSliceDto>();
    }

    public Task<AnalyticsReaderDemographicsDto?> GetAuthorInsightsDemographicsAsync(
        string scope, int? id, DateTime? sinceUtc, DateTime? untilUtc, CancellationToken ct)
    {
        var url = "api/authors/me/insights/demographics?scope=" + Uri.EscapeDataString(scope)
            + (id.HasValue ? $"&id={id.Value}" : "");
        url = AppendRange(url, sinceUtc, untilUtc);
        return GetAnalyticsAsync<AnalyticsReaderDemographicsDto>(url, ct);
    }

    /// <summary>
    /// This call and the follow-demographics call below send no scope, id or range parameters.
    /// </summary>
    public Task<AnalyticsRatingDemographicsDto?> GetAuthorInsightsRatingDemographicsAsync(CancellationToken ct)
        => GetAnalyticsAsync<AnalyticsRatingDemographicsDto>("api/authors/me/insights/rating-demographics", ct);

    public Task<AnalyticsFollowDemographicsDto?> GetAuthorInsightsFollowDemographicsAsync(CancellationToken ct)
        => GetAnalyticsAsync<AnalyticsFollowDemographicsDto>("api/authors/me/insights/follow-demographics", ct);

    /// <summary>
    /// Assumes pathWithQuery already contains '?', since each bound is prefixed with '&amp;'; every
    /// caller builds ?scope= first. Values use the round-trip "o" format as given, with no
    /// conversion of Kind. A Utc value ends in Z, a Local one carries an offset and an Unspecified
    /// one carries neither. EscapeDataString then percent-encodes the colons and any plus sign.
    /// </summary>
    private static string AppendRange(string pathWithQuery, DateTime? sinceUtc, DateTime? untilUtc)
    {
        var sb = new StringBuilder(pathWithQuery);
        if (sinceUtc.HasValue)
        {
            sb.Append("&since=").Append(Uri.EscapeDataString(sinceUtc.Value.ToString("o")));
        }
        if (untilUtc.HasValue)
        {
            sb.Append("&until=").Append(Uri.EscapeDataString(untilUtc.Value.ToString("o")));
        }
        return sb.ToString();
    }

    /// <summary>
    /// Per-story insight rollups for the given author. Returns an empty
    /// list when the response carries no data or a transient transport
    /// failure occurs.
    /// </summary>
    public async Task<IReadOnlyList<AnalyticsAuthorStoryInsightDto>> GetAuthorInsightsAsync(
        int authorId, DateTime? sinceUtc, DateTime? untilUtc, CancellationToken ct)
    {
        // Unlike the me/insights family, this call puts an explicit authorId in the path and has
        // no query of its own, so it uses BuildAnalyticsUrl rather than AppendRange.
        var url = BuildAnalyticsUrl($"api/authors/{authorId}/insights", sinceUtc, untilUtc);
        return await GetAnalyticsAsync<List<AnalyticsAuthorStoryInsightDto>>(url, ct)
               ?? new List<AnalyticsAuthorStoryInsightDto>();
    }

    // Reviewer dashboard

    public Task<DashboardModerationQueueDto?> GetDashboardModerationQueueAsync(CancellationToken ct)
        => GetAnalyticsAsync<DashboardModerationQueueDto>("api/admin/dashboard/moderation/queue", ct);

    /// <summary>
    /// The dashboard getters pass fixed paths straight to GetAnalyticsAsync. A 401 or 403 therefore
    /// throws HttpRequestException just like a 500 does; it is only logged at Debug instead of
    /// Error.
    /// </summary>
    public Task<DashboardModerationThroughputDto?> GetDashboardModerationThroughputAsync(CancellationToken ct)
        => GetAnalyticsAsync<DashboardModerationThroughputDto>("api/admin/dashboard/moderation/throughput", ct);

    public Task<DashboardVoiceQueueDto?> GetDashboardVoiceQueueAsync(CancellationToken ct)
        => GetAnalyticsAsync<DashboardVoiceQueueDto>("api/admin/dashboard/voice/queue", ct);

    public Task<DashboardRevenueQueueDto?> GetDashboardRevenueQueueAsync(CancellationToken ct)
        => GetAnalyticsAsync<DashboardRevenueQueueDto>("api/admin/dashboard/revenue/queue", ct);

    public Task<DashboardRevenueSnapshotDto?> GetDashboardRevenueSnapshotAsync(CancellationToken ct)
        => GetAnalyticsAsync<DashboardRevenueSnapshotDto>("api/admin/dashboard/revenue/snapshot", ct);

    /// <summary>
    /// Shared GET helper for the report, dashboard and recommendation calls, with three outcomes. A
    /// transport exception that IsTransientNetworkException accepts returns default(T). A
    /// non-success status is logged and then thrown. A success status deserializes the JSON body.
    /// Exceptions the filter rejects propagate unchanged.
    /// </summary>
    private async Task<T?> GetAnalyticsAsync<T>(string url, CancellationToken ct)
    {
        HttpResponseMessage response;
        try
        {
            // GetAsync without a completion option buffers the whole body before returning, so the
            // later ReadFromJsonAsync reads from memory.
            response = await httpClient.GetAsync(url, ct);
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            // A transport error or open circuit is fail-open: log at
            // Warning and return the empty default.
            logger.LogWarning(ex,
                "Analytics GET {Url} transient failure (transport error or open circuit) — returning empty.", url);
            // For reference types default is null, which the list wrappers turn into empty lists;
            // for value types it is the zero value.
            return default;
        }
        if (!response.IsSuccessStatusCode)
        {
            // 401/403 mean the caller is not authorized; log them quietly
            // at Debug so repeated page loads do not flood the log.
            // Other failures log at Error.
            if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized
                || response.StatusCode == System.Net.HttpStatusCode.Forbidden)
            {
                logger.LogDebug(
                    "Analytics GET {Url} returned {Status} — caller not authorized; treating as empty.",
                    url, (int)response.StatusCode);
            }
            else
            {
                logger.LogError(
                    "Analytics GET {Url} failed status={Status} reason={Reason}.",
                    url, (int)response.StatusCode, response.ReasonPhrase);
            }
            // Surface as HttpRequestException so callers can tell a
            // failure apart from an empty payload.
            throw new HttpRequestException(
                $"Analytics GET {url} failed: {(int)response.StatusCode} {response.ReasonPhrase}",
                inner: null,
                statusCode: response.StatusCode);
        }
        // A body of literal JSON null deserializes to null for reference types, which the list
        // wrappers then treat the same as a transient failure.
        return await response.Content.ReadFromJsonAsync<T>(ct);
    }

    /// <summary>
    /// take goes into the query without validation, so zero or negative values are sent as they
    /// are.
    /// </summary>
    public async Task<IReadOnlyList<RecommendationDto>> GetMyRecommendationsAsync(
        int take,
        CancellationToken ct,
        bool? includeAi = null)
    {
        var url = $"api/recommendations/me?take={take}";
        // Only an explicit false adds the flag. Null and true both leave it off, so the server's
        // default applies in either case; the other two recommendation calls do the same.
        if (includeAi.HasValue && !includeAi.Value) url += "&includeAi=false";
        return await GetAnalyticsAsync<List<RecommendationDto>>(url, ct)
               ?? new List<RecommendationDto>();
    }

    public async Task<IReadOnlyList<RecommendationDto>> GetReadersAlsoEnjoyedAsync(
        int storyId,
        int take,
        CancellationToken ct,
        bool? includeAi = null)
    {
        // storyId sits in the path: storyId 42 with take 5 requests
        // stories/42/readers-also-enjoyed?take=5.
        var url = $"api/recommendations/stories/{storyId}/readers-also-enjoyed?take={take}";
        if (includeAi.HasValue && !includeAi.Value) url += "&includeAi=false";
        return await GetAnalyticsAsync<List<RecommendationDto>>(url, ct)
               ?? new List<RecommendationDto>();
    }

    public async Task<IReadOnlyList<RecommendationDto>> GetPopularRecommendationsAsync(
        int take,
        CancellationToken ct,
        bool? includeAi = null)
    {
        var url = $"api/recommendations/popular?take={take}";
        if (includeAi.HasValue && !includeAi.Value) url += "&includeAi=false";
        return await GetAnalyticsAsync<List<RecommendationDto>>(url, ct)
               ?? new List<RecommendationDto>();
    }

    /// <summary>
    /// Returns a live stream over the response body rather than buffered bytes, or null on a
    /// non-success status or any exception. On success the response is passed into the wrapper and
    /// is not disposed here.
    /// </summary>
    public async Task<Stream?> OpenPersonalDataExportAsync(CancellationToken ct)
    {
        // When httpClientFactory is null, the shared httpClient is used instead of the named
        // client.
        var client = httpClientFactory?.CreateClient(PersonalDataExportClientName) ?? httpClient;
        // Captured before the request, so any elapsed time worked out from it includes the wait
        // for headers.
        var started = Stopwatch.GetTimestamp();
        HttpResponseMessage? response = null;
        try
        {
            response = await client.GetAsync(
                "api/users/me/personal-data/export",
                HttpCompletionOption.ResponseHeadersRead,
                ct);
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning(
                    "DSAR personal-data export failed status={Status} ({StatusCode}).",
                    (int)response.StatusCode, response.StatusCode);
                // On this failure path no stream will take over the response, so it is released
                // here before returning null.
                response.Dispose();
                return null;
            }

            var raw = await response.Content.ReadAsStreamAsync(ct);
            var wrapped = new PersonalDataExportStream(
                raw,
                response,
                response.Content.Headers.ContentLength,
                started,
                logger);
            // Clearing the local hands the response to the wrapper. If anything after this point
            // threw, the catch blocks would see null and would not dispose the response that the
            // returned stream reads from.
            response = null;
            return wrapped;
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            response?.Dispose();
            logger.LogWarning(ex, "DSAR personal-data export transport error.");
            return null;
        }
        catch (Exception ex)
        {
            // Any other exception, such as one from opening the content stream, also yields null
            // but is logged at Error.
            response?.Dispose();
            logger.LogError(ex, "DSAR personal-data export unexpected exception.");
            return null;
        }
    }

    /// <summary>
    /// Returns null for a non-success status without logging, and also for every exception. A null
    /// result therefore cannot tell a missing status apart from a failed call.
    /// </summary>
    public async Task<DeletionStatusDto?> GetDeletionStatusAsync(CancellationToken ct = default)
    {
        try
        {
            var response = await httpClient.GetAsync("api/users/me/deletion-status", ct);
            if (!response.IsSuccessStatusCode) return null;
            return await response.Content.ReadFromJsonAsync<DeletionStatusDto>(ct);
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex, "GetDeletionStatusAsync transport error.");
            return null;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "GetDeletionStatusAsync unexpected exception.");
            return null;
        }
    }

    /// <summary>
    /// Sends a DELETE for the caller's personal data and returns the server's result body. A
    /// non-success status, a transport error and any other exception all return null, so a null
    /// does not show whether erasure took place.
    /// </summary>
    public async Task<PersonalDataErasureResultDto?> ErasePersonalDataAsync(CancellationToken ct)
    {
        try
        {
            var response = await httpClient.DeleteAsync("api/users/me/personal-data", ct);
            if (!response.IsSuccessStatusCode) return null;
            return await response.Content.ReadFromJsonAsync<PersonalDataErasureResultDto>(ct);
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex, "DSAR personal-data erasure transport error.");
            return null;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "DSAR personal-data erasure unexpected exception.");
            return null;
        }
    }

    /// <summary>
    /// Assumes basePath has no query yet. The first bound present gets '?' and the second gets
    /// '&amp;'. With only untilUtc set the result is basePath?until=..., and with both it is
    /// basePath?since=...&amp;until=....
    /// </summary>
    private static string BuildAnalyticsUrl(string basePath, DateTime? sinceUtc, DateTime? untilUtc)
    {
        var hasSince = sinceUtc.HasValue;
        var hasUntil = untilUtc.HasValue;
        // When neither bound is set, the StringBuilder is skipped and the same basePath string is
        // returned.
        if (!hasSince && !hasUntil)
        {
            return basePath;
        }

        var sep = '?';
        var sb = new StringBuilder(basePath);
        if (hasSince)
        {
            sb.Append(sep).Append("since=").Append(Uri.EscapeDataString(sinceUtc!.Value.ToString("o")));
            sep = '&';
        }
        if (hasUntil)
        {
            sb.Append(sep).Append("until=").Append(Uri.EscapeDataString(untilUtc!.Value.ToString("o")));
        }
        return sb.ToString();
    }

    // ---------------- Revenue share ---------------- //
    // An author's balance, monthly statements and per-story earnings,
    // plus the operator's reconciliation-run and payout views.
    // All methods fail-open: any transport failure / non-success returns
    // null (singletons) or an empty list (collections) and logs at the
    // appropriate level.

    public async Task<EarningsBalanceDto?> GetEarningsBalanceAsync(
        int authorId,
        CancellationToken ct = default)
    {
        try
        {
            // GetFromJsonAsync throws HttpRequestException on a non-success status. A 404 or 500
            // therefore reaches one of the catch blocks and becomes null, rather than propagating
            // as it would from GetAnalyticsAsync.
            return await httpClient.GetFromJsonAsync<EarningsBalanceDto>(
                $"api/revenueshare/authors/{authorId}/balance", ct);
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex,
                "Transient failure fetching earnings balance for authorId={AuthorId}.",
                authorId);
            return null;
        }
        catch (Exception ex)
        {
            logger.LogError(ex,
                "Failed to fetch earnings balance for authorId={AuthorId}.",
                authorId);
            return null;
        }
    }

    public async Task<MonthlyStatementDto?> GetMonthlyStatementAsync(
        int authorId,
        int year,
        int month,
        CancellationToken ct = default)
    {
        try
        {
            var response = await httpClient.GetAsync(
                $"api/revenueshare/authors/{authorId}/statements/{year:D4}-{month:D2}.json", ct);
            // A 404 returns null without any log, so a month with no statement stays quiet. Every
            // other non-success status throws from EnsureSuccessStatusCode into the catch blocks
            // below and is logged before null is returned.
            if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
            {
                return null;
            }
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadFromJsonAsync<MonthlyStatementDto>(ct);
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex,
                "Transient failure fetching statement for authorId={AuthorId} {Year:D4}-{Month:D2}.",
                authorId, year, month);
            return null;
        }
        catch (Exception ex)
        {
            logger.LogError(ex,
                "Failed to fetch statement for authorId={AuthorId} {Year:D4}-{Month:D2}.",
                authorId, year, month);
            return null;
        }
    }

    // Streams the month's statement PDF and returns its bytes; null on any failure, as
    // DownloadFinanceReportAsync does.
    public async Task<byte[]?> DownloadStatementPdfAsync(
        int authorId,
        int year,
        int month,
        CancellationToken ct = default)
    {
        try
        {
            // Unlike the personal-data export, this reads the whole PDF into a byte array before
            // returning, so memory use grows with the file size.
            using var response = await httpClient.GetAsync(
                $"api/revenueshare/authors/{authorId}/statements/{year:D4}-{month:D2}.pdf", ct);
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning(
                    "DownloadStatementPdfAsync failed status={Status} for authorId={AuthorId} {Year:D4}-{Month:D2}.",
                    (int)response.StatusCode, authorId, year, month);
                return null;
            }

            return await response.Content.ReadAsByteArrayAsync(ct);
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            // Log levels here are one step lower than in the other revenue methods: transport
            // errors go to Information and other exceptions to Warning.
            logger.LogInformation(ex, "DownloadStatementPdfAsync transport error.");
            return null;
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "DownloadStatementPdfAsync unexpected exception.");
            return null;
        }
    }

    /// <summary>
    /// Reconciliation run summaries for the last <paramref name="months"/>
    /// months. Returns an empty list on failure.
    /// </summary>
    public async Task<IReadOnlyList<ReconciliationRunSummaryDto>> GetReconciliationRunsAsync(
        int months = 6,
        CancellationToken ct = default)
    {
        try
        {
            // A JSON null body becomes a new empty list. months is sent as given, 6 by default,
            // with no range check.
            return await httpClient.GetFromJsonAsync<List<ReconciliationRunSummaryDto>>(
                $"api/admin/revenueshare/reconciliation-runs?months={months}", ct)
                ?? new List<ReconciliationRunSummaryDto>();
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex, "Transient failure fetching reconciliation runs.");
            // Both Array.Empty and List satisfy IReadOnlyList, so the failure paths can return a
            // cached empty array instead of allocating a list.
            return Array.Empty<ReconciliationRunSummaryDto>();
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to fetch reconciliation runs.");
            return Array.Empty<ReconciliationRunSummaryDto>();
        }
    }

    /// <summary>
    /// Operator-facing payout rows for the last <paramref name="months"/>
    /// months, optionally filtered by status; a null or empty status
    /// sends no filter. Returns an empty list on failure.
    /// </summary>
    public async Task<IReadOnlyList<AdminPayoutBatchRowDto>> GetAdminPayoutsAsync(
        int months = 6,
        string? status = null,
        CancellationToken ct = default)
    {
        try
        {
            var url = $"api/admin/revenueshare/payouts?months={months}";
            // IsNullOrEmpty treats null and "" the same way and sends no filter. A whitespace
            // status is still sent after escaping, so " " becomes %20.
            if (!string.IsNullOrEmpty(status))
            {
                url += "&status=" + Uri.EscapeDataString(status);
            }
            return await httpClient.GetFromJsonAsync<List<AdminPayoutBatchRowDto>>(url, ct)
                ?? new List<AdminPayoutBatchRowDto>();
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex,
                "Transient failure fetching admin payouts (status={Status}).", status);
            return Array.Empty<AdminPayoutBatchRowDto>();
        }
        catch (Exception ex)
        {
            logger.LogError(ex,
                "Failed to fetch admin payouts (status={Status}).", status);
            return Array.Empty<AdminPayoutBatchRowDto>();
        }
    }

    public async Task<IReadOnlyList<AuthorStoryEarningsDto>> GetAuthorStoryEarningsAsync(
        int authorId,
        CancellationToken ct = default)
    {
        try
        {
            // authorId goes only into the path. The failure handling matches the balance call,
            // except that the result here is an empty list rather than null.
            return await httpClient.GetFromJsonAsync<List<AuthorStoryEarningsDto>>(
                $"api/revenueshare/authors/{authorId}/stories/earnings", ct)
                ?? new List<AuthorStoryEarningsDto>();
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex,
                "Transient failure fetching per-story earnings for authorId={AuthorId}.",
                authorId);
            return Array.Empty<AuthorStoryEarningsDto>();
        }
        catch (Exception ex)
        {
            logger.LogError(ex,
                "Failed to fetch per-story earnings for authorId={AuthorId}.",
                authorId);
            return Array.Empty<AuthorStoryEarningsDto>();
        }
    }
}
