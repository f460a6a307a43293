/*
 * Wraps the report, moderation, settings and analytics HTTP endpoints for the admin side of the
 * app, using the class's shared httpClient and logger. Each method builds a relative URL, sends
 * one request and maps the reply to a DTO, a bool or null. Failures take one of three paths,
 * depending on the method: report submission and the moderation-hold calls return null, most admin
 * calls log and then throw an HttpRequestException that carries the status code, and the two
 * settings updates that accept validation answers return false on a 400. The analytics methods
 * only choose a path and hand it to GetAnalyticsAsync, most of them through BuildAnalyticsUrl, and
 * the list-returning ones turn a null result into an empty list.
 */
namespace GarreLor.App.Shared.Services;

using System.Net;
using System.Net.Http.Json;
using System.Text.Json;

using Microsoft.Extensions.Logging;
using GarreLor.Shared.DTOs;

public partial class GarreLorApiClient : IGarreLorApiClient
{
    /// <summary>
    /// Posts a user report, and returns null instead of throwing on every failure. Callers must
    /// treat null as "not submitted" with no further detail, because the status code and the
    /// exception are not passed back.
    /// </summary>
    public async Task<SubmitReportResultDto?> SubmitReportAsync(
        SubmitReportDto dto, CancellationToken ct = default)
    {
        // F9: Non-success responses and any exception surface as a null return value.
        try
        {
            // The dto is serialized as the JSON request body. Cancelling through ct ends up in one
            // of the catch blocks below, so cancellation also yields null rather than an
            // exception.
            HttpResponseMessage response = await this.httpClient.PostAsJsonAsync(
                "api/reports", dto, ct);
            // A non-success status returns null without logging, unlike the exception paths below,
            // so a rejected report leaves no trace in this client's log.
            if (!response.IsSuccessStatusCode)
            {
                return null;
            }

            // A body that is JSON null also gives null here. A malformed body throws, and one of
            // the two catch blocks turns that into null as well.
            return await response.Content.ReadFromJsonAsync<SubmitReportResultDto>(ct);
        }
        catch (Exception network) when (IsTransientNetworkException(network))
        {
            // Exceptions that IsTransientNetworkException accepts are logged at Warning. The
            // catch-all below logs everything else at Error, so the method cannot throw.
            this.logger.LogWarning(network, "SubmitReportAsync transport error.");
            return null;
        }
        catch (Exception unexpected)
        {
            this.logger.LogError(unexpected, "SubmitReportAsync unexpected exception.");
            return null;
        }
    }

    /// <summary>
    /// Admin reports queue. Forwards <paramref name="status"/> and
    /// <paramref name="targetKind"/> as optional server filters.
    /// </summary>
    public async Task<PagedResult<AdminReportDto>> GetAdminReportsAsync(
        string? status = null,
        string? targetKind = null,
        int page = 1,
        int pageSize = 25,
        CancellationToken ct = default)
    {
        // Paging is always sent, and filters are added only when they are non-blank. For example,
        // page=2 and status "open pending" give
        // "api/admin/reports?page=2&pageSize=25&status=open%20pending", and a whitespace-only
        // targetKind is left out entirely.
        List<string> queryParts = [$"page={page}", $"pageSize={pageSize}"];
        if (!string.IsNullOrWhiteSpace(status))
        {
            queryParts.Add("status=" + Uri.EscapeDataString(status));
        }

        if (!string.IsNullOrWhiteSpace(targetKind))
        {
            queryParts.Add("targetKind=" + Uri.EscapeDataString(targetKind));
        }

        string url = "api/admin/reports?" + string.Join('&', queryParts);
        // The request is not wrapped in try/catch here, so transport and JSON exceptions reach the
        // caller unchanged, alongside the HttpRequestException thrown below.
        HttpResponseMessage response = await this.httpClient.GetAsync(url, ct);
        if (!response.IsSuccessStatusCode)
        {
            // T43: 401/403 are expected admin/non-admin branches, log at Debug so they
            // don't drown real failures in the admin console.
            if (response.StatusCode == HttpStatusCode.Unauthorized ||
                response.StatusCode == HttpStatusCode.Forbidden)
            {
                this.logger.LogDebug(
                    "GetAdminReportsAsync failed status={Status} reason={Reason}.",
                    (int)response.StatusCode,
                    response.ReasonPhrase);
            }
            else
            {
                this.logger.LogError(
                    "GetAdminReportsAsync failed status={Status} reason={Reason}.",
                    (int)response.StatusCode,
                    response.ReasonPhrase);
            }

            // The statusCode argument fills HttpRequestException.StatusCode, so callers can tell a
            // 401/403 (not an admin) apart from other failures without parsing the message.
            throw new HttpRequestException(
                $"GetAdminReportsAsync failed: {(int)response.StatusCode} {response.ReasonPhrase}",
                inner: null,
                statusCode: response.StatusCode);
        }

        // A JSON null body becomes an empty page built from the requested page and pageSize with a
        // last argument of 0, so callers never get null.
        return await response.Content.ReadFromJsonAsync<PagedResult<AdminReportDto>>(ct)
            ?? new PagedResult<AdminReportDto>([], page, pageSize, 0);
    }

    /// <summary>
    /// Resolves an admin report.
    /// </summary>
    public async Task<bool> DecideReportAsync(
        int reportId, AdminReportDecisionDto dto, CancellationToken ct = default)
    {
        // The response body is ignored, and only the status decides the outcome.
        HttpResponseMessage response = await this.httpClient.PostAsJsonAsync(
            $"api/admin/reports/{reportId}/decide", dto, ct);

        if (!response.IsSuccessStatusCode)
        {
            // T43: 401/403 → Debug (expected admin/non-admin branches).
            if (response.StatusCode == HttpStatusCode.Unauthorized ||
                response.StatusCode == HttpStatusCode.Forbidden)
            {
                this.logger.LogDebug(
                    "DecideReportAsync failed status={Status} reason={Reason} reportId={ReportId}.",
                    (int)response.StatusCode,
                    response.ReasonPhrase,
                    reportId);
            }
            else
            {
                this.logger.LogError(
                    "DecideReportAsync failed status={Status} reason={Reason} reportId={ReportId}.",
                    (int)response.StatusCode,
                    response.ReasonPhrase,
                    reportId);
            }

            throw new HttpRequestException(
                $"DecideReportAsync failed: {(int)response.StatusCode} {response.ReasonPhrase}",
                inner: null,
                statusCode: response.StatusCode);
        }

        // The only value this method returns is true, because every failure status throws above.
        // Callers need to handle exceptions rather than test for false.
        return true;
    }

    public async Task<IReadOnlyList<ReportThresholdDto>> GetReportThresholdsAsync(
        CancellationToken ct = default)
    {
        // Has the same log-then-throw shape as the report queue: 401/403 are logged at Debug,
        // other failures at Error, and each failure throws with the status attached.
        HttpResponseMessage response = await this.httpClient.GetAsync(
            "api/admin/report-thresholds", ct);
        if (!response.IsSuccessStatusCode)
        {
            // T43: 401/403 → Debug (expected admin/non-admin branches).
            if (response.StatusCode == HttpStatusCode.Unauthorized ||
                response.StatusCode == HttpStatusCode.Forbidden)
            {
                this.logger.LogDebug(
                    "GetReportThresholdsAsync failed status={Status} reason={Reason}.",
                    (int)response.StatusCode,
                    response.ReasonPhrase);
            }
            else
            {
                this.logger.LogError(
                    "GetReportThresholdsAsync failed status={Status} reason={Reason}.",
                    (int)response.StatusCode,
                    response.ReasonPhrase);
            }

            throw new HttpRequestException(
                $"GetReportThresholdsAsync failed: {(int)response.StatusCode} {response.ReasonPhrase}",
                inner: null,
                statusCode: response.StatusCode);
        }

        // A null body becomes an empty list, so the threshold screen can bind to the result
        // without a null check.
        return await response.Content.ReadFromJsonAsync<List<ReportThresholdDto>>(ct)
            ?? [];
    }

    public async Task<bool> UpdateReportThresholdAsync(
        string targetKind, int threshold, CancellationToken ct = default)
    {
        // targetKind is escaped as a single path segment, so for example "a/b" is sent as "a%2Fb"
        // and cannot add a route level. The threshold travels in the body inside
        // UpdateReportThresholdDto.
        HttpResponseMessage response = await this.httpClient.PutAsJsonAsync(
            "api/admin/report-thresholds/" + Uri.EscapeDataString(targetKind),
            new UpdateReportThresholdDto(threshold),
            ct);
        if (!response.IsSuccessStatusCode)
        {
            // T43: 401/403 → Debug (expected admin/non-admin branches).
            if (response.StatusCode == HttpStatusCode.Unauthorized ||
                response.StatusCode == HttpStatusCode.Forbidden)
            {
                this.logger.LogDebug(
                    "UpdateReportThresholdAsync failed status={Status} reason={Reason} targetKind={TargetKind}.",
                    (int)response.StatusCode,
                    response.ReasonPhrase,
                    targetKind);
            }
            else
            {
                this.logger.LogError(
                    "UpdateReportThresholdAsync failed status={Status} reason={Reason} targetKind={TargetKind}.",
                    (int)response.StatusCode,
                    response.ReasonPhrase,
                    targetKind);
            }

            throw new HttpRequestException(
                $"UpdateReportThresholdAsync failed: {(int)response.StatusCode} {response.ReasonPhrase}",
                inner: null,
                statusCode: response.StatusCode);
        }

        // Like DecideReportAsync, this returns only true, and failures arrive as exceptions.
        return true;
    }

    public async Task<IReadOnlyList<ContentSafetyThresholdDto>> GetContentSafetyThresholdsAsync(
        CancellationToken ct = default)
    {
        // Reads the content-safety thresholds. Failure handling matches GetReportThresholdsAsync.
        HttpResponseMessage response = await this.httpClient.GetAsync(
            "api/admin/content-safety-thresholds", ct);
        if (!response.IsSuccessStatusCode)
        {
            // T43: 401/403 → Debug (expected admin/non-admin branches).
            if (response.StatusCode == HttpStatusCode.Unauthorized ||
                response.StatusCode == HttpStatusCode.Forbidden)
            {
                this.logger.LogDebug(
                    "GetContentSafetyThresholdsAsync failed status={Status} reason={Reason}.",
                    (int)response.StatusCode,
                    response.ReasonPhrase);
            }
            else
            {
                this.logger.LogError(
                    "GetContentSafetyThresholdsAsync failed status={Status} reason={Reason}.",
                    (int)response.StatusCode,
                    response.ReasonPhrase);
            }

            throw new HttpRequestException(
                $"GetContentSafetyThresholdsAsync failed: {(int)response.StatusCode} {response.ReasonPhrase}",
                inner: null,
                statusCode: response.StatusCode);
        }

        // A JSON null body becomes an empty list rather than null.
        return await response.Content.ReadFromJsonAsync<List<ContentSafetyThresholdDto>>(ct)
            ?? [];
    }

    /// <summary>
    /// Updates one surface/category threshold pair. A 400 (validation) answer returns
    /// false; other failures throw.
    /// </summary>
    public async Task<bool> UpdateContentSafetyThresholdAsync(
        string surface,
        string category,
        byte blockSeverity,
        byte flagSeverity,
        CancellationToken ct = default)
    {
        // surface and category are escaped separately and then joined with a literal "/", so the
        // URL always has exactly two trailing segments whatever characters the values hold.
        HttpResponseMessage response = await this.httpClient.PutAsJsonAsync(
            "api/admin/content-safety-thresholds/" + Uri.EscapeDataString(surface)
                + "/" + Uri.EscapeDataString(category),
            new UpdateContentSafetyThresholdDto(blockSeverity, flagSeverity),
            ct);
        // The 400 check has to come before the IsSuccessStatusCode test. If it came after, a
        // validation rejection would take the throwing branch instead of returning false.
        if (response.StatusCode == HttpStatusCode.BadRequest)
        {
            // Logs both severities at Information so that a rejected pair can be traced without
            // raising an error-level entry.
            this.logger.LogInformation(
                "UpdateContentSafetyThresholdAsync rejected surface={Surface} category={Category} block={Block} flag={Flag} (validation).",
                surface,
                category,
                blockSeverity,
                flagSeverity);
            // The only path that returns false, so false always means the server answered 400 to
            // this pair.
            return false;
        }

        // Any other non-success status, including 401/403, still throws as in the other admin
        // calls.
        if (!response.IsSuccessStatusCode)
        {
            // T43: 401/403 → Debug (expected admin/non-admin branches).
            if (response.StatusCode == HttpStatusCode.Unauthorized ||
                response.StatusCode == HttpStatusCode.Forbidden)
            {
                this.logger.LogDebug(
                    "UpdateContentSafetyThresholdAsync failed status={Status} reason={Reason} surface={Surface} category={Category}.",
                    (int)response.StatusCode,
                    response.ReasonPhrase,
                    surface,
                    category);
            }
            else
            {
                this.logger.LogError(
                    "UpdateContentSafetyThresholdAsync failed status={Status} reason={Reason} surface={Surface} category={Category}.",
                    (int)response.StatusCode,
                    response.ReasonPhrase,
                    surface,
                    category);
            }

            throw new HttpRequestException(
                $"UpdateContentSafetyThresholdAsync failed: {(int)response.StatusCode} {response.ReasonPhrase}",
                inner: null,
                statusCode: response.StatusCode);
        }

        return true;
    }

    /// <summary>
    /// Unlike most admin reads, this returns null on failure instead of throwing, so the caller has
    /// to handle a null settings object.
    /// </summary>
    public async Task<ModerationHoldSettingsDto?> GetModerationHoldSettingsAsync(
        CancellationToken ct = default)
    {
        try
        {
            // Non-success statuses are logged through the shared helper, which separates expected
            // rejections from real errors.
            HttpResponseMessage response = await this.httpClient.GetAsync(
                "api/admin/moderation-hold-settings", ct);
            if (!response.IsSuccessStatusCode)
            {
                this.LogModerationHoldSettingsFailure("GetModerationHoldSettingsAsync", response);
                return null;
            }

            return await response.Content.ReadFromJsonAsync<ModerationHoldSettingsDto>(ct);
        }
        catch (Exception failure) when (
            failure is HttpRequestException or JsonException or TaskCanceledException)
        {
            this.logger.LogWarning(failure, "GetModerationHoldSettingsAsync failed.");
            return null;
        }
    }

    /// <summary>
    /// Uses the same null-on-failure contract as the getter. A successful PUT returns the settings
    /// as the server sent them back, and null signals any rejection or transport problem.
    /// </summary>
    public async Task<ModerationHoldSettingsDto?> UpdateModerationHoldSettingsAsync(
        UpdateModerationHoldSettingsDto dto, CancellationToken ct = default)
    {
        try
        {
            HttpResponseMessage response = await this.httpClient.PutAsJsonAsync(
                "api/admin/moderation-hold-settings", dto, ct);
            if (!response.IsSuccessStatusCode)
            {
                this.LogModerationHoldSettingsFailure("UpdateModerationHoldSettingsAsync", response);
                return null;
            }

            // A JSON null body also returns null, and callers cannot tell that apart from a failed
            // request.
            return await response.Content.ReadFromJsonAsync<ModerationHoldSettingsDto>(ct);
        }
        catch (Exception failure) when (
            failure is HttpRequestException or JsonException or TaskCanceledException)
        {
            this.logger.LogWarning(failure, "UpdateModerationHoldSettingsAsync failed.");
            return null;
        }
    }

    /// <summary>
    /// Shared by both moderation-hold calls. The operation name goes into the structured log so
    /// that the two calls stay distinguishable.
    /// </summary>
    private void LogModerationHoldSettingsFailure(string operation, HttpResponseMessage response)
    {
        // 400/401/403 are expected rejections and are logged at Information.
        if (response.StatusCode is HttpStatusCode.BadRequest
            or HttpStatusCode.Unauthorized
            or HttpStatusCode.Forbidden)
        {
            // Unlike the Debug level used for 401/403 elsewhere in this class, these expected
            // rejections, 400 included, are logged at Information.
            this.logger.LogInformation(
                "{Operation} rejected status={Status} reason={Reason}.",
                operation,
                (int)response.StatusCode,
                response.ReasonPhrase);
            return;
        }

        // Every remaining non-success status, for example 404 or 500, is logged at Error. The
        // caller still returns null either way.
        this.logger.LogError(
            "{Operation} failed status={Status} reason={Reason}.",
            operation,
            (int)response.StatusCode,
            response.ReasonPhrase);
    }

    public async Task<StoryDeletionSettingsDto> GetStoryDeletionSettingsAsync(
        CancellationToken ct = default)
    {
        // Uses the throwing failure style, so on success the caller always gets a non-null
        // settings object.
        HttpResponseMessage response = await this.httpClient.GetAsync(
            "api/admin/story-deletion-settings", ct);
        if (!response.IsSuccessStatusCode)
        {
            // T43: 401/403 → Debug (expected admin/non-admin branches).
            if (response.StatusCode == HttpStatusCode.Unauthorized ||
                response.StatusCode == HttpStatusCode.Forbidden)
            {
                this.logger.LogDebug(
                    "GetStoryDeletionSettingsAsync failed status={Status} reason={Reason}.",
                    (int)response.StatusCode,
                    response.ReasonPhrase);
            }
            else
            {
                this.logger.LogError(
                    "GetStoryDeletionSettingsAsync failed status={Status} reason={Reason}.",
                    (int)response.StatusCode,
                    response.ReasonPhrase);
            }

            throw new HttpRequestException(
                $"GetStoryDeletionSettingsAsync failed: {(int)response.StatusCode} {response.ReasonPhrase}",
                inner: null,
                statusCode: response.StatusCode);
        }

        // A JSON null body falls back to a StoryDeletionSettingsDto constructed with 30, so the
        // return type can stay non-nullable.
        return await response.Content.ReadFromJsonAsync<StoryDeletionSettingsDto>(ct)
            ?? new StoryDeletionSettingsDto(30);
    }

    public async Task<bool> UpdateStoryDeletionSettingsAsync(
        UpdateStoryDeletionSettingsDto dto, CancellationToken ct = default)
    {
        HttpResponseMessage response = await this.httpClient.PutAsJsonAsync(
            "api/admin/story-deletion-settings", dto, ct);
        // As in UpdateContentSafetyThresholdAsync, 400 is tested first so that it returns false
        // instead of throwing. The log reads dto.GracePeriodDays, so dto must not be null.
        if (response.StatusCode == HttpStatusCode.BadRequest)
        {
            this.logger.LogInformation(
                "UpdateStoryDeletionSettingsAsync rejected gracePeriodDays={Days} (out of range).",
                dto.GracePeriodDays);
            return false;
        }

        // Any other failure, 401/403 included, throws after logging.
        if (!response.IsSuccessStatusCode)
        {
            // T43: 401/403 → Debug (expected admin/non-admin branches).
            if (response.StatusCode == HttpStatusCode.Unauthorized ||
                response.StatusCode == HttpStatusCode.Forbidden)
            {
                this.logger.LogDebug(
                    "UpdateStoryDeletionSettingsAsync failed status={Status} reason={Reason}.",
                    (int)response.StatusCode,
                    response.ReasonPhrase);
            }
            else
            {
                this.logger.LogError(
                    "UpdateStoryDeletionSettingsAsync failed status={Status} reason={Reason}.",
                    (int)response.StatusCode,
                    response.ReasonPhrase);
            }

            throw new HttpRequestException(
                $"UpdateStoryDeletionSettingsAsync failed: {(int)response.StatusCode} {response.ReasonPhrase}",
                inner: null,
                statusCode: response.StatusCode);
        }

        return true;
    }

    /// <summary>
    /// Single-object analytics calls forward the Task from GetAnalyticsAsync unchanged, so a null
    /// result reaches the caller as null.
    /// </summary>
    public Task<AnalyticsOverviewDto?> GetAnalyticsOverviewAsync(
        DateTime? sinceUtc, DateTime? untilUtc, CancellationToken ct)
        => this.GetAnalyticsAsync<AnalyticsOverviewDto>(
            BuildAnalyticsUrl("api/admin/analytics/overview", sinceUtc, untilUtc), ct);

    /// <summary>
    /// This one needs async/await because the ?? has to act on the awaited list: a null result
    /// becomes an empty list, while a non-null one is returned as is.
    /// </summary>
    public async Task<IReadOnlyList<AnalyticsDailyPointDto>> GetAnalyticsVisitsByDayAsync(
        DateTime? sinceUtc, DateTime? untilUtc, CancellationToken ct)
        => await this.GetAnalyticsAsync<List<AnalyticsDailyPointDto>>(
            BuildAnalyticsUrl("api/admin/analytics/visits-by-day", sinceUtc, untilUtc), ct)
            ?? [];

    public async Task<IReadOnlyList<AnalyticsReadingHeatmapCellDto>> GetAnalyticsReadingHeatmapAsync(
        DateTime? sinceUtc, DateTime? untilUtc, CancellationToken ct)
        => await this.GetAnalyticsAsync<List<AnalyticsReadingHeatmapCellDto>>(
            BuildAnalyticsUrl("api/admin/analytics/reading-heatmap", sinceUtc, untilUtc), ct)
            ?? [];

    public async Task<IReadOnlyList<AnalyticsPlatformSliceDto>> GetAnalyticsPlatformMixAsync(
        DateTime? sinceUtc, DateTime? untilUtc, CancellationToken ct)
        => await this.GetAnalyticsAsync<List<AnalyticsPlatformSliceDto>>(
            BuildAnalyticsUrl("api/admin/analytics/platform-mix", sinceUtc, untilUtc), ct)
            ?? [];

    public async Task<IReadOnlyList<AnalyticsCountrySliceDto>> GetAnalyticsGeoByCountryAsync(
        DateTime? sinceUtc, DateTime? untilUtc, CancellationToken ct)
        => await this.GetAnalyticsAsync<List<AnalyticsCountrySliceDto>>(
            BuildAnalyticsUrl("api/admin/analytics/geo-by-country", sinceUtc, untilUtc), ct)
            ?? [];

    /// <summary>
    /// Bot-traffic data is nullable like the other single-object analytics results, so callers must
    /// check for null.
    /// </summary>
    public Task<AnalyticsBotTrafficDto?> GetAnalyticsBotTrafficAsync(
        DateTime? sinceUtc, DateTime? untilUtc, CancellationToken ct)
        => this.GetAnalyticsAsync<AnalyticsBotTrafficDto>(
            BuildAnalyticsUrl("api/admin/analytics/bot-traffic", sinceUtc, untilUtc), ct);

    public Task<AnalyticsVerificationDto?> GetAnalyticsVerificationBreakdownAsync(
        DateTime? sinceUtc, DateTime? untilUtc, CancellationToken ct)
        => this.GetAnalyticsAsync<AnalyticsVerificationDto>(
            BuildAnalyticsUrl("api/admin/analytics/verification-breakdown", sinceUtc, untilUtc), ct);

    /// <summary>
    /// Social-channel data goes through the same analytics helper and date-range URL builder, and
    /// null becomes an empty list.
    /// </summary>
    public async Task<IReadOnlyList<SocialChannelAnalyticsDto>> GetSocialChannelsAsync(
        DateTime? sinceUtc, DateTime? untilUtc, CancellationToken ct)
        => await this.GetAnalyticsAsync<List<SocialChannelAnalyticsDto>>(
            BuildAnalyticsUrl("api/admin/analytics/social/channels", sinceUtc, untilUtc), ct)
            ?? [];

    public async Task<IReadOnlyList<SocialFollowerSeriesDto>> GetSocialFollowerSeriesAsync(
        DateTime? sinceUtc, DateTime? untilUtc, CancellationToken ct)
        => await this.GetAnalyticsAsync<List<SocialFollowerSeriesDto>>(
            BuildAnalyticsUrl("api/admin/analytics/social/follower-series", sinceUtc, untilUtc), ct)
            ?? [];

    /// <summary>
    /// Post activity is forwarded without a fallback, so null passes straight through.
    /// </summary>
    public Task<SocialPostActivityDto?> GetSocialPostActivityAsync(
        DateTime? sinceUtc, DateTime? untilUtc, CancellationToken ct)
        => this.GetAnalyticsAsync<SocialPostActivityDto>(
            BuildAnalyticsUrl("api/admin/analytics/social/post-activity", sinceUtc, untilUtc), ct);

    // --- deep-analytics drill-downs ---

    public async Task<IReadOnlyList<AnalyticsCategoryReadingDto>> GetAnalyticsReadingByCategoryAsync(
        DateTime? sinceUtc, DateTime? untilUtc, CancellationToken ct)
        => await this.GetAnalyticsAsync<List<AnalyticsCategoryReadingDto>>(
            BuildAnalyticsUrl("api/admin/analytics/reading-by-category", sinceUtc, untilUtc), ct)
            ?? [];

    /// <summary>
    /// Per-category engagement, with null coalesced to an empty list like the other list endpoints.
    /// </summary>
    public async Task<IReadOnlyList<AnalyticsCategoryEngagementDto>> GetAnalyticsEngagementByCategoryAsync(
        DateTime? sinceUtc, DateTime? untilUtc, CancellationToken ct)
        => await this.GetAnalyticsAsync<List<AnalyticsCategoryEngagementDto>>(
            BuildAnalyticsUrl("api/admin/analytics/engagement-by-category", sinceUtc, untilUtc), ct)
            ?? [];

    /// <summary>
    /// Although marked async, this applies no fallback, so it behaves the same as the
    /// Task-forwarding single-object methods and may return null.
    /// </summary>
    public async Task<AnalyticsReadingSpeedDto?> GetAnalyticsReadingSpeedAsync(
        DateTime? sinceUtc, DateTime? untilUtc, CancellationToken ct)
        => await this.GetAnalyticsAsync<AnalyticsReadingSpeedDto>(
            BuildAnalyticsUrl("api/admin/analytics/reading-speed", sinceUtc, untilUtc), ct);

    public async Task<IReadOnlyList<AnalyticsTopStoryDto>> GetAnalyticsTopStoriesAsync(
        DateTime? sinceUtc, DateTime? untilUtc, int limit, CancellationToken ct)
    {
        // BuildAnalyticsUrl is also called with an empty path to check whether the date range
        // produced a '?'. If it did, limit is appended with '&', otherwise it starts the query
        // with '?'. The choice therefore depends only on sinceUtc and untilUtc.
        string url = BuildAnalyticsUrl("api/admin/analytics/top-stories", sinceUtc, untilUtc)
            + (BuildAnalyticsUrl("", sinceUtc, untilUtc).Contains('?') ? "&" : "?")
            + "limit=" + limit;
        // The built URL, including limit, goes to the same helper, and null becomes an empty list.
        return await this.GetAnalyticsAsync<List<AnalyticsTopStoryDto>>(url, ct) ?? [];
    }

    /// <summary>
    /// Channel-mix slices are fetched the same way, and null becomes an empty list.
    /// </summary>
    public async Task<IReadOnlyList<AnalyticsChannelSliceDto>> GetAnalyticsChannelMixAsync(
        DateTime? sinceUtc, DateTime? untilUtc, CancellationToken ct)
        => await this.GetAnalyticsAsync<List<AnalyticsChannelSliceDto>>(
            BuildAnalyticsUrl("api/admin/analytics/channel-mix", sinceUtc, untilUtc), ct)
            ?? [];

    /// <summary>
    /// The premium split is returned as a nullable object with no fallback.
    /// </summary>
    public Task<AnalyticsPremiumSplitDto?> GetAnalyticsPremiumSplitAsync(
        DateTime? sinceUtc, DateTime? untilUtc, CancellationToken ct)
        => this.GetAnalyticsAsync<AnalyticsPremiumSplitDto>(
            BuildAnalyticsUrl("api/admin/analytics/premium-split", sinceUtc, untilUtc), ct);

    /// <summary>
    /// Premium funnel data, likewise nullable and passed through unchanged.
    /// </summary>
    public Task<AnalyticsPremiumFunnelDto?> GetAnalyticsPremiumFunnelAsync(
        DateTime? sinceUtc, DateTime? untilUtc, CancellationToken ct)
        => this.GetAnalyticsAsync<AnalyticsPremiumFunnelDto>(
            BuildAnalyticsUrl("api/admin/analytics/premium-funnel", sinceUtc, untilUtc), ct);

    /// <summary>
    /// Public hash-salt descriptor — NOT under /api/admin.
    /// </summary>
    public Task<AnalyticsSaltDto?> GetAnalyticsSaltAsync(CancellationToken ct)
        => this.GetAnalyticsAsync<AnalyticsSaltDto>("api/analytics/salt", ct);
}
