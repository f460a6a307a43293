using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using GarreLor.Shared;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using GarreLor.Domain;
using GarreLor.Offline.Abstractions;
using GarreLor.Shared.DTOs.AccountPurge;
using GarreLor.Shared.DTOs.Admin;
using GarreLor.Shared.DTOs.Ads;
using GarreLor.Shared.DTOs.Profile;
using GarreLor.Shared.DTOs.Social;
using GarreLor.Shared.Extensions;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// Typed HTTP client for the GarreLor backend. All methods are safe against
/// transport errors — DNS failures, connect timeouts, TLS negotiation failures
/// — so the launch bootstrap never crashes because the API is briefly
/// unreachable. Methods that aren't in the OAuth handshake check return an
/// empty/null value on failure (with a debug-level log line) so the app can
/// still launch into the public discovery layer.
///
/// <para>
/// OAuth handshake methods (<see cref="GetThirdPartyLoginUrlAsync"/>) rethrow
/// <see cref="TypedApiException"/> so the consuming page can surface the
/// backend's actionable message rather than swallowing it. Their
/// transient-vs-real-failure classification matches the rest of the client.
/// </para>
/// </summary>
public partial class GarreLorApiClient : IGarreLorApiClient
{
    /// <summary>
    /// Best-effort extraction of the <c>error</c> code from a backend error
    /// envelope. The backend's <c>ExceptionHandlingMiddleware</c> and the
    /// controllers consistently emit <c>{"error": "&lt;CODE&gt;"}</c>, so we
    /// only attempt to parse JSON and read that field — anything else
    /// returns <c>null</c> and the caller falls back to its default error.
    /// We swallow JSON parse failures because some endpoints respond with
    /// plain text for validation errors and we shouldn't break the UI path
    /// for that.
    /// </summary>
    private static async Task<string?> ReadErrorCodeAsync(HttpResponseMessage response, CancellationToken ct)
    {
        var body = await ReadBodyExcerptAsync(response, ct);
        // An empty or whitespace body has no code to read, so parsing is skipped rather than left
        // to throw.
        if (string.IsNullOrWhiteSpace(body))
            return null;

        // JsonDocument.Parse throws on plain text or HTML bodies, and the catch below turns that
        // into a null result.
        try
        {
            using var doc = JsonDocument.Parse(body);
            // Only a top-level JSON object with a string "error" property counts. An array, a
            // number, or an "error" that is null or an object all return null.
            if (doc.RootElement.ValueKind == System.Text.Json.JsonValueKind.Object
                && doc.RootElement.TryGetProperty("error", out var errorProp)
                && errorProp.ValueKind == System.Text.Json.JsonValueKind.String)
            {
                return errorProp.GetString();
            }
        }
        catch
        {
            // Body wasn't JSON (validation error returned as plain text, or
            // an HTML error page from a proxy). Fall through to the default
            // error path; the caller already has the status code.
        }

        return null;
    }

    public async Task<System.Collections.Generic.IReadOnlyList<AdminCategoryDto>> ListAdminCategoriesAsync(
        CancellationToken ct = default)
    {
        try
        {
            var categories = await httpClient.GetFromJsonAsync<List<AdminCategoryDto>>("api/admin/categories", ct);
            // GetFromJsonAsync can yield null for a literal JSON null body, so callers always get
            // a list, never null.
            return categories ?? new List<AdminCategoryDto>();
        }
        catch (Exception exception)
        {
            logger.LogWarning(exception, "ListAdminCategoriesAsync failed");
            // Non-success statuses also land here, because GetFromJsonAsync throws
            // HttpRequestException for them. The admin list then shows empty instead of an error.
            return Array.Empty<AdminCategoryDto>();
        }
    }

    public async Task<AdminCategoryDto> CreateAdminCategoryAsync(
        UpsertAdminCategoryRequest req, CancellationToken ct = default)
        => await PostJson<AdminCategoryDto>("api/admin/categories", req, ct);

    public async Task<AdminCategoryDto> UpdateAdminCategoryAsync(
        int id, UpsertAdminCategoryRequest req, CancellationToken ct = default)
        => await PutJson<AdminCategoryDto>($"api/admin/categories/{id}", req, ct);

    /// <summary>
    /// Maps the four branchable outcomes of a category delete onto
    /// <see cref="DeleteAdminCategoryOutcome"/>. The backend always
    /// returns 409 Conflict for any blocked-by-children case; we
    /// disambiguate by scanning the response body for a known phrase
    /// ("stories" or "sub-categories"). Other 4xx/5xx errors and
    /// transport failures collapse to <c>Failed</c>.
    /// </summary>
    public async Task<DeleteAdminCategoryOutcome> DeleteAdminCategoryAsync(
        int id, CancellationToken ct = default)
    {
        try
        {
            var response = await httpClient.DeleteAsync($"api/admin/categories/{id}", ct);

            if (response.IsSuccessStatusCode)
                return DeleteAdminCategoryOutcome.Deleted;

            if (response.StatusCode == HttpStatusCode.NotFound)
                return DeleteAdminCategoryOutcome.NotFound;

            if (response.StatusCode == HttpStatusCode.Conflict)
            {
                // The body is read as raw text instead of parsed as JSON, because only a substring
                // match is needed. An empty body matches neither phrase.
                var body = await response.Content.ReadAsStringAsync(ct);
                // The backend answers 409 for every blocked-by-children case, so the body text is
                // the only thing telling them apart. "stories" is checked first, so a body that
                // mentions both yields BlockedHasStories. A 409 whose body names neither falls
                // through to Failed.
                if (body.Contains("stories", StringComparison.OrdinalIgnoreCase))
                    return DeleteAdminCategoryOutcome.BlockedHasStories;
                if (body.Contains("sub-categories", StringComparison.OrdinalIgnoreCase))
                    return DeleteAdminCategoryOutcome.BlockedHasSubCategories;
            }

            // Any other non-success status, including 400 and 5xx, lands here. It is not logged,
            // unlike the exception path.
            return DeleteAdminCategoryOutcome.Failed;
        }
        catch (Exception exception)
        {
            logger.LogWarning(exception, "DeleteAdminCategoryAsync failed for {Id}", id);
            return DeleteAdminCategoryOutcome.Failed;
        }
    }

    public async Task<ReassignCategoryStoriesResponse?> ReassignAdminCategoryStoriesAsync(
        int sourceId, int targetId, CancellationToken ct = default)
    {
        try
        {
            var body = new ReassignCategoryStoriesRequest { TargetCategoryId = targetId };
            var response = await httpClient.PostAsJsonAsync(
                $"api/admin/categories/{sourceId}/reassign-stories", body, ct);

            // Only 2xx bodies are deserialised. Any other status returns null without a log line,
            // so the caller cannot tell a rejected target from a network failure.
            return response.IsSuccessStatusCode
                ? await response.Content.ReadFromJsonAsync<ReassignCategoryStoriesResponse>(ct)
                : null;
        }
        catch (Exception exception)
        {
            logger.LogWarning(exception,
                "ReassignAdminCategoryStoriesAsync failed for source={Source} target={Target}",
                sourceId, targetId);
            return null;
        }
    }

    /// <summary>
    /// Persists a new sibling order for the children of
    /// <paramref name="parentCategoryId"/>. Returns whether the write
    /// succeeded.
    /// </summary>
    public async Task<bool> ReorderAdminCategoriesAsync(
        int? parentCategoryId, IReadOnlyList<int> orderedIds, CancellationToken ct = default)
    {
        try
        {
            var body = new ReorderAdminCategoriesRequest
            {
                ParentCategoryId = parentCategoryId,
                OrderedIds = orderedIds.ToList()
            };
            var response = await httpClient.PostAsJsonAsync("api/admin/categories/reorder", body, ct);
            return response.IsSuccessStatusCode;
        }
        catch (Exception exception)
        {
            logger.LogWarning(exception,
                "ReorderAdminCategoriesAsync failed for parent={Parent} count={Count}",
                parentCategoryId, orderedIds?.Count ?? 0);
            return false;
        }
    }

    /// <summary>
    /// Multipart upload of a single hero image through the shared
    /// <see cref="UploadClient"/>. Any non-2xx response or failure
    /// collapses to <c>null</c> — the UI surfaces the generic
    /// "upload failed" toast and keeps its previous hero state.
    /// </summary>
    public async Task<CategoryHeroUploadResult?> UploadCategoryHeroImageAsync(
        int categoryId,
        Stream content,
        string fileName,
        string contentType,
        CancellationToken ct = default)
    {
        try
        {
            // Disposing the form also disposes the StreamContent added to it, which closes the
            // caller's stream. The caller cannot reuse content afterwards.
            using var form = new MultipartFormDataContent();
            var fileContent = new StreamContent(content);
            fileContent.Headers.ContentType = new MediaTypeHeaderValue(
                string.IsNullOrWhiteSpace(contentType) ? "application/octet-stream" : contentType);
            // The "file" part name must match what the hero-image endpoint reads. fileName becomes
            // the part's Content-Disposition filename.
            form.Add(fileContent, "file", fileName);

            // UploadClient is used rather than httpClient, so the upload runs under that client's
            // own settings, such as its timeout.
            var response = await UploadClient.PostAsync(
                $"api/admin/categories/{categoryId}/hero-image", form, ct);
            return response.IsSuccessStatusCode
                ? await response.Content.ReadFromJsonAsync<CategoryHeroUploadResult>(ct)
                : null;
        }
        catch (Exception exception)
        {
            logger.LogWarning(exception, "UploadCategoryHeroImageAsync failed for categoryId={Id}", categoryId);
            return null;
        }
    }

    public async Task<bool> DeleteCategoryHeroImageAsync(int categoryId, CancellationToken ct = default)
    {
        try
        {
            var response = await httpClient.DeleteAsync($"api/admin/categories/{categoryId}/hero-image", ct);
            return response.IsSuccessStatusCode;
        }
        catch (Exception exception)
        {
            logger.LogWarning(exception, "DeleteCategoryHeroImageAsync failed for categoryId={Id}", categoryId);
            return false;
        }
    }

    public async Task<System.Collections.Generic.IReadOnlyList<AdminCollectionDto>> ListAdminCollectionsAsync(
        CancellationToken ct = default)
    {
        try
        {
            var list = await httpClient.GetFromJsonAsync<List<AdminCollectionDto>>(
                "api/admin/collections", ct);
            return list ?? new List<AdminCollectionDto>();
        }
        catch (Exception exception)
        {
            logger.LogWarning(exception, "ListAdminCollectionsAsync failed");
            return Array.Empty<AdminCollectionDto>();
        }
    }

    public async Task<AdminCollectionDto> CreateAdminCollectionAsync(
        UpsertAdminCollectionRequest req, CancellationToken ct = default)
        => await PostJson<AdminCollectionDto>("api/admin/collections", req, ct);

    public async Task<AdminCollectionDto> UpdateAdminCollectionAsync(
        int id, UpsertAdminCollectionRequest req, CancellationToken ct = default)
        => await PutJson<AdminCollectionDto>($"api/admin/collections/{id}", req, ct);

    public async Task<DeleteAdminCollectionOutcome> DeleteAdminCollectionAsync(
        int id, CancellationToken ct = default)
    {
        try
        {
            var response = await httpClient.DeleteAsync($"api/admin/collections/{id}", ct);

            if (response.IsSuccessStatusCode)
                return DeleteAdminCollectionOutcome.Deleted;

            if (response.StatusCode == HttpStatusCode.NotFound)
                return DeleteAdminCollectionOutcome.NotFound;

            // Collections have no blocked-by-children case, so a 409 or any other status is just
            // Failed.
            return DeleteAdminCollectionOutcome.Failed;
        }
        catch (Exception exception)
        {
            logger.LogWarning(exception, "DeleteAdminCollectionAsync failed for {Id}", id);
            return DeleteAdminCollectionOutcome.Failed;
        }
    }

    public async Task<bool> ReorderAdminCollectionsAsync(
        IReadOnlyList<int> orderedIds, CancellationToken ct = default)
    {
        try
        {
            var body = new ReorderAdminCollectionsRequest { OrderedIds = orderedIds.ToList() };
            var response = await httpClient.PostAsJsonAsync("api/admin/collections/reorder", body, ct);
            return response.IsSuccessStatusCode;
        }
        catch (Exception exception)
        {
            logger.LogWarning(exception,
                "ReorderAdminCollectionsAsync failed for count={Count}",
                orderedIds?.Count ?? 0);
            return false;
        }
    }

    public async Task<AddCollectionStoryResult> AddAdminCollectionStoryAsync(
        int collectionId, int storyId, CancellationToken ct = default)
    {
        try
        {
            var body = new AddCollectionStoryRequest { StoryId = storyId };
            var response = await httpClient.PostAsJsonAsync(
                $"api/admin/collections/{collectionId}/stories", body, ct);

            if (response.IsSuccessStatusCode)
            {
                var updated = await response.Content.ReadFromJsonAsync<AdminCollectionDto>(ct);
                return new AddCollectionStoryResult(AddCollectionStoryOutcome.Added, updated);
            }

            // Each status maps to exactly one outcome. 400 is read as an unknown story id, 404 as
            // an unknown collection, and 409 as a duplicate. Any other status becomes Failed.
            var outcome = response.StatusCode switch
            {
                HttpStatusCode.NotFound => AddCollectionStoryOutcome.CollectionNotFound,
                HttpStatusCode.BadRequest => AddCollectionStoryOutcome.StoryNotFound,
                HttpStatusCode.Conflict => AddCollectionStoryOutcome.AlreadyInCollection,
                _ => AddCollectionStoryOutcome.Failed
            };
            return new AddCollectionStoryResult(outcome, null);
        }
        catch (Exception exception)
        {
            logger.LogWarning(exception,
                "AddAdminCollectionStoryAsync failed for collection={CollectionId} story={StoryId}",
                collectionId, storyId);
            return new AddCollectionStoryResult(AddCollectionStoryOutcome.Failed, null);
        }
    }

    public async Task<bool> RemoveAdminCollectionStoryAsync(
        int collectionId, int storyId, CancellationToken ct = default)
        => await DeleteOk($"api/admin/collections/{collectionId}/stories/{storyId}", ct);

    public async Task<ReorderCollectionStoriesOutcome> ReorderAdminCollectionStoriesAsync(
        int collectionId, IReadOnlyList<int> orderedStoryIds, CancellationToken ct = default)
    {
        try
        {
            var body = new ReorderCollectionStoriesRequest
            {
                OrderedStoryIds = orderedStoryIds.ToList()
            };
            var response = await httpClient.PostAsJsonAsync(
                $"api/admin/collections/{collectionId}/stories/reorder", body, ct);

            if (response.IsSuccessStatusCode)
                return ReorderCollectionStoriesOutcome.Reordered;

            return response.StatusCode switch
            {
                HttpStatusCode.NotFound => ReorderCollectionStoriesOutcome.CollectionNotFound,
                HttpStatusCode.Conflict => ReorderCollectionStoriesOutcome.IdSetMismatch,
                _ => ReorderCollectionStoriesOutcome.Failed
            };
        }
        catch (Exception exception)
        {
            logger.LogWarning(exception,
                "ReorderAdminCollectionStoriesAsync failed for collection={CollectionId} count={Count}",
                collectionId, orderedStoryIds?.Count ?? 0);
            return ReorderCollectionStoriesOutcome.Failed;
        }
    }

    // =========================================================================
    // Social connections + cross-posting queue (admin)
    // =========================================================================

    public async Task<System.Collections.Generic.IReadOnlyList<SocialConnectionDto>> ListSocialConnectionsAsync(
        CancellationToken ct = default)
    {
        var response = await httpClient.GetAsync("api/admin/social-connections", ct);
        // EnsureSuccessOrThrowTyped either throws or returns false. This method has no try/catch,
        // so transport exceptions reach the caller, unlike the category and collection methods.
        if (!await EnsureSuccessOrThrowTyped(response, ct))
            return [];

        var list = await response.Content.ReadFromJsonAsync<List<SocialConnectionDto>>(
            JsonClient.DefaultOptions, ct);
        return list ?? [];
    }

    public async Task<SocialOAuthStartDto?> StartMetaOAuthAsync(int connectionId, CancellationToken ct = default)
    {
        var response = await httpClient.PostAsync(
            $"api/admin/social-connections/oauth/start?connectionId={connectionId}", content: null, ct);
        if (!await EnsureSuccessOrThrowTyped(response, ct))
            return null;

        return await response.Content.ReadFromJsonAsync<SocialOAuthStartDto>(JsonClient.DefaultOptions, ct);
    }

    public async Task<bool> ConnectBlueskyAsync(
        int connectionId, string identifier, string appPassword, CancellationToken ct = default)
    {
        // The app password is sent in the JSON body and is not logged anywhere in this method.
        var body = new ConnectBlueskyRequest { Identifier = identifier, AppPassword = appPassword };
        var response = await httpClient.PostAsJsonAsync(
            $"api/admin/social-connections/bluesky/connect?connectionId={connectionId}", body, ct);
        return await EnsureSuccessOrThrowTyped(response, ct);
    }

    public async Task<bool> SetSocialConnectionActiveAsync(
        int connectionId, bool active, CancellationToken ct = default)
    {
        var body = new SetConnectionActiveRequest { Active = active };
        var response = await httpClient.PatchAsJsonAsync(
            $"api/admin/social-connections/{connectionId}/active", body, ct);
        return await EnsureSuccessOrThrowTyped(response, ct);
    }

    public async Task<bool> SetSocialConnectionExtraStoriesAsync(
        int connectionId, bool enabled, CancellationToken ct = default)
    {
        var body = new SetConnectionExtraStoriesRequest { Enabled = enabled };
        var response = await httpClient.PatchAsJsonAsync(
            $"api/admin/social-connections/{connectionId}/extra-stories", body, ct);
        return await EnsureSuccessOrThrowTyped(response, ct);
    }

    public async Task<bool> DisconnectSocialAsync(int connectionId, CancellationToken ct = default)
    {
        var response = await httpClient.DeleteAsync($"api/admin/social-connections/{connectionId}", ct);
        return await EnsureSuccessOrThrowTyped(response, ct);
    }

    /// <summary>
    /// Forces an immediate post for the active story on this connection.
    /// Throws <see cref="TypedApiException"/> on failure (the operator
    /// usually wants the error message surfaced); maps 202 to a populated
    /// result DTO so admin Razor doesn't need to re-parse the status code.
    /// </summary>
    public async Task<SocialPostNowResultDto> PostSocialNowAsync(
        int connectionId, CancellationToken ct = default)
    {
        var response = await httpClient.PostAsync(
            $"api/admin/social-connections/{connectionId}/post-now", content: null, ct);

        // Only 202 Accepted counts as success. A 200 or 201 still falls through to
        // TryThrowTypedAsync and then to the Unexpected result.
        if (response.StatusCode == HttpStatusCode.Accepted)
        {
            var queued = await response.Content.ReadFromJsonAsync<SocialPostNowResultDto>(
                JsonClient.DefaultOptions, ct);

            // A 202 with an empty or null body still reports Accepted, with no post id.
            return queued ?? new SocialPostNowResultDto(
                Accepted: true,
                PostId: null,
                ErrorCode: null,
                Message: null);
        }

        // If this does not throw, the status had no typed error. A synthetic CrossPost.Unexpected
        // result carrying the numeric status is returned instead, for example "Unexpected status
        // 500.".
        await TryThrowTypedAsync(response, ct);

        return new SocialPostNowResultDto(
            Accepted: false,
            PostId: null,
            ErrorCode: "CrossPost.Unexpected",
            Message: $"Unexpected status {(int)response.StatusCode}.");
    }

    public async Task<System.Collections.Generic.IReadOnlyList<SocialPostDto>> ListSocialPostsAsync(
        DateTime? sinceUtc, DateTime? untilUtc, CancellationToken ct = default)
    {
        var query = new List<string>();
        // The round-trip "O" format keeps the full precision and the Kind suffix. It is escaped
        // because the offset form contains '+' and ':'. For example, 2024-01-02T03:04:05.0000000Z
        // is sent as 2024-01-02T03%3A04%3A05.0000000Z.
        if (sinceUtc is not null) query.Add($"sinceUtc={Uri.EscapeDataString(sinceUtc.Value.ToString("O"))}");
        if (untilUtc is not null) query.Add($"untilUtc={Uri.EscapeDataString(untilUtc.Value.ToString("O"))}");
        // With no bounds given, the query string is left off entirely, so no bare "?" is sent.
        var suffix = query.Count == 0 ? string.Empty : "?" + string.Join("&", query);

        var response = await httpClient.GetAsync($"api/admin/social-posts{suffix}", ct);
        if (!await EnsureSuccessOrThrowTyped(response, ct))
            return [];

        var posts = await response.Content.ReadFromJsonAsync<List<SocialPostDto>>(
            JsonClient.DefaultOptions, ct);
        return posts ?? [];
    }

    /// <summary>
    /// Public landing-page lookup. Returns the active story slug for the
    /// canonical Instagram connection serving <paramref name="locale"/>,
    /// or null when nothing should be shown (connection inactive, no
    /// active story, empty lineup, or backend said empty).
    /// </summary>
    /// <remarks>
    /// Backend returns <c>204 NoContent</c> or <c>404 NotFound</c> in
    /// every empty case — both shapes mean "render as if there's no
    /// bio target" on the client. Transport-level hiccups are caught +
    /// logged so a flaky network can't crash the landing page boot;
    /// the page simply renders without bio links for this session.
    /// </remarks>
    public async Task<string?> GetInstagramBioTargetSlugAsync(string locale, CancellationToken ct = default)
    {
        try
        {
            using var response = await httpClient.GetAsync(
                $"api/social/bio-target/{Uri.EscapeDataString(locale)}", ct);

            // 204 and 404 are both the backend's empty answer and are treated as "no bio target".
            // They are checked before the generic non-success test only to make that intent
            // explicit, since both return null.
            if (response.StatusCode == HttpStatusCode.NoContent
                || response.StatusCode == HttpStatusCode.NotFound)
            {
                return null;
            }

            if (!response.IsSuccessStatusCode)
            {
                return null;
            }

            var body = await response.Content.ReadFromJsonAsync<BioTargetResponse>(ct);
            // A 200 with a null JSON body, or a null Slug, also yields null.
            return body?.Slug;
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(
                ex, "GetInstagramBioTargetSlugAsync transport error.");
            return null;
        }
        catch (Exception ex)
        {
            // Deserialisation / unexpected — log so a backend contract
            // break surfaces in client logs rather than only manifesting
            // as "bio targets never show up".
            logger.LogError(
                ex, "GetInstagramBioTargetSlugAsync unexpected exception.");
            return null;
        }
    }

    /// <summary>
    /// Bio-picks endpoint for the post-landing link-in-bio page. On any
    /// error (non-success status, transport exception, unexpected
    /// failure) returns <c>null</c> so the calling component can decide
    /// whether to render an empty state or hide the section entirely.
    /// </summary>
    public async Task<BioPicksDto?> GetInstagramBioPicksAsync(
        string locale,
        CancellationToken ct = default)
    {
        try
        {
            using var response = await httpClient.GetAsync(
                $"api/social/bio-picks/{Uri.EscapeDataString(locale)}", ct);

            // Every non-success status, including 204 and 404, becomes null here. The caller must
            // treat null as "nothing to show", not as an error it can report.
            if (!response.IsSuccessStatusCode)
            {
                return null;
            }

            return await response.Content.ReadFromJsonAsync<BioPicksDto>(ct);
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(
                ex, "GetInstagramBioPicksAsync transport error.");
            return null;
        }
        catch (Exception ex)
        {
            logger.LogError(
                ex, "GetInstagramBioPicksAsync unexpected exception.");
            return null;
        }
    }

    // =========================================================================
    // Admin Auth0-orphan dashboard
    // =========================================================================

    public async Task<Auth0OrphanListDto?> ListPendingOrphansAsync(CancellationToken ct = default)
    {
        try
        {
            var response = await httpClient.GetAsync("api/admin/auth0-orphans", ct);
            if (!await EnsureSuccessOrThrowTyped(response, ct)) return null;
            return await response.Content.ReadFromJsonAsync<Auth0OrphanListDto>(JsonClient.DefaultOptions, ct);
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex, "ListPendingOrphansAsync transport error.");
            return null;
        }
    }

    public async Task<Auth0OrphanListDto?> ListResolvedOrphansAsync(int days, CancellationToken ct = default)
    {
        try
        {
            // days is passed through unchecked, so range checks such as rejecting zero or
            // negatives are left to the backend.
            var response = await httpClient.GetAsync($"api/admin/auth0-orphans/resolved?days={days}", ct);
            if (!await EnsureSuccessOrThrowTyped(response, ct)) return null;
            return await response.Content.ReadFromJsonAsync<Auth0OrphanListDto>(JsonClient.DefaultOptions, ct);
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex, "ListResolvedOrphansAsync transport error.");
            return null;
        }
    }

    public async Task<Auth0OrphanRowDto?> RetryOrphanAsync(int id, CancellationToken ct = default)
    {
        // This method has no try/catch, so transport errors also reach the caller here.
        var response = await httpClient.PostAsync($"api/admin/auth0-orphans/{id}/retry", content: null, ct);
        if (!await EnsureSuccessOrThrowTyped(response, ct)) return null;
        return await response.Content.ReadFromJsonAsync<Auth0OrphanRowDto>(JsonClient.DefaultOptions, ct);
    }

    public async Task<bool> MarkOrphanResolvedAsync(int id, CancellationToken ct = default)
    {
        var response = await httpClient.PostAsync($"api/admin/auth0-orphans/{id}/mark-resolved", content: null, ct);
        // Only the status is checked. No typed error is read, so a failure reason from the backend
        // is discarded.
        return response.IsSuccessStatusCode;
    }

    // -----------------------------------------------------------------------
    // Ads management (admin)
    // -----------------------------------------------------------------------

    public async Task<AdsRuntimeConfigDto?> GetAdsRuntimeConfigAsync(CancellationToken ct = default)
    {
        try
        {
            return await httpClient.GetFromJsonAsync<AdsRuntimeConfigDto>(
                "api/admin/ads/runtime-config", ct);
        }
        catch (Exception ex)
        {
            // Any failure, including a non-success status that GetFromJsonAsync throws on, becomes
            // null. The caller cannot tell "unreachable" from "forbidden".
            logger.LogWarning(ex, "GetAdsRuntimeConfigAsync failed");
            return null;
        }
    }

    public async Task<AdsRuntimeConfigDto?> SaveAdsRuntimeConfigAsync(
        SaveAdsRuntimeConfigRequest request, CancellationToken ct = default)
    {
        var response = await httpClient.PutAsJsonAsync(
            "api/admin/ads/runtime-config", request, ct);
        // The save path throws typed errors instead of returning null, so validation messages
        // reach the admin form. Transport exceptions are not caught here either.
        if (!await EnsureSuccessOrThrowTyped(response, ct)) return null;
        return await response.Content.ReadFromJsonAsync<AdsRuntimeConfigDto>(
            JsonClient.DefaultOptions, ct);
    }

    public async Task<IReadOnlyList<AdsTxtSellerDto>?> GetAdsTxtSellersAsync(CancellationToken ct = default)
    {
        try
        {
            // The list is returned as deserialised. A JSON null body gives null rather than an
            // empty list, which is the same as a failure.
            return await httpClient.GetFromJsonAsync<List<AdsTxtSellerDto>>(
                "api/admin/ads/ads-txt-sellers", ct);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "GetAdsTxtSellersAsync failed");
            return null;
        }
    }

    public async Task<AdsTxtSellerDto?> SaveAdsTxtSellerAsync(
        SaveAdsTxtSellerRequest request, CancellationToken ct = default)
    {
        var response = await httpClient.PutAsJsonAsync(
            "api/admin/ads/ads-txt-sellers", request, ct);
        if (!await EnsureSuccessOrThrowTyped(response, ct)) return null;
        return await response.Content.ReadFromJsonAsync<AdsTxtSellerDto>(
            JsonClient.DefaultOptions, ct);
    }
}
