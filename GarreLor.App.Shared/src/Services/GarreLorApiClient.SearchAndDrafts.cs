using Microsoft.Extensions.Logging;
using GarreLor.App.Shared.Services.Push;
using GarreLor.Shared.DTOs;
using GarreLor.Shared.Search;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;

namespace GarreLor.App.Shared.Services;

public partial class GarreLorApiClient : IGarreLorApiClient
{
    /// <summary>Writes a Short Link. <c>409</c> (code already taken — possible only for <c>custom</c>-mode candidates) surfaces
    /// as a soft <see cref="ShortLinkSaveResult"/> rather than a throw so the panel can loop the next candidate code; the typical
    /// failure now is <c>400</c> (invalid base41 / reserved prefix / length) since server allocates the <c>auto</c> code.</summary>
    public async Task<ShortLinkSaveResult> CreateShortLinkAsync(ShortLinkCreateRequestDto request, CancellationToken ct = default)
    {
        try
        {
            using var response = await httpClient.PostAsJsonAsync("api/short-links", request, ct);
            if (response.IsSuccessStatusCode)
            {
                var created = await response.Content.ReadFromJsonAsync<ShortLinkDetailDto>(cancellationToken: ct);
                return new ShortLinkSaveResult(true, created);
            }

            // Conflict is separated so the caller can try the next candidate code instead of
            // showing a generic failure.
            if (response.StatusCode == System.Net.HttpStatusCode.Conflict)
            {
                logger.LogInformation("CreateShortLinkAsync: code unavailable (409).");
                return new ShortLinkSaveResult(false, null, "conflict");
            }

            // Validation rejections are logged at information level, as they come from user input
            // rather than a fault.
            if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
            {
                logger.LogInformation("CreateShortLinkAsync: rejected (400 validation).");
                return new ShortLinkSaveResult(false, null, "bad_request");
            }

            logger.LogWarning("CreateShortLinkAsync failed status={Status} reason={Reason}.",
                (int)response.StatusCode, response.ReasonPhrase);
            return new ShortLinkSaveResult(false, null, "failed");
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex, "CreateShortLinkAsync transient network failure.");
            return new ShortLinkSaveResult(false, null, "network");
        }
    }

    /// <summary>PUTs a Short Link edit; the API regenerates the <c>qr_svg</c> / <c>qr_png</c> cache server-side. <c>409</c> is no longer a Short Link condition (an edit changes the target's own existing link).</summary>
    public async Task<ShortLinkSaveResult> UpdateShortLinkAsync(int id, ShortLinkUpdateRequestDto request, CancellationToken ct = default)
    {
        try
        {
            using var response = await httpClient.PutAsJsonAsync($"api/short-links/{id}", request, ct);
            if (response.IsSuccessStatusCode)
            {
                var updated = await response.Content.ReadFromJsonAsync<ShortLinkDetailDto>(cancellationToken: ct);
                return new ShortLinkSaveResult(true, updated);
            }

            // A missing row gets its own "not_found" reason so the caller can tell it apart from a
            // validation failure.
            if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
            {
                logger.LogWarning("UpdateShortLinkAsync({Id}) 404 — row missing.",
                    id);
                return new ShortLinkSaveResult(false, null, "not_found");
            }

            if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
            {
                logger.LogInformation(
                    "UpdateShortLinkAsync({Id}) rejected (400 validation).",
                    id);
                return new ShortLinkSaveResult(false, null, "bad_request");
            }

            logger.LogWarning(
                "UpdateShortLinkAsync({Id}) failed status={Status} reason={Reason}.",
                id, (int)response.StatusCode, response.ReasonPhrase);
            return new ShortLinkSaveResult(false, null, "failed");
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex,
                "UpdateShortLinkAsync({Id}) transient network failure.", id);
            return new ShortLinkSaveResult(false, null, "network");
        }
    }

    // ── Push Notifications ──────────────────────────────────────────────

    /// <summary>Calls <c>GET /api/push/identity-token</c>: a signed JWT binding the caller's pseudonymous APP User ID
    /// so OneSignal Identity Verification can bind the exact External ID to this app user. The three outcomes
    /// the server actually distinguishes are modelled as three distinct return values, because each one must cause a
    /// <i>different</i> client reaction:
    /// <list type="bullet">
    /// <item><see cref="PushIdentityTokenResult.NotConfigured"/> — <c>204</c>: the server's signing key is simply absent.
    ///   This is stable until an operator configures it, so the caller may accept this response permanently.</item>
    /// <item><see cref="PushIdentityTokenResult.Failed"/> — non-success, unparseable, or a thrown exception: a transient fault
    ///   that says nothing about configuration. The caller must retry rather than accept a configuration conclusion.</item>
    /// <item><see cref="PushIdentityTokenResult.Issued"/> — the signed token to pass back to the server-side authenticate hook.</item>
    /// </list>
    /// </summary>
    public async Task<PushIdentityTokenResult> GetPushIdentityTokenAsync(CancellationToken ct = default)
    {
        try
        {
            var response = await httpClient.GetAsync("api/push/identity-token", ct);
            // 204 is tested before the success check because 204 is itself a 2xx and would
            // otherwise reach the body read with no content to parse.
            if (response.StatusCode == System.Net.HttpStatusCode.NoContent)
            {
                logger.LogDebug("GetPushIdentityTokenAsync: 204 — the API has no OneSignal identity signing key configured.");
                return PushIdentityTokenResult.NotConfigured;
            }

            if (!response.IsSuccessStatusCode)
            {
                logger.LogInformation("GetPushIdentityTokenAsync: non-success status={Status} — retryable.",
                    (int)response.StatusCode);
                return PushIdentityTokenResult.Failed;
            }

            var dto = await response.Content.ReadFromJsonAsync<PushIdentityTokenDto>(ct);
            // A 200 with a blank token is treated as a transient fault rather than as "not
            // configured", so the caller keeps retrying instead of settling.
            if (dto is null || string.IsNullOrWhiteSpace(dto.Token))
            {
                logger.LogInformation("GetPushIdentityTokenAsync: 200 with no usable token in the body — retryable.");
                return PushIdentityTokenResult.Failed;
            }

            return PushIdentityTokenResult.Issued(dto);
        }
        catch (Exception ex)
        {
            logger.LogInformation(ex,
                "GetPushIdentityTokenAsync threw — retryable.");
            return PushIdentityTokenResult.Failed;
        }
    }

    // ── Promotions ──────────────────────────────────────────────────────

    public async Task<IReadOnlyList<PromotionDto>> GetPromotionsAsync(CancellationToken ct = default)
    {
        try
        {
            var promotions = await httpClient.GetFromJsonAsync<List<PromotionDto>>("api/promotions", ct);
            // A literal JSON null body becomes an empty list, so callers never receive null.
            return promotions ?? [];
        }
        catch
        {
            return [];
        }
    }

    public async Task<PromotionDto?> GetPromotionAsync(int id, CancellationToken ct = default)
    {
        // No try block here: network and parse exceptions reach the caller, and only a non-success
        // status becomes null.
        var response = await httpClient.GetAsync($"api/promotions/{id}", ct);
        if (!response.IsSuccessStatusCode)
            return null;

        return await response.Content.ReadFromJsonAsync<PromotionDto>(ct);
    }

    // ── Help Topics ─────────────────────────────────────────────────────

    public async Task<IReadOnlyList<HelpTopicDto>> GetHelpTopicsAsync(CancellationToken ct = default)
    {
        try
        {
            var topics = await httpClient.GetFromJsonAsync<List<HelpTopicDto>>("api/helptopics", ct);
            return topics ?? [];
        }
        catch
        {
            return [];
        }
    }

    // ── Search ───────────────────────────────────────────────────────────
    //
    // Failures swallow to an empty result rather than render a banner —
    // the drop-down's job is to feel light, not to advertise outages.
    
    public async Task<SearchResultsDto> SearchAsync(
        string query,
        int maxResults = 10,
        CancellationToken ct = default,
        string? language = null,
        bool? includeAi = null)
    {
        try
        {
            // The query is escaped so characters such as "&" or "#" stay inside the q value;
            // maxResults is sent as given without range checks.
            var url = $"api/search?q={Uri.EscapeDataString(query)}&max={maxResults}";
            if (!string.IsNullOrWhiteSpace(language))
                url += "&language=" + Uri.EscapeDataString(language);
            // The flag is lowercased so the value goes out as "true" or "false" rather than "True"
            // or "False"; when unset, the parameter is left out entirely.
            if (includeAi.HasValue)
                url += "&includeAi=" + includeAi.Value.ToString().ToLowerInvariant();
            var results = await httpClient.GetFromJsonAsync<SearchResultsDto>(url, ct);
            // A JSON null body becomes an empty result, matching the failure path below so callers
            // never receive null.
            return results ?? new SearchResultsDto(Array.Empty<StoryDto>(), Array.Empty<AuthorDto>(), Array.Empty<CategoryDto>());
        }
        catch (Exception ex)
        {
            // At least record the failure (a privacy-safe view of the query plus the exception)
            // so an outage is distinguishable from a genuine zero-result search.
            var safeQuery = SearchQueryLogText.For(query);
            logger.LogWarning(ex,
                "GarreLorApiClient.SearchAsync failed for queryLength={QueryLength} queryHash={QueryHash} queryPreview={QueryPreview} language={Language}; returning empty results.",
                safeQuery.Length,
                safeQuery.Hash,
                safeQuery.Preview,
                language);
            return new SearchResultsDto(Array.Empty<StoryDto>(), Array.Empty<AuthorDto>(), Array.Empty<CategoryDto>());
        }
    }

    // ── Search History ──────────────────────────────────────────────────

    public async Task<IReadOnlyList<string>> GetSearchHistoryAsync(CancellationToken ct = default)
    {
        try
        {
            var history = await httpClient.GetFromJsonAsync<List<string>>("api/search/history", ct);
            return history ?? [];
        }
        catch
        {
            return [];
        }
    }

    public async Task AddSearchHistoryAsync(string query, CancellationToken ct = default)
    {
        try
        {
            // The response status is not checked, so a rejected add is as silent as a network
            // failure.
            await httpClient.PostAsJsonAsync("api/search/history", query, ct);
        }
        catch
        {
        }
    }

    public async Task ClearSearchHistoryAsync(CancellationToken ct = default)
    {
        try
        {
            await httpClient.DeleteAsync("api/search/history", ct);
        }
        catch
        {
        }
    }
   
    public async Task DeleteSearchHistoryItemAsync(string query, CancellationToken ct = default)
    {
        try
        {
            // The query is escaped as a single path segment, so a query containing "/" still
            // addresses one history entry.
            await httpClient.DeleteAsync("api/search/history/" + Uri.EscapeDataString(query), ct);
        }
        catch
        {
        }
    }

    // ── Drafts & Editor ────────────────────────────────────────────────

    /// <summary>
    /// Calls <c>POST /api/stories/drafts</c> and returns the new
    /// <c>storyId</c>. The API's <c>EnsureAuthorIdAsync(null)</c> path
    /// auto-provisions the caller's <c>Author</c> row when needed so
    /// first-time users see the same draft flow as existing
    /// authors — no "no Author row" error to surface in the UI.
    /// <para>
    /// Returns null on any failure (network timeout, 401 if the bearer
    /// token never reaches the API, 403 if the JWT lacks a sub claim,
    /// 5xx). Callers redirect to /stories on null. Each failure class
    /// is logged distinctly so support can tell which one happened
    /// without re-instrumenting.
    /// </para>
    /// </summary>
    public async Task<int?> CreateDraftAsync(CancellationToken ct = default)
    {
        try
        {
            // The POST has no body; the server decides everything about the new draft.
            var response = await httpClient.PostAsync("api/stories/drafts", content: null, ct);
            if (response.IsSuccessStatusCode)
            {
                CreatedDraftPayload? payload;
                // Parsing is wrapped separately so a malformed 2xx body is logged as an error
                // distinct from the transport and status failures below.
                try
                {
                    payload = await response.Content.ReadFromJsonAsync<CreatedDraftPayload>(cancellationToken: ct);
                }
                catch (Exception parseEx)
                {
                    logger.LogError(parseEx,
                        "CreateDraftAsync: 2xx but body did not deserialise as CreatedDraftPayload. status={Status}",
                        (int)response.StatusCode);
                    return null;
                }

                if (payload is null)
                {
                    logger.LogWarning(
                        "CreateDraftAsync: 2xx with empty body — API returned no payload. status={Status}",
                        (int)response.StatusCode);
                    return null;
                }

                logger.LogInformation("CreateDraftAsync ok newDraftId={DraftId}",
                    payload.Id);
                return payload.Id;
            }

            var status = (int)response.StatusCode;
            // A short body excerpt is logged with the status so support can see what the server
            // said without a second request.
            var body = await ReadBodyExcerptAsync(response, ct);
            // Only 401 and 403 get a diagnostic reason; every 5xx shares one message and any other
            // code falls to the last arm.
            var reason = status switch
            {
                401 => "API rejected the request as unauthenticated. The bearer token " +
                       "never reached the API: WebBearerTokenHandler couldn't pull a " +
                       "token from HttpContext (prerender) or from the AsyncLocal circuit " +
                       "cache (interactive). Verify the page handler reads AuthState before " +
                       "calling CreateDraftAsync so BlazorCircuitUserContext.Sub is republished.",
                403 => "API rejected the request as forbidden. EnsureAuthorIdAsync returned " +
                       "null — the JWT lacks a sub claim, or auto-provision of the Author " +
                       "row failed. Investigate auth claims + AuthorRepository.EnsureAuthorAsync.",
                >= 500 and < 600 => "API returned a server error.",
                _ => "API returned a non-success status."
            };
            logger.LogWarning("CreateDraftAsync failed status={Status} reason={Reason} bodyExcerpt={Body}",
                status, reason, body);
            return null;
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex, "CreateDraftAsync transient network failure");
            return null;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "CreateDraftAsync unexpected exception");
            return null;
        }
    }

    /// <summary>
    /// Calls <c>DELETE /api/stories/drafts/{id}</c>. 204 → <see cref="DeleteDraftClientResult.Deleted"/>; 404 → <see cref="DeleteDraftClientResult.NotFound"/> (idempotent);
    /// 409 → <see cref="DeleteDraftClientResult.Blocked"/> (reason + message from the body); anything else → <see cref="DeleteDraftClientResult.Failed"/>.
    /// </summary>
    public async Task<DeleteDraftClientResult> DeleteDraftAsync(int draftId, CancellationToken ct = default)
    {
        try
        {
            using var resp = await httpClient.DeleteAsync($"api/stories/drafts/{draftId}", ct);

            // Only 204 counts as Deleted; any other 2xx falls through to Failed with its status
            // code.
            if (resp.StatusCode == System.Net.HttpStatusCode.NoContent)
                return new DeleteDraftClientResult.Deleted();

            // A draft already gone is reported as NotFound rather than Failed, so repeating the
            // delete is harmless for the caller.
            if (resp.StatusCode == System.Net.HttpStatusCode.NotFound)
                return new DeleteDraftClientResult.NotFound();

            if (resp.StatusCode == System.Net.HttpStatusCode.Conflict)
            {
                var blocked = await resp.Content.ReadFromJsonAsync<DeleteDraftBlockedDto>(cancellationToken: ct);
                // A 409 with an empty or partial body still yields Blocked, with reason "unknown"
                // and an empty message.
                return new DeleteDraftClientResult.Blocked(blocked?.Reason ?? "unknown", blocked?.Message ?? string.Empty);
            }

            var body = await ReadBodyExcerptAsync(resp, ct);
            logger.LogWarning("DeleteDraftAsync failed draftId={DraftId} status={Status} bodyExcerpt={Body}",
                draftId, (int)resp.StatusCode, body);
            return new DeleteDraftClientResult.Failed($"HTTP {(int)resp.StatusCode}");
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            logger.LogError(ex, "DeleteDraftAsync threw draftId={DraftId}", draftId);
            return new DeleteDraftClientResult.Failed(ex.Message);
        }
    }

    // ── Story deletion + restore ────────────────────────────────────────

    /// <summary>
    /// Calls <c>DELETE /api/stories/{id}</c>: the user delete action performs a Soft Delete and returns the Grace End
    /// date the caller should display ("your story stays restorable until X; after that it is removed permanently"). Soft
    /// Delete is not Hard Delete — the story remains restorable until <c>GraceEndsUtc</c>, after which the grace
    /// cleanup removes it permanently. Returns a successful <see cref="StoryDeleteResponseDto"/> with the grace date on
    /// success, a failed one with a normalized reason on 409 (Personal, Collective, Protected:
    /// the server decides — the client never infers authority), and a plain failure on transport / other errors.
    /// </summary>
    public async Task<StoryDeleteResponseDto> DeleteStoryAsync(int id, CancellationToken ct = default)
    {
        try
        {
            using var resp = await httpClient.DeleteAsync($"api/stories/{id}", ct);

            if (resp.IsSuccessStatusCode)
            {
                // The success body carries the concrete Permanent Deletion Date derived from operator config.
                // When no Grace End is set, GraceEndsUtc is null and the caller surfaces
                // the "until your Personal History ends" phrasing instead of a day count.
                var result = await resp.Content.ReadFromJsonAsync<StoryDeleteResultDto>(cancellationToken: ct);
                // Any 2xx is a success even if the body is absent; the grace date is then null,
                // the same as when no grace end is configured.
                return new StoryDeleteResponseDto(true, result?.GraceEndsUtc, null);
            }

            if (resp.StatusCode == System.Net.HttpStatusCode.Conflict)
            {
                var reason = await ReadConflictReasonAsync(resp, ct);
                logger.LogInformation("DeleteStoryAsync blocked storyId={StoryId} reason={Reason}", id, reason);
                // When the conflict body has no string "reason" property, the fixed reason
                // "blocked" is used so a 409 is still told apart from a plain failure, whose
                // reason is null.
                return new StoryDeleteResponseDto(false, null, reason ?? "blocked");
            }

            var body = await ReadBodyExcerptAsync(resp, ct);
            logger.LogWarning("DeleteStoryAsync failed storyId={StoryId} status={Status} bodyExcerpt={Body}",
                id, (int)resp.StatusCode, body);
            return new StoryDeleteResponseDto(false, null, null);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            logger.LogError(ex, "DeleteStoryAsync threw storyId={StoryId}", id);
            return new StoryDeleteResponseDto(false, null, null);
        }
    }

    /// <summary>Pulls the normalized "reason" property out of a 409 problem body, or null if the body doesn't expose it.</summary>
    private static async Task<string?> ReadConflictReasonAsync(HttpResponseMessage response, CancellationToken ct)
    {
        try
        {
            // The body is parsed as a generic document rather than a typed DTO so any problem
            // shape works as long as it has a top-level "reason" string.
            await using var stream = await response.Content.ReadAsStreamAsync(ct);
            using var doc = await System.Text.Json.JsonDocument.ParseAsync(stream, cancellationToken: ct);
            return doc.RootElement.TryGetProperty("reason", out var reason)
                && reason.ValueKind == System.Text.Json.JsonValueKind.String
                    ? reason.GetString()
                    : null;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Calls <c>POST /api/stories/{id}/restore</c>: restore a Grace-Period Soft Deleted story to Active while Defer
    /// Status Evaluation is still active. Returns <c>true</c> on 204, <c>false</c> on 409 (already Active, not grace
    /// eligible, Defer Status Evaluation inactive — include the reason in the body if needed) and on any transport failure.
    /// </summary>
    public async Task<bool> RestoreStoryAsync(int id, CancellationToken ct = default)
    {
        try
        {
            using var resp = await httpClient.PostAsync($"api/stories/{id}/restore", content: null, ct);
            // Any 2xx counts as restored, not only 204; every non-success status, including 409
            // and 404, collapses to false.
            return resp.IsSuccessStatusCode;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            logger.LogError(ex, "RestoreStoryAsync threw storyId={StoryId}", id);
            return false;
        }
    }

    // ── Retired-title admin cleanup ─────────────────────────────────────
    //
    // Deliberate, separate client calls for the two maintenance actions so they are NEVER
    // bundled into a normal edit save and never triggered automatically:
    //   • AdminDeleteStoryImmediateAsync — removes a retired title (no External ID / CRDT
    //     document) the moment it has no active rows.
    //   • Restore uses the existing RestoreStoryAsync (deliberate, not automatic) — no
    //     duplicate method needed.
    // Both return a simple success flag and never throw, so a failed cleanup surfaces a
    // warning without breaking a managed write (the managed transaction already committed).

    /// <summary>Calls <c>DELETE /api/admin/stories/{id}</c>: removes a retired title whose rows are all deleted,
    /// including its External ID mapping. <c>true</c> on 204, <c>false</c> on 409 (active rows remain) / 404 / transport failure.</summary>
    public async Task<bool> AdminDeleteStoryImmediateAsync(int id, CancellationToken ct = default)
    {
        try
        {
            using var resp = await httpClient.DeleteAsync($"api/admin/stories/{id}", ct);
            // Returns false rather than throwing so a failed cleanup leaves an already committed
            // write untouched.
            return resp.IsSuccessStatusCode;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            logger.LogError(ex, "AdminDeleteStoryImmediateAsync threw storyId={StoryId}", id);
            return false;
        }
    }

    /// <summary>
    /// Calls <c>GET /api/stories/drafts</c>. Empty list (not null) on
    /// failure. Unauthenticated callers should not be invoking this
    /// — the controller is <c>[Authorize]</c>-only.
    /// </summary>
    public async Task<IReadOnlyList<DraftSummaryDto>> GetMyDraftsAsync(CancellationToken ct = default)
    {
        try
        {
            // Every exception is swallowed below, so an unauthorised call looks like an empty
            // draft list.
            var drafts = await httpClient.GetFromJsonAsync<List<DraftSummaryDto>>(
                "api/stories/drafts", ct);
            return drafts ?? [];
        }
        catch
        {
            return [];
        }
    }

    /// <summary>Calls <c>GET /api/stories/drafts/owned/{storyId}</c> — a ONE-TIME deep link bootstrap. Returns the
    /// caller's own Story as its owned Draft View (with the server-issued draft id), or <c>null</c> on a non-success status:
    /// 404 (not the caller's own, or not found — deliberately indistinguishable). Callers
    /// treat <c>null</c> as "redirect to <c>/stories</c>", never as an error to render.</summary>
    public async Task<StoryDetailDto?> GetOwnedStoryAsync(int storyId, CancellationToken ct = default)
    {
        // Exceptions propagate; only a non-success status is turned into null.
        var response = await httpClient.GetAsync($"api/stories/drafts/owned/{storyId}", ct);
        if (!response.IsSuccessStatusCode)
            return null;

        return await response.Content.ReadFromJsonAsync<StoryDetailDto>(cancellationToken: ct);
    }

    /// <summary>
    /// Calls <c>GET /api/stories/drafts/{id}</c> and returns a single
    /// draft's full payload so the public StoryDetail page can render
    /// it. Caller-owned only — the API enforces
    /// ownership and returns 404 for unowned ids. Returns null on any
    /// non-2xx; the page redirects on null.
    /// </summary>
    public async Task<StoryDetailDto?> GetDraftAsync(int draftId, CancellationToken ct = default)
    {
        var response = await httpClient.GetAsync($"api/stories/drafts/{draftId}", ct);
        if (!response.IsSuccessStatusCode)
            return null;

        return await response.Content.ReadFromJsonAsync<StoryDetailDto>(cancellationToken: ct);
    }

    /// <summary>
    /// Calls <c>PUT /api/stories/drafts/{id}</c> to save the metadata
    /// form. Returns <c>true</c> on a 204 (success), <c>false</c> on
    /// any non-2xx (validation 400, ownership 404, server 5xx) so the
    /// page can show a generic save-failed banner without parsing the
    /// body. The detailed error path lives in the API's structured 400.
    /// </summary>
    public async Task<bool> UpdateDraftMetadataAsync(
        int draftId,
        UpdateDraftMetadataDto dto,
        CancellationToken ct = default)
    {
        // Exceptions from the send propagate to the caller; only non-success statuses become
        // false.
        var response = await httpClient.PutAsJsonAsync($"api/stories/drafts/{draftId}", dto, ct);
        if (!response.IsSuccessStatusCode)
        {
            var body = await ReadBodyExcerptAsync(response, ct);
            logger.LogWarning(
                "UpdateDraftMetadataAsync failed draftId={DraftId} status={Status} bodyExcerpt={Body}",
                draftId, (int)response.StatusCode, body);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Calls <c>POST /api/stories/drafts/{id}/chapters</c>;
    /// returns a <see cref="ChapterSaveResult"/> tri-state. <c>Saved</c> on 201;
    /// on 409 → <c>RedirectedToExistingDraft</c> with the existing draft id parsed
    /// from <see cref="SavedChapterPayload"/> — the caller switches the page to
    /// edit that draft instead of treating it as a save failure; <c>Failed</c> on
    /// other errors. Limit-reached still comes back as a 400 with a
    /// structured body.
    /// </summary>
    public async Task<ChapterSaveResult> AddDraftChapterAsync(int draftId, CancellationToken ct = default)
    {
        var response = await httpClient.PostAsync($"api/stories/drafts/{draftId}/chapters", content: null, ct);

        // The 409 check comes before the success check because a conflict here is a redirect with
        // a body to read, not an error to log as a failed save.
        if (response.StatusCode == System.Net.HttpStatusCode.Conflict)
        {
            SavedChapterPayload? redirect = null;
            try
            {
                redirect = await response.Content.ReadFromJsonAsync<SavedChapterPayload>(cancellationToken: ct);
            }
            catch (JsonException)
            {
                // 409 body empty / unparseable — leave redirect null
            }
            // Only a positive story id counts as a usable redirect; the chapter id is passed on as
            // parsed, so it may be zero when the body omits it.
            if (redirect is not null && redirect.StoryId > 0)
            {
                logger.LogInformation(
                    "AddDraftChapterAsync redirected draftId={DraftId} → existing draftStoryId={DraftStoryId} draftChapterId={DraftChapterId}; NOTHING was appended.",
                    draftId, redirect.StoryId, redirect.ChapterId);
                return ChapterSaveResult.RedirectedToExistingDraft(redirect.StoryId, redirect.ChapterId);
            }
            logger.LogWarning(
                "AddDraftChapterAsync got a 409 without a usable story id draftId={DraftId}; treating it as a failure.",
                draftId);
            return ChapterSaveResult.Failed;
        }

        if (!response.IsSuccessStatusCode)
        {
            var body = await ReadBodyExcerptAsync(response, ct);
            logger.LogWarning(
                "AddDraftChapterAsync failed draftId={DraftId} status={Status} bodyExcerpt={Body}",
                draftId, (int)response.StatusCode, body);
            return ChapterSaveResult.Failed;
        }

        var payload = await response.Content.ReadFromJsonAsync<AddedChapterPayload>(cancellationToken: ct);
        // A 2xx whose body is missing or has a chapter id of zero or less is reported as Failed,
        // so the caller never navigates to a chapter that does not exist.
        return payload is null || payload.ChapterId <= 0
            ? ChapterSaveResult.Failed
            : ChapterSaveResult.Saved(draftId, payload.ChapterId);
    }

    /// <summary>
    /// Calls <c>PUT /api/stories/drafts/{id}/chapters/{ch}</c> to save
    /// title + (text, wordCount).
    /// <para>
    /// Returns a <see cref="ChapterSaveResult"/> tri-state.
    /// <c>Saved</c> on 204 (draft, no change) or 200 (auto-versioned: PublicReady /
    /// Published source forked to a new draft — the caller switches the page
    /// to the returned new ids so the next save writes to the new draft).
    /// <c>RedirectedToExistingDraft</c> on 409 where the mutation target was
    /// <c>PublicReady</c> and another Draft already exists; <c>Failed</c> on
    /// every other error path.
    /// </para>
    /// </summary>
    public async Task<ChapterSaveResult> UpdateDraftChapterAsync(
        int draftId,
        int chapterId,
        UpdateDraftChapterDto dto,
        CancellationToken ct = default)
    {
        var response = await httpClient.PutAsJsonAsync(
            $"api/stories/drafts/{draftId}/chapters/{chapterId}", dto, ct);

        // Handled before the generic failure branch so a conflict returns a redirect instead of
        // being logged with a body excerpt.
        if (response.StatusCode == System.Net.HttpStatusCode.Conflict)
        {
            // PublicReady redirect — body carries the existing draft ids.
            SavedChapterPayload? redirect = null;
            try
            {
                redirect = await response.Content.ReadFromJsonAsync<SavedChapterPayload>(cancellationToken: ct);
            }
            catch (JsonException)
            {
                // 409 body empty / unparseable — leave redirect null
            }
            // Both ids must be present for the caller to switch — the 409 contract always returns both, but a missing/empty
            // chapterId would leave the caller switching to a broken /stories/drafts/{d}/chapters/0 URL. Fall through to the
            // generic Failed path so the banner surfaces and the writer can retry once the chapter resolves.
            if (redirect is not null && redirect.StoryId > 0 && redirect.ChapterId > 0)
            {
                logger.LogInformation(
                    "UpdateDraftChapterAsync redirected draftId={DraftId} chapterId={ChapterId} → existing draftStoryId={DraftStoryId} draftChapterId={DraftChapterId}; NOTHING was saved.",
                    draftId, chapterId, redirect.StoryId, redirect.ChapterId);
                return ChapterSaveResult.RedirectedToExistingDraft(redirect.StoryId, redirect.ChapterId);
            }
            logger.LogWarning(
                "UpdateDraftChapterAsync got a 409 without usable ids draftId={DraftId} chapterId={ChapterId}; treating it as a failed save.",
                draftId, chapterId);
            return ChapterSaveResult.Failed;
        }

        if (!response.IsSuccessStatusCode)
        {
            var body = await ReadBodyExcerptAsync(response, ct);
            logger.LogWarning(
                "UpdateDraftChapterAsync failed draftId={DraftId} chapterId={ChapterId} status={Status} bodyExcerpt={Body}",
                draftId, chapterId, (int)response.StatusCode, body);
            return ChapterSaveResult.Failed;
        }

        // Auto-versioned path on PublicReady — body carries the new ids so the client can switch transparently.
        if (response.StatusCode != System.Net.HttpStatusCode.NoContent)
        {
            var versioned = await response.Content.ReadFromJsonAsync<SavedChapterPayload>(cancellationToken: ct);
            if (versioned is not null && versioned.StoryId > 0 && versioned.ChapterId > 0)
            {
                logger.LogInformation(
                    "UpdateDraftChapterAsync auto-versioned draftId={DraftId} chapterId={ChapterId} → newStoryId={NewStoryId} newChapterId={NewChapterId}",
                    draftId, chapterId, versioned.StoryId, versioned.ChapterId);
                return ChapterSaveResult.Saved(versioned.StoryId, versioned.ChapterId);
            }
        }

        // 204 draft-no-change: the ids stay as they were.
        return ChapterSaveResult.Saved(draftId, chapterId);
    }
}
