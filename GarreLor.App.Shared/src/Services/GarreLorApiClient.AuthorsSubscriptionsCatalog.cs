using System.Net.Http.Json;
using System.Text.Json;
using GarreLor.Shared.DTOs;
using Microsoft.Extensions.Logging;
using GarreLor.App.Shared.Services.Iap;
using GarreLor.Shared.Authors;

namespace GarreLor.App.Shared.Services;

public partial class GarreLorApiClient : IGarreLorApiClient
{
    /// <summary>
    /// Failures and a null body both give an empty list, so callers cannot tell "no stories" from
    /// "request failed".
    /// </summary>
    public async Task<IReadOnlyList<StoryDto>> GetStoriesByLanguageAsync(string language, CancellationToken ct = default, bool? includeAi = null)
    {
        try
        {
            // Server already filters by language — no client-side .Where needed.
            var url = $"api/stories/by-language/{Uri.EscapeDataString(language)}";
            // bool.ToString() gives "True" or "False", so it is lowercased to produce "true" or
            // "false" in the query string.
            if (includeAi.HasValue) url += $"?includeAi={includeAi.Value.ToString().ToLowerInvariant()}";
            return await httpClient.GetFromJsonAsync<List<StoryDto>>(url, ct) ?? [];
        }
        catch { return []; }
    }

    public async Task<IReadOnlyList<StoryDto>> SearchStoriesAsync(string query, CancellationToken ct = default, string? language = null)
    {
        try
        {
            // Pass the browse language so the search is scoped to ONE language (kills
            // cross-language keyword bleed, e.g. an Afrikaans "Vegtegies"). Omitted when
            // null so any API/back-compat caller without the param still works.
            var url = $"api/stories/search?q={Uri.EscapeDataString(query)}";
            // Only the first parameter uses '?', so language is appended with '&'. A blank
            // language sends no parameter at all.
            if (!string.IsNullOrWhiteSpace(language)) url += $"&language={Uri.EscapeDataString(language)}";
            return await httpClient.GetFromJsonAsync<List<StoryDto>>(url, ct) ?? [];
        }
        catch { return []; }
    }

    public async Task<IReadOnlyList<AuthorDto>> GetAuthorsAsync(CancellationToken ct = default)
    {
        try { return await httpClient.GetFromJsonAsync<List<AuthorDto>>("api/authors", ct) ?? []; }
        catch { return []; }
    }

    /// <summary>
    /// This overload is the unfiltered browse, with no search term and sorted by name.
    /// </summary>
    public Task<PagedResult<AuthorDto>> GetAuthorsPagedAsync(int page, int pageSize, CancellationToken ct = default)
        => GetAuthorsPagedAsync(page, pageSize, null, AuthorSort.ByName, ct);

    public async Task<PagedResult<AuthorDto>> GetAuthorsPagedAsync(int page, int pageSize, string? query, AuthorSort sort, CancellationToken ct = default)
    {
        try
        {
            // Only ByLastName maps to "lastname", and every other sort value is sent as "name".
            // For example, page 2, size 20, ByName gives page=2&pageSize=20&sort=name.
            var url = $"api/authors/page?page={page}&pageSize={pageSize}&sort={(sort == AuthorSort.ByLastName ? "lastname" : "name")}";
            // Append the search term only when there is one, so an empty query hits the
            // unfiltered browse endpoint.
            if (!string.IsNullOrWhiteSpace(query)) url += $"&q={Uri.EscapeDataString(query.Trim())}";
            // A null body or any exception gives an empty page with total 0, echoing the requested
            // page and size back so paging UI stays consistent.
            return await httpClient.GetFromJsonAsync<PagedResult<AuthorDto>>(url, ct)
                ?? new PagedResult<AuthorDto>([], page, pageSize, 0);
        }
        catch { return new PagedResult<AuthorDto>([], page, pageSize, 0); }
    }

    /// <summary>
    /// Unlike the list methods, this method has no try/catch. Network and deserialization
    /// exceptions reach the caller, and only a non-success status turns into null.
    /// </summary>
    public async Task<AuthorDto?> GetAuthorAsync(int id, CancellationToken ct = default)
    {
        var response = await httpClient.GetAsync($"api/authors/{id}", ct);
        if (!response.IsSuccessStatusCode) return null;
        return await response.Content.ReadFromJsonAsync<AuthorDto>(ct);
    }

    public async Task<AuthorDto?> GetAuthorBySlugAsync(string slug, CancellationToken ct = default)
    {
        // 404 surfaces the right "we couldn't find this writer" UX on the shell.
        var response = await httpClient.GetAsync($"api/authors/by-slug/{Uri.EscapeDataString(slug)}", ct);
        if (!response.IsSuccessStatusCode) return null;
        return await response.Content.ReadFromJsonAsync<AuthorDto>(ct);
    }

    /// <summary>
    /// This method has no try/catch either, so transport exceptions propagate. A non-success status
    /// gives an empty list.
    /// </summary>
    public async Task<IReadOnlyList<StoryDto>> GetStoriesByAuthorSlugAsync(string slug, CancellationToken ct = default, bool? includeAi = null)
    {
        var url = $"api/authors/by-slug/{Uri.EscapeDataString(slug)}/stories";
        // Only attach the param when we WANT the exclusion so the query string stays
        // clean for normal author pages.
        if (includeAi is false) url += "?includeAi=false";

        var response = await httpClient.GetAsync(url, ct);
        if (!response.IsSuccessStatusCode) return [];
        return await response.Content.ReadFromJsonAsync<List<StoryDto>>(ct) ?? [];
    }

    public async Task<SlugAvailabilityDto> IsAuthorSlugAvailableAsync(string slug, int? excludeId = null, CancellationToken ct = default)
    {
        // excludeId is sent only when given, so the author's own current slug can be reported as
        // available while they edit it.
        var url = $"api/authors/slug-available?slug={Uri.EscapeDataString(slug)}" +
                  (excludeId.HasValue ? $"&excludeId={excludeId.Value}" : "");
        // A non-success status throws from GetFromJsonAsync and is not caught here, so callers
        // must handle it. A null body counts as "not available", so an unverified slug is never
        // offered as free.
        return await httpClient.GetFromJsonAsync<SlugAvailabilityDto>(url, ct)
            ?? new SlugAvailabilityDto(false, "Unable to verify slug.");
    }

    public async Task<IReadOnlyList<PublicPseudonymSlugDto>> GetPublicPseudonymSlugsAsync(CancellationToken ct = default)
    {
        try
        {
            // Anonymously callable; surfaces only authors who actually opted their
            // pen name public (the server applies that filter).
            return await httpClient.GetFromJsonAsync<List<PublicPseudonymSlugDto>>("api/pseudonyms/public-slugs", ct) ?? [];
        }
        catch { return []; }
    }

    /// <summary>
    /// A null return means the update succeeded. A non-null string is an error message that the UI
    /// can show as it is.
    /// </summary>
    public async Task<string?> UpdateAuthorSlugAsync(int authorId, string newSlug, CancellationToken ct = default)
    {
        var response = await httpClient.PutAsJsonAsync($"api/authors/{authorId}/slug", new UpdateSlugRequestDto(newSlug), ct);
        if (response.IsSuccessStatusCode) return null;

        // The server returns a friendly `{ slug: "..." }` message even on errors
        // so we can show it directly without mapping codes back to UI strings.
        try
        {
            // The server's own wording is preferred. A body that is missing, blank, not a string
            // map, or has no "slug" key falls back to the status mapping below.
            var body = await response.Content.ReadFromJsonAsync<Dictionary<string, string>>(ct);
            if (body is not null && body.TryGetValue("slug", out var msg) && !string.IsNullOrWhiteSpace(msg))
                return msg;
        }
        catch { /* fall through to generic message */ }

        // Only 404, 409 and 400 get their own text. Every other failure status shares the generic
        // message.
        return response.StatusCode switch
        {
            System.Net.HttpStatusCode.NotFound => "Author not found.",
            System.Net.HttpStatusCode.Conflict => "That slug is already taken.",
            System.Net.HttpStatusCode.BadRequest => "That slug isn't valid.",
            _ => "Could not update slug right now."
        };
    }

    public async Task<AuthorDto?> GetAuthorByUserIdAsync(string userId, CancellationToken ct = default)
    {
        // Returns null for anonymous users (server has no Author row to find).
        //
        // 404 is also "no Author row yet" — NOT an error.
        // We log only on non-404 failures so legit traffic doesn't pollute logs.
        try
        {
            // The user id is escaped because it is a path segment, and an id containing '/' would
            // otherwise change the route.
            var response = await httpClient.GetAsync($"api/authors/by-userid/{Uri.EscapeDataString(userId)}", ct);
            if (!response.IsSuccessStatusCode)
            {
                if (response.StatusCode != System.Net.HttpStatusCode.NotFound)
                    this.logger.LogWarning("GetAuthorByUserIdAsync non-OK status={Status}", (int)response.StatusCode);
                return null;
            }
            return await response.Content.ReadFromJsonAsync<AuthorDto>(ct);
        }
        catch (Exception ex)
        {
            // Any exception, including cancellation, is treated as "no author" rather than
            // surfaced.
            logger.LogWarning(ex, "GetAuthorByUserIdAsync threw — treating user as anonymous");
            return null;
        }
    }

    public async Task<bool> UpdateAuthorBioAsync(int authorId, string bio, CancellationToken ct = default)
    {
        // The anonymous object is serialized as a JSON object with a single Bio property.
        var response = await httpClient.PutAsJsonAsync($"api/authors/{authorId}/bio", new { Bio = bio }, ct);
        return response.IsSuccessStatusCode;
    }

    public async Task<string?> CreateCheckoutSessionAsync(string planId, CancellationToken ct = default)
    {
        try
        {
            var response = await httpClient.PostAsJsonAsync("api/subscription/checkout-session", new { PlanId = planId }, ct);
            if (!response.IsSuccessStatusCode)
            {
                var status = (int)response.StatusCode;
                // 401 / 403 here means the caller is presenting a token the API
                // rejected, usually because the user hasn't signed in. Log at Debug so
                // legitimate guest taps don't pollute production Error/Warning dashboards.
                if (response.StatusCode is System.Net.HttpStatusCode.Unauthorized or System.Net.HttpStatusCode.Forbidden)
                    logger.LogDebug("CreateCheckoutSessionAsync auth-rejected planId={PlanId} status={Status} — user is signed out or lacks role.", planId, status);
                else
                    logger.LogWarning("CreateCheckoutSessionAsync failed planId={PlanId} status={Status}", planId, status);
                return null;
            }
            var result = await response.Content.ReadFromJsonAsync<UrlResponse>(ct);
            // A success response without a body or without a Url also returns null.
            return result?.Url;
        }
        catch (Exception ex)
        {
            // Network transients are not bugs — treat them as a "Stripe is unreachable right now,
            // try again in a moment" outcome at Warning so production error dashboards stay quiet.
            // Everything else stays at Error.
            if (IsTransientNetworkException(ex))
                logger.LogWarning(ex, "CreateCheckoutSessionAsync transient network failure planId={PlanId} — caller will see the empty URL and can retry", planId);
            else
                logger.LogError(ex, "CreateCheckoutSessionAsync threw planId={PlanId}", planId);
            return null;
        }
    }

    public async Task<string?> CreatePortalSessionAsync(string? returnUrl = null, CancellationToken ct = default)
    {
        try
        {
            // A null returnUrl is still sent as a property in the JSON body rather than left out.
            var response = await httpClient.PostAsJsonAsync("api/subscription/portal-session", new { ReturnUrl = returnUrl }, ct);
            if (!response.IsSuccessStatusCode)
            {
                // Portal failures have no auth split like checkout, so a 401 here logs at Warning.
                logger.LogWarning("CreatePortalSessionAsync failed status={Status}", (int)response.StatusCode);
                return null;
            }
            var result = await response.Content.ReadFromJsonAsync<UrlResponse>(ct);
            return result?.Url;
        }
        catch (Exception ex)
        {
            if (IsTransientNetworkException(ex))
                logger.LogWarning(ex, "CreatePortalSessionAsync transient network failure — caller will see the empty URL and can retry");
            else
                logger.LogError(ex, "CreatePortalSessionAsync threw");
            return null;
        }
    }

    public async Task<SubscriptionStatusDto?> GetSubscriptionStatusAsync(CancellationToken ct = default)
    {
        // 401 happens routinely on guest pages (anonymous reader, anonymous
        // author homepage, anonymous /pseudonym/{slug} landing). That branch is
        // expected and logs quietly. Anything else (5xx, network failure) is
        // logged at Warning.
        try
        {
            // GetFromJsonAsync throws HttpRequestException with StatusCode set on a non-success
            // response. That is what lets the filter below pick out 401 from other failures.
            return await httpClient.GetFromJsonAsync<SubscriptionStatusDto>("api/subscription/status", ct);
        }
        catch (HttpRequestException hex) when (hex.StatusCode == System.Net.HttpStatusCode.Unauthorized)
        {
            // Token wasn't attached: anonymous viewer or expired bearer on the manager.
            // Quiet at Debug, this is the expected steady-state for a guest tab.
            logger.LogDebug(hex, "GetSubscriptionStatusAsync got 401 (token not attached) — returning null");
            return null;
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "GetSubscriptionStatusAsync threw — returning null");
            return null;
        }
    }

    // The four store-receipt redemption POSTs share one generic core: send the receipt to the provider's
    // path, log the HTTP status, else read the body and record its verdict. Failures are captured as IAP
    // diagnostics so a server-side rejection lands in the admin Diagnostics screen the instant it happens.

    public Task<IapRedemptionResultDto?> RedeemAppleReceiptAsync(string receipt, string productId, CancellationToken ct = default)
        => RedeemSubscriptionReceiptAsync("apple", "api/iap/apple/redeem", receipt, productId, ct);

    public Task<IapRedemptionResultDto?> RedeemGoogleReceiptAsync(string receipt, string productId, CancellationToken ct = default)
        => RedeemSubscriptionReceiptAsync("google", "api/iap/google/redeem", receipt, productId, ct);

    public Task<IapRedemptionResultDto?> RedeemAmazonReceiptAsync(string receipt, string productId, CancellationToken ct = default)
        => RedeemSubscriptionReceiptAsync("amazon", "api/iap/amazon/redeem", receipt, productId, ct);

    public Task<IapRedemptionResultDto?> RedeemSamsungReceiptAsync(string receipt, string productId, CancellationToken ct = default)
        => RedeemSubscriptionReceiptAsync("samsung", "api/iap/samsung/redeem", receipt, productId, ct);

    /// <summary>
    /// Posts a native store receipt to its per-provider redemption endpoint and returns the verdict.
    /// </summary>
    /// <remarks>
    /// Returns null ONLY when the request could not reach a verdict (transport failure or an unsuccessful
    /// status). The server-side redemption is idempotent on the store transaction id, so the request may be
    /// retried.
    /// </remarks>
    private async Task<IapRedemptionResultDto?> RedeemSubscriptionReceiptAsync(string provider, string path, string receipt, string productId, CancellationToken ct)
    {
        // The diagnostic context carries only the value from IapTelemetryRedaction.Correlate,
        // never the raw receipt text. Every trail and capture below reuses this one context, so a
        // single redemption attempt can be tied together across entries.
        var context = new IapDiagnosticContext(
            Provider: provider,
            ProductId: productId,
            RequestId: IapTelemetryRedaction.Correlate(receipt),
            Kind: "Subscription");

        // The trail entry is written before the send, so a post that later throws still leaves a
        // record that it was attempted.
        this.iapDiagnostics.Trail("redeem",
            $"Posting the {provider} receipt for {productId} to {path}.", context);

        try
        {
            // SendRetryableAsync is used here instead of a plain post because the note says a
            // repeated redeem is harmless on the server.
            var response = await SendRetryableAsync(
                HttpMethod.Post,
                path,
                new IapRedemptionRequestDto(receipt, productId),
                reason: "IAP subscription redeem is idempotent on the store transaction id",
                ct);

            if (!response.IsSuccessStatusCode)
            {
                // A rejected receipt is the costliest failure here, because the store has already
                // charged the customer. It is logged at Error and also captured as a diagnostic so
                // it shows up on its own, apart from the general logs.
                this.logger.LogError("Redeem receipt failed provider={Provider} productId={ProductId} status={Status} — user paid the store but server rejected the receipt", provider, productId, (int)response.StatusCode);
                await this.iapDiagnostics.CaptureAsync("redeem", $"http_{(int)response.StatusCode}",
                    $"The {provider} receipt for {productId} was rejected by our API with HTTP {(int)response.StatusCode}. " +
                    "The customer has paid the store and has no entitlement.",
                    IapDiagnosticLevel.Error, context);
                return null;
            }

            // A success response with no body gives a null result. That null is returned just like
            // the failure paths, and the trail records it as "(no body)".
            var result = await response.Content.ReadFromJsonAsync<IapRedemptionResultDto>(ct);
            this.iapDiagnostics.Trail("redeem",
                $"Our API answered the {provider} receipt for {productId} with {result?.Status.ToString() ?? "(no body)"}.",
                context);
            return result;
        }
        catch (Exception ex)
        {
            this.logger.LogError(ex, "Redeem receipt threw provider={Provider} productId={ProductId} — user paid the store but redemption never reached the server", provider, productId);
            // The exception type and message go into the diagnostic text, while the receipt itself
            // does not. The method still returns null rather than rethrowing, so the caller cannot
            // tell a transport failure from an HTTP rejection.
            await this.iapDiagnostics.CaptureAsync("redeem", "transport_threw",
                $"Posting the {provider} receipt for {productId} threw {ex.GetType().Name}: {ex.Message}. The " +
                "customer has paid the store and the verification never reached us.",
                IapDiagnosticLevel.Error, context);
            return null;
        }
    }

    public async Task<bool> RequestDeletionAsync(int authorId, string contentChoice = "KeepPublic", CancellationToken ct = default)
    {
        // The content choice travels in the query string with no request body. It defaults to
        // "KeepPublic" when the caller gives none.
        var response = await httpClient.PostAsync($"api/authors/{authorId}/request-deletion?contentChoice={Uri.EscapeDataString(contentChoice)}", null, ct);
        return response.IsSuccessStatusCode;
    }

    public async Task<bool> CancelDeletionAsync(int authorId, CancellationToken ct = default)
    {
        // This is a body-less POST, and success is judged only by the status code.
        var response = await httpClient.PostAsync($"api/authors/{authorId}/cancel-deletion", null, ct);
        return response.IsSuccessStatusCode;
    }

    public async Task<ReaderSettingsDto> GetReaderSettingsAsync(int authorId, CancellationToken ct = default)
    {
        try
        {
            var response = await httpClient.GetAsync($"api/authors/{authorId}/reader-settings", ct);
            // Any failure, including a thrown exception, gives the default settings, so the reader
            // page always has something to render.
            if (!response.IsSuccessStatusCode) return ReaderSettingsDto.Default;
            // A stored settings document can lack knobs this build added. Coerce at the seam.
            return ReaderSettingsDto.Coerce(await response.Content.ReadFromJsonAsync<ReaderSettingsDto>(ct));
        }
        catch { return ReaderSettingsDto.Default; }
    }

    public async Task<bool> UpdateReaderSettingsAsync(int authorId, ReaderSettingsDto settings, CancellationToken ct = default)
    {
        var response = await httpClient.PutAsJsonAsync($"api/authors/{authorId}/reader-settings", settings, ct);
        return response.IsSuccessStatusCode;
    }

    public async Task<IReadOnlyList<StoryDto>> GetLastChanceStoriesAsync(string language, CancellationToken ct = default, bool? includeAi = null)
    {
        try { var url = $"api/stories/last-chance/{Uri.EscapeDataString(language)}"; if (includeAi.HasValue) url += $"?includeAi={includeAi.Value.ToString().ToLowerInvariant()}"; return await httpClient.GetFromJsonAsync<List<StoryDto>>(url, ct) ?? []; }
        catch { return []; }
    }

    public async Task<IReadOnlyList<StoryDto>> GetNewVersionAvailableStoriesAsync(string? language = null, int limit = 12, CancellationToken ct = default, bool? includeAi = null)
    {
        try
        {
            // Both branches already start the query string, which is why includeAi is appended
            // with '&' and never '?'.
            var url = string.IsNullOrWhiteSpace(language)
                ? $"api/stories/new-version-available?limit={limit}"
                : $"api/stories/new-version-available?language={Uri.EscapeDataString(language)}&limit={limit}";
            if (includeAi.HasValue) url += $"&includeAi={includeAi.Value.ToString().ToLowerInvariant()}";
            var response = await httpClient.GetAsync(url, ct);

            // 401 here means an anonymous reader hit the authenticated endpoint.
            // Skip deserializing the empty 401 body and return nothing.
            if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                return [];

            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning("GetNewVersionAvailableStoriesAsync failed status={Status} language={Language} limit={Limit}", (int)response.StatusCode, language, limit);
                return [];
            }

            return await response.Content.ReadFromJsonAsync<List<StoryDto>>(ct) ?? [];
        }
        catch (Exception ex)
        {
            // Distinguish a network hiccup (cold-boot race, transient timeout) from a real bug —
            // the first should not pollute Error-level dashboards.
            if (IsTransientNetworkException(ex))
                logger.LogWarning(ex, "GetNewVersionAvailableStoriesAsync transient network failure language={Language} limit={Limit}", language, limit);
            else
                logger.LogError(ex, "GetNewVersionAvailableStoriesAsync threw language={Language} limit={Limit}", language, limit);
            return [];
        }
    }

    public async Task<IReadOnlyList<CategoryDto>> GetCategoriesAsync(CancellationToken ct = default)
    {
        // Every branch the response can take is logged so we can tell empty-list
        // (server empty) from null (deserialize fail) from exception (network/auth).
        // Null and empty payloads log at Warning; exceptions other than cancellation
        // log at Error.
        try
        {
            // The three outcomes are kept apart on purpose: a null payload, an empty list and an
            // exception each log differently.
            var data = await httpClient.GetFromJsonAsync<List<CategoryDto>>("api/categories", ct);
            if (data is null)
            {
                logger.LogWarning("GetCategoriesAsync: API returned null payload. UI will render with zero categories — users will see no level-0 tabs on /category.");
                return [];
            }
            // An empty list is still returned as it is after the warning, so callers get the same
            // empty result either way.
            if (data.Count == 0)
            {
                logger.LogWarning("GetCategoriesAsync: API returned empty array. Likely cause: response cache populated during an Init.Data boot window before UpsertCategoriesAsync completed. UI will render with zero level-0 tabs.");
            }
            return data;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            logger.LogError(ex, "GetCategoriesAsync failed. UI will render with zero categories. Likely cause: API down, network blip, or auth failure mid-request.");
            return [];
        }
    }

    public async Task<IReadOnlyList<CollectionSummaryDto>> GetCollectionsAsync(CancellationToken ct = default)
    {
        // A null body becomes an empty list silently, and only exceptions other than cancellation
        // are logged.
        try { return await httpClient.GetFromJsonAsync<List<CollectionSummaryDto>>("api/collections", ct) ?? []; }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            logger.LogError(ex, "GetCollectionsAsync failed. UI will render with zero collections.");
            return [];
        }
    }

    public async Task<CollectionDetailDto?> GetCollectionBySlugAsync(string slug, CancellationToken ct = default)
    {
        try
        {
            // The slug is escaped because it forms a path segment. Any non-success status,
            // including 404, gives null without logging.
            var response = await httpClient.GetAsync($"api/collections/{Uri.EscapeDataString(slug)}", ct);
            if (!response.IsSuccessStatusCode) return null;
            return await response.Content.ReadFromJsonAsync<CollectionDetailDto>(ct);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            logger.LogWarning(ex, "GetCollectionBySlugAsync failed for slug={Slug}", slug);
            return null;
        }
    }

    public async Task<IReadOnlyList<CatalogItemDto>> GetMusicGenresAsync(CancellationToken ct = default)
    {
        // The catalog lookups log at Warning instead of Error because an empty list only leaves a
        // picker empty.
        try { return await httpClient.GetFromJsonAsync<List<CatalogItemDto>>("api/catalogs/music-genres", ct) ?? []; }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            logger.LogWarning(ex, "GetMusicGenresAsync failed; returning empty list.");
            return [];
        }
    }

    public async Task<IReadOnlyList<CatalogItemDto>> GetHobbiesAsync(CancellationToken ct = default)
    {
        try { return await httpClient.GetFromJsonAsync<List<CatalogItemDto>>("api/catalogs/hobbies", ct) ?? []; }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            logger.LogWarning(ex, "GetHobbiesAsync failed; returning empty list.");
            return [];
        }
    }

    public async Task<IReadOnlyList<CatalogItemDto>> GetProfessionGroupsAsync(CancellationToken ct = default)
    {
        try { return await httpClient.GetFromJsonAsync<List<CatalogItemDto>>("api/catalogs/profession-groups", ct) ?? []; }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            logger.LogWarning(ex, "GetProfessionGroupsAsync failed; returning empty list.");
            return [];
        }
    }
}
