using System.Net.Http.Json;
using GarreLor.Shared.DTOs;
using GarreLor.Shared.DTOs.Ads;
using GarreLor.Shared.DTOs.Finance;
using GarreLor.Shared.DTOs.Social;
using GarreLor.Shared.DTOs.Support;

namespace GarreLor.App.Shared.Services;

public partial class GarreLorApiClient : IGarreLorApiClient
{
    /// <summary>
    /// Failure is reported as null, never as an exception, so callers must treat null as "not
    /// saved" and cannot tell a 4xx from a 5xx.
    /// </summary>
    public async Task<AdSenseSlotDto?> SaveAdSenseSlotAsync(SaveAdSenseSlotRequest request, CancellationToken ct = default)
    {
        var response = await _httpClient.PostAsJsonAsync($"{_options.AdSensePath}/slots", request, ct);
        if (!response.IsSuccessStatusCode) return null;
        // Reachability is only reported after a success status; a failed status returns before
        // this, so an error response never marks the backend reachable.
        AppBackendTransportTracker.NotifyReachable();
        return await response.Content.ReadFromJsonAsync<AdSenseSlotDto>(cancellationToken: ct);
    }

    public async Task<AdsRuntimeConfigDto?> SaveAdsRuntimeConfigAsync(SaveAdsRuntimeConfigRequest request, CancellationToken ct = default)
    {
        // All other ad and finance roots are derived by replacing "/adsense" in the configured
        // path, so that path must contain "/adsense"; if it doesn't, Replace changes nothing and
        // the request goes to ".../adsense/runtime-config" instead.
        var response = await _httpClient.PostAsJsonAsync($"{_options.AdSensePath.Replace("/adsense", "/ads")}/runtime-config", request, ct);
        if (!response.IsSuccessStatusCode) return null;
        AppBackendTransportTracker.NotifyReachable();
        return await response.Content.ReadFromJsonAsync<AdsRuntimeConfigDto>(cancellationToken: ct);
    }

    public async Task<AdsTxtSellerDto?> SaveAdsTxtSellerAsync(SaveAdsTxtSellerRequest request, CancellationToken ct = default)
    {
        // Same derivation as runtime-config: a path like "api/adsense" becomes "api/ads", giving
        // "api/ads/ads-txt".
        var root = _options.AdSensePath.Replace("/adsense", "/ads");
        var response = await _httpClient.PostAsJsonAsync($"{root}/ads-txt", request, ct);
        if (!response.IsSuccessStatusCode) return null;
        AppBackendTransportTracker.NotifyReachable();
        return await response.Content.ReadFromJsonAsync<AdsTxtSellerDto>(cancellationToken: ct);
    }

    public async Task<AdverticaSlotDto?> SaveAdverticaSlotAsync(SaveAdverticaSlotRequest request, CancellationToken ct = default)
    {
        // Unlike ads.txt and runtime-config, Advertica slots stay under the unreplaced AdSense
        // path.
        var response = await _httpClient.PostAsJsonAsync($"{_options.AdSensePath}/advertica-slots", request, ct);
        if (!response.IsSuccessStatusCode) return null;
        AppBackendTransportTracker.NotifyReachable();
        return await response.Content.ReadFromJsonAsync<AdverticaSlotDto>(cancellationToken: ct);
    }

    public async Task<AdverticaZoneDto?> SaveAdverticaZoneAsync(SaveAdverticaZoneRequest request, CancellationToken ct = default)
    {
        // Zones post to the derived root itself with no sub-path, e.g. "api/adsense" becomes
        // "api/advertica-zones".
        var root = _options.AdSensePath.Replace("/adsense", "/advertica-zones");
        var response = await _httpClient.PostAsJsonAsync(root, request, ct);
        if (!response.IsSuccessStatusCode) return null;
        AppBackendTransportTracker.NotifyReachable();
        return await response.Content.ReadFromJsonAsync<AdverticaZoneDto>(cancellationToken: ct);
    }

    public async Task<AnalyticsDigestRecipientDto?> SaveAnalyticsDigestRecipientAsync(SaveAnalyticsDigestRecipientRequest request, CancellationToken ct = default)
    {
        // Replace swaps every occurrence of "/adsense", not just the last segment.
        var root = _options.AdSensePath.Replace("/adsense", "/analytics-subscriptions");
        var response = await _httpClient.PostAsJsonAsync(root, request, ct);
        if (!response.IsSuccessStatusCode) return null;
        AppBackendTransportTracker.NotifyReachable();
        return await response.Content.ReadFromJsonAsync<AnalyticsDigestRecipientDto>(cancellationToken: ct);
    }

    public async Task<CostSubscriptionDto?> SaveCostSubscriptionAsync(SaveCostSubscriptionRequest request, CancellationToken ct = default)
    {
        // Finance endpoints share the "/finance" root derived from the AdSense path; entries and
        // invoices below use the same root.
        var response = await _httpClient.PostAsJsonAsync($"{_options.AdSensePath.Replace("/adsense", "/finance")}/subscriptions", request, ct);
        if (!response.IsSuccessStatusCode) return null;
        AppBackendTransportTracker.NotifyReachable();
        return await response.Content.ReadFromJsonAsync<CostSubscriptionDto>(cancellationToken: ct);
    }

    public async Task<HouseAdDto?> SaveHouseAdAsync(SaveHouseAdRequest request, CancellationToken ct = default)
    {
        var response = await _httpClient.PostAsJsonAsync($"{_options.AdSensePath}/house-ads", request, ct);
        if (!response.IsSuccessStatusCode) return null;
        AppBackendTransportTracker.NotifyReachable();
        return await response.Content.ReadFromJsonAsync<HouseAdDto>(cancellationToken: ct);
    }

    public async Task<CostEntryDto?> SaveManualCostEntryAsync(SaveManualCostEntryRequest request, CancellationToken ct = default)
    {
        var response = await _httpClient.PostAsJsonAsync($"{_options.AdSensePath.Replace("/adsense", "/finance")}/entries", request, ct);
        if (!response.IsSuccessStatusCode) return null;
        AppBackendTransportTracker.NotifyReachable();
        return await response.Content.ReadFromJsonAsync<CostEntryDto>(cancellationToken: ct);
    }

    public async Task<MonetagZoneDto?> SaveMonetagZoneAsync(SaveMonetagZoneRequest request, CancellationToken ct = default)
    {
        var response = await _httpClient.PostAsJsonAsync($"{_options.AdSensePath}/monetag-zones", request, ct);
        if (!response.IsSuccessStatusCode) return null;
        AppBackendTransportTracker.NotifyReachable();
        return await response.Content.ReadFromJsonAsync<MonetagZoneDto>(cancellationToken: ct);
    }

    public async Task<SupplierInvoiceDto?> SaveSupplierInvoiceAsync(SaveSupplierInvoiceRequest request, CancellationToken ct = default)
    {
        var response = await _httpClient.PostAsJsonAsync($"{_options.AdSensePath.Replace("/adsense", "/finance")}/invoices", request, ct);
        if (!response.IsSuccessStatusCode) return null;
        AppBackendTransportTracker.NotifyReachable();
        return await response.Content.ReadFromJsonAsync<SupplierInvoiceDto>(cancellationToken: ct);
    }

    // -----------------------------------------------------------------
    // Help centre
    // -----------------------------------------------------------------

    public async Task<IReadOnlyList<HelpArticleDto>> GetHelpArticlesAsync(string? query, CancellationToken ct = default)
    {
        // Relative URL, resolved against the HttpClient's BaseAddress.
        var url = "api/help";
        // A blank or whitespace-only query lists all articles rather than sending an empty q
        // parameter.
        if (!string.IsNullOrWhiteSpace(query))
        {
            // Escaping keeps characters such as '&', '#' or spaces in the query from breaking the
            // URL.
            url = $"{url}?q={Uri.EscapeDataString(query)}";
        }

        // GetFromJsonAsync throws on a failure status, unlike the save methods, so errors reach
        // the caller as exceptions.
        var articles = await _httpClient.GetFromJsonAsync<List<HelpArticleDto>>(url, ct);
        AppBackendTransportTracker.NotifyReachable();
        // A JSON null body becomes an empty list, so callers never see null.
        return articles ?? [];
    }

    // -----------------------------------------------------------------
    // Analytics digest email recipients
    // -----------------------------------------------------------------

    public async Task<AnalyticsDigestSendResultDto?> SendAnalyticsDigestNowAsync(CancellationToken ct = default)
    {
        // The request has no body; the endpoint only triggers the send.
        var response = await _httpClient.PostAsync($"{_options.AdSensePath.Replace("/adsense", "/analytics-digest")}/send", null, ct);
        if (!response.IsSuccessStatusCode) return null;
        AppBackendTransportTracker.NotifyReachable();
        return await response.Content.ReadFromJsonAsync<AnalyticsDigestSendResultDto>(cancellationToken: ct);
    }

    public async Task<bool> SetAnalyticsDigestRecipientActiveAsync(int connectionId, bool active, CancellationToken ct = default)
    {
        // Lowercase literals rather than bool.ToString(), which would give "True"/"False" in the
        // route.
        var stateValue = active ? "true" : "false";
        var path = $"{_options.AdSensePath.Replace("/adsense", "/analytics-subscriptions")}/{connectionId}/active/{stateValue}";
        var response = await _httpClient.PostAsync(path, null, ct);
        if (response.IsSuccessStatusCode)
        {
            AppBackendTransportTracker.NotifyReachable();
        }

        // Only the status counts; the response body is ignored.
        return response.IsSuccessStatusCode;
    }

    public async Task<bool> SetAnalyticsDigestRecipientEnabledAsync(int connectionId, bool enabled, CancellationToken ct = default)
    {
        var stateValue = enabled ? "true" : "false";
        var path = $"{_options.AdSensePath.Replace("/adsense", "/analytics-subscriptions")}/{connectionId}/enabled/{stateValue}";
        var response = await _httpClient.PostAsync(path, null, ct);
        if (response.IsSuccessStatusCode)
        {
            AppBackendTransportTracker.NotifyReachable();
        }

        return response.IsSuccessStatusCode;
    }

    // -----------------------------------------------------------------
    // Social media
    // -----------------------------------------------------------------

    public async Task<SocialOAuthStartDto?> StartSocialOAuthAsync(int connectionId, CancellationToken ct = default)
    {
        // Returns null on failure; the DTO is expected to carry what the caller needs to continue
        // the sign-in.
        var path = $"{_options.AdSensePath.Replace("/adsense", "/social-media")}/{connectionId}/oauth/start";
        var response = await _httpClient.PostAsync(path, null, ct);
        if (!response.IsSuccessStatusCode) return null;
        AppBackendTransportTracker.NotifyReachable();
        return await response.Content.ReadFromJsonAsync<SocialOAuthStartDto>(cancellationToken: ct);
    }
}
