using System.Net.Http.Json;
using Microsoft.Extensions.Logging;
using GarreLor.Shared.DTOs;
using GarreLor.Shared.DTOs.Onboarding;
using GarreLor.Shared.DTOs.RevenueShare;
using GarreLor.Shared.DTOs.Support;
using SupportDto = GarreLor.Shared.DTOs.Support;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// HTTP-backed implementation of <see cref="IGarreLorApiClient"/>.
/// </summary>
public partial class GarreLorApiClient : IGarreLorApiClient
{
    /// <summary>
    /// Admin moderation: reject a dispute. Null on failure.
    /// Endpoint: POST api/admin/revenueshare/disputes/{id}/reject
    /// </summary>
    public async Task<AuthorDisputeDto?> RejectAdminDisputeAsync(
        Guid disputeId,
        RejectAuthorDisputeRequest request,
        CancellationToken ct = default)
    {
        try
        {
            var response = await httpClient.PostAsJsonAsync(
                $"api/admin/revenueshare/disputes/{disputeId}/reject",
                request,
                ct);
            // PostAsJsonAsync does not throw on a non-2xx reply, so the status is checked here.
            // The id goes in the log because the response body is not read.
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning(
                    "RejectAdminDispute returned {Status} for dispute {DisputeId}.",
                    response.StatusCode,
                    disputeId);
                return null;
            }
            // A JSON null body returns null, the same value used for failure.
            return await response.Content.ReadFromJsonAsync<AuthorDisputeDto>(ct);
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex, "Transient failure rejecting dispute {DisputeId}.", disputeId);
            return null;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to reject dispute {DisputeId}.", disputeId);
            return null;
        }
    }

    /// <summary>
    /// Admin fraud-review queue, optionally filtered to one status string.
    /// Empty on failure.
    /// Endpoint: GET api/admin/revenueshare/fraud-review
    /// </summary>
    public async Task<IReadOnlyList<FraudReviewItemDto>> GetFraudReviewAsync(
        string? status = null,
        CancellationToken ct = default)
    {
        try
        {
            var url = "api/admin/revenueshare/fraud-review";
            // Null or empty status omits the parameter entirely. A whitespace-only status is still
            // sent, escaped, as a filter.
            if (!string.IsNullOrEmpty(status))
            {
                // The status is escaped so characters like '&' or '=' cannot break the query
                // string.
                url += "?status=" + Uri.EscapeDataString(status);
            }
            // A JSON null body becomes an empty list, so callers never receive null.
            return await httpClient.GetFromJsonAsync<List<FraudReviewItemDto>>(url, ct)
                ?? new List<FraudReviewItemDto>();
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex, "Transient failure fetching fraud review.");
            return Array.Empty<FraudReviewItemDto>();
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to fetch fraud review.");
            return Array.Empty<FraudReviewItemDto>();
        }
    }

    /// <summary>
    /// Admin fraud-review queue — single row detail. Null on failure.
    /// Endpoint: GET api/admin/revenueshare/fraud-review/{flaggedId}
    /// </summary>
    public async Task<FraudReviewItemDto?> GetFraudReviewDetailAsync(
        Guid flaggedId,
        CancellationToken ct = default)
    {
        try
        {
            // GetFromJsonAsync throws on a non-2xx reply, so a 404 for an unknown id reaches the
            // catches below and is logged as an Error, not a Warning.
            return await httpClient.GetFromJsonAsync<FraudReviewItemDto>(
                $"api/admin/revenueshare/fraud-review/{flaggedId}",
                ct);
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex, "Transient failure fetching fraud review {FlaggedId}.", flaggedId);
            return null;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to fetch fraud review {FlaggedId}.", flaggedId);
            return null;
        }
    }

    /// <summary>
    /// Admin fraud-review approve. Null on failure.
    /// Endpoint: POST api/admin/revenueshare/fraud-review/{flaggedId}/approve
    /// </summary>
    public async Task<FraudReviewItemDto?> ApproveFraudReviewAsync(
        Guid flaggedId,
        ApproveFraudReviewRequest request,
        CancellationToken ct = default)
    {
        try
        {
            var response = await httpClient.PostAsJsonAsync(
                $"api/admin/revenueshare/fraud-review/{flaggedId}/approve",
                request,
                ct);
            // A non-2xx reply is logged with the flagged id and returns null, without reading the
            // body.
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning(
                    "ApproveFraudReview returned {Status} for {FlaggedId}.",
                    response.StatusCode,
                    flaggedId);
                return null;
            }
            return await response.Content.ReadFromJsonAsync<FraudReviewItemDto>(ct);
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex, "Transient failure approving fraud review {FlaggedId}.", flaggedId);
            return null;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to approve fraud review {FlaggedId}.", flaggedId);
            return null;
        }
    }

    /// <summary>
    /// Admin fraud-review reject. Null on failure. Endpoint:
    /// POST api/admin/revenueshare/fraud-review/{flaggedId}/reject
    /// </summary>
    public async Task<FraudReviewItemDto?> RejectFraudReviewAsync(
        Guid flaggedId,
        RejectFraudReviewRequest request,
        CancellationToken ct = default)
    {
        try
        {
            var response = await httpClient.PostAsJsonAsync(
                $"api/admin/revenueshare/fraud-review/{flaggedId}/reject",
                request,
                ct);
            // A non-2xx reply returns null. The body is not read.
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning(
                    "RejectFraudReview returned {Status} for {FlaggedId}.",
                    response.StatusCode,
                    flaggedId);
                return null;
            }
            return await response.Content.ReadFromJsonAsync<FraudReviewItemDto>(ct);
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex, "Transient failure rejecting fraud review {FlaggedId}.", flaggedId);
            return null;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to reject fraud review {FlaggedId}.", flaggedId);
            return null;
        }
    }

    /// <summary>
    /// Author dispute history. Empty list on failure (logged).
    /// Endpoint: GET api/revenueshare/authors/{authorId}/disputes
    /// </summary>
    public async Task<IReadOnlyList<AuthorDisputeDto>> GetAuthorDisputesAsync(
        int authorId,
        CancellationToken ct = default)
    {
        try
        {
            // A JSON null body becomes an empty list.
            return await httpClient.GetFromJsonAsync<List<AuthorDisputeDto>>(
                $"api/revenueshare/authors/{authorId}/disputes",
                ct) ?? new List<AuthorDisputeDto>();
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex, "Transient failure fetching author disputes for {AuthorId}.", authorId);
            return Array.Empty<AuthorDisputeDto>();
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to fetch author disputes for {AuthorId}.", authorId);
            return Array.Empty<AuthorDisputeDto>();
        }
    }

    /// <summary>
    /// Author raises a pending-earnings dispute. Returns the dispute on
    /// success; null on failure. Endpoint: POST api/revenueshare/authors/{authorId}/disputes
    /// </summary>
    public async Task<AuthorDisputeDto?> SubmitAuthorDisputeAsync(
        int authorId,
        SubmitAuthorDisputeRequest request,
        CancellationToken ct = default)
    {
        try
        {
            var response = await httpClient.PostAsJsonAsync(
                $"api/revenueshare/authors/{authorId}/disputes",
                request,
                ct);
            if (!response.IsSuccessStatusCode)
            {
                // A 401/403 here is commonly the expected signed-out state, so
                // it is logged below Warning. Any other status stays a Warning.
                var code = (int)response.StatusCode;
                if (response.StatusCode is System.Net.HttpStatusCode.Unauthorized
                    or System.Net.HttpStatusCode.Forbidden)
                {
                    logger.LogInformation(
                        "SubmitAuthorDispute auth-rejected for author {AuthorId} status={Status} — caller signed out, token not attached, or not the owning author.",
                        authorId,
                        code);
                }
                else
                {
                    logger.LogWarning(
                        "SubmitAuthorDispute returned {Status} for {AuthorId}.",
                        response.StatusCode,
                        authorId);
                }
                // Both log branches return null, so callers see the same result for signed-out and
                // server errors.
                return null;
            }
            return await response.Content.ReadFromJsonAsync<AuthorDisputeDto>(ct);
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex, "Transient failure submitting dispute for {AuthorId}.", authorId);
            return null;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to submit dispute for {AuthorId}.", authorId);
            return null;
        }
    }

    /// <summary>
    /// Author self-close of their own account. Null on failure. Endpoint:
    /// POST api/revenueshare/authors/{authorId}/close-self.
    /// Returns the absorbed cents on success.
    /// </summary>
    public async Task<long?> CloseAuthorAccountSelfAsync(
        int authorId,
        string contentChoice = "KeepPublic",
        CancellationToken ct = default)
    {
        try
        {
            // The content choice goes in the query string, escaped, and the POST has no body. With
            // no argument it sends "KeepPublic".
            var response = await httpClient.PostAsync(
                $"api/revenueshare/authors/{authorId}/close-self?contentChoice={Uri.EscapeDataString(contentChoice)}",
                null,
                ct);
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning(
                    "CloseAuthorAccountSelf returned {Status} for {AuthorId}.",
                    response.StatusCode,
                    authorId);
                return null;
            }
            // The route returns { absorbedCents }; a missing body counts as zero.
            var body = await response.Content.ReadFromJsonAsync<CloseSelfPayload>(ct);
            // A missing or JSON-null body still counts as a successful close and reports zero
            // cents. That keeps null meaning failure only, so callers must not read 0 as "nothing
            // happened".
            return body?.AbsorbedCents ?? 0;
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex, "Transient failure closing account for {AuthorId}.", authorId);
            return null;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to close account for {AuthorId}.", authorId);
            return null;
        }
    }

    /// <summary>
    /// Help Center category index. Empty list on any failure so the page
    /// renders an empty state rather than an error.
    /// </summary>
    public async Task<IReadOnlyList<HelpCategoryDto>> GetHelpCategoriesAsync(
        CancellationToken ct = default)
    {
        try
        {
            // A JSON null body becomes an empty list, so the page still gets a list to render.
            return await httpClient.GetFromJsonAsync<List<HelpCategoryDto>>(
                       "api/help/categories", ct)
                   ?? new List<HelpCategoryDto>();
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "GetHelpCategoriesAsync failed");
            return Array.Empty<HelpCategoryDto>();
        }
    }

    /// <summary>
    /// Help Center category detail with its articles, or null when the slug
    /// doesn't resolve.
    /// </summary>
    public async Task<HelpCategoryWithArticlesResponse?> GetHelpCategoryArticlesAsync(
        string slug,
        CancellationToken ct = default)
    {
        try
        {
            return await httpClient.GetFromJsonAsync<HelpCategoryWithArticlesResponse>(
                "api/help/categories/" + Uri.EscapeDataString(slug) + "/articles", ct);
        }
        catch (HttpRequestException ex) when (ex.StatusCode == System.Net.HttpStatusCode.NotFound)
        {
            return null;
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "GetHelpCategoryArticlesAsync failed");
            return null;
        }
    }

    /// <summary>
    /// Featured Help Center articles for the landing page. Empty list on
    /// any failure.
    /// </summary>
    public async Task<IReadOnlyList<HelpArticleDto>> GetFeaturedHelpArticlesAsync(
        CancellationToken ct = default)
    {
        try
        {
            return await httpClient.GetFromJsonAsync<List<HelpArticleDto>>(
                       "api/help/articles/featured", ct)
                   ?? new List<HelpArticleDto>();
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "GetFeaturedHelpArticlesAsync failed");
            return Array.Empty<HelpArticleDto>();
        }
    }

    /// <summary>
    /// Single Help Center article by slug, or null when it doesn't resolve.
    /// </summary>
    public async Task<HelpArticleDto?> GetHelpArticleAsync(
        string slug,
        CancellationToken ct = default)
    {
        try
        {
            return await httpClient.GetFromJsonAsync<HelpArticleDto>(
                "api/help/articles/" + Uri.EscapeDataString(slug), ct);
        }
        catch (HttpRequestException ex) when (ex.StatusCode == System.Net.HttpStatusCode.NotFound)
        {
            return null;
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "GetHelpArticleAsync failed for slug {Slug}", slug);
            return null;
        }
    }

    /// <summary>
    /// Keyword search over Help Center articles. Empty list for blank
    /// searches and on failure.
    /// </summary>
    public async Task<IReadOnlyList<HelpArticleDto>> SearchHelpArticlesAsync(
        string query,
        CancellationToken ct = default)
    {
        // Null, empty and whitespace-only queries return before any request is made, so no round
        // trip is spent on a blank search.
        if (string.IsNullOrWhiteSpace(query))
        {
            return Array.Empty<HelpArticleDto>();
        }
        try
        {
            return await httpClient.GetFromJsonAsync<List<HelpArticleDto>>(
                       "api/help/search?q=" + Uri.EscapeDataString(query), ct)
                   ?? new List<HelpArticleDto>();
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "SearchHelpArticlesAsync failed");
            return Array.Empty<HelpArticleDto>();
        }
    }

    /// <summary>
    /// Fetch per-tour onboarding progress for the current user. Returns null
    /// when the request fails.
    /// </summary>
    public async Task<TourProgressResponse?> GetTourProgressAsync(CancellationToken ct = default)
    {
        try
        {
            // Any failure, including 404 or a non-2xx status thrown by GetFromJsonAsync, returns
            // null. Callers cannot tell "no progress" apart from "request failed".
            return await httpClient.GetFromJsonAsync<TourProgressResponse>("api/profile/tours", ct);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "GetTourProgressAsync failed");
            return null;
        }
    }

    /// <summary>
    /// Record a tour as completed (or skipped) for the current user. Fire-
    /// and-forget; failures are only logged.
    /// </summary>
    public async Task CompleteTourAsync(string tourKey, bool skipped, CancellationToken ct = default)
    {
        try
        {
            // The tour key is escaped because it becomes a path segment.
            var response = await httpClient.PostAsJsonAsync(
                $"api/profile/tours/{Uri.EscapeDataString(tourKey)}/complete",
                new CompleteTourRequest(skipped),
                ct);
            // The status is logged as a number. Nothing is returned, so callers never learn of the
            // failure.
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning(
                    "CompleteTourAsync failed for {TourKey}: {StatusCode}",
                    tourKey,
                    (int)response.StatusCode);
            }
        }
        catch (Exception ex)
        {
            // Exceptions, including cancellation through ct, are logged only at Debug because the
            // call is fire-and-forget.
            logger.LogDebug(ex, "CompleteTourAsync failed for {TourKey}", tourKey);
        }
    }

    /// <summary>
    /// Clear a single tour's progress. Fire-and-forget.
    /// </summary>
    public async Task ResetTourAsync(string tourKey, CancellationToken ct = default)
    {
        try
        {
            // The tour key is escaped as a path segment. A DELETE on the collection path instead
            // would clear every tour.
            var response = await httpClient.DeleteAsync(
                $"api/profile/tours/{Uri.EscapeDataString(tourKey)}", ct);
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning(
                    "ResetTourAsync failed for {TourKey}: {StatusCode}",
                    tourKey,
                    (int)response.StatusCode);
            }
        }
        catch (Exception ex)
        {
            // Exceptions are logged at Debug and swallowed, so a reset never throws to the caller.
            logger.LogDebug(ex, "ResetTourAsync failed for {TourKey}", tourKey);
        }
    }

    /// <summary>Clear every tour's progress. Fire-and-forget.</summary>
    public async Task ResetAllToursAsync(CancellationToken ct = default)
    {
        try
        {
            var response = await httpClient.DeleteAsync("api/profile/tours", ct);
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning("ResetAllToursAsync failed: {StatusCode}", (int)response.StatusCode);
            }
        }
        catch (Exception ex)
        {
            // Exceptions are logged at Debug and swallowed.
            logger.LogDebug(ex, "ResetAllToursAsync failed");
        }
    }

    /// <summary>
    /// GET api/help/staff/categories — staff Help Center category index.
    /// Returns an empty payload (both lists empty) on failure.
    /// </summary>
    public async Task<StaffCategoriesResponse> GetStaffHelpCategoriesAsync(
        CancellationToken ct = default)
    {
        try
        {
            // A JSON null body is replaced by the same three empty lists as the failure path, so
            // callers never see null.
            return await httpClient.GetFromJsonAsync<StaffCategoriesResponse>(
                       "api/help/staff/categories", ct)
                   ?? new StaffCategoriesResponse(
                       new List<HelpCategoryDto>(),
                       new List<HelpCategoryDto>(),
                       new List<HelpCategoryDto>());
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "GetStaffHelpCategoriesAsync failed");
            // The result always has three non-null lists, even on failure.
            return new StaffCategoriesResponse(
                new List<HelpCategoryDto>(),
                new List<HelpCategoryDto>(),
                new List<HelpCategoryDto>());
        }
    }

    /// <summary>
    /// GET api/help/staff/categories/{slug}/articles — one staff category
    /// with its articles. Null on 404 or any other failure.
    /// </summary>
    public async Task<HelpCategoryWithArticlesResponse?> GetStaffHelpCategoryArticlesAsync(
        string slug,
        CancellationToken ct = default)
    {
        try
        {
            return await httpClient.GetFromJsonAsync<HelpCategoryWithArticlesResponse>(
                "api/help/staff/categories/" + Uri.EscapeDataString(slug) + "/articles", ct);
        }
        catch (HttpRequestException ex) when (ex.StatusCode == System.Net.HttpStatusCode.NotFound)
        {
            return null;
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "GetStaffHelpCategoryArticlesAsync failed");
            return null;
        }
    }

    /// <summary>
    /// GET api/help/staff/articles/{slug} — a single article for staff
    /// viewing, or null when the slug doesn't resolve.
    /// </summary>
    public async Task<HelpArticleDto?> GetStaffHelpArticleAsync(
        string slug,
        CancellationToken ct = default)
    {
        try
        {
            return await httpClient.GetFromJsonAsync<HelpArticleDto>(
                "api/help/staff/articles/" + Uri.EscapeDataString(slug), ct);
        }
        catch (HttpRequestException ex) when (ex.StatusCode == System.Net.HttpStatusCode.NotFound)
        {
            return null;
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "GetStaffHelpArticleAsync failed for slug {Slug}", slug);
            return null;
        }
    }

    /// <summary>
    /// GET api/help/staff/search?q= — keyword search over staff Help Center
    /// articles. Empty list for blank searches and on failure.
    /// </summary>
    public async Task<IReadOnlyList<HelpArticleDto>> SearchStaffHelpArticlesAsync(
        string query,
        CancellationToken ct = default)
    {
        // Null, empty and whitespace-only queries never reach the server.
        if (string.IsNullOrWhiteSpace(query))
        {
            return Array.Empty<HelpArticleDto>();
        }
        try
        {
            return await httpClient.GetFromJsonAsync<List<HelpArticleDto>>(
                       "api/help/staff/search?q=" + Uri.EscapeDataString(query), ct)
                   ?? new List<HelpArticleDto>();
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "SearchStaffHelpArticlesAsync failed");
            return Array.Empty<HelpArticleDto>();
        }
    }

    /// <summary>
    /// GET api/faq — public FAQ tree. Empty list on failure.
    /// </summary>
    public async Task<IReadOnlyList<FaqCategoryDto>> GetFaqTreeAsync(
        CancellationToken ct = default)
    {
        try
        {
            // A JSON null body becomes an empty list.
            return await httpClient.GetFromJsonAsync<List<FaqCategoryDto>>("api/faq", ct)
                   ?? new List<FaqCategoryDto>();
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "GetFaqTreeAsync failed");
            return Array.Empty<FaqCategoryDto>();
        }
    }

    /// <summary>
    /// POST api/support/tickets — submit a support ticket. Returns the
    /// created ticket on success, or null on any failure (transport error,
    /// non-2xx, etc.).
    /// </summary>
    public async Task<SupportDto.SupportTicketDto?> CreateSupportTicketAsync(
        SupportDto.CreateSupportTicketRequest request,
        CancellationToken ct = default)
    {
        try
        {
            var response = await httpClient.PostAsJsonAsync(
                "api/support/tickets", request, ct);
            // A non-2xx reply returns null without logging. Only exceptions reach the log.
            if (!response.IsSuccessStatusCode)
            {
                return null;
            }
            return await response.Content.ReadFromJsonAsync<SupportDto.SupportTicketDto>(ct);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "CreateSupportTicketAsync failed");
            return null;
        }
    }

    /// <summary>Submit a partner inquiry. Null on transport failure or non-2xx.</summary>
    public async Task<PartnerInquiryResultDto?> SubmitPartnerInquiryAsync(
        PartnerInquiryRequest request,
        CancellationToken ct = default)
    {
        try
        {
            var response = await httpClient.PostAsJsonAsync("api/partners/inquiry", request, ct);
            // A non-2xx reply returns null without logging. Only thrown exceptions are logged, as
            // Warning for transient ones and Error for the rest.
            if (!response.IsSuccessStatusCode)
            {
                return null;
            }
            return await response.Content.ReadFromJsonAsync<PartnerInquiryResultDto>(ct);
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex, "SubmitPartnerInquiryAsync transport error.");
            return null;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "SubmitPartnerInquiryAsync unexpected exception.");
            return null;
        }
    }

    /// <summary>Subscribe an email address to GarreLor product update emails.</summary>
    public async Task<ProductNewsletterSignupResponse> SubscribeProductNewsletterAsync(
        ProductNewsletterSignupRequest request,
        CancellationToken ct = default)
    {
        try
        {
            var response = await httpClient.PostAsJsonAsync("api/product-newsletter", request, ct);
            // The body is read whatever the status code, so an error response with a JSON body
            // reaches the caller as its own result. A JSON-null body becomes (false, "internal").
            return await response.Content.ReadFromJsonAsync<ProductNewsletterSignupResponse>(ct)
                   ?? new ProductNewsletterSignupResponse(false, "internal");
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "SubscribeProductNewsletterAsync failed");
            // Any exception lands here, including a body that cannot be read as this JSON type.
            // All of them are reported to the caller as "network".
            return new ProductNewsletterSignupResponse(false, "network");
        }
    }

    /// <summary>
    /// GET api/runtime-flags — the runtime-flag snapshot. Returns null (not a
    /// throw) on any failure.
    /// </summary>
    public async Task<RuntimeFlagsSnapshotDto?> GetRuntimeFlagsAsync(CancellationToken ct = default)
    {
        try
        {
            // Any failure returns null, including a non-2xx status, which GetFromJsonAsync throws
            // as an exception.
            return await httpClient.GetFromJsonAsync<RuntimeFlagsSnapshotDto>("api/runtime-flags", ct);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "GetRuntimeFlagsAsync failed");
            return null;
        }
    }

    /// <summary>
    /// GET api/version/services — the public service-versions list. Returns
    /// null on failure rather than an empty list, so callers can tell "the
    /// API was unreachable" apart from "the API responded with an empty list".
    /// </summary>
    public async Task<IReadOnlyList<ServiceVersionDto>?> GetServiceVersionsAsync(CancellationToken ct = default)
    {
        try
        {
            // GetAsync is used instead of GetFromJsonAsync so a non-2xx status becomes a null
            // result without an exception. The using disposes the response on every path.
            using var response = await httpClient.GetAsync("api/version/services", ct);
            if (!response.IsSuccessStatusCode)
            {
                logger.LogDebug(
                    "GetServiceVersionsAsync: status={Status} — treating as failure.",
                    (int)response.StatusCode);
                return null;
            }
            // A JSON null body also yields null, so callers cannot tell it apart from an
            // unreachable API.
            return await response.Content
                .ReadFromJsonAsync<List<ServiceVersionDto>>(ct);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "GetServiceVersionsAsync threw — treating as failure");
            return null;
        }
    }

    /// <summary>PUT api/runtime-flags/{key} — set a runtime flag; returns the updated snapshot, or null on failure.</summary>
    public async Task<RuntimeFlagsSnapshotDto?> SetRuntimeFlagAsync(
        string key,
        GarreLor.Shared.Configuration.FlagState state,
        CancellationToken ct = default)
    {
        try
        {
            // The flag key is escaped because it becomes a path segment.
            var response = await httpClient.PutAsJsonAsync(
                "api/runtime-flags/" + Uri.EscapeDataString(key),
                new SetRuntimeFlagRequest(state),
                ct);
            // A non-2xx reply returns null without a log entry.
            if (!response.IsSuccessStatusCode)
            {
                return null;
            }
            // A JSON null body returns null, the same value as a failed request.
            return await response.Content.ReadFromJsonAsync<RuntimeFlagsSnapshotDto>(ct);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "SetRuntimeFlagAsync failed for {Key}", key);
            return null;
        }
    }
}
