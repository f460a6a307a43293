/*
 * Client-side calls to admin HTTP endpoints, each turning one method into one request. Covered
 * areas are campaign test sends, the test-recipient list, campaign scheduling, campaign image
 * upload, leads, lead categories, CSV lead import, and short links with click statistics. JSON
 * calls go through the shared httpClient and multipart uploads through UploadClient; every method
 * logs through the shared logger. Failures surface in one of three ways. Lead, category and
 * short-link reads throw HttpRequestException carrying the status code. Other calls log a warning
 * and return null or false. The three upload methods also convert any thrown exception into null.
 */
using System.Net;
using System.Net.Http.Json;
using Microsoft.Extensions.Logging;
using GarreLor.Shared.DTOs;
using GarreLor.Shared.DTOs.Campaigns;

namespace GarreLor.App.Shared.Services;

public partial class GarreLorApiClient : IGarreLorApiClient
{
    /// <summary>
    /// Wraps the recipient list in a CampaignSendTestRequest and posts it as JSON. A non-success
    /// status returns null after a warning. On success the body is deserialized, so null can also
    /// mean the server sent a JSON null.
    /// </summary>
    public async Task<CampaignSendTestResultDto?> SendCampaignTestAsync(int id, IReadOnlyList<string> recipients, CancellationToken ct = default)
    {
        var request = new CampaignSendTestRequest(recipients);

        using var response = await httpClient.PostAsJsonAsync($"api/admin/campaigns/{id}/send-test", request, ct);
        if (!response.IsSuccessStatusCode)
        {
            logger.LogWarning("SendCampaignTestAsync({Id}) failed status={Status} reason={Reason}.", id, (int)response.StatusCode, response.ReasonPhrase);
            return null;
        }

        return await response.Content.ReadFromJsonAsync<CampaignSendTestResultDto>(ct);
    }

    /// <summary>
    /// Returns null on failure rather than an empty list, so a caller can tell "request failed"
    /// apart from "no recipients configured".
    /// </summary>
    public async Task<IReadOnlyList<CampaignTestRecipientDto>?> ListCampaignTestRecipientsAsync(CancellationToken ct = default)
    {
        var response = await httpClient.GetAsync("api/admin/campaign-test-recipients", ct);

        if (!response.IsSuccessStatusCode)
        {
            logger.LogWarning("ListCampaignTestRecipientsAsync failed status={Status} reason={Reason}.", (int)response.StatusCode, response.ReasonPhrase);
            return null;
        }

        return await response.Content.ReadFromJsonAsync<List<CampaignTestRecipientDto>>(ct);
    }

    /// <summary>
    /// The returned DTO is whatever the server sends back after the add. Any non-success status, a
    /// conflict included, collapses to null.
    /// </summary>
    public async Task<CampaignTestRecipientDto?> AddCampaignTestRecipientAsync(AddCampaignTestRecipientDto dto, CancellationToken ct = default)
    {
        using var response = await httpClient.PostAsJsonAsync("api/admin/campaign-test-recipients", dto, ct);
        if (!response.IsSuccessStatusCode)
        {
            logger.LogWarning("AddCampaignTestRecipientAsync failed status={Status} reason={Reason}.", (int)response.StatusCode, response.ReasonPhrase);
            return null;
        }

        return await response.Content.ReadFromJsonAsync<CampaignTestRecipientDto>(ct);
    }

    /// <summary>
    /// Only the status matters here: any response body is ignored, and the result is true exactly
    /// when the status is 2xx.
    /// </summary>
    public async Task<bool> UpdateCampaignTestRecipientAsync(int id, UpdateCampaignTestRecipientDto dto, CancellationToken ct = default)
    {
        using var response = await httpClient.PutAsJsonAsync($"api/admin/campaign-test-recipients/{id}", dto, ct);
        if (!response.IsSuccessStatusCode)
        {
            logger.LogWarning("UpdateCampaignTestRecipientAsync({Id}) failed status={Status} reason={Reason}.", id, (int)response.StatusCode, response.ReasonPhrase);
        }
        return response.IsSuccessStatusCode;
    }

    public async Task<bool> DeleteCampaignTestRecipientAsync(int id, CancellationToken ct = default)
    {
        using var response = await httpClient.DeleteAsync($"api/admin/campaign-test-recipients/{id}", ct);
        if (!response.IsSuccessStatusCode)
        {
            logger.LogWarning("DeleteCampaignTestRecipientAsync({Id}) failed status={Status} reason={Reason}.", id, (int)response.StatusCode, response.ReasonPhrase);
        }
        return response.IsSuccessStatusCode;
    }

    /// <summary>
    /// The DateTime goes into the request body as JSON, so its Kind and offset handling follow the
    /// JSON serializer's DateTime format rather than any conversion here.
    /// </summary>
    public async Task<bool> ScheduleCampaignAsync(int id, DateTime scheduledAt, CancellationToken ct = default)
    {
        var request = new ScheduleCampaignRequest(scheduledAt);
        using var response = await httpClient.PostAsJsonAsync($"api/admin/campaigns/{id}/schedule", request, ct);
        if (!response.IsSuccessStatusCode)
        {
            logger.LogWarning("ScheduleCampaignAsync({Id}) failed status={Status} reason={Reason}.", id, (int)response.StatusCode, response.ReasonPhrase);
        }
        return response.IsSuccessStatusCode;
    }

    public async Task<bool> UnscheduleCampaignAsync(int id, CancellationToken ct = default)
    {
        // Posts with no body at all; the campaign id in the route is the only input the endpoint
        // receives.
        using var response = await httpClient.PostAsync($"api/admin/campaigns/{id}/unschedule", content: null, ct);
        if (!response.IsSuccessStatusCode)
        {
            logger.LogWarning("UnscheduleCampaignAsync({Id}) failed status={Status} reason={Reason}.", id, (int)response.StatusCode, response.ReasonPhrase);
        }
        return response.IsSuccessStatusCode;
    }

    /// <summary>
    /// Builds a one-part multipart form whose file field is named "file" and carries fileName as
    /// its file name. The caller's stream is read when the request is sent.
    /// </summary>
    public async Task<CampaignImageUploadDto?> UploadCampaignImageAsync(Stream content, string fileName, string? contentType, CancellationToken ct = default)
    {
        try
        {
            using var form = new MultipartFormDataContent();
            var fileContent = new StreamContent(content);
            // A blank or null contentType leaves the part with no Content-Type header rather than
            // an empty one, which would be rejected by MediaTypeHeaderValue.
            if (!string.IsNullOrWhiteSpace(contentType))
            {
                fileContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(contentType);
            }
            form.Add(fileContent, "file", fileName);

            // Uses UploadClient instead of httpClient; the multipart upload methods here share
            // that client.
            using var response = await UploadClient.PostAsync("api/admin/campaigns/image", form, ct);
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning("UploadCampaignImageAsync failed status={Status} reason={Reason}.", (int)response.StatusCode, response.ReasonPhrase);
                return null;
            }

            return await response.Content.ReadFromJsonAsync<CampaignImageUploadDto>(ct);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "UploadCampaignImageAsync threw.");
            return null;
        }
    }

    /// <summary>
    /// Both filters are optional and only appear in the query when set. For example, categoryId 3
    /// and search "a b&amp;c" produce "?categoryId=3&amp;search=a%20b%26c". With neither set, the
    /// URL has no "?" at all.
    /// </summary>
    public async Task<IReadOnlyList<LeadDto>> ListLeadsAsync(int? categoryId = null, string? search = null, CancellationToken ct = default)
    {
        var queryParts = new List<string>();
        if (categoryId.HasValue) queryParts.Add($"categoryId={categoryId.Value}");
        // EscapeDataString keeps characters such as '&' and '=' in the search text from splitting
        // into extra query parameters.
        if (!string.IsNullOrWhiteSpace(search)) queryParts.Add("search=" + Uri.EscapeDataString(search));
        var query = queryParts.Count > 0 ? "?" + string.Join("&", queryParts) : string.Empty;

        var response = await httpClient.GetAsync("api/admin/leads" + query, ct);

        if (!response.IsSuccessStatusCode)
        {
            // Authorization failures (401, 403) are logged only at Debug, while every other
            // failure is logged at Error. Both paths still throw, and the exception's StatusCode
            // lets callers branch on the status.
            if (response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.Forbidden)
            {
                logger.LogDebug("ListLeadsAsync failed status={Status} reason={Reason}.", (int)response.StatusCode, response.ReasonPhrase);
            }
            else
            {
                logger.LogError("ListLeadsAsync failed status={Status} reason={Reason}.", (int)response.StatusCode, response.ReasonPhrase);
            }
            throw new HttpRequestException($"ListLeadsAsync failed: {(int)response.StatusCode} {response.ReasonPhrase}", null, response.StatusCode);
        }

        // A JSON null body becomes an empty list, so a successful call never returns null.
        return await response.Content.ReadFromJsonAsync<List<LeadDto>>(ct) ?? new List<LeadDto>();
    }

    /// <summary>
    /// Unlike the lead write methods, a missing lead (404) throws instead of returning null. Null
    /// is returned only when a 2xx body is JSON null.
    /// </summary>
    public async Task<LeadDto?> GetLeadAsync(int id, CancellationToken ct = default)
    {
        var response = await httpClient.GetAsync($"api/admin/leads/{id}", ct);
        if (!response.IsSuccessStatusCode)
        {
            if (response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.Forbidden)
            {
                logger.LogDebug("GetLeadAsync({Id}) failed status={Status} reason={Reason}.", id, (int)response.StatusCode, response.ReasonPhrase);
            }
            else
            {
                logger.LogError("GetLeadAsync({Id}) failed status={Status} reason={Reason}.", id, (int)response.StatusCode, response.ReasonPhrase);
            }
            throw new HttpRequestException($"GetLeadAsync failed: {(int)response.StatusCode} {response.ReasonPhrase}", null, response.StatusCode);
        }
        return await response.Content.ReadFromJsonAsync<LeadDto>(ct);
    }

    public async Task<LeadDto?> CreateLeadAsync(SaveLeadRequest request, CancellationToken ct = default)
    {
        // The response is disposed in the finally block, so every early return and any
        // deserialization exception still release it.
        var response = await httpClient.PostAsJsonAsync("api/admin/leads", request, ct);

        try
        {
            // The 409 check runs before the general failure check, so a duplicate is logged at
            // Information instead of Warning. Both paths return null, so the return value alone
            // does not tell a duplicate from other failures.
            if (response.StatusCode == System.Net.HttpStatusCode.Conflict)
            {
                logger.LogInformation("CreateLeadAsync: duplicate lead rejected (409).");
                return null;
            }

            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning("CreateLeadAsync failed status={Status} reason={Reason}.", (int)response.StatusCode, response.ReasonPhrase);
                return null;
            }

            return await response.Content.ReadFromJsonAsync<LeadDto>(ct);
        }
        finally
        {
            response.Dispose();
        }
    }

    /// <summary>
    /// Any non-success status, 404 included, yields null; callers cannot distinguish not-found from
    /// validation or server errors.
    /// </summary>
    public async Task<LeadDto?> UpdateLeadAsync(int id, SaveLeadRequest request, CancellationToken ct = default)
    {
        var response = await httpClient.PutAsJsonAsync($"api/admin/leads/{id}", request, ct);

        try
        {
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning("UpdateLeadAsync({Id}) failed status={Status} reason={Reason}.", id, (int)response.StatusCode, response.ReasonPhrase);
                return null;
            }

            return await response.Content.ReadFromJsonAsync<LeadDto>(ct);
        }
        finally
        {
            response.Dispose();
        }
    }

    /// <summary>
    /// True only for a 2xx status; a failure is logged and reported as false, not thrown.
    /// </summary>
    public async Task<bool> DeleteLeadAsync(int id, CancellationToken ct = default)
    {
        using var response = await httpClient.DeleteAsync($"api/admin/leads/{id}", ct);
        if (!response.IsSuccessStatusCode)
        {
            logger.LogWarning("DeleteLeadAsync({Id}) failed status={Status} reason={Reason}.", id, (int)response.StatusCode, response.ReasonPhrase);
        }
        return response.IsSuccessStatusCode;
    }

    /// <summary>
    /// Follows the same throw-on-failure and empty-list-on-null-body rules as ListLeadsAsync.
    /// </summary>
    public async Task<IReadOnlyList<LeadCategoryDto>> ListLeadCategoriesAsync(CancellationToken ct = default)
    {
        var response = await httpClient.GetAsync("api/admin/leads/categories", ct);

        if (!response.IsSuccessStatusCode)
        {
            if (response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.Forbidden)
            {
                logger.LogDebug("ListLeadCategoriesAsync failed status={Status} reason={Reason}.", (int)response.StatusCode, response.ReasonPhrase);
            }
            else
            {
                logger.LogError("ListLeadCategoriesAsync failed status={Status} reason={Reason}.", (int)response.StatusCode, response.ReasonPhrase);
            }
            throw new HttpRequestException($"ListLeadCategoriesAsync failed: {(int)response.StatusCode} {response.ReasonPhrase}", null, response.StatusCode);
        }

        return await response.Content.ReadFromJsonAsync<List<LeadCategoryDto>>(ct) ?? new List<LeadCategoryDto>();
    }

    public async Task<LeadCategoryDto?> CreateLeadCategoryAsync(SaveLeadCategoryRequest request, CancellationToken ct = default)
    {
        var response = await httpClient.PostAsJsonAsync("api/admin/leads/categories", request, ct);

        try
        {
            // A 409 here means the category name already exists. It is logged at Information and
            // returned as null, the same value every other failure produces.
            if (response.StatusCode == System.Net.HttpStatusCode.Conflict)
            {
                logger.LogInformation("CreateLeadCategoryAsync: duplicate category name rejected (409).");
                return null;
            }

            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning("CreateLeadCategoryAsync failed status={Status} reason={Reason}.", (int)response.StatusCode, response.ReasonPhrase);
                return null;
            }

            return await response.Content.ReadFromJsonAsync<LeadCategoryDto>(ct);
        }
        finally
        {
            response.Dispose();
        }
    }

    public async Task<LeadCategoryDto?> UpdateLeadCategoryAsync(int id, SaveLeadCategoryRequest request, CancellationToken ct = default)
    {
        // Same request shape as CreateLeadCategoryAsync, but sent with PUT to the id route. There
        // is no separate 409 branch, so a name clash is logged as a warning.
        var response = await httpClient.PutAsJsonAsync($"api/admin/leads/categories/{id}", request, ct);

        try
        {
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning("UpdateLeadCategoryAsync({Id}) failed status={Status} reason={Reason}.", id, (int)response.StatusCode, response.ReasonPhrase);
                return null;
            }

            return await response.Content.ReadFromJsonAsync<LeadCategoryDto>(ct);
        }
        finally
        {
            response.Dispose();
        }
    }

    public async Task<bool> DeleteLeadCategoryAsync(int id, CancellationToken ct = default)
    {
        using var response = await httpClient.DeleteAsync($"api/admin/leads/categories/{id}", ct);
        if (!response.IsSuccessStatusCode)
        {
            logger.LogWarning("DeleteLeadCategoryAsync({Id}) failed status={Status} reason={Reason}.", id, (int)response.StatusCode, response.ReasonPhrase);
        }
        return response.IsSuccessStatusCode;
    }

    /// <summary>
    /// The part is always labelled text/csv, whatever the file name or actual content, so only CSV
    /// input fits this endpoint.
    /// </summary>
    public async Task<LeadImportPreviewDto?> PreviewLeadImportAsync(Stream content, string fileName, CancellationToken ct = default)
    {
        try
        {
            // Reading the preview does not import anything. The same stream cannot be re-sent to
            // ImportLeadsAsync unless the caller rewinds it or opens it again.
            using var form = new MultipartFormDataContent();
            var fileContent = new StreamContent(content);
            fileContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("text/csv");
            form.Add(fileContent, "file", fileName);

            using var response = await UploadClient.PostAsync("api/admin/leads/import/preview", form, ct);
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning("PreviewLeadImportAsync failed status={Status} reason={Reason}.", (int)response.StatusCode, response.ReasonPhrase);
                return null;
            }

            return await response.Content.ReadFromJsonAsync<LeadImportPreviewDto>(ct);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "PreviewLeadImportAsync threw.");
            return null;
        }
    }

    public async Task<LeadImportResultDto?> ImportLeadsAsync(Stream content, string fileName, LeadImportOptions options, CancellationToken ct = default)
    {
        try
        {
            using var form = new MultipartFormDataContent();
            var fileContent = new StreamContent(content);
            fileContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("text/csv");
            form.Add(fileContent, "file", fileName);

            // The email column and lawful basis are always sent. The remaining fields are added
            // only when they have a value, so the server receives them as absent rather than
            // empty.
            form.Add(new StringContent(options.EmailColumn), "emailColumn");
            form.Add(new StringContent(options.LawfulBasis), "lawfulBasis");
            if (!string.IsNullOrWhiteSpace(options.FirstNameColumn))
                form.Add(new StringContent(options.FirstNameColumn), "firstNameColumn");
            if (!string.IsNullOrWhiteSpace(options.LastNameColumn))
                form.Add(new StringContent(options.LastNameColumn), "lastNameColumn");
            if (!string.IsNullOrWhiteSpace(options.CompanyColumn))
                form.Add(new StringContent(options.CompanyColumn), "companyColumn");
            if (!string.IsNullOrWhiteSpace(options.LocaleColumn))
                form.Add(new StringContent(options.LocaleColumn), "localeColumn");
            if (options.CategoryId.HasValue)
                form.Add(new StringContent(options.CategoryId.Value.ToString(System.Globalization.CultureInfo.InvariantCulture)), "categoryId");
            if (!string.IsNullOrWhiteSpace(options.Source))
                form.Add(new StringContent(options.Source), "source");

            // Any exception from building the form, sending it or reading the JSON result falls
            // through to the catch below and becomes null.
            using var response = await UploadClient.PostAsync("api/admin/leads/import", form, ct);
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning("ImportLeadsAsync failed status={Status} reason={Reason}.", (int)response.StatusCode, response.ReasonPhrase);
                return null;
            }

            return await response.Content.ReadFromJsonAsync<LeadImportResultDto>(ct);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "ImportLeadsAsync threw.");
            return null;
        }
    }

    /// <summary>
    /// Short-link routes sit under api/short-links, not api/admin. Failures still follow the
    /// throw-with-status pattern used for leads.
    /// </summary>
    public async Task<IReadOnlyList<ShortLinkSummaryDto>> ListShortLinksAsync(CancellationToken ct = default)
    {
        var response = await httpClient.GetAsync("api/short-links", ct);
        if (!response.IsSuccessStatusCode)
        {
            if (response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.Forbidden)
            {
                logger.LogDebug("ListShortLinksAsync failed status={Status} reason={Reason}.", (int)response.StatusCode, response.ReasonPhrase);
            }
            else
            {
                logger.LogError("ListShortLinksAsync failed status={Status} reason={Reason}.", (int)response.StatusCode, response.ReasonPhrase);
            }
            throw new HttpRequestException($"ListShortLinksAsync failed: {(int)response.StatusCode} {response.ReasonPhrase}", null, response.StatusCode);
        }

        // An empty list, not null, when the body is JSON null.
        return await response.Content.ReadFromJsonAsync<List<ShortLinkSummaryDto>>(ct) ?? new List<ShortLinkSummaryDto>();
    }

    /// <summary>
    /// Every non-success status throws, including 404 for an unknown id. A null result only comes
    /// from a JSON null body.
    /// </summary>
    public async Task<ShortLinkDetailDto?> GetShortLinkAsync(int id, CancellationToken ct = default)
    {
        var response = await httpClient.GetAsync($"api/short-links/{id}", ct);
        if (!response.IsSuccessStatusCode)
        {
            if (response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.Forbidden)
            {
                logger.LogDebug("GetShortLinkAsync({Id}) failed status={Status} reason={Reason}.", id, (int)response.StatusCode, response.ReasonPhrase);
            }
            else
            {
                logger.LogError("GetShortLinkAsync({Id}) failed status={Status} reason={Reason}.", id, (int)response.StatusCode, response.ReasonPhrase);
            }
            throw new HttpRequestException($"GetShortLinkAsync failed: {(int)response.StatusCode} {response.ReasonPhrase}", null, response.StatusCode);
        }
        return await response.Content.ReadFromJsonAsync<ShortLinkDetailDto>(ct);
    }

    /// <summary>
    /// Unlike the other short-link calls, deletion reports failure as false rather than throwing.
    /// </summary>
    public async Task<bool> DeleteShortLinkAsync(int id, CancellationToken ct = default)
    {
        using var response = await httpClient.DeleteAsync($"api/short-links/{id}", ct);
        if (!response.IsSuccessStatusCode)
        {
            logger.LogWarning("DeleteShortLinkAsync({Id}) failed status={Status} reason={Reason}.", id, (int)response.StatusCode, response.ReasonPhrase);
        }
        return response.IsSuccessStatusCode;
    }

    /// <summary>
    /// Both bounds are optional and independent. For example, with only until set, the URL becomes
    /// api/short-links/{id}/stats?until=… and since is omitted.
    /// </summary>
    public async Task<ShortLinkClickStatsDto?> GetShortLinkClickStatsAsync(int id, DateTime? since = null, DateTime? until = null, CancellationToken ct = default)
    {
        var url = $"api/short-links/{id}/stats";
        var queryParts = new List<string>();
        if (since.HasValue)
            queryParts.Add("since=" + Uri.EscapeDataString(since.Value.ToString("o", System.Globalization.CultureInfo.InvariantCulture)));
        if (until.HasValue)
            queryParts.Add("until=" + Uri.EscapeDataString(until.Value.ToString("o", System.Globalization.CultureInfo.InvariantCulture)));
        if (queryParts.Count > 0)
            url += "?" + string.Join("&", queryParts);

        var response = await httpClient.GetAsync(url, ct);
        if (!response.IsSuccessStatusCode)
        {
            // Same logging split and exception as the other short-link reads, with the link id
            // included in the log entry.
            if (response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.Forbidden)
            {
                logger.LogDebug("GetShortLinkClickStatsAsync({Id}) failed status={Status} reason={Reason}.", id, (int)response.StatusCode, response.ReasonPhrase);
            }
            else
            {
                logger.LogError("GetShortLinkClickStatsAsync({Id}) failed status={Status} reason={Reason}.", id, (int)response.StatusCode, response.ReasonPhrase);
            }
            throw new HttpRequestException($"GetShortLinkClickStatsAsync failed: {(int)response.StatusCode} {response.ReasonPhrase}", null, response.StatusCode);
        }

        return await response.Content.ReadFromJsonAsync<ShortLinkClickStatsDto>(ct);
    }
}
