/*
 * Wraps the help-article, legal-document, FAQ and user-administration endpoints in async methods
 * that return DTOs, flags or result objects to the panels. Most reads call GetFromJsonAsync on the
 * shared httpClient and, on an exception, log a warning and return an empty list or null. Most
 * writes go through the private PostJson, PutJson, DeleteOk and *Ok helpers, which reduce any
 * failure to default or false. Legal-document writes instead pass through LegalAdminWrite and
 * ReadLegalAdminErrorAsync so the server's error code reaches the caller, and user-deletion calls
 * sort refusals through ReadDeletionRefusalAsync.
 */
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using GarreLor.Shared.DTOs.Support;
using Microsoft.Extensions.Logging;
using GarreLor.Shared.DTOs.Legal;
using GarreLor.Shared.DTOs.Admin;
using GarreLor.Shared.Http;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// Typed HTTP client wrapping every /api endpoint the panels consume.
/// Keeps panel code free of HTTP plumbing and URL string literals — Blazor
/// components stay concerned with UI; the transport lives here.
/// </summary>
public partial class GarreLorApiClient : IGarreLorApiClient
{
    public async Task<IReadOnlyList<HelpArticleDto>> SearchAdminHelpArticlesAsync(string? q, int? categoryId, CancellationToken ct = default)
    {
        try
        {
            // Only filters that are present go into the query. For q "tax & fees" and categoryId 3
            // the suffix is "?q=tax%20%26%20fees&categoryId=3"; with neither, the bare path is
            // requested. A whitespace-only q still counts as present because the check is
            // IsNullOrEmpty.
            var args = new List<string>();
            if (!string.IsNullOrEmpty(q)) args.Add("q=" + Uri.EscapeDataString(q));
            if (categoryId.HasValue) args.Add($"categoryId={categoryId}");
            var qs = args.Count > 0 ? "?" + string.Join('&', args) : "";
            // A JSON null body becomes an empty list, and an exception becomes an empty array.
            // Callers therefore cannot tell a failed search from one with no matches.
            return await httpClient.GetFromJsonAsync<List<HelpArticleDto>>("api/admin/help/articles" + qs, ct)
                   ?? new List<HelpArticleDto>();
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "SearchAdminHelpArticlesAsync failed");
            return Array.Empty<HelpArticleDto>();
        }
    }

    public async Task<AdminHelpArticleEditDto?> GetAdminHelpArticleAsync(int id, CancellationToken ct = default)
    {
        try
        {
            // GetFromJsonAsync throws on any non-2xx status, so a 404 and a transport error both
            // end in the catch and yield null.
            return await httpClient.GetFromJsonAsync<AdminHelpArticleEditDto>($"api/admin/help/articles/{id}", ct);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "GetAdminHelpArticleAsync failed");
            return null;
        }
    }

    public async Task<AdminHelpArticleEditDto?> CreateAdminHelpArticleAsync(UpsertHelpArticleRequest req, CancellationToken ct = default)
    {
        // Returns null both when the server rejects the request and when the call throws. No error
        // detail reaches the caller.
        return await PostJson<AdminHelpArticleEditDto>("api/admin/help/articles", req, ct);
    }

    public async Task<AdminHelpArticleEditDto?> UpdateAdminHelpArticleAsync(int id, UpsertHelpArticleRequest req, CancellationToken ct = default)
    {
        return await PutJson<AdminHelpArticleEditDto>($"api/admin/help/articles/{id}", req, ct);
    }

    public async Task<bool> DeleteAdminHelpArticleAsync(int id, CancellationToken ct = default)
    {
        // True only for a 2xx response. Rejections and exceptions both give false.
        return await DeleteOk($"api/admin/help/articles/{id}", ct);
    }

    // ── Legal documents ─────────────────────────────────────────────────
    public async Task<IReadOnlyList<AdminLegalDocumentSummaryDto>> ListAdminLegalDocumentsAsync(CancellationToken ct = default)
    {
        try
        {
            // A JSON null body becomes an empty list, so callers always receive a non-null
            // collection.
            return await httpClient.GetFromJsonAsync<List<AdminLegalDocumentSummaryDto>>("api/admin/legal", ct)
                   ?? new List<AdminLegalDocumentSummaryDto>();
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "ListAdminLegalDocumentsAsync failed");
            return Array.Empty<AdminLegalDocumentSummaryDto>();
        }
    }

    public async Task<AdminLegalDocumentDto?> GetAdminLegalDocumentAsync(int id, CancellationToken ct = default)
    {
        try
        {
            return await httpClient.GetFromJsonAsync<AdminLegalDocumentDto>($"api/admin/legal/{id}", ct);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "GetAdminLegalDocumentAsync failed");
            return null;
        }
    }

    public async Task<LegalAdminWriteResult<AdminLegalDocumentDto>> SaveLegalDocumentDraftAsync(int id, UpsertLegalDocumentDraftRequest req, CancellationToken ct = default)
    {
        // The send is wrapped in a lambda so LegalAdminWrite starts the request inside its own
        // try. A refused draft save then comes back with the server's error code instead of a bare
        // failure.
        return await LegalAdminWrite<AdminLegalDocumentDto>(
            () => httpClient.PutAsJsonAsync($"api/admin/legal/{id}", req, ct), $"PUT api/admin/legal/{id}", ct);
    }

    public async Task<TranslateLegalResponse?> TranslateLegalDocumentAsync(int id, TranslateLegalRequest req, CancellationToken ct = default)
    {
        // Null covers a non-2xx status, an exception and a null body alike.
        return await PostJson<TranslateLegalResponse>($"api/admin/legal/{id}/translate", req, ct);
    }

    public async Task<LegalDocumentVersionDto?> ApproveLegalDocumentAsync(int id, CancellationToken ct = default)
    {
        // Sends an empty JSON object as the body rather than no content.
        return await PostJson<LegalDocumentVersionDto>($"api/admin/legal/{id}/approve", new { }, ct);
    }

    public async Task<bool> IsLegalTranslationAvailableAsync(CancellationToken ct = default)
    {
        try
        {
            var dto = await httpClient.GetFromJsonAsync<TranslationAvailabilityDto>("api/admin/legal/translation/available", ct);
            // Both a null payload and a failed call read as "not available", so the translate
            // option stays off unless the endpoint explicitly reports true.
            return dto?.Available ?? false;
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "IsLegalTranslationAvailableAsync failed");
            return false;
        }
    }

    public async Task<LegalDocumentPublicDto?> GetLegalDocumentAsync(string slug, CancellationToken ct = default)
    {
        try
        {
            // GetFromJsonAsync raises HttpRequestException with StatusCode set for non-2xx
            // responses, which lets the first filter separate 404 from other failures.
            return await httpClient.GetFromJsonAsync<LegalDocumentPublicDto>("api/legal/" + slug, ct);
        }
        catch (HttpRequestException ex) when (ex.StatusCode == HttpStatusCode.NotFound)
        {
            // A 404 is an expected outcome here, so it returns null without logging. Any other
            // failure also returns null but logs a warning first.
            return null; // unknown / retired slug
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "GetLegalDocumentAsync failed for {Slug}", slug);
            return null;
        }
    }

    public async Task<LegalAdminWriteResult<IReadOnlyList<LegalDocumentSectionOverrideDto>>> SaveLegalDocumentOverrideAsync(
        int id, GarreLor.Domain.Entities.Legal.LegalContentPolicyGroup policyGroup, UpsertLegalDocumentSectionOverrideRequest req, CancellationToken ct = default)
    {
        // The policyGroup enum is interpolated into the URL, so the path segment is its member
        // name, for example ".../overrides/SomeGroup" rather than a number.
        return await LegalAdminWrite<IReadOnlyList<LegalDocumentSectionOverrideDto>>(
            () => httpClient.PutAsJsonAsync($"api/admin/legal/{id}/overrides/{policyGroup}", req, ct),
            $"PUT api/admin/legal/{id}/overrides/{policyGroup}", ct);
    }

    public async Task<LegalAdminWriteResult<bool>> DeleteLegalDocumentOverrideAsync(
        int id, GarreLor.Domain.Entities.Legal.LegalContentPolicyGroup policyGroup, string? sectionKeyDe = null, string? sectionKeyEn = null,
        CancellationToken ct = default)
    {
        // The query string is sent only when at least one key is non-blank. Once sent, both
        // parameters are always present and a missing key is sent as an empty value, e.g.
        // "?sectionKeyDe=abc&sectionKeyEn=". Without any query, the request targets the whole
        // policy group.
        var qs = string.IsNullOrWhiteSpace(sectionKeyDe) && string.IsNullOrWhiteSpace(sectionKeyEn)
            ? string.Empty
            : $"?sectionKeyDe={Uri.EscapeDataString(sectionKeyDe ?? string.Empty)}&sectionKeyEn={Uri.EscapeDataString(sectionKeyEn ?? string.Empty)}";
        // The same url string is reused in both log messages so a failing call can be traced to
        // its exact target, section keys included.
        var url = $"api/admin/legal/{id}/overrides/{policyGroup}{qs}";

        try
        {
            // The response is disposed at the end of the try; the success path never reads its
            // body.
            using var resp = await httpClient.DeleteAsync(url, ct);
            if (resp.IsSuccessStatusCode) return LegalAdminWriteResult<bool>.Ok(true);
            // A non-2xx body is parsed into a LegalAdminErrorDto, so the caller gets the server's
            // code or the http_NNN fallback.
            var error = await ReadLegalAdminErrorAsync(resp, ct);
            logger.LogWarning("DELETE {Url} failed with {Status} ({Error})", url, (int)resp.StatusCode, error.Error);
            return LegalAdminWriteResult<bool>.Failed(error);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "DELETE {Url} failed", url);
            // A thrown exception carries no error body, so it maps to RequestFailed rather than
            // Failed.
            return LegalAdminWriteResult<bool>.RequestFailed();
        }
    }

    /// <summary>
    /// Shared transport for the mutating legal calls: a non-2xx response carries
    /// a <see cref="LegalAdminErrorDto"/> body which survives the round trip.
    /// </summary>
    private async Task<LegalAdminWriteResult<T>> LegalAdminWrite<T>(
        Func<Task<HttpResponseMessage>> send, string what, CancellationToken ct)
    {
        try
        {
            // Calling send inside the try means exceptions from building or sending the request
            // are caught here too. The using disposes the response on every path.
            using var resp = await send();
            // Non-2xx responses are read for an error body before anything else. Only 2xx
            // responses go on to deserialize T.
            if (!resp.IsSuccessStatusCode)
            {
                var error = await ReadLegalAdminErrorAsync(resp, ct);
                logger.LogWarning("{What} failed with {Status} ({Error})", what, (int)resp.StatusCode, error.Error);
                return LegalAdminWriteResult<T>.Failed(error);
            }
            // A 2xx whose body deserializes to null, such as a literal "null", is reported as
            // RequestFailed, the same as a transport error.
            var body = await resp.Content.ReadFromJsonAsync<T>(ct);
            return body is null ? LegalAdminWriteResult<T>.RequestFailed() : LegalAdminWriteResult<T>.Ok(body);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "{What} failed", what);
            return LegalAdminWriteResult<T>.RequestFailed();
        }
    }

    /// <summary>
    /// Best-effort read of a legal-admin error body; an empty/unreadable body
    /// still yields a named code keyed off the status.
    /// </summary>
    private static async Task<LegalAdminErrorDto> ReadLegalAdminErrorAsync(HttpResponseMessage resp, CancellationToken ct)
    {
        try
        {
            // Reading can throw when the body is empty, not JSON or shaped differently. The catch
            // below swallows that so the status code alone can still produce an error.
            var body = await resp.Content.ReadFromJsonAsync<LegalAdminErrorDto>(ct);
            // A parsed body whose Error is blank is treated as unreadable.
            if (body is not null && !string.IsNullOrWhiteSpace(body.Error)) return body;
        }
        catch (Exception) { /* fall through to the synthesised error */ }
        // Fallback code built from the status, for example a 409 with an empty body becomes
        // "http_409", so callers always get a non-blank code.
        return new LegalAdminErrorDto($"http_{(int)resp.StatusCode}");
    }

    // ── FAQ admin ──────────────────────────────────────────────────────
    public async Task<IReadOnlyList<AdminFaqCategoryEditDto>> ListAdminFaqCategoriesAsync(CancellationToken ct = default)
    {
        try
        {
            // The target-typed new() creates an empty List, so a JSON null body still returns a
            // non-null collection.
            return await httpClient.GetFromJsonAsync<List<AdminFaqCategoryEditDto>>("api/admin/faq/categories", ct) ?? new();
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "ListAdminFaqCategoriesAsync failed");
            return Array.Empty<AdminFaqCategoryEditDto>();
        }
    }

    public async Task<AdminFaqCategoryEditDto?> CreateAdminFaqCategoryAsync(UpsertFaqCategoryRequest req, CancellationToken ct = default)
        => await PostJson<AdminFaqCategoryEditDto>("api/admin/faq/categories", req, ct);

    public async Task<AdminFaqCategoryEditDto?> UpdateAdminFaqCategoryAsync(int id, UpsertFaqCategoryRequest req, CancellationToken ct = default)
        => await PutJson<AdminFaqCategoryEditDto>($"api/admin/faq/categories/{id}", req, ct);

    public async Task<bool> DeleteAdminFaqCategoryAsync(int id, CancellationToken ct = default)
        => await DeleteOk($"api/admin/faq/categories/{id}", ct);

    public async Task<IReadOnlyList<AdminFaqEditDto>> ListAdminFaqsAsync(int? categoryId, CancellationToken ct = default)
    {
        try
        {
            // Without categoryId the entries for all categories are requested; with 7 the suffix
            // is "?categoryId=7".
            var qs = categoryId.HasValue ? $"?categoryId={categoryId}" : "";
            return await httpClient.GetFromJsonAsync<List<AdminFaqEditDto>>("api/admin/faq/entries" + qs, ct) ?? new();
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "ListAdminFaqsAsync failed");
            return Array.Empty<AdminFaqEditDto>();
        }
    }

    public async Task<AdminFaqEditDto?> CreateAdminFaqAsync(UpsertFaqRequest req, CancellationToken ct = default)
        => await PostJson<AdminFaqEditDto>("api/admin/faq/entries", req, ct);

    public async Task<AdminFaqEditDto?> UpdateAdminFaqAsync(int id, UpsertFaqRequest req, CancellationToken ct = default)
        => await PutJson<AdminFaqEditDto>($"api/admin/faq/entries/{id}", req, ct);

    public async Task<bool> DeleteAdminFaqAsync(int id, CancellationToken ct = default)
        => await DeleteOk($"api/admin/faq/entries/{id}", ct);

    // ── Transport helpers ──────────────────────────────────────────────
    private async Task<TResp?> PostJson<TResp>(string url, object body, CancellationToken ct)
    {
        try
        {
            var resp = await httpClient.PostAsJsonAsync(url, body, ct);
            // A non-2xx status returns default (null for reference types) without logging. Only
            // exceptions reach the warning below.
            if (!resp.IsSuccessStatusCode) return default;
            return await resp.Content.ReadFromJsonAsync<TResp>(ct);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "POST {Url} failed", url);
            return default;
        }
    }

    private async Task<TResp?> PutJson<TResp>(string url, object body, CancellationToken ct)
    {
        try
        {
            // Same contract as PostJson: default on a non-2xx status, on an exception, or when the
            // body deserializes to null.
            var resp = await httpClient.PutAsJsonAsync(url, body, ct);
            if (!resp.IsSuccessStatusCode) return default;
            return await resp.Content.ReadFromJsonAsync<TResp>(ct);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "PUT {Url} failed", url);
            return default;
        }
    }

    private async Task<bool> DeleteOk(string url, CancellationToken ct)
    {
        try
        {
            // Only the status is checked and the body is ignored, so any 2xx counts as success.
            var resp = await httpClient.DeleteAsync(url, ct);
            return resp.IsSuccessStatusCode;
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "DELETE {Url} failed", url);
            return false;
        }
    }

    private async Task<bool> PatchJsonOk(string url, object body, CancellationToken ct)
    {
        try
        {
            // For endpoints whose response body is not needed: success is reduced to
            // IsSuccessStatusCode.
            var resp = await httpClient.PatchAsJsonAsync(url, body, ct);
            return resp.IsSuccessStatusCode;
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "PATCH {Url} failed", url);
            return false;
        }
    }

    private async Task<bool> PutJsonOk(string url, object body, CancellationToken ct)
    {
        try
        {
            // Same as PutJson, but returns only the success flag and never reads the response
            // body.
            var resp = await httpClient.PutAsJsonAsync(url, body, ct);
            return resp.IsSuccessStatusCode;
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "PUT {Url} failed", url);
            return false;
        }
    }

    private async Task<bool> PostJsonOk(string url, object? body, CancellationToken ct)
    {
        try
        {
            // A null body sends a POST with no content at all instead of serializing null. That
            // lets action endpoints be called without a JSON payload.
            var resp = body is null
                ? await httpClient.PostAsync(url, content: null, ct)
                : await httpClient.PostAsJsonAsync(url, body, ct);
            return resp.IsSuccessStatusCode;
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "POST {Url} failed", url);
            return false;
        }
    }

    // ------------------------------------------------------------------
    // User Management (OnlyAdmin).
    // ------------------------------------------------------------------

    public async Task<AdminUserListPageDto> ListAdminUsersAsync(string? search, int page, int pageSize, CancellationToken ct = default)
    {
        try
        {
            var parts = new List<string>();
            // Unlike the help-article search, whitespace-only search terms are dropped here.
            if (!string.IsNullOrWhiteSpace(search))
                parts.Add("search=" + Uri.EscapeDataString(search));
            // page and pageSize are always sent as given, with no range check on this side. For
            // search "ann b", page 2 and size 25 the url is
            // "api/admin/users?search=ann%20b&page=2&pageSize=25".
            parts.Add($"page={page}");
            parts.Add($"pageSize={pageSize}");
            var url = "api/admin/users?" + string.Join('&', parts);
            // The fallback page echoes the requested page and pageSize, so a pager can keep its
            // position even when no data arrived.
            return await httpClient.GetFromJsonAsync<AdminUserListPageDto>(url, ct)
                   ?? new AdminUserListPageDto { Page = page, PageSize = pageSize };
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "ListAdminUsersAsync failed");
            // A failed call returns the same shape as a null body, so callers never get null here.
            return new AdminUserListPageDto { Page = page, PageSize = pageSize };
        }
    }

    public async Task<AdminUserDetailDto?> GetAdminUserAsync(string userId, CancellationToken ct = default)
    {
        try
        {
            // Escaping keeps characters such as '/' or '?' in the id inside a single path segment.
            return await httpClient.GetFromJsonAsync<AdminUserDetailDto>(
                "api/admin/users/" + Uri.EscapeDataString(userId), ct);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "GetAdminUserAsync failed for {UserId}", userId);
            return null;
        }
    }

    public async Task<bool> UpdateAdminUserProfileAsync(
        string userId, UpdateAdminUserProfileRequest req, CancellationToken ct = default)
        => await PatchJsonOk("api/admin/users/" + Uri.EscapeDataString(userId) + "/profile", req, ct);

    public async Task<PasswordResetTicketDto?> SendAdminUserPasswordResetAsync(
        string userId, CancellationToken ct = default)
    {
        try
        {
            // The reset is triggered by a POST with no body; the response carries the ticket DTO.
            var resp = await httpClient.PostAsync(
                "api/admin/users/" + Uri.EscapeDataString(userId) + "/password-reset", content: null, ct);
            // Non-2xx returns null without logging; only exceptions are logged.
            if (!resp.IsSuccessStatusCode) return null;
            return await resp.Content.ReadFromJsonAsync<PasswordResetTicketDto>(ct);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "SendAdminUserPasswordResetAsync failed");
            return null;
        }
    }

    public async Task<IReadOnlyList<AdminUserRoleDto>> GetAdminUserRoleCatalogueAsync(CancellationToken ct = default)
    {
        try
        {
            // A JSON null body becomes an empty list, and a failed call becomes an empty array.
            return await httpClient.GetFromJsonAsync<List<AdminUserRoleDto>>(
                       "api/admin/user-roles", ct)
                   ?? new List<AdminUserRoleDto>();
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "GetAdminUserRoleCatalogueAsync failed");
            return Array.Empty<AdminUserRoleDto>();
        }
    }

    public async Task<bool> UpdateAdminUserRolesAsync(
        string userId, UpdateAdminUserRolesRequest req, CancellationToken ct = default)
        => await PutJsonOk("api/admin/users/" + Uri.EscapeDataString(userId) + "/roles", req, ct);

    public async Task<bool> UpdateAdminUserNewsletterAsync(
        string userId, UpdateAdminUserNewsletterRequest req, CancellationToken ct = default)
        => await PutJsonOk("api/admin/users/" + Uri.EscapeDataString(userId) + "/newsletter", req, ct);

    public async Task<bool> BlockAdminUserAsync(string userId, string? reason, CancellationToken ct = default)
        => await PostJsonOk("api/admin/users/" + Uri.EscapeDataString(userId) + "/block",
            new BlockAdminUserRequest { Reason = reason }, ct);

    public async Task<bool> UnblockAdminUserAsync(string userId, string? reason, CancellationToken ct = default)
        => await PostJsonOk("api/admin/users/" + Uri.EscapeDataString(userId) + "/unblock",
            new UnblockAdminUserRequest { Reason = reason }, ct);

    public async Task<AdminUserDeletionResult> RequestAdminUserDeletionAsync(
        string userId, string? reason, CancellationToken ct = default)
    {
        try
        {
            // The using disposes the response after either the success read or the refusal
            // classification.
            using var response = await httpClient.PostAsJsonAsync(
                "api/admin/users/" + Uri.EscapeDataString(userId) + "/request-deletion",
                new RequestAdminUserDeletionRequest { Reason = reason }, ct);

            if (response.IsSuccessStatusCode)
            {
                // A 2xx body that deserializes to null still reports success, with a null
                // scheduled value.
                var scheduled = await response.Content.ReadFromJsonAsync<AdminUserDeletionScheduledDto>(ct);
                return new AdminUserDeletionResult(true, scheduled);
            }

            // Non-2xx responses are handed to ReadDeletionRefusalAsync, which turns the status
            // into a code such as "not_found".
            return await ReadDeletionRefusalAsync("RequestAdminUserDeletionAsync", response, ct);
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex, "RequestAdminUserDeletionAsync transient network failure.");
            // "network" is the code returned for failures caught by this filter, distinct from the
            // server-side codes.
            return new AdminUserDeletionResult(false, null, "network");
        }
    }

    public async Task<AdminUserDeletionResult> CancelAdminUserDeletionAsync(
        string userId, string? reason, CancellationToken ct = default)
    {
        try
        {
            using var response = await httpClient.PostAsJsonAsync(
                "api/admin/users/" + Uri.EscapeDataString(userId) + "/cancel-deletion",
                new CancelAdminUserDeletionRequest { Reason = reason }, ct);

            // A cancelled deletion returns no payload, so success carries a null DTO.
            if (response.IsSuccessStatusCode)
                return new AdminUserDeletionResult(true, null);

            return await ReadDeletionRefusalAsync("CancelAdminUserDeletionAsync", response, ct);
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex, "CancelAdminUserDeletionAsync transient network failure.");
            // Mirrors the request path: filtered exceptions become the "network" code, and others
            // propagate.
            return new AdminUserDeletionResult(false, null, "network");
        }
    }

    /// <summary>
    /// Classify a non-2xx deletion response. 404 = unknown user; 400/409 carry
    /// a canonical error code the view renders as a localized refusal; anything
    /// else is logged and surfaced as the generic <c>failed</c> code.
    /// </summary>
    private async Task<AdminUserDeletionResult> ReadDeletionRefusalAsync(
        string op, HttpResponseMessage response, CancellationToken ct)
    {
        // 404 is logged at Information level because it is an expected outcome; only unexpected
        // statuses reach the Warning at the end.
        if (response.StatusCode == HttpStatusCode.NotFound)
        {
            logger.LogInformation("{Op}: user not found (404).", op);
            return new AdminUserDeletionResult(false, null, "not_found");
        }

        if (response.StatusCode is HttpStatusCode.BadRequest or HttpStatusCode.Conflict)
        {
            // 400 and 409 are expected to carry an error code in the body.
            var code = await ReadErrorCodeAsync(response, ct);
            logger.LogInformation("{Op}: refused ({Status}) error={ErrorCode}.", op, (int)response.StatusCode, code);
            // If ReadErrorCodeAsync yields null, the refusal falls back to "failed", so the result
            // always has a code.
            return new AdminUserDeletionResult(false, null, code ?? "failed");
        }

        // Any other status, for example 500 or 403, is logged with its reason phrase and reported
        // as the generic "failed" code.
        logger.LogWarning("{Op} failed status={Status} reason={Reason}.", op,
            (int)response.StatusCode, response.ReasonPhrase);
        return new AdminUserDeletionResult(false, null, "failed");
    }
}
