/*
 * Wraps the back-end's admin ad-inventory, analytics-digest, house-ad tracking, short-link,
 * home-page and Rohtext endpoints as methods on the injected httpClient, one request per call,
 * with no state beyond that client and the logger. Every method turns a failed call into a neutral
 * value instead of an exception: null for reads and saves, false for deletes and retries, and an
 * empty list for the rail and Rohtext failure lists. The save, delete and digest methods filter
 * OperationCanceledException out of their catch so cancellation reaches the caller. The plain list
 * reads, trackers, short-link resolve, personalised home calls and Rohtext calls catch it with
 * everything else. GetHomeCatalogueAsync rethrows it only when its own token fired. All paths are
 * relative, so they resolve against the client's BaseAddress, and query values are percent-encoded
 * with Uri.EscapeDataString.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using GarreLor.Shared.DTOs;
using GarreLor.Shared.DTOs.Ads;
using GarreLor.Shared.DTOs.Rohtext;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// Typed client for the back-end API.
/// </summary>
public partial class GarreLorApiClient : IGarreLorApiClient
{
    /// <summary>
    /// Returns true only for a 2xx answer, and false for any other status or a thrown exception, so
    /// the caller cannot tell a rejected id from a network failure. Cancellation is excluded by the
    /// catch filter and reaches the caller, which is the same contract every Delete method below
    /// follows.
    /// </summary>
    public async Task<bool> DeleteAdsTxtSellerAsync(int id, CancellationToken ct = default)
    {
        try
        {
            using var msg = await httpClient.DeleteAsync($"api/admin/ads/ads-txt-sellers/{id}", ct);
            return msg.IsSuccessStatusCode;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            logger.LogWarning(ex, "DeleteAdsTxtSellerAsync failed");
            return false;
        }
    }

    // -------------------------------------------------------------------------
    // Analytics Digest recipients
    // -------------------------------------------------------------------------

    public async Task<IReadOnlyList<AnalyticsDigestRecipientDto>?> GetAnalyticsDigestRecipientsAsync(CancellationToken ct = default)
    {
        try
        {
            // GetFromJsonAsync throws HttpRequestException on a non-2xx status, so an error answer
            // lands in the catch and becomes null just like a network failure. A JSON literal null
            // body also returns null, without a log entry.
            return await httpClient.GetFromJsonAsync<List<AnalyticsDigestRecipientDto>>(
                "api/admin/analytics-digest/recipients", ct);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            logger.LogWarning(ex, "GetAnalyticsDigestRecipientsAsync failed");
            return null;
        }
    }

    /// <summary>
    /// Posts the request as JSON and, on a 2xx answer, deserialises the response body into the
    /// returned recipient. A non-2xx status returns null silently, while a thrown exception is
    /// logged before returning null.
    /// </summary>
    public async Task<AnalyticsDigestRecipientDto?> SaveAnalyticsDigestRecipientAsync(
        SaveAnalyticsDigestRecipientRequest request, CancellationToken ct = default)
    {
        try
        {
            using var msg = await httpClient.PostAsJsonAsync("api/admin/analytics-digest/recipients", request, ct);
            if (!msg.IsSuccessStatusCode) return null;
            return await msg.Content.ReadFromJsonAsync<AnalyticsDigestRecipientDto>(cancellationToken: ct);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            logger.LogWarning(ex, "SaveAnalyticsDigestRecipientAsync failed");
            return null;
        }
    }

    public async Task<bool> DeleteAnalyticsDigestRecipientAsync(int id, CancellationToken ct = default)
    {
        try
        {
            using var msg = await httpClient.DeleteAsync($"api/admin/analytics-digest/recipients/{id}", ct);
            return msg.IsSuccessStatusCode;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            logger.LogWarning(ex, "DeleteAnalyticsDigestRecipientAsync failed");
            return false;
        }
    }

    public async Task<AnalyticsDigestSendResultDto?> SendAnalyticsDigestNowAsync(CancellationToken ct = default)
    {
        try
        {
            // The POST carries no body; the endpoint path alone selects the action, and the result
            // DTO is read only from a 2xx answer.
            using var msg = await httpClient.PostAsync("api/admin/analytics-digest/send", content: null, ct);
            // A non-2xx status is logged with its numeric code before returning null, so a refused
            // send leaves a trace even though nothing was thrown.
            if (!msg.IsSuccessStatusCode)
            {
                logger.LogWarning("SendAnalyticsDigestNowAsync: server responded {Status} — the shared-inbox email did not go out",
                    (int)msg.StatusCode);
                return null;
            }
            return await msg.Content.ReadFromJsonAsync<AnalyticsDigestSendResultDto>(cancellationToken: ct);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            logger.LogWarning(ex, "SendAnalyticsDigestNowAsync failed");
            return null;
        }
    }

    // -------------------------------------------------------------------------
    // House-ad CRUD + analytics
    // -------------------------------------------------------------------------

    public async Task<IReadOnlyList<HouseAdDto>?> GetHouseAdsAsync(CancellationToken ct = default)
    {
        try
        {
            // This catch takes every exception, including OperationCanceledException, so a
            // cancelled load also returns null rather than propagating. The same holds for each of
            // the plain list reads further down (stats, Advertica slots and zones, Monetag zones,
            // AdSense slots, AdMob units).
            return await httpClient.GetFromJsonAsync<List<HouseAdDto>>(
                "api/admin/ads/house-ads", ct);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "GetHouseAdsAsync failed");
            return null;
        }
    }

    public async Task<HouseAdDto?> SaveHouseAdAsync(SaveHouseAdRequest request, CancellationToken ct = default)
    {
        try
        {
            using var msg = await httpClient.PostAsJsonAsync("api/admin/ads/house-ads", request, ct);
            // A 2xx answer is read as the saved ad, and a non-2xx answer returns null with no log
            // entry. Each Save method below repeats this shape.
            return msg.IsSuccessStatusCode
                ? await msg.Content.ReadFromJsonAsync<HouseAdDto>(cancellationToken: ct)
                : null;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            logger.LogWarning(ex, "SaveHouseAdAsync failed");
            return null;
        }
    }

    public async Task<bool> DeleteHouseAdAsync(int id, CancellationToken ct = default)
    {
        try
        {
            using var msg = await httpClient.DeleteAsync($"api/admin/ads/house-ads/{id}", ct);
            return msg.IsSuccessStatusCode;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            logger.LogWarning(ex, "DeleteHouseAdAsync failed");
            return false;
        }
    }

    /// <summary>
    /// The days window goes into the query string unchecked, so the default request is
    /// api/admin/ads/house-ads/stats?days=30, and zero or negative values are passed through for
    /// the server to handle.
    /// </summary>
    public async Task<IReadOnlyList<HouseAdStatsDto>?> GetHouseAdStatsAsync(int days = 30, CancellationToken ct = default)
    {
        try
        {
            return await httpClient.GetFromJsonAsync<List<HouseAdStatsDto>>(
                $"api/admin/ads/house-ads/stats?days={days}", ct);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "GetHouseAdStatsAsync failed");
            return null;
        }
    }

    /// <summary>
    /// Reports one impression and returns nothing. The response status is never inspected, and any
    /// exception, cancellation included, is logged only at Debug level, so a tracking failure never
    /// reaches the caller.
    /// </summary>
    public async Task RecordHouseAdImpressionAsync(int houseAdId, string placement, string language, CancellationToken ct = default)
    {
        try
        {
            // A null placement or language becomes an empty value rather than an exception. For
            // example, placement "sidebar top" with a null language gives
            // ?placement=sidebar%20top&language=.
            var query = $"?placement={Uri.EscapeDataString(placement ?? string.Empty)}&language={Uri.EscapeDataString(language ?? string.Empty)}";
            await httpClient.PostAsync($"api/admin/ads/house-ads/{houseAdId}/impression{query}", content: null, ct);
        }
        catch (Exception ex)
        {
            logger.LogDebug(ex, "RecordHouseAdImpressionAsync failed for {Id}", houseAdId);
        }
    }

    /// <summary>
    /// Same contract and query shape as the impression call, posting to the click path instead.
    /// </summary>
    public async Task RecordHouseAdClickAsync(int houseAdId, string placement, string language, CancellationToken ct = default)
    {
        try
        {
            var query = $"?placement={Uri.EscapeDataString(placement ?? string.Empty)}&language={Uri.EscapeDataString(language ?? string.Empty)}";
            await httpClient.PostAsync($"api/admin/ads/house-ads/{houseAdId}/click{query}", content: null, ct);
        }
        catch (Exception ex)
        {
            logger.LogDebug(ex, "RecordHouseAdClickAsync failed for {Id}", houseAdId);
        }
    }
    public async Task<ShortLinkResolveResponseDto?> ResolveShortLinkAsync(
        string code,
        string referrer,
        string ipHash,
        string userAgent,
        string deviceClass,
        CancellationToken ct = default)
    {
        try
        {
            // Each of the four context values is null-coalesced to empty and escaped, so all four
            // keys are always present. For example, a null referrer and deviceClass "mobile" yield
            // ?referrer=&ipHash=…&userAgent=…&deviceClass=mobile.
            var q =
                $"?referrer={Uri.EscapeDataString(referrer ?? string.Empty)}" +
                $"&ipHash={Uri.EscapeDataString(ipHash ?? string.Empty)}" +
                $"&userAgent={Uri.EscapeDataString(userAgent ?? string.Empty)}" +
                $"&deviceClass={Uri.EscapeDataString(deviceClass ?? string.Empty)}";
            // The code is escaped without a null guard, so a null code makes Uri.EscapeDataString
            // throw ArgumentNullException, which the catch turns into null. A non-2xx answer
            // throws inside GetFromJsonAsync and also ends as null.
            return await httpClient.GetFromJsonAsync<ShortLinkResolveResponseDto>(
                $"api/short-links/{Uri.EscapeDataString(code)}/resolve{q}", ct);
        }
        catch (Exception ex)
        {
            // Logged at Debug, not Warning, and cancellation is caught too, so a failed resolve is
            // quiet and looks the same to the caller as a null body.
            logger.LogDebug(ex, "ResolveShortLinkAsync failed for code={Code}", code);
            return null;
        }
    }


    // -------------------------------------------------------------------------
    // Advertica slot mappings
    // -------------------------------------------------------------------------

    public async Task<IReadOnlyList<AdverticaSlotDto>?> GetAdverticaSlotsAsync(CancellationToken ct = default)
    {
        try
        {
            return await httpClient.GetFromJsonAsync<List<AdverticaSlotDto>>(
                "api/admin/ads/advertica-slots", ct);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "GetAdverticaSlotsAsync failed");
            return null;
        }
    }

    public async Task<AdverticaSlotDto?> SaveAdverticaSlotAsync(
        SaveAdverticaSlotRequest request, CancellationToken ct = default)
    {
        try
        {
            using var msg = await httpClient.PostAsJsonAsync(
                "api/admin/ads/advertica-slots", request, ct);
            return msg.IsSuccessStatusCode
                ? await msg.Content.ReadFromJsonAsync<AdverticaSlotDto>(cancellationToken: ct)
                : null;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            logger.LogWarning(ex, "SaveAdverticaSlotAsync failed");
            return null;
        }
    }

    public async Task<bool> DeleteAdverticaSlotAsync(int id, CancellationToken ct = default)
    {
        try
        {
            using var msg = await httpClient.DeleteAsync($"api/admin/ads/advertica-slots/{id}", ct);
            return msg.IsSuccessStatusCode;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            logger.LogWarning(ex, "DeleteAdverticaSlotAsync failed");
            return false;
        }
    }

    // -------------------------------------------------------------------------
    // Advertica zone registry
    // -------------------------------------------------------------------------

    public async Task<IReadOnlyList<AdverticaZoneDto>?> GetAdverticaZonesAsync(CancellationToken ct = default)
    {
        try
        {
            return await httpClient.GetFromJsonAsync<List<AdverticaZoneDto>>(
                "api/admin/ads/advertica-zones", ct);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "GetAdverticaZonesAsync failed");
            return null;
        }
    }

    public async Task<AdverticaZoneDto?> SaveAdverticaZoneAsync(
        SaveAdverticaZoneRequest request, CancellationToken ct = default)
    {
        try
        {
            // Zones are saved with PUT to the collection path, while the other Save methods in
            // this file use POST.
            using var msg = await httpClient.PutAsJsonAsync(
                "api/admin/ads/advertica-zones", request, ct);
            return msg.IsSuccessStatusCode
                ? await msg.Content.ReadFromJsonAsync<AdverticaZoneDto>(cancellationToken: ct)
                : null;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            logger.LogWarning(ex, "SaveAdverticaZoneAsync failed");
            return null;
        }
    }

    public async Task<bool> DeleteAdverticaZoneAsync(int id, CancellationToken ct = default)
    {
        try
        {
            using var msg = await httpClient.DeleteAsync($"api/admin/ads/advertica-zones/{id}", ct);
            return msg.IsSuccessStatusCode;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            logger.LogWarning(ex, "DeleteAdverticaZoneAsync failed");
            return false;
        }
    }

    // -------------------------------------------------------------------------
    // Monetag zones
    // -------------------------------------------------------------------------

    public async Task<IReadOnlyList<MonetagZoneDto>?> GetMonetagZonesAsync(CancellationToken ct = default)
    {
        try
        {
            return await httpClient.GetFromJsonAsync<List<MonetagZoneDto>>(
                "api/admin/ads/monetag-zones", ct);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "GetMonetagZonesAsync failed");
            return null;
        }
    }

    public async Task<MonetagZoneDto?> SaveMonetagZoneAsync(
        SaveMonetagZoneRequest request, CancellationToken ct = default)
    {
        try
        {
            using var msg = await httpClient.PostAsJsonAsync(
                "api/admin/ads/monetag-zones", request, ct);
            return msg.IsSuccessStatusCode
                ? await msg.Content.ReadFromJsonAsync<MonetagZoneDto>(cancellationToken: ct)
                : null;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            logger.LogWarning(ex, "SaveMonetagZoneAsync failed");
            return null;
        }
    }

    public async Task<bool> DeleteMonetagZoneAsync(int id, CancellationToken ct = default)
    {
        try
        {
            using var msg = await httpClient.DeleteAsync($"api/admin/ads/monetag-zones/{id}", ct);
            return msg.IsSuccessStatusCode;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            logger.LogWarning(ex, "DeleteMonetagZoneAsync failed");
            return false;
        }
    }

    // -------------------------------------------------------------------------
    // AdSense slot mappings
    // -------------------------------------------------------------------------

    public async Task<IReadOnlyList<AdSenseSlotDto>?> GetAdSenseSlotsAsync(CancellationToken ct = default)
    {
        try { return await httpClient.GetFromJsonAsync<List<AdSenseSlotDto>>("api/admin/ads/adsense-slots", ct); }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "GetAdSenseSlotsAsync failed");
            return null;
        }
    }

    public async Task<AdSenseSlotDto?> SaveAdSenseSlotAsync(SaveAdSenseSlotRequest request, CancellationToken ct = default)
    {
        try
        {
            using var msg = await httpClient.PostAsJsonAsync("api/admin/ads/adsense-slots", request, ct);
            return msg.IsSuccessStatusCode
                ? await msg.Content.ReadFromJsonAsync<AdSenseSlotDto>(cancellationToken: ct)
                : null;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            logger.LogWarning(ex, "SaveAdSenseSlotAsync failed");
            return null;
        }
    }

    public async Task<bool> DeleteAdSenseSlotAsync(int id, CancellationToken ct = default)
    {
        try
        {
            using var msg = await httpClient.DeleteAsync($"api/admin/ads/adsense-slots/{id}", ct);
            return msg.IsSuccessStatusCode;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            logger.LogWarning(ex, "DeleteAdSenseSlotAsync failed");
            return false;
        }
    }

    // -------------------------------------------------------------------------
    // AdMob ad-unit mappings
    // -------------------------------------------------------------------------

    public async Task<IReadOnlyList<AdMobUnitDto>?> GetAdMobUnitsAsync(CancellationToken ct = default)
    {
        try { return await httpClient.GetFromJsonAsync<List<AdMobUnitDto>>("api/admin/ads/admob-units", ct); }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "GetAdMobUnitsAsync failed");
            return null;
        }
    }

    public async Task<AdMobUnitDto?> SaveAdMobUnitAsync(SaveAdMobUnitRequest request, CancellationToken ct = default)
    {
        try
        {
            using var msg = await httpClient.PostAsJsonAsync("api/admin/ads/admob-units", request, ct);
            return msg.IsSuccessStatusCode
                ? await msg.Content.ReadFromJsonAsync<AdMobUnitDto>(cancellationToken: ct)
                : null;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            logger.LogWarning(ex, "SaveAdMobUnitAsync failed");
            return null;
        }
    }

    public async Task<bool> DeleteAdMobUnitAsync(int id, CancellationToken ct = default)
    {
        try
        {
            using var msg = await httpClient.DeleteAsync($"api/admin/ads/admob-units/{id}", ct);
            return msg.IsSuccessStatusCode;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            logger.LogWarning(ex, "DeleteAdMobUnitAsync failed");
            return false;
        }
    }

    public async Task<HomeCatalogueDto?> GetHomeCatalogueAsync(string? language = null, bool? includeAi = null, CancellationToken ct = default)
    {
        try
        {
            // The query string holds only supplied values, and an empty or null language or a null
            // includeAi is left out, so with neither the URL stays api/home. With language "de"
            // and includeAi true it becomes api/home?language=de&includeAi=True, since bool
            // interpolation yields True or False with a capital letter.
            var url = "api/home";
            var qs = new List<string>();
            if (!string.IsNullOrEmpty(language)) qs.Add("language=" + Uri.EscapeDataString(language));
            if (includeAi.HasValue) qs.Add($"includeAi={includeAi.Value}");
            if (qs.Count > 0) url += "?" + string.Join("&", qs);
            // Issue the GET directly rather than through GetFromJsonAsync so a non-2xx answer is
            // logged with its status code and request path.
            using var req = new HttpRequestMessage(HttpMethod.Get, url);
            using var resp = await httpClient.SendAsync(req, ct);
            if (!resp.IsSuccessStatusCode)
            {
                logger.LogWarning(
                    "GetHomeCatalogueAsync: API returned {Status} for {Url}; the home page will fall back to composing its rails from the whole language catalogue.",
                    (int)resp.StatusCode, url);
                return null;
            }
            return await resp.Content.ReadFromJsonAsync<HomeCatalogueDto>(ct);
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            throw;
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "GetHomeCatalogueAsync failed; the home page will fall back to composing its rails from the whole language catalogue.");
            return null;
        }
    }

    /// <summary>
    /// Builds the same language and includeAi query as GetHomeCatalogueAsync on the personalized
    /// path and sends the anonymous id as an X-Anon-Id header only when it is non-empty. Unlike the
    /// catalogue call, a non-2xx status returns null unlogged, and the bare catch also absorbs
    /// cancellation.
    /// </summary>
    public async Task<PersonalizedHomeDto?> GetPersonalizedHomeAsync(
        string? language = null, bool? includeAi = null, string? anonId = null, CancellationToken ct = default)
    {
        try
        {
            var url = "api/home/personalized";
            var qs = new List<string>();
            if (!string.IsNullOrEmpty(language)) qs.Add("language=" + Uri.EscapeDataString(language));
            if (includeAi.HasValue) qs.Add($"includeAi={includeAi.Value}");
            if (qs.Count > 0) url += "?" + string.Join("&", qs);
            using var req = new HttpRequestMessage(HttpMethod.Get, url);
            // TryAddWithoutValidation skips the header-format checks that Headers.Add applies, and
            // its bool result is ignored, so a refused header means the request simply goes out
            // without it.
            if (!string.IsNullOrEmpty(anonId)) req.Headers.TryAddWithoutValidation("X-Anon-Id", anonId);
            using var resp = await httpClient.SendAsync(req, ct);
            if (!resp.IsSuccessStatusCode) return null;
            return await resp.Content.ReadFromJsonAsync<PersonalizedHomeDto>(ct);
        }
        catch
        {
            // The personalised composition is enrichment — a failure is swallowed rather than
            // logged per visit.
            return null;
        }
    }

    /// <summary>
    /// Never returns null. A null JSON body becomes a new empty list, and any failure, cancellation
    /// included, becomes an empty array, so an empty rail means either no stories or a failed call.
    /// A null token makes Uri.EscapeDataString throw inside the try and gives the same empty
    /// result.
    /// </summary>
    public async Task<IReadOnlyList<StoryDto>> LoadHomeRailAsync(string token, int take = 12, CancellationToken ct = default)
    {
        try
        {
            // take is sent as given, so token "abc" with the default gives
            // api/home/personalized/rail?token=abc&take=12.
            var url = $"api/home/personalized/rail?token={Uri.EscapeDataString(token)}&take={take}";
            return await httpClient.GetFromJsonAsync<List<StoryDto>>(url, ct) ?? new List<StoryDto>();
        }
        catch
        {
            return Array.Empty<StoryDto>();
        }
    }

    /// <summary>
    /// Fetches one numbered page of the rail feed. A non-2xx status or any exception, cancellation
    /// included, returns null with nothing logged.
    /// </summary>
    public async Task<HomeRailFeedPageDto?> GetHomeRailFeedPageAsync(int page, CancellationToken ct = default)
    {
        try
        {
            // The language comes from the current UI culture rather than a parameter. A de-DE
            // culture sends language=de, and the invariant culture sends iv.
            var lang = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            var url = $"api/home/rails/feed?page={page}&language={Uri.EscapeDataString(lang)}";
            using var resp = await httpClient.GetAsync(url, ct);
            if (!resp.IsSuccessStatusCode) return null;
            return await resp.Content.ReadFromJsonAsync<HomeRailFeedPageDto>(ct);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Mirrors GetPersonalizedHomeAsync on the hero path, with the same query rules and the same
    /// optional X-Anon-Id header. It returns null with no log on a non-2xx status or on any
    /// exception, including cancellation.
    /// </summary>
    public async Task<HomeHeroDto?> GetHomeHeroAsync(string? language = null, bool? includeAi = null, string? anonId = null, CancellationToken ct = default)
    {
        try
        {
            var url = "api/home/hero";
            var qs = new List<string>();
            if (!string.IsNullOrEmpty(language)) qs.Add("language=" + Uri.EscapeDataString(language));
            if (includeAi.HasValue) qs.Add($"includeAi={includeAi.Value}");
            if (qs.Count > 0) url += "?" + string.Join("&", qs);
            using var req = new HttpRequestMessage(HttpMethod.Get, url);
            if (!string.IsNullOrEmpty(anonId)) req.Headers.TryAddWithoutValidation("X-Anon-Id", anonId);
            using var resp = await httpClient.SendAsync(req, ct);
            if (!resp.IsSuccessStatusCode) return null;
            return await resp.Content.ReadFromJsonAsync<HomeHeroDto>(ct);
        }
        catch
        {
            // The personalised hero is an enrichment — a failure is swallowed instead of logged
            // on every visit.
            return null;
        }
    }

    // ── Rohtext ─────────────────────────────────────────────────────────────

    public async Task<RohtextOverviewDto?> GetRohtextOverviewAsync(CancellationToken ct = default)
    {
        try
        {
            // On a non-2xx answer the body is read as text and logged in shortened form so the
            // server's error detail becomes visible. The content is read only once, either there
            // or by the JSON read below.
            var resp = await httpClient.GetAsync("api/admin/rohtext/overview", ct);
            if (!resp.IsSuccessStatusCode)
            {
                string bodyExcerpt;
                try
                {
                    var raw = await resp.Content.ReadAsStringAsync(ct);
                    // Bodies longer than 500 characters are cut to their first 500 plus an
                    // ellipsis. A 1200-character body logs 501 characters, while a 300-character
                    // body is logged whole. The slice counts UTF-16 code units.
                    bodyExcerpt = raw.Length > 500 ? raw[..500] + "…" : raw;
                }
                catch { bodyExcerpt = "(body unreadable)"; }
                // A failure while reading the error body only changes the excerpt text, so the
                // status is still logged and the method still returns null.
                logger.LogWarning("GetRohtextOverviewAsync got {Status}. Body excerpt: {Body}", (int)resp.StatusCode, bodyExcerpt);
                return null;
            }
            return await resp.Content.ReadFromJsonAsync<RohtextOverviewDto>(ct);
        }
        catch (Exception ex)
        {
            // This catch covers exceptions from the send and also from the JSON read of a
            // successful body. It takes cancellation as well and returns null in each case.
            logger.LogWarning(ex, "GetRohtextOverviewAsync failed (network/exception path, before a response was received)");
            return null;
        }
    }

    /// <summary>
    /// Always returns a list. A non-2xx status, a null JSON body or any exception, cancellation
    /// included, gives an empty array, and the status or exception is logged, so an empty result
    /// can mean either no failures or a failed call.
    /// </summary>
    public async Task<IReadOnlyList<RohtextAiFailureDto>> ListRohtextFailuresAsync(CancellationToken ct = default)
    {
        try
        {
            var resp = await httpClient.GetAsync("api/admin/rohtext/failures", ct);
            if (!resp.IsSuccessStatusCode)
            {
                logger.LogWarning("ListRohtextFailuresAsync got {Status}", (int)resp.StatusCode);
                return Array.Empty<RohtextAiFailureDto>();
            }
            // IReadOnlyList is an interface, and System.Text.Json fills it with a List when
            // deserialising.
            var list = await resp.Content.ReadFromJsonAsync<IReadOnlyList<RohtextAiFailureDto>>(ct);
            return list ?? Array.Empty<RohtextAiFailureDto>();
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "ListRohtextFailuresAsync failed");
            return Array.Empty<RohtextAiFailureDto>();
        }
    }

    /// <summary>
    /// Posts with no body to the failure's retry path, so true means only that the server answered
    /// 2xx. Any other status or exception, cancellation included, is logged with the id and returns
    /// false.
    /// </summary>
    public async Task<bool> RetryRohtextFailureAsync(int id, CancellationToken ct = default)
    {
        try
        {
            var resp = await httpClient.PostAsync($"api/admin/rohtext/failures/{id}/retry", content: null, ct);
            if (!resp.IsSuccessStatusCode)
            {
                logger.LogWarning("RetryRohtextFailureAsync({Id}) got {Status}", id, (int)resp.StatusCode);
                return false;
            }
            return true;
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "RetryRohtextFailureAsync({Id}) failed", id);
            return false;
        }
    }
}
