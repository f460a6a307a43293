/*
 * Wraps the application's REST endpoints for notifications, notification, newsletter and
 * release-notes preferences, reader customisation and gift links, trophies, and newsletter admin
 * statistics, all through the shared httpClient and logger fields. Each method builds a relative
 * URL, sends one request and maps the response to a simple result. Failure handling varies by
 * group. Notification and trophy calls log and return false, zero or an empty list, and let
 * cancellation reach the caller. Several preference and reader calls swallow every exception. Some
 * setters and savers let exceptions propagate. The admin calls throw an HttpRequestException that
 * carries the status code.
 */
using System.Net;
using System.Net.Http.Json;
using Microsoft.Extensions.Logging;
using GarreLor.Shared.DTOs;
using GarreLor.Shared.DTOs.Reader;
using GarreLor.Shared.DTOs.Trophies;

namespace GarreLor.App.Shared.Services;

public partial class GarreLorApiClient : IGarreLorApiClient
{
    /// <summary>
    /// POST /api/notifications/read-all — marks every notification of the
    /// current user as read. Returns false on any non-success or failure.
    /// </summary>
    public async Task<bool> MarkAllNotificationsReadAsync(CancellationToken ct = default)
    {
        // The two catch filters both exclude OperationCanceledException, so cancellation
        // propagates to the caller. The filters are tested in order, so an exception that
        // IsTransientNetworkException accepts is logged as a Warning, and any other exception
        // falls to the Error branch.
        try
        {
            // A null content argument sends the POST with no body. The using declaration disposes
            // the response when the method exits, which is after the body excerpt has been read.
            using var response = await httpClient.PostAsync("api/notifications/read-all", null, ct);
            if (!response.IsSuccessStatusCode)
            {
                // The excerpt is read while the response is still undisposed, so it must stay
                // inside this using scope.
                var body = await ReadBodyExcerptAsync(response, ct);
                logger.LogWarning(
                    "MarkAllNotificationsReadAsync failed status={Status} bodyExcerpt={Body}",
                    (int)response.StatusCode, body);
                return false;
            }
            return true;
        }
        catch (Exception ex) when (ex is not OperationCanceledException && IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex, "MarkAllNotificationsReadAsync transient network failure — caller can retry.");
            return false;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            logger.LogError(ex, "MarkAllNotificationsReadAsync threw");
            return false;
        }
    }

    /// <summary>
    /// DELETE /api/notifications/{id} — dismiss a single notification.
    /// Returns false on any non-success or failure.
    /// </summary>
    public async Task<bool> DismissNotificationAsync(int notificationId, CancellationToken ct = default)
    {
        try
        {
            // The id is an int, so it is interpolated without escaping. A zero or negative id is
            // still sent, and the server decides the outcome.
            using var response = await httpClient.DeleteAsync($"api/notifications/{notificationId}", ct);
            if (!response.IsSuccessStatusCode)
            {
                var body = await ReadBodyExcerptAsync(response, ct);
                logger.LogWarning(
                    "DismissNotificationAsync failed notificationId={NotificationId} status={Status} bodyExcerpt={Body}",
                    notificationId, (int)response.StatusCode, body);
                return false;
            }
            return true;
        }
        catch (Exception ex) when (ex is not OperationCanceledException && IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex, "DismissNotificationAsync transient network failure notificationId={NotificationId} — caller can retry.", notificationId);
            return false;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            logger.LogError(ex, "DismissNotificationAsync threw notificationId={NotificationId}", notificationId);
            return false;
        }
    }

    /// <summary>
    /// DELETE /api/notifications/read — bulk dismiss every read
    /// notification for the current user. Returns the dismissed count,
    /// or zero on any failure.
    /// </summary>
    public async Task<int> DismissReadNotificationsAsync(CancellationToken ct = default)
    {
        try
        {
            // This DELETE goes to the fixed segment "read" under the same route family as the
            // single-id DELETE in DismissNotificationAsync.
            using var response = await httpClient.DeleteAsync("api/notifications/read", ct);
            if (!response.IsSuccessStatusCode)
            {
                var body = await ReadBodyExcerptAsync(response, ct);
                logger.LogWarning(
                    "DismissReadNotificationsAsync failed status={Status} bodyExcerpt={Body}",
                    (int)response.StatusCode, body);
                return 0;
            }
            // A malformed body throws inside the try and lands in one of the catches, so the
            // caller gets 0. A JSON null body gives a null result, which also becomes 0.
            var result = await response.Content.ReadFromJsonAsync<DismissReadResultDto>(ct);
            return result?.DismissedCount ?? 0;
        }
        catch (Exception ex) when (ex is not OperationCanceledException && IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex, "DismissReadNotificationsAsync transient network failure — caller can retry.");
            return 0;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            logger.LogError(ex, "DismissReadNotificationsAsync threw");
            return 0;
        }
    }

    /// <summary>
    /// Zero is returned both for "no unread notifications" and for every handled failure, so
    /// callers cannot tell the two apart from the value alone.
    /// </summary>
    public async Task<int> GetUnreadNotificationCountAsync(CancellationToken ct = default)
    {
        // Failures other than cancellation are logged and reported as zero.
        try
        {
            using var response = await httpClient.GetAsync("api/notifications/unread-count", ct);
            if (!response.IsSuccessStatusCode)
            {
                var body = await ReadBodyExcerptAsync(response, ct);
                logger.LogWarning(
                    "GetUnreadNotificationCountAsync failed status={Status} bodyExcerpt={Body}",
                    (int)response.StatusCode, body);
                return 0;
            }
            // If the body deserialises to null, the null-conditional access and ?? turn it into 0
            // rather than throwing.
            var result = await response.Content.ReadFromJsonAsync<UnreadCountDto>(ct);
            return result?.Count ?? 0;
        }
        catch (Exception ex) when (ex is not OperationCanceledException && IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex, "GetUnreadNotificationCountAsync transient network failure — returning zero.");
            return 0;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            logger.LogError(ex, "GetUnreadNotificationCountAsync threw");
            return 0;
        }
    }

    /// <summary>
    /// This method has no transient-network branch, so every non-cancellation failure is logged at
    /// Error level. Callers always get a list they can enumerate without a null check.
    /// </summary>
    public async Task<IReadOnlyList<NotificationPreferenceDto>> GetNotificationPreferencesAsync(CancellationToken ct = default)
    {
        try
        {
            using var response = await httpClient.GetAsync("api/notifications/preferences", ct);
            if (!response.IsSuccessStatusCode)
            {
                var body = await ReadBodyExcerptAsync(response, ct);
                logger.LogWarning(
                    "GetNotificationPreferencesAsync failed status={Status} bodyExcerpt={Body}",
                    (int)response.StatusCode, body);
                return Array.Empty<NotificationPreferenceDto>();
            }
            // A JSON null body becomes a new empty list. A failed status returns Array.Empty
            // instead, and both satisfy IReadOnlyList.
            return await response.Content.ReadFromJsonAsync<List<NotificationPreferenceDto>>(ct) ?? new List<NotificationPreferenceDto>();
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            logger.LogError(ex, "GetNotificationPreferencesAsync threw");
            return Array.Empty<NotificationPreferenceDto>();
        }
    }

    /// <summary>
    /// The whole collection goes in one PUT body. An empty collection is still sent, and
    /// prefs.Count is recorded in both failure logs.
    /// </summary>
    public async Task<bool> SetNotificationPreferencesAsync(IReadOnlyCollection<NotificationPreferenceDto> prefs, CancellationToken ct = default)
    {
        try
        {
            using var response = await httpClient.PutAsJsonAsync("api/notifications/preferences", (IReadOnlyCollection<NotificationPreferenceDto>)prefs, ct);
            if (!response.IsSuccessStatusCode)
            {
                var body = await ReadBodyExcerptAsync(response, ct);
                logger.LogWarning(
                    "SetNotificationPreferencesAsync failed prefCount={Count} status={Status} bodyExcerpt={Body}",
                    prefs.Count, (int)response.StatusCode, body);
                return false;
            }
            return true;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            logger.LogError(ex, "SetNotificationPreferencesAsync threw prefCount={Count}", prefs.Count);
            return false;
        }
    }

    /// <summary>
    /// Newsletter preferences GET. Swallows failures and returns null so
    /// the caller's page load isn't broken.
    /// </summary>
    public async Task<NewsletterPreferencesDto?> GetNewsletterPreferencesAsync(CancellationToken ct = default)
    {
        // GetFromJsonAsync throws HttpRequestException on a non-success status, so a 404 or 500
        // ends in the bare catch. That catch also absorbs cancellation and JSON errors and logs
        // nothing, so every failure reads as null.
        try
        {
            return await httpClient.GetFromJsonAsync<NewsletterPreferencesDto>(
                "api/users/me/newsletter-preferences", ct);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// PUT of the newsletter preferences update.
    /// </summary>
    public async Task<bool> SetNewsletterPreferencesAsync(
        NewsletterPreferencesUpdateDto update,
        CancellationToken ct = default)
    {
        // There is no try here: network errors and cancellation propagate to the caller, and only
        // a non-success status becomes false.
        using var response = await httpClient.PutAsJsonAsync(
            "api/users/me/newsletter-preferences", update, ct);
        return response.IsSuccessStatusCode;
    }

    /// <summary>
    /// POST to dismiss the newsletter opt-in banner.
    /// </summary>
    public async Task<bool> DismissNewsletterOptInBannerAsync(CancellationToken ct = default)
    {
        // content: null sends an empty POST. The result reflects only the status code, and
        // exceptions propagate.
        using var response = await httpClient.PostAsync(
            "api/users/me/newsletter-preferences/dismiss-banner", content: null, ct);
        return response.IsSuccessStatusCode;
    }

    /// <summary>
    /// This follows the same pattern as GetNewsletterPreferencesAsync: any exception, including a
    /// non-success status or cancellation, yields null with nothing logged.
    /// </summary>
    public async Task<ReleaseNotesPreferenceDto?> GetReleaseNotesPreferenceAsync(CancellationToken ct = default)
    {
        try
        {
            return await httpClient.GetFromJsonAsync<ReleaseNotesPreferenceDto>(
                "api/users/me/release-notes-preferences", ct);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// As with SetNewsletterPreferencesAsync, false means the server answered with a non-success
    /// status, and transport exceptions propagate.
    /// </summary>
    public async Task<bool> SetReleaseNotesPreferenceAsync(
        ReleaseNotesPreferenceUpdateDto update,
        CancellationToken ct = default)
    {
        using var response = await httpClient.PutAsJsonAsync(
            "api/users/me/release-notes-preferences", update, ct);
        return response.IsSuccessStatusCode;
    }

    #region Reader customisation — ornaments + per-story

    /// <summary>
    /// There are two empty outcomes: a JSON null body gives a new List, and any exception gives
    /// Array.Empty. Callers see an empty list either way.
    /// </summary>
    public async Task<IReadOnlyList<ReaderOrnamentDto>> GetReaderOrnamentsAsync(CancellationToken ct = default)
    {
        try
        {
            return await httpClient.GetFromJsonAsync<List<ReaderOrnamentDto>>(
                "api/reader-ornaments", ct) ?? new List<ReaderOrnamentDto>();
        }
        catch
        {
            return Array.Empty<ReaderOrnamentDto>();
        }
    }

    /// <summary>
    /// A 404 throws inside GetFromJsonAsync and returns null, so "no customisation saved" and
    /// "request failed" look the same to the caller.
    /// </summary>
    public async Task<StoryCustomizationDto?> GetStoryCustomizationAsync(int storyId, CancellationToken ct = default)
    {
        try
        {
            return await httpClient.GetFromJsonAsync<StoryCustomizationDto>(
                $"api/stories/{storyId}/customization", ct);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// The update is sent as a PUT with no exception handling. The bool reflects only the response
    /// status.
    /// </summary>
    public async Task<bool> SaveStoryCustomizationAsync(int storyId, StoryCustomizationUpdateDto update, CancellationToken ct = default)
    {
        using var response = await httpClient.PutAsJsonAsync(
            $"api/stories/{storyId}/customization", update, ct);
        return response.IsSuccessStatusCode;
    }

    /// <summary>
    /// This DELETE has no try, so exceptions propagate. A non-success status returns false.
    /// </summary>
    public async Task<bool> DeleteStoryCustomizationAsync(int storyId, CancellationToken ct = default)
    {
        using var response = await httpClient.DeleteAsync($"api/stories/{storyId}/customization", ct);
        return response.IsSuccessStatusCode;
    }

    /// <summary>
    /// EscapeDataString keeps the token a single path segment, so "a/b" becomes "a%2Fb". A null
    /// token makes EscapeDataString throw inside the try, and the bare catch turns that into null.
    /// </summary>
    public async Task<ReaderGiftDto?> GetReaderGiftAsync(string shareToken, CancellationToken ct = default)
    {
        try
        {
            return await httpClient.GetFromJsonAsync<ReaderGiftDto>(
                "api/reader-gift/" + Uri.EscapeDataString(shareToken), ct);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// This mirrors GetReaderOrnamentsAsync: a null body gives a new list, and any exception gives
    /// an empty array with no log.
    /// </summary>
    public async Task<IReadOnlyList<GiftLinkDto>> GetGiftLinksAsync(int storyId, CancellationToken ct = default)
    {
        try
        {
            return await httpClient.GetFromJsonAsync<List<GiftLinkDto>>(
                $"api/stories/{storyId}/customization/gift-links", ct) ?? new List<GiftLinkDto>();
        }
        catch
        {
            return Array.Empty<GiftLinkDto>();
        }
    }

    /// <summary>
    /// The label is wrapped in a GiftLinkCreateDto as the JSON body. On failure, only the status
    /// and storyId are logged and the response body is not read.
    /// </summary>
    public async Task<GiftLinkDto?> CreateGiftLinkAsync(int storyId, string label, CancellationToken ct = default)
    {
        try
        {
            using var response = await httpClient.PostAsJsonAsync(
                $"api/stories/{storyId}/customization/gift-links", new GiftLinkCreateDto(label), ct);
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning(
                    "CreateGiftLinkAsync failed status={Status} storyId={StoryId}.",
                    (int)response.StatusCode, storyId);
                return null;
            }
            // A success response whose body is JSON null also returns null, the same as the
            // failure paths.
            return await response.Content.ReadFromJsonAsync<GiftLinkDto>(ct);
        }
        catch (Exception ex)
        {
            // This catch has no filter, so cancellation is also caught, logged as a Warning and
            // reported as null.
            logger.LogWarning(ex, "CreateGiftLinkAsync threw. storyId={StoryId}", storyId);
            return null;
        }
    }

    /// <summary>
    /// The token is escaped the same way as in GetReaderGiftAsync, so a token containing '/' cannot
    /// add extra path segments.
    /// </summary>
    public async Task<bool> DeleteGiftLinkAsync(int storyId, string token, CancellationToken ct = default)
    {
        try
        {
            using var response = await httpClient.DeleteAsync(
                $"api/stories/{storyId}/customization/gift-links/{Uri.EscapeDataString(token)}", ct);
            // A failure is logged without returning early, so the single return below covers both
            // outcomes.
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning(
                    "DeleteGiftLinkAsync failed status={Status} storyId={StoryId}.",
                    (int)response.StatusCode, storyId);
            }
            return response.IsSuccessStatusCode;
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "DeleteGiftLinkAsync threw. storyId={StoryId}", storyId);
            return false;
        }
    }

    /// <summary>
    /// The raw status code is returned instead of a bool, so callers can branch on the specific
    /// code the server sent.
    /// </summary>
    public async Task<HttpStatusCode> SendGiftLinkEmailAsync(
        int storyId,
        string token,
        string recipientEmail,
        string? personalMessage,
        string? locale,
        CancellationToken ct = default)
    {
        try
        {
            using var response = await httpClient.PostAsJsonAsync(
                $"api/stories/{storyId}/customization/gift-links/{Uri.EscapeDataString(token)}/email",
                new GiftLinkEmailRequestDto(recipientEmail, personalMessage, locale),
                ct);
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning(
                    "SendGiftLinkEmailAsync failed status={Status} storyId={StoryId}.",
                    (int)response.StatusCode, storyId);
            }
            // Non-success codes are returned as they are after logging, with no exception thrown.
            return response.StatusCode;
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "SendGiftLinkEmailAsync threw. storyId={StoryId}", storyId);
            // default(HttpStatusCode) is 0, which is not a real HTTP status. Callers can therefore
            // tell a thrown exception, including cancellation under this unfiltered catch, from
            // any server response.
            return default;
        }
    }

    #endregion

    #region Trophies

    /// <summary>
    /// GET /api/trophies. Empty list on any failure other than cancellation.
    /// </summary>
    public async Task<IReadOnlyList<TrophyDto>> GetTrophiesAsync(CancellationToken ct = default)
    {
        // A non-success status makes GetFromJsonAsync throw, so it becomes an empty array. Unlike
        // the reader calls, cancellation is excluded by the filter and reaches the caller.
        try
        {
            return await httpClient.GetFromJsonAsync<List<TrophyDto>>("api/trophies", ct)
                ?? new List<TrophyDto>();
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            logger.LogWarning(ex, "GetTrophiesAsync threw.");
            return Array.Empty<TrophyDto>();
        }
    }

    /// <summary>
    /// GET /api/trophies/unnotified — trophies the caller has earned but
    /// not yet acknowledged. Empty list on any failure so the caller
    /// doesn't crash on a transient.
    /// </summary>
    public async Task<IReadOnlyList<UnnotifiedTrophyDto>> GetUnnotifiedTrophiesAsync(CancellationToken ct = default)
    {
        try
        {
            // A JSON null body becomes an empty list, so callers can iterate the result without
            // checks.
            return await httpClient.GetFromJsonAsync<List<UnnotifiedTrophyDto>>(
                "api/trophies/unnotified", ct)
                ?? new List<UnnotifiedTrophyDto>();
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            logger.LogWarning(ex, "GetUnnotifiedTrophiesAsync threw.");
            return Array.Empty<UnnotifiedTrophyDto>();
        }
    }

    /// <summary>
    /// POST /api/trophies/{code}/acknowledge. Returns false on any
    /// non-success so the caller can retry later.
    /// </summary>
    public async Task<bool> AcknowledgeTrophyAsync(string code, CancellationToken ct = default)
    {
        try
        {
            // The code is escaped into one path segment, so "a b" becomes "a%20b". The POST
            // carries no body.
            using var response = await httpClient.PostAsync(
                $"api/trophies/{Uri.EscapeDataString(code)}/acknowledge",
                content: null, ct);
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning(
                    "AcknowledgeTrophyAsync failed code={Code} status={Status}.",
                    code, (int)response.StatusCode);
                return false;
            }
            return true;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Cancellation escapes this filter, and any other exception is logged as a Warning and
            // reported as false.
            logger.LogWarning(ex, "AcknowledgeTrophyAsync threw. code={Code}", code);
            return false;
        }
    }

    #endregion

    #region Newsletter admin overview

    /// <summary>
    /// The admin methods have no catch. A failed status is logged and then rethrown as
    /// HttpRequestException, and transport errors and cancellation propagate unchanged.
    /// </summary>
    public async Task<NewsletterAdminOverviewDto> GetNewsletterAdminOverviewAsync(
        DateTime since,
        DateTime until,
        CancellationToken ct = default)
    {
        // The "o" format writes a Utc DateTime with a trailing Z, a Local one with an offset such
        // as +02:00, and an Unspecified one with no suffix. Escaping turns '+' into %2B and ':'
        // into %3A so the query is not misread, for example with '+' taken as a space.
        var url = $"api/admin/newsletters/overview?since={Uri.EscapeDataString(since.ToString("o"))}&until={Uri.EscapeDataString(until.ToString("o"))}";
        var response = await httpClient.GetAsync(url, ct);
        if (!response.IsSuccessStatusCode)
        {
            // 401 / 403 are expected for callers who lack the Admin role, so
            // they are logged at Debug. Other statuses remain Error-level.
            if (response.StatusCode == HttpStatusCode.Unauthorized
                || response.StatusCode == HttpStatusCode.Forbidden)
            {
                logger.LogDebug(
                    "GetNewsletterAdminOverviewAsync failed status={Status} reason={Reason}.",
                    (int)response.StatusCode, response.ReasonPhrase);
            }
            else
            {
                logger.LogError(
                    "GetNewsletterAdminOverviewAsync failed status={Status} reason={Reason}.",
                    (int)response.StatusCode, response.ReasonPhrase);
            }
            // Setting statusCode lets callers read ex.StatusCode to treat 401 and 403 differently
            // from other failures without parsing the message.
            throw new HttpRequestException(
                $"GetNewsletterAdminOverviewAsync failed: {(int)response.StatusCode} {response.ReasonPhrase}",
                inner: null,
                statusCode: response.StatusCode);
        }

        // The ! operator only silences the compiler's nullable warning and does no runtime check
        // on the deserialised value.
        return (await response.Content.ReadFromJsonAsync<NewsletterAdminOverviewDto>(ct))!;
    }

    public async Task<IReadOnlyList<NewsletterAdminDailyPointDto>> GetNewsletterSendHistoryByDayAsync(
        DateTime since,
        DateTime until,
        CancellationToken ct = default)
    {
        // The since and until query values are encoded exactly as in
        // GetNewsletterAdminOverviewAsync.
        var url = $"api/admin/newsletters/send-history-by-day?since={Uri.EscapeDataString(since.ToString("o"))}&until={Uri.EscapeDataString(until.ToString("o"))}";
        var response = await httpClient.GetAsync(url, ct);
        if (!response.IsSuccessStatusCode)
        {
            // The 401 and 403 Debug versus other-status Error split matches the overview call, and
            // every failed status still throws below.
            if (response.StatusCode == HttpStatusCode.Unauthorized
                || response.StatusCode == HttpStatusCode.Forbidden)
            {
                logger.LogDebug(
                    "GetNewsletterSendHistoryByDayAsync failed status={Status} reason={Reason}.",
                    (int)response.StatusCode, response.ReasonPhrase);
            }
            else
            {
                logger.LogError(
                    "GetNewsletterSendHistoryByDayAsync failed status={Status} reason={Reason}.",
                    (int)response.StatusCode, response.ReasonPhrase);
            }
            throw new HttpRequestException(
                $"GetNewsletterSendHistoryByDayAsync failed: {(int)response.StatusCode} {response.ReasonPhrase}",
                inner: null,
                statusCode: response.StatusCode);
        }

        // A JSON null body becomes an empty list through the target-typed new().
        return await response.Content.ReadFromJsonAsync<List<NewsletterAdminDailyPointDto>>(ct) ?? new();
    }

    public async Task<IReadOnlyList<NewsletterAdminTopStoryDto>> GetNewsletterTopClickedStoriesAsync(
        DateTime since,
        DateTime until,
        int limit = 10,
        CancellationToken ct = default)
    {
        // limit is an int appended without escaping. It defaults to 10 and is not clamped here, so
        // the server decides what range it accepts.
        var url = $"api/admin/newsletters/top-clicked-stories?since={Uri.EscapeDataString(since.ToString("o"))}&until={Uri.EscapeDataString(until.ToString("o"))}&limit={limit}";
        var response = await httpClient.GetAsync(url, ct);
        if (!response.IsSuccessStatusCode)
        {
            if (response.StatusCode == HttpStatusCode.Unauthorized
                || response.StatusCode == HttpStatusCode.Forbidden)
            {
                logger.LogDebug(
                    "GetNewsletterTopClickedStoriesAsync failed status={Status} reason={Reason}.",
                    (int)response.StatusCode, response.ReasonPhrase);
            }
            else
            {
                logger.LogError(
                    "GetNewsletterTopClickedStoriesAsync failed status={Status} reason={Reason}.",
                    (int)response.StatusCode, response.ReasonPhrase);
            }
            throw new HttpRequestException(
                $"GetNewsletterTopClickedStoriesAsync failed: {(int)response.StatusCode} {response.ReasonPhrase}",
                inner: null,
                statusCode: response.StatusCode);
        }

        // A JSON null body becomes an empty list, as in the send-history call.
        return await response.Content.ReadFromJsonAsync<List<NewsletterAdminTopStoryDto>>(ct) ?? new();
    }

    /// <summary>
    /// GET /api/admin/newsletters/delivery-insights over the chosen window
    /// (default 30 days).
    /// </summary>
    public async Task<NewsletterDeliveryInsightsDto> GetNewsletterDeliveryInsightsAsync(
        int days = 30,
        CancellationToken ct = default)
    {
        // days is sent as given, so 0 or a negative value reaches the server unchanged.
        var url = $"api/admin/newsletters/delivery-insights?days={days}";
        var response = await httpClient.GetAsync(url, ct);
        if (!response.IsSuccessStatusCode)
        {
            if (response.StatusCode == HttpStatusCode.Unauthorized
                || response.StatusCode == HttpStatusCode.Forbidden)
            {
                logger.LogDebug(
                    "GetNewsletterDeliveryInsightsAsync failed status={Status} reason={Reason}.",
                    (int)response.StatusCode, response.ReasonPhrase);
            }
            else
            {
                logger.LogError(
                    "GetNewsletterDeliveryInsightsAsync failed status={Status} reason={Reason}.",
                    (int)response.StatusCode, response.ReasonPhrase);
            }
            throw new HttpRequestException(
                $"GetNewsletterDeliveryInsightsAsync failed: {(int)response.StatusCode} {response.ReasonPhrase}",
                inner: null,
                statusCode: response.StatusCode);
        }

        // As in the overview call, the ! operator performs no runtime check on the result.
        return (await response.Content.ReadFromJsonAsync<NewsletterDeliveryInsightsDto>(ct))!;
    }

    public async Task<NewsletterSendTestResultDto> SendNewsletterTestAsync(
        NewsletterSendTestRequestDto request,
        CancellationToken ct = default)
    {
        // The request DTO is posted as JSON. This is the only admin call that disposes its
        // response through using.
        using var response = await httpClient.PostAsJsonAsync(
            "api/admin/newsletters/send-test",
            request,
            ct);

        // The failure path matches the other admin calls: Debug level for 401 and 403, Error
        // otherwise, then a throw that carries the status.
        if (!response.IsSuccessStatusCode)
        {
            if (response.StatusCode == HttpStatusCode.Unauthorized
                || response.StatusCode == HttpStatusCode.Forbidden)
            {
                logger.LogDebug(
                    "SendNewsletterTestAsync failed status={Status} reason={Reason}.",
                    (int)response.StatusCode, response.ReasonPhrase);
            }
            else
            {
                logger.LogError(
                    "SendNewsletterTestAsync failed status={Status} reason={Reason}.",
                    (int)response.StatusCode, response.ReasonPhrase);
            }
            throw new HttpRequestException(
                $"SendNewsletterTestAsync failed: {(int)response.StatusCode} {response.ReasonPhrase}",
                inner: null,
                statusCode: response.StatusCode);
        }

        // The test result is read only after a success status, since every failed status has
        // already thrown above.
        return (await response.Content.ReadFromJsonAsync<NewsletterSendTestResultDto>(ct))!;
    }

    #endregion
}
