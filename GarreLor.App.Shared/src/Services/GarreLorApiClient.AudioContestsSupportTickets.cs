using System.Globalization;
using System.Net;
using System.Net.Http.Json;
using Microsoft.Extensions.Logging;
using GarreLor.Shared.DTOs;
using GarreLor.Shared.DTOs.Admin;
using GarreLor.Shared.DTOs.Profile;
using GarreLor.Shared.DTOs.Support;
using StoryAudioProvider = GarreLor.Domain.Entities.StoryAudioProvider;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// The <c>GetJson</c> and <c>GetList</c> read helpers, and the client's endpoints for
/// profile details, reading progress, voices and story audio, audio discovery, the assistant,
/// search-index administration, the test championship, contests, writer terms, support tickets,
/// help categories and verified-voice requests. Like the rest of the client, reads answer
/// null or an empty list on failure and writes answer false or null; nothing throws except
/// <see cref="SubmitTestChallengeAttemptAsync"/>, whose contract is to throw.
/// </summary>
public partial class GarreLorApiClient : IGarreLorApiClient
{
    /// <summary>
    /// Ids are formatted with the invariant culture so the digits in a URL never depend on the
    /// current culture.
    /// </summary>
    private static string Inv(int value) => value.ToString(CultureInfo.InvariantCulture);

    /// <summary>
    /// Every failure reads as default: a 404, any other refused status, a transport error,
    /// unreadable JSON and a cancelled token alike. Only the 404 goes unlogged.
    /// </summary>
    private async Task<T?> GetJson<T>(string url, CancellationToken ct)
    {
        try
        {
            using var response = await httpClient.GetAsync(url, ct);
            // 404 is the normal "there is none" answer and is not logged.
            if (response.StatusCode == HttpStatusCode.NotFound) return default;
            // Every refused status other than 404 is logged with its numeric code.
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning("GET {Url} got {Status}.", url, (int)response.StatusCode);
                return default;
            }
            // A body of JSON null also yields default, which callers cannot tell apart from a 404.
            return await response.Content.ReadFromJsonAsync<T>(ct);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "GET {Url} failed", url);
            return default;
        }
    }

    /// <summary>
    /// A failed read and a real empty list both come back as an empty array.
    /// </summary>
    private async Task<IReadOnlyList<T>> GetList<T>(string url, CancellationToken ct) =>
        await GetJson<List<T>>(url, ct) ?? (IReadOnlyList<T>)Array.Empty<T>();

    // ── Profile ────────────────────────────────────────────────────────

    public Task<bool> UpdateProfileDetailsAsync(UpdateProfileDetailsDto dto, CancellationToken ct = default) =>
        PatchJsonOk("api/profile/details", dto, ct);

    /// <summary>
    /// The highlight ids are copied into an array for the request body, in the caller's order.
    /// </summary>
    public Task<bool> SetProfileHighlightsAsync(IReadOnlyList<int> storyIds, CancellationToken ct = default) =>
        PutJsonOk("api/profile/highlights", new SetProfileHighlightsRequestDto(storyIds.ToArray()), ct);

    // ── Reading progress ───────────────────────────────────────────────

    public Task<MyStoryReadingProgressDto?> ReportReadingProgressAsync(int storyId, int percentComplete, bool isCompleted,
        int? page = null, int? chapterId = null, int? characterOffset = null, int? audioPercentComplete = null,
        bool? isAudioCompleted = null, int? listeningChapterId = null, double? listeningPositionSeconds = null,
        CancellationToken ct = default) =>
        PostJson<MyStoryReadingProgressDto>(
            $"api/users/me/reading-progress/{Inv(storyId)}",
            new ReportReadingProgressDto(percentComplete, isCompleted, page, chapterId, characterOffset,
                audioPercentComplete, isAudioCompleted, listeningChapterId, listeningPositionSeconds),
            ct);

    public Task<MyStoryReadingProgressDto?> GetMyReadingProgressAsync(int storyId, CancellationToken ct = default) =>
        GetJson<MyStoryReadingProgressDto>($"api/users/me/reading-progress/{Inv(storyId)}", ct);

    public Task<IReadOnlyList<StoryWithProgressDto>> GetAllMyReadingProgressAsync(CancellationToken ct = default) =>
        GetList<StoryWithProgressDto>("api/users/me/reading-progress", ct);

    // ── Voices and story audio ─────────────────────────────────────────

    public Task<IReadOnlyList<VoiceDto>> GetVoicesAsync(string language, string? provider = null, CancellationToken ct = default)
    {
        var url = $"api/voices?language={Uri.EscapeDataString(language)}";
        // A blank provider means no provider filter, the same as null.
        if (!string.IsNullOrWhiteSpace(provider)) url += $"&provider={Uri.EscapeDataString(provider)}";
        return GetList<VoiceDto>(url, ct);
    }

    /// <summary>The sample comes back as audio bytes and is handed on as a data URI of its content type.</summary>
    public async Task<string?> GetVoiceSampleDataUrlAsync(string voiceShortName, CancellationToken ct = default)
    {
        try
        {
            // The short name is escaped because it forms a path segment.
            using var response = await httpClient.GetAsync($"api/voices/{Uri.EscapeDataString(voiceShortName)}/sample", ct);
            // Unlike GetJson, a refused status here is not logged.
            if (!response.IsSuccessStatusCode) return null;
            var bytes = await response.Content.ReadAsByteArrayAsync(ct);
            // An empty body counts as no sample rather than producing a data URI with nothing in
            // it.
            if (bytes.Length == 0) return null;
            // When the response has no Content-Type, the sample is labelled audio/mpeg. Base64
            // turns every 3 bytes into 4 characters, so a 30,000-byte sample becomes a
            // 40,000-character payload.
            var contentType = response.Content.Headers.ContentType?.MediaType ?? "audio/mpeg";
            return $"data:{contentType};base64,{Convert.ToBase64String(bytes)}";
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "GetVoiceSampleDataUrlAsync failed voice={Voice}", voiceShortName);
            return null;
        }
    }

    /// <summary>
    /// When no provider is given, the request asks for StoryAudioProvider.Azure.
    /// </summary>
    public async Task<bool> EnableAudioForStoryAsync(int storyId, string voiceName, StoryAudioProvider provider = StoryAudioProvider.Azure,
        string? model = null, CancellationToken ct = default) =>
        await SendAudioRequestAsync($"api/audio/enable/{Inv(storyId)}", new EnableAudioRequestDto(voiceName, provider, model), ct);

    public async Task<bool> RegenerateAudioForStoryAsync(int storyId, string voiceName,
        StoryAudioProvider provider = StoryAudioProvider.Azure, string? model = null, CancellationToken ct = default) =>
        await SendAudioRequestAsync($"api/audio/regenerate/{Inv(storyId)}", new EnableAudioRequestDto(voiceName, provider, model), ct);

    /// <summary>
    /// Only the status decides the result, and the response body is never read. Enable and
    /// regenerate send the same body and differ only by endpoint.
    /// </summary>
    private async Task<bool> SendAudioRequestAsync(string url, EnableAudioRequestDto body, CancellationToken ct)
    {
        try
        {
            // Mutations go through MutationClient.
            using var response = await MutationClient.PostAsJsonAsync(url, body, ct);
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning("POST {Url} got {Status}.", url, (int)response.StatusCode);
            }
            return response.IsSuccessStatusCode;
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "POST {Url} failed", url);
            return false;
        }
    }

    public Task<StoryAudioDto?> GetStoryAudioAsync(int storyId, int? audioId = null, CancellationToken ct = default) =>
        GetJson<StoryAudioDto>(WithAudioId($"api/stories/{Inv(storyId)}/audio", audioId), ct);

    public Task<StoryAudioDto?> GetMyStoryAudioAsync(int storyId, int? audioId = null, CancellationToken ct = default) =>
        GetJson<StoryAudioDto>(WithAudioId($"api/stories/{Inv(storyId)}/audio/mine", audioId), ct);

    /// <summary>
    /// The audioId parameter is appended with '?', so this is only for URLs that have no query yet.
    /// </summary>
    private static string WithAudioId(string url, int? audioId) =>
        audioId.HasValue ? url + "?audioId=" + Inv(audioId.Value) : url;

    public Task<InstalmentNarrationOverviewDto?> GetInstalmentNarrationAsync(int storyId, CancellationToken ct = default) =>
        GetJson<InstalmentNarrationOverviewDto>($"api/stories/{Inv(storyId)}/narration", ct);

    /// <summary>A refusal carries the server's error code; a transport failure carries "transport".</summary>
    public async Task<NarrateInstalmentsOutcome> NarrateInstalmentsAsync(int storyId, NarrateInstalmentsRequestDto request,
        CancellationToken ct = default)
    {
        try
        {
            using var response = await MutationClient.PostAsJsonAsync($"api/stories/{Inv(storyId)}/narration", request, ct);
            if (response.IsSuccessStatusCode)
            {
                // A success whose body is JSON null still counts as accepted, with a null result.
                var result = await response.Content.ReadFromJsonAsync<NarrateInstalmentsResultDto>(ct);
                return new NarrateInstalmentsOutcome(true, null, result);
            }
            // The error code is read from the body before the status is logged. When no code can
            // be parsed, the fallback is built from the status, so a 503 with an empty body reads
            // as "http_503".
            var error = TryParseErrorCode(await response.Content.ReadAsStringAsync(ct));
            logger.LogWarning("NarrateInstalmentsAsync storyId={StoryId} got {Status} error={Error}.",
                storyId, (int)response.StatusCode, error);
            return new NarrateInstalmentsOutcome(false, error ?? $"http_{(int)response.StatusCode}");
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "NarrateInstalmentsAsync failed storyId={StoryId}", storyId);
            // This catch also covers a cancelled call and an unreadable success body. In both
            // cases the caller sees "transport" even if the server may already have accepted the
            // narration.
            return new NarrateInstalmentsOutcome(false, "transport");
        }
    }

    /// <summary>409 "shared_with_another_version" means the audio row serves another version too.</summary>
    public async Task<AdminRegenerateAudioResult> AdminRegenerateAudioAsync(int storyId, CancellationToken ct = default)
    {
        try
        {
            // The regenerate request is a POST with no body; the story id in the path is all it
            // carries.
            using var response = await MutationClient.PostAsync($"api/admin/audio/{Inv(storyId)}/regenerate", content: null, ct);
            if (response.IsSuccessStatusCode) return AdminRegenerateAudioResult.Enqueued;
            var error = TryParseErrorCode(await response.Content.ReadAsStringAsync(ct));
            logger.LogWarning("AdminRegenerateAudioAsync storyId={StoryId} got {Status} error={Error}.",
                storyId, (int)response.StatusCode, error);
            // Only a 409 that carries exactly this error code maps to SharedWithAnotherVersion.
            // Any other 409, and every other refusal, reads as Failed.
            return response.StatusCode == HttpStatusCode.Conflict && error == "shared_with_another_version"
                ? AdminRegenerateAudioResult.SharedWithAnotherVersion
                : AdminRegenerateAudioResult.Failed;
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "AdminRegenerateAudioAsync failed storyId={StoryId}", storyId);
            return AdminRegenerateAudioResult.Failed;
        }
    }

    public Task<IReadOnlyList<RemovedElevenLabsVoiceDto>> GetRemovedElevenLabsVoicesAsync(CancellationToken ct = default) =>
        GetList<RemovedElevenLabsVoiceDto>("api/admin/voices/elevenlabs/removed", ct);

    // ── Audio discovery ────────────────────────────────────────────────

    public Task<IReadOnlyList<StoryDto>> GetAudioStoriesAsync(string language, int limit = 8,
        CancellationToken ct = default, bool? includeAi = null) =>
        GetList<StoryDto>(WithIncludeAi($"api/stories/audio?language={Uri.EscapeDataString(language)}&limit={Inv(limit)}", includeAi), ct);

    public Task<StoryOfTheDayDto?> GetStoryOfTheDayAsync(string language, CancellationToken ct = default) =>
        GetJson<StoryOfTheDayDto>($"api/stories/story-of-the-day?language={Uri.EscapeDataString(language)}", ct);

    public Task<IReadOnlyList<StoryDto>> GetRecommendedAudioStoriesAsync(string language, int limit = 10,
        string? anonId = null, CancellationToken ct = default, bool? includeAi = null)
    {
        var url = $"api/recommendations/audio?language={Uri.EscapeDataString(language)}&limit={Inv(limit)}";
        // A blank anonId is left out of the query.
        if (!string.IsNullOrWhiteSpace(anonId)) url += $"&anonId={Uri.EscapeDataString(anonId)}";
        return GetList<StoryDto>(WithIncludeAi(url, includeAi), ct);
    }

    /// <summary>
    /// The includeAi parameter is appended with '&amp;', so the URL must already have a query
    /// string; both callers start one with language. The values are written lowercase because
    /// bool.ToString would give "True".
    /// </summary>
    private static string WithIncludeAi(string url, bool? includeAi) =>
        includeAi.HasValue ? url + "&includeAi=" + (includeAi.Value ? "true" : "false") : url;

    // ── Assistant ──────────────────────────────────────────────────────

    public Task<AssistantSessionDto?> GetAssistantSessionAsync(string deviceId, CancellationToken ct = default) =>
        GetJson<AssistantSessionDto>(deviceId is null ? "api/assistant/session" : $"api/assistant/session?deviceId={Uri.EscapeDataString(deviceId)}", ct);

    /// <summary>
    /// The consent call sends no body.
    /// </summary>
    public Task<bool> PostAssistantConsentAsync(CancellationToken ct = default) =>
        PostJsonOk("api/assistant/consent", null, ct);

    // ── Search index administration ────────────────────────────────────

    public Task<SearchIndexOperationStartDto?> ReindexSearchAsync(CancellationToken ct = default) =>
        StartSearchOperationAsync("api/admin/search/reindex", ct);

    public Task<SearchIndexStatsDto?> GetSearchStatsAsync(CancellationToken ct = default) =>
        GetJson<SearchIndexStatsDto>("api/admin/search/stats", ct);

    public Task<SearchIndexOperationStartDto?> PurgeSearchOrphansAsync(CancellationToken ct = default) =>
        StartSearchOperationAsync("api/admin/search/purge-orphans", ct);

    public Task<SearchIndexOperationStartDto?> RebuildSearchIndexAsync(CancellationToken ct = default) =>
        StartSearchOperationAsync("api/admin/search/rebuild", ct);

    public Task<SearchIndexOperationDto?> GetSearchOperationAsync(int id, CancellationToken ct = default) =>
        GetJson<SearchIndexOperationDto>($"api/admin/search/operations/{Inv(id)}", ct);

    public Task<IReadOnlyList<SearchIndexOperationDto>> ListSearchOperationsAsync(int take = 10, CancellationToken ct = default) =>
        GetList<SearchIndexOperationDto>($"api/admin/search/operations?take={Inv(take)}", ct);

    private async Task<SearchIndexOperationStartDto?> StartSearchOperationAsync(string url, CancellationToken ct)
    {
        try
        {
            // Each search operation is started by a body-less POST. A refused start is logged and
            // returns null, with no error code passed on.
            using var response = await MutationClient.PostAsync(url, content: null, ct);
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning("POST {Url} got {Status}.", url, (int)response.StatusCode);
                return null;
            }
            return await response.Content.ReadFromJsonAsync<SearchIndexOperationStartDto>(ct);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "POST {Url} failed", url);
            return null;
        }
    }

    // ── Test championship ──────────────────────────────────────────────

    public Task<IReadOnlyList<TestChallengeDto>> GetTestChallengesAsync(CancellationToken ct = default) =>
        GetList<TestChallengeDto>("api/test-challenges", ct);

    /// <summary>Throws on a refused or failed submit, so the form can show why.</summary>
    public async Task<TestChallengeAttemptDto> SubmitTestChallengeAttemptAsync(SubmitTestChallengeAttemptRequest request,
        CancellationToken ct = default)
    {
        // There is no try here, so transport errors, cancellation and JSON errors reach the caller
        // unchanged.
        using var response = await MutationClient.PostAsJsonAsync("api/test-challenges/attempts", request, ct);
        // A refusal throws HttpRequestException before the body is read.
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<TestChallengeAttemptDto>(ct)
               ?? throw new InvalidOperationException("The test-challenge attempt response had no body.");
    }

    /// <summary>
    /// When no take is given, up to 500 feedback rows are asked for in one call.
    /// </summary>
    public Task<IReadOnlyList<TestChallengeAttemptAdminDto>> GetTestChallengeAdminFeedbackAsync(int take = 500,
        CancellationToken ct = default) =>
        GetList<TestChallengeAttemptAdminDto>($"api/admin/test-challenges/feedback?take={Inv(take)}", ct);

    // ── Contests ───────────────────────────────────────────────────────

    public Task<IReadOnlyList<ContestSummaryDto>> ListPublishedContestsAsync(CancellationToken ct = default) =>
        GetList<ContestSummaryDto>("api/contests", ct);

    /// <summary>
    /// The year is formatted with the invariant culture and the slug is escaped, so both stay
    /// separate path segments.
    /// </summary>
    public Task<ContestDetailDto?> GetPublishedContestAsync(int year, string slug, CancellationToken ct = default) =>
        GetJson<ContestDetailDto>($"api/contests/{Inv(year)}/{Uri.EscapeDataString(slug)}", ct);

    public Task<IReadOnlyList<ContestAdminListItemDto>> ListAdminContestsAsync(CancellationToken ct = default) =>
        GetList<ContestAdminListItemDto>("api/admin/contests", ct);

    public Task<ContestAdminDto?> GetAdminContestAsync(int id, CancellationToken ct = default) =>
        GetJson<ContestAdminDto>($"api/admin/contests/{Inv(id)}", ct);

    public Task<ContestAdminDto?> CreateAdminContestAsync(SaveContestRequest request, CancellationToken ct = default) =>
        PostJson<ContestAdminDto>("api/admin/contests", request, ct);

    public Task<ContestAdminDto?> UpdateAdminContestAsync(int id, SaveContestRequest request, CancellationToken ct = default) =>
        PutJson<ContestAdminDto>($"api/admin/contests/{Inv(id)}", request, ct);

    public Task<bool> PublishContestAsync(int id, bool sendPushNotification, CancellationToken ct = default) =>
        PostJsonOk($"api/admin/contests/{Inv(id)}/publish", new PublishContestRequest(sendPushNotification), ct);

    public Task<bool> UnpublishContestAsync(int id, CancellationToken ct = default) =>
        PostJsonOk($"api/admin/contests/{Inv(id)}/unpublish", null, ct);

    public Task<bool> DeleteContestAsync(int id, CancellationToken ct = default) =>
        DeleteOk($"api/admin/contests/{Inv(id)}", ct);

    /// <summary>
    /// The whole jury list is the PUT body.
    /// </summary>
    public Task<ContestAdminDto?> ReplaceContestJuryAsync(int id, IReadOnlyList<SaveContestJuryMemberRequest> jury,
        CancellationToken ct = default) =>
        PutJson<ContestAdminDto>($"api/admin/contests/{Inv(id)}/jury", jury, ct);

    /// <summary>
    /// The image kind is escaped as a path segment.
    /// </summary>
    public Task<ContestImageUploadResult?> UploadContestImageAsync(int id, string kind, Stream fileStream,
        string fileName, CancellationToken ct = default) =>
        UploadContestFileAsync($"api/admin/contests/{Inv(id)}/images/{Uri.EscapeDataString(kind)}", fileStream, fileName, ct);

    public Task<bool> DeleteContestImageAsync(int id, string kind, CancellationToken ct = default) =>
        DeleteOk($"api/admin/contests/{Inv(id)}/images/{Uri.EscapeDataString(kind)}", ct);

    public Task<ContestImageUploadResult?> UploadContestJuryPhotoAsync(int juryMemberId, Stream fileStream,
        string fileName, CancellationToken ct = default) =>
        UploadContestFileAsync($"api/admin/contests/jury/{Inv(juryMemberId)}/photo", fileStream, fileName, ct);

    public Task<bool> DeleteContestJuryPhotoAsync(int juryMemberId, CancellationToken ct = default) =>
        DeleteOk($"api/admin/contests/jury/{Inv(juryMemberId)}/photo", ct);

    private async Task<ContestImageUploadResult?> UploadContestFileAsync(string url, Stream fileStream, string fileName,
        CancellationToken ct)
    {
        try
        {
            using var content = new MultipartFormDataContent();
            AddFilePart(content, fileStream, fileName, contentType: null);
            // Uploads go through UploadClient, while other writes go through MutationClient.
            using var response = await UploadClient.PostAsync(url, content, ct);
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning("Upload {Url} got {Status}.", url, (int)response.StatusCode);
                return null;
            }
            return await response.Content.ReadFromJsonAsync<ContestImageUploadResult>(ct);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "Upload {Url} failed", url);
            return null;
        }
    }

    // ── Writer terms ───────────────────────────────────────────────────

    public Task<WriterTermsAcceptanceDto?> GetWriterTermsAcceptanceAsync(CancellationToken ct = default) =>
        GetJson<WriterTermsAcceptanceDto>("api/writer-terms/acceptance", ct);

    public Task<AcceptWriterTermsResponse?> AcceptWriterTermsAsync(int acceptedVersion, CancellationToken ct = default) =>
        PostJson<AcceptWriterTermsResponse>("api/writer-terms/accept", new AcceptWriterTermsRequest(acceptedVersion), ct);

    // ── Support tickets ────────────────────────────────────────────────

    public Task<IReadOnlyList<SupportTicketDto>> GetMyTicketsAsync(CancellationToken ct = default) =>
        GetList<SupportTicketDto>("api/support/tickets", ct);

    /// <summary>
    /// The id or reference is escaped as one path segment, so a '/' inside it cannot change the
    /// route.
    /// </summary>
    public Task<SupportTicketDetailDto?> GetSupportTicketAsync(string idOrReference, CancellationToken ct = default) =>
        GetJson<SupportTicketDetailDto>($"api/support/tickets/{Uri.EscapeDataString(idOrReference)}", ct);

    public Task<SupportTicketMessageDto?> AddSupportTicketMessageAsync(int ticketId, CreateSupportTicketMessageRequest request,
        CancellationToken ct = default) =>
        PostJson<SupportTicketMessageDto>($"api/support/tickets/{Inv(ticketId)}/messages", request, ct);

    /// <summary>
    /// The e-mail and the token travel in the query string, and each is escaped on its own.
    /// </summary>
    public Task<SupportTicketDetailDto?> GetAnonymousSupportTicketAsync(string reference, string email, string token,
        CancellationToken ct = default) =>
        GetJson<SupportTicketDetailDto>(AnonymousTicketUrl(reference, email, token, null), ct);

    /// <summary>
    /// The suffix sits between the reference and the query, giving
    /// ".../anonymous/{reference}/messages?email=...&amp;token=...". A null suffix leaves the
    /// ticket's own address.
    /// </summary>
    public Task<SupportTicketMessageDto?> AddAnonymousSupportTicketMessageAsync(string reference, string email, string token,
        CreateSupportTicketMessageRequest request, CancellationToken ct = default) =>
        PostJson<SupportTicketMessageDto>(AnonymousTicketUrl(reference, email, token, "/messages"), request, ct);

    /// <summary>The reference, the e-mail and the token together open a guest's ticket.</summary>
    private static string AnonymousTicketUrl(string reference, string email, string token, string? suffix) =>
        $"api/support/tickets/anonymous/{Uri.EscapeDataString(reference)}{suffix}" +
        $"?email={Uri.EscapeDataString(email)}&token={Uri.EscapeDataString(token)}";

    /// <summary>
    /// Items may be missing from the body. A missing list reads as an empty one, and a missing
    /// total reads as 0.
    /// </summary>
    private sealed record ModeratorTicketsResponse(List<SupportTicketDto>? Items, int Total);

    /// <summary>A failed load reads as an empty page at the requested skip and take.</summary>
    public async Task<ModeratorTicketsPage> GetModeratorTicketsAsync(string? status, string? topic, int skip = 0, int take = 50,
        CancellationToken ct = default)
    {
        // Skip and take are always sent. Status and topic are added only when they are not blank.
        var url = $"api/moderation/tickets?skip={Inv(skip)}&take={Inv(take)}";
        if (!string.IsNullOrWhiteSpace(status)) url += $"&status={Uri.EscapeDataString(status)}";
        if (!string.IsNullOrWhiteSpace(topic)) url += $"&topic={Uri.EscapeDataString(topic)}";
        var page = await GetJson<ModeratorTicketsResponse>(url, ct);
        // The page echoes the requested skip and take, not values from the server. For example, a
        // failed load at skip 50, take 50 gives no items, a total of 0, skip 50 and take 50.
        return new ModeratorTicketsPage(page?.Items ?? [], page?.Total ?? 0, skip, take);
    }

    public Task<SupportTicketDetailDto?> GetModeratorTicketAsync(int id, CancellationToken ct = default) =>
        GetJson<SupportTicketDetailDto>($"api/moderation/tickets/{Inv(id)}", ct);

    public Task<SupportTicketDto?> UpdateModeratorTicketAsync(int id, UpdateSupportTicketRequest request,
        CancellationToken ct = default) =>
        PutJson<SupportTicketDto>($"api/moderation/tickets/{Inv(id)}", request, ct);

    // ── Help corpus administration ─────────────────────────────────────

    public Task<IReadOnlyList<HelpCategoryDto>> ListAdminHelpCategoriesAsync(CancellationToken ct = default) =>
        GetList<HelpCategoryDto>("api/admin/help/categories", ct);

    public Task<HelpCategoryDto?> CreateAdminHelpCategoryAsync(UpsertHelpCategoryRequest req, CancellationToken ct = default) =>
        PostJson<HelpCategoryDto>("api/admin/help/categories", req, ct);

    public Task<HelpCategoryDto?> UpdateAdminHelpCategoryAsync(int id, UpsertHelpCategoryRequest req,
        CancellationToken ct = default) =>
        PutJson<HelpCategoryDto>($"api/admin/help/categories/{Inv(id)}", req, ct);

    public Task<bool> DeleteAdminHelpCategoryAsync(int id, CancellationToken ct = default) =>
        DeleteOk($"api/admin/help/categories/{Inv(id)}", ct);

    // ── Verified-voice requests ────────────────────────────────────────

    public Task<IReadOnlyList<AdminVoiceRequestRowDto>> GetVoiceRequestsAsync(CancellationToken ct = default) =>
        GetList<AdminVoiceRequestRowDto>("api/admin/voice-requests", ct);

    /// <summary>
    /// Voice requests are keyed by author id, and approve and deny both send no body.
    /// </summary>
    public Task<bool> ApproveVoiceRequestAsync(int authorId, CancellationToken ct = default) =>
        PostJsonOk($"api/admin/voice-requests/{Inv(authorId)}/approve", null, ct);

    public Task<bool> DenyVoiceRequestAsync(int authorId, CancellationToken ct = default) =>
        PostJsonOk($"api/admin/voice-requests/{Inv(authorId)}/deny", null, ct);
}
