/*
 * Wraps the app's HTTP calls to the API for stories, story versions and drafts, slugs, age gates,
 * listings and promo campaigns, and turns each response into a DTO, a list, a result record or
 * null. Most reads fall back to an empty list or null on a non-success status or a caught
 * exception; transient network failures are logged as warnings and other failures as errors. A few
 * methods have no try block, so their exceptions reach the caller. The static helpers size text
 * checks by splitting long text into chunks, sending them in parallel batches and giving the
 * client an extra timeout for each extra batch.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Services;

public partial class GarreLorApiClient : IGarreLorApiClient
{
    /// <summary>
    /// Passed as a client name to IHttpClientFactory; the text-check, upload and mutation names
    /// below are used the same way by the properties further down.
    /// </summary>
    public const string PersonalDataExportClientName = "personal-data-export";

    public const string UploadClientName = "garrelor-api-upload";

    public const string MutationClientName = "garrelor-api-mutation";

    /// <summary>
    /// Text up to this many characters goes out as one chunk; the chunk helpers below switch to
    /// their multi-chunk formulas only above it.
    /// </summary>
    public const int ServerForwardCharLimit = 20000;

    /// <summary>
    /// Above this length the timeout budget stops growing, so oversized input never earns an extra
    /// timeout.
    /// </summary>
    public const int MaxAcceptedTextLength = 200000;

    public const int ApiLanguageToolTimeoutSeconds = 10;

    /// <summary>
    /// Batch width in TextCheckClientBudgetFor: each group of this many chunks adds one timeout
    /// period, except the first group.
    /// </summary>
    public const int ApiMaxConcurrentChunkForwards = 3;

    public const string TextCheckClientName = "garrelor-api-text-check";

    private readonly HttpClient httpClient;

    private readonly ILogger<GarreLorApiClient> logger;

    private readonly IHttpClientFactory? httpClientFactory;

    private readonly GarreLor.App.Shared.Services.Iap.IIapDiagnostics iapDiagnostics;

    /// <summary>
    /// Calls CreateClient again on every access, and uses the injected httpClient when no factory
    /// was supplied; MutationClient and TextCheckClient follow the same rule.
    /// </summary>
    private HttpClient UploadClient => httpClientFactory?.CreateClient(UploadClientName) ?? httpClient;

    private HttpClient MutationClient => httpClientFactory?.CreateClient(MutationClientName) ?? httpClient;

    private HttpClient TextCheckClient => httpClientFactory?.CreateClient(TextCheckClientName) ?? httpClient;

    private static bool IsTransientNetworkException(Exception ex) =>
        TransientNetworkFailure.IsTransient(ex);

    /// <summary>
    /// 50 × 1024 × 1024 = 52,428,800 bytes.
    /// </summary>
    internal const long PersonalDataExportLargeBytes = 50L * 1024 * 1024;
    /// <summary>
    /// Upper chunk count, assuming chunks of at least 10,000 characters. For 45,000 characters:
    /// (44,999 / 10,000) + 1 = 5. For 20,001: (20,000 / 10,000) + 1 = 3. Zero, negative or
    /// limit-sized input gives 1.
    /// </summary>
    public static int MaxTextCheckChunksFor(int chars) =>
        chars <= ServerForwardCharLimit ? 1 : ((chars - 1) / 10000) + 1;

    /// <summary>
    /// Lower chunk count, using chunks filled to the 20,000-character limit by rounding the
    /// division up. For 45,000 characters: (45,000 + 19,999) / 20,000 = 3. For 20,001: 2.
    /// </summary>
    public static int MinTextCheckChunksFor(int chars) =>
        chars <= ServerForwardCharLimit ? 1 : ((chars + ServerForwardCharLimit - 1) / ServerForwardCharLimit);

    /// <summary>
    /// Budget grows by one LanguageTool timeout for each batch after the first, using the
    /// worst-case chunk count. For 45,000 characters: 5 chunks, (5 + 2) / 3 = 2 batches, so
    /// TextCheckClientBudget + 10 s. At 20,000 characters or fewer there is 1 batch and no extra
    /// time.
    /// </summary>
    public static TimeSpan TextCheckClientBudgetFor(int chars)
    {
        // Text over the accepted maximum gets only the base budget, with no per-batch extension.
        if (chars > MaxAcceptedTextLength)
        {
            return TextCheckClientBudget;
        }

        var batches = (MaxTextCheckChunksFor(chars) + ApiMaxConcurrentChunkForwards - 1) / ApiMaxConcurrentChunkForwards;
        return TextCheckClientBudget + TimeSpan.FromSeconds((batches - 1) * ApiLanguageToolTimeoutSeconds);
    }

    public GarreLorApiClient(HttpClient httpClient, ILogger<GarreLorApiClient> logger, IHttpClientFactory? httpClientFactory = null,
        GarreLor.App.Shared.Services.Iap.IIapDiagnostics? iapDiagnostics = null)
    {
        this.httpClient = httpClient;
        this.logger = logger;
        this.httpClientFactory = httpClientFactory;
        // Falls back to the null implementation so the field is never null, even when the caller
        // passes no diagnostics.
        this.iapDiagnostics = iapDiagnostics ?? GarreLor.App.Shared.Services.Iap.NullIapDiagnostics.Instance;
    }

    /// <summary>
    /// Builds a fresh request message for each call and serialises the body by its runtime type, so
    /// fields of a derived DTO are included. The request and reason go through
    /// UnsafeHttpMethodRetry.Allow before the request is sent on the default client.
    /// </summary>
    private Task<HttpResponseMessage> SendRetryableAsync(HttpMethod method, string path, object? jsonBody, string reason, CancellationToken ct)
    {
        var request = new HttpRequestMessage(method, path);
        if (jsonBody is not null)
        {
            request.Content = JsonContent.Create(jsonBody, jsonBody.GetType());
        }

        GarreLor.Shared.Http.UnsafeHttpMethodRetry.Allow(request, reason);
        return httpClient.SendAsync(request, ct);
    }

    public async Task<IReadOnlyList<StoryDto>> GetStoriesAsync(CancellationToken ct = default)
    {
        // The bare catch turns every exception, cancellation included, into an empty array; a JSON
        // null body becomes an empty list.
        try
        {
            return await httpClient.GetFromJsonAsync<List<StoryDto>>("api/stories", ct) ?? [];
        }
        catch
        {
            return Array.Empty<StoryDto>();
        }
    }

    public async Task<IReadOnlyList<StoryDetailDto>> GetStarterSetAsync(string language, CancellationToken ct = default)
    {
        try
        {
            return await httpClient.GetFromJsonAsync<List<StoryDetailDto>>(
                $"api/stories/starter-set?language={Uri.EscapeDataString(language)}", ct) ?? [];
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex, "Starter-set refresh for {Language} failed on the network; keeping the bundled set.", language);
            return [];
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Starter-set refresh for {Language} failed.", language);
            return [];
        }
    }

    public async Task<ActivePromoCampaignDto?> GetActivePromoCampaignAsync(CancellationToken ct = default)
    {
        try
        {
            using var response = await httpClient.GetAsync("api/promotions/active-campaign", ct);

            // This check comes before IsSuccessStatusCode because 204 counts as success and has no
            // body to read.
            if (response.StatusCode == HttpStatusCode.NoContent)
                return null;

            if (!response.IsSuccessStatusCode)
                return null;

            // Only a declared length of zero matches here. An unknown (null) length falls through
            // to the read.
            if (response.Content.Headers.ContentLength is 0)
                return null;

            return await response.Content.ReadFromJsonAsync<ActivePromoCampaignDto>(ct);
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex, "Active promo-campaign fetch failed on the network; the home box hides.");
            return null;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Active promo-campaign fetch failed.");
            return null;
        }
    }

    public async Task<IReadOnlyList<PromoCampaignDto>> GetPromoCampaignsAsync(CancellationToken ct = default)
    {
        try
        {
            using var response = await httpClient.GetAsync("api/admin/promo-campaigns", ct);
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning("GetPromoCampaignsAsync failed status={Status} reason={Reason}.",
                    (int)response.StatusCode, response.ReasonPhrase);
                return [];
            }
            return await response.Content.ReadFromJsonAsync<List<PromoCampaignDto>>(ct) ?? [];
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex, "GetPromoCampaignsAsync transient network failure.");
            return [];
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "GetPromoCampaignsAsync failed.");
            return [];
        }
    }

    public async Task<PromoCampaignSaveResult> CreatePromoCampaignAsync(CreatePromoCampaignDto dto, CancellationToken ct = default)
    {
        try
        {
            using var response = await httpClient.PostAsJsonAsync("api/admin/promo-campaigns", dto, ct);
            // A 409 is handled before the generic failure branch so a duplicate gets its own
            // default code when the body carries none. The id is always null here because nothing
            // was created.
            if (response.StatusCode == HttpStatusCode.Conflict)
            {
                logger.LogInformation("CreatePromoCampaignAsync: duplicate code rejected (409).");
                int? id = null;
                var code = await ReadPromoErrorCodeAsync(response, ct);
                return new PromoCampaignSaveResult(false, id, code ?? "duplicate_code");
            }
            if (!response.IsSuccessStatusCode)
            {
                var code = await ReadPromoErrorCodeAsync(response, ct);
                logger.LogWarning("CreatePromoCampaignAsync failed status={Status} error={ErrorCode}.",
                    (int)response.StatusCode, code);
                // Failure codes in these results are either the server's "code" value or a local
                // fallback: "failed", "network" or "unexpected".
                return new PromoCampaignSaveResult(false, null, code ?? "failed");
            }
            var body = await response.Content.ReadFromJsonAsync<PromoCampaignCreatedResponse>(ct);
            // A success with a null body still reports success, but with a null id.
            return new PromoCampaignSaveResult(true, body?.Id, null);
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex, "CreatePromoCampaignAsync transient network failure.");
            return new PromoCampaignSaveResult(false, null, "network");
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "CreatePromoCampaignAsync failed.");
            return new PromoCampaignSaveResult(false, null, "unexpected");
        }
    }

    public async Task<PromoCampaignSaveResult> UpdatePromoCampaignAsync(int id, UpdatePromoCampaignDto dto, CancellationToken ct = default)
    {
        try
        {
            using var response = await httpClient.PutAsJsonAsync($"api/admin/promo-campaigns/{id}", dto, ct);
            // Every result carries the requested id back, including failures, so callers can tell
            // which row the outcome belongs to.
            if (response.IsSuccessStatusCode)
                return new PromoCampaignSaveResult(true, id, null);
            // A 404 returns "not_found" without reading the body.
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                logger.LogWarning("UpdatePromoCampaignAsync({Id}) 404 — row missing.", id);
                return new PromoCampaignSaveResult(false, id, "not_found");
            }
            var code = await ReadPromoErrorCodeAsync(response, ct);
            logger.LogWarning("UpdatePromoCampaignAsync({Id}) failed status={Status} error={ErrorCode}.",
                id, (int)response.StatusCode, code);
            return new PromoCampaignSaveResult(false, id, code ?? "failed");
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex, "UpdatePromoCampaignAsync({Id}) transient network failure.", id);
            return new PromoCampaignSaveResult(false, id, "network");
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "UpdatePromoCampaignAsync({Id}) failed.", id);
            return new PromoCampaignSaveResult(false, id, "unexpected");
        }
    }

    /// <summary>
    /// Reads the response excerpt and returns its top-level string "code" property. It returns null
    /// for an empty body, non-JSON text, a non-object root or a missing property. A non-string
    /// "code" makes GetString throw, and the empty catch turns that into null too; a JSON null
    /// value also gives null.
    /// </summary>
    private static async Task<string?> ReadPromoErrorCodeAsync(HttpResponseMessage response, CancellationToken ct)
    {
        var body = await ReadBodyExcerptAsync(response, ct);
        if (string.IsNullOrWhiteSpace(body)) return null;
        try
        {
            using var doc = System.Text.Json.JsonDocument.Parse(body);
            if (doc.RootElement.ValueKind == System.Text.Json.JsonValueKind.Object
                && doc.RootElement.TryGetProperty("code", out var codeEl))
            {
                return codeEl.GetString();
            }
        }
        catch
        {
        }
        return null;
    }

    /// <summary>
    /// There is no try block here: network and JSON exceptions reach the caller, and only a
    /// non-success status maps to null.
    /// </summary>
    public async Task<StoryDetailDto?> GetStoryAsync(int id, CancellationToken ct = default)
    {
        var response = await httpClient.GetAsync($"api/stories/{id}", ct);
        if (!response.IsSuccessStatusCode) return null;
        return await response.Content.ReadFromJsonAsync<StoryDetailDto>(ct);
    }

    public async Task<StoryDetailDto?> GetStoryBySlugAsync(string slug, CancellationToken ct = default)
    {
        var response = await httpClient.GetAsync($"api/stories/by-slug/{Uri.EscapeDataString(slug)}", ct);
        if (!response.IsSuccessStatusCode) return null;

        return await response.Content.ReadFromJsonAsync<StoryDetailDto>(ct);
    }

    public async Task<StoryAgeGateDto?> GetStoryAgeGateAsync(int? id, string? slug, CancellationToken ct = default)
    {
        // With neither key there is no request. When both are present, the slug path wins and id
        // is ignored.
        if (string.IsNullOrWhiteSpace(slug) && !id.HasValue) return null;
        var path = !string.IsNullOrWhiteSpace(slug)
            ? $"api/stories/age-gate/by-slug/{Uri.EscapeDataString(slug)}"
            : $"api/stories/age-gate/{id!.Value}";
        // Every exception, including those raised during deserialisation, becomes null, so callers
        // treat the story as not found.
        try
        {
            var response = await httpClient.GetAsync(path, ct);

            if (!response.IsSuccessStatusCode) return null;
            return await response.Content.ReadFromJsonAsync<StoryAgeGateDto>(ct);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "GetStoryAgeGateAsync threw — falling back to not-found. id={Id} slug={Slug}", id, slug);
            return null;
        }
    }

    public async Task<StoryDetailDto?> GetStoryBySlugAndVersionAsync(string slug, int versionNumber, CancellationToken ct = default)
    {
        // Slug and version form path segments, for example "api/stories/by-slug/my-story/v/3". As
        // in GetStoryAsync, exceptions propagate.
        var response = await httpClient.GetAsync($"api/stories/by-slug/{Uri.EscapeDataString(slug)}/v/{versionNumber}", ct);
        if (!response.IsSuccessStatusCode) return null;
        return await response.Content.ReadFromJsonAsync<StoryDetailDto>(ct);
    }

    public async Task<IReadOnlyList<StoryVersionSummaryDto>> GetStoryVersionsAsync(string slug, CancellationToken ct = default)
    {
        try
        {
            return await httpClient.GetFromJsonAsync<List<StoryVersionSummaryDto>>(
                $"api/stories/by-slug/{Uri.EscapeDataString(slug)}/versions", ct) ?? [];
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "GetStoryVersionsAsync threw — returning empty list. slug={Slug}", slug);
            return Array.Empty<StoryVersionSummaryDto>();
        }
    }

    public async Task<StoryDiffDto?> GetStoryDiffAsync(string slug, int fromVersion, int toVersion, CancellationToken ct = default)
    {
        // A non-success status logs the status and returns null. Exceptions also return null, and
        // the log level depends on whether the failure is transient.
        try
        {
            var response = await httpClient.GetAsync(
                $"api/stories/by-slug/{Uri.EscapeDataString(slug)}/diff?from={fromVersion}&to={toVersion}", ct);
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning(
                    "GetStoryDiffAsync failed slug={Slug} from={From} to={To} status={Status}",
                    slug, fromVersion, toVersion, (int)response.StatusCode);
                return null;
            }
            return await response.Content.ReadFromJsonAsync<StoryDiffDto>(ct);
        }
        catch (Exception ex)
        {
            if (IsTransientNetworkException(ex))
            {
                logger.LogWarning(ex,
                    "GetStoryDiffAsync transient network failure slug={Slug} from={From} to={To}",
                    slug, fromVersion, toVersion);
            }
            else
            {
                logger.LogError(ex,
                    "GetStoryDiffAsync threw slug={Slug} from={From} to={To}",
                    slug, fromVersion, toVersion);
            }
            return null;
        }
    }

    public async Task<int?> CreateNextDraftVersionAsync(int sourceStoryId, CancellationToken ct = default)
    {
        try
        {
            // The POST has no body; the source story id in the path is the whole request.
            var response = await httpClient.PostAsync(
                $"api/stories/drafts/from-published/{sourceStoryId}", content: null, ct);
            if (response.IsSuccessStatusCode)
            {
                CreatedDraftResponse? body;

                // Deserialisation has its own try block so a malformed 2xx body is logged with its
                // status code instead of falling to the generic handlers below.
                try
                {
                    body = await response.Content.ReadFromJsonAsync<CreatedDraftResponse>(ct);
                }
                catch (Exception ex)
                {
                    logger.LogError(ex,
                        "CreateNextDraftVersionAsync: 2xx but body did not deserialise as CreatedDraftResponse. sourceStoryId={SourceStoryId} status={Status}",
                        sourceStoryId, (int)response.StatusCode);
                    return null;
                }

                if (body is null)
                {
                    logger.LogWarning(
                        "CreateNextDraftVersionAsync: 2xx with empty body — API returned no payload. sourceStoryId={SourceStoryId}",
                        sourceStoryId);
                    return null;
                }
                logger.LogInformation(
                    "CreateNextDraftVersionAsync ok sourceStoryId={SourceStoryId} newDraftId={DraftId}",
                    sourceStoryId, body.Id);
                return body.Id;
            }

            // On a non-2xx status, the body excerpt and a reason chosen from the status code go
            // into one warning. 5xx codes share one reason, 401, 403 and 404 each get their own,
            // and any other code gets the generic text.
            var status = (int)response.StatusCode;
            var bodyExcerpt = await ReadBodyExcerptAsync(response, ct);
            var reason = status switch
            {
                >= 500 and < 600 => "API returned a server error.",
                401 => "API rejected the request as unauthenticated. The bearer token never reached the API: WebBearerTokenHandler couldn't pull a token from HttpContext (prerender) or from the AsyncLocal circuit cache (interactive). Verify the page handler reads AuthState before calling CreateNextDraftVersionAsync so BlazorCircuitUserContext.Sub is republished.",
                403 => "API rejected the request as forbidden. EnsureAuthorIdAsync returned null — the JWT lacks a sub claim, or auto-provisioning the Author row failed.",
                404 => "API returned NotFound. StoriesWriteController collapses three causes into 404: (a) source story doesn't exist, (b) caller is not the source's author, (c) source is not currently published (a draft can't be the source of another draft). An existing draft in the same version chain is NOT a 404 — CreateNextDraftVersionAsync is idempotent per chain and returns that draft's id. Investigate StoryRepository.CreateNextDraftVersionAsync to disambiguate.",
                _ => "API returned a non-success status.",
            };
            logger.LogWarning(
                "CreateNextDraftVersionAsync failed sourceStoryId={SourceStoryId} status={Status} reason={Reason} bodyExcerpt={Body}",
                sourceStoryId, status, reason, bodyExcerpt);
            return null;
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex,
                "CreateNextDraftVersionAsync transient network failure sourceStoryId={SourceStoryId}",
                sourceStoryId);
            return null;
        }
        catch (Exception ex)
        {
            logger.LogError(ex,
                "CreateNextDraftVersionAsync unexpected exception sourceStoryId={SourceStoryId}",
                sourceStoryId);
            return null;
        }
    }

    public async Task<SlugAvailabilityDto> IsStorySlugAvailableAsync(string slug, int? excludeId = null, CancellationToken ct = default)
    {
        // excludeId is appended only when it has a value. For slug "a b" and excludeId 7 the path
        // ends "slug=a%20b&excludeId=7".
        var path = $"api/stories/slug-available?slug={Uri.EscapeDataString(slug)}" +
                   (excludeId.HasValue ? $"&excludeId={excludeId.Value}" : "");
        // Exceptions, including those from a non-success status, reach the caller. Only a JSON
        // null body maps to "not available" with an explanation message.
        return await httpClient.GetFromJsonAsync<SlugAvailabilityDto>(path, ct)
               ?? new SlugAvailabilityDto(false, "Unable to verify slug.");
    }

    public async Task<string> SuggestStorySlugAsync(string title, CancellationToken ct = default)
    {
        var response = await httpClient.GetFromJsonAsync<SuggestedSlugDto>(
            $"api/stories/slug-suggest?title={Uri.EscapeDataString(title)}", ct);
        // A null response or a null Slug gives an empty string instead of null.
        return response?.Slug ?? string.Empty;
    }

    public async Task<PagedResult<StoryDto>> GetStoriesByCategoryAsync(string categorySlug, int page = 1, int pageSize = 24, StorySortOrder sort = StorySortOrder.Newest, CancellationToken ct = default, string? language = null, bool requireMultipleVersions = false, bool? includeAi = null, bool excludeImported = false)
    {
        // The category slug goes through CategorySlugPath.EscapeSegments rather than
        // Uri.EscapeDataString, and the sort order is sent as its wire value. Optional filters are
        // appended only when set, for example "&language=en&includeAi=false&excludeImported=true".
        var query = $"api/stories/by-category/{CategorySlugPath.EscapeSegments(categorySlug)}?page={page}&pageSize={pageSize}&sort={Uri.EscapeDataString(sort.ToWireValue())}";
        if (!string.IsNullOrWhiteSpace(language))
            query += $"&language={Uri.EscapeDataString(language)}";
        if (requireMultipleVersions)
            query += "&multipleVersions=true";
        if (includeAi is not null)
            query += $"&includeAi={includeAi.Value.ToString().ToLowerInvariant()}";
        if (excludeImported)
            query += "&excludeImported=true";
        var response = await httpClient.GetAsync(query, ct);
        // A failed status, or a null body, gives an empty page: page 1, the requested pageSize and
        // 0.
        if (!response.IsSuccessStatusCode)
            return new PagedResult<StoryDto>(Array.Empty<StoryDto>(), 1, pageSize, 0);
        return await response.Content.ReadFromJsonAsync<PagedResult<StoryDto>>(ct)
            ?? new PagedResult<StoryDto>(Array.Empty<StoryDto>(), 1, pageSize, 0);
    }

    public async Task<PagedResult<StoryDto>> GetStoriesByTagAsync(string tagSlug, int page = 1, int pageSize = 24, CancellationToken ct = default, string? language = null, bool? includeAi = null)
    {
        // Same query building and empty-page fallback as the category listing, but with no sort,
        // multiple-versions or imported-story filters.
        var query = $"api/stories/by-tag/{Uri.EscapeDataString(tagSlug)}?page={page}&pageSize={pageSize}";
        if (!string.IsNullOrWhiteSpace(language))
            query += $"&language={Uri.EscapeDataString(language)}";
        if (includeAi is not null)
            query += $"&includeAi={includeAi.Value.ToString().ToLowerInvariant()}";
        var response = await httpClient.GetAsync(query, ct);
        if (!response.IsSuccessStatusCode)
            return new PagedResult<StoryDto>(Array.Empty<StoryDto>(), 1, pageSize, 0);
        return await response.Content.ReadFromJsonAsync<PagedResult<StoryDto>>(ct)
            ?? new PagedResult<StoryDto>(Array.Empty<StoryDto>(), 1, pageSize, 0);
    }

    public async Task<IReadOnlyList<StoryDto>> GetStoriesByAuthorAsync(int authorId, CancellationToken ct = default, bool? includeAi = null)
    {
        try
        {
            var query = $"api/stories/by-author/{authorId}";
            // Only an explicit false adds the filter; true and null both request the unfiltered
            // path.
            if (includeAi is false)
                query += "?includeAi=false";
            return await httpClient.GetFromJsonAsync<List<StoryDto>>(query, ct) ?? [];
        }
        catch
        {
            return Array.Empty<StoryDto>();
        }
    }

    public async Task<IReadOnlyList<StoryDto>> GetMyStoriesAsync(CancellationToken ct = default)
    {
        try
        {
            return await httpClient.GetFromJsonAsync<List<StoryDto>>($"api/stories/my-stories", ct) ?? [];
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            logger.LogWarning(ex, "GetMyStoriesAsync failed — returning empty list");
            return Array.Empty<StoryDto>();
        }
    }
}
