/*
 * Holds the ad admin page's editable inventories: ads.txt seller rows, two networks' zone lists,
 * one network's slots, house-ad creatives with their impression stats, and the runtime ad settings
 * form. Each load method fetches a list through Api, treats a null result as a failed load, and
 * otherwise refills the row list in place and recomputes the derived warnings. Save and delete
 * methods set a per-row or section busy flag, call Api, copy the returned DTO back onto the row,
 * and invalidate the matching cache service so other readers fetch fresh data. The busy flag is
 * cleared in a finally block. The summary chip properties read these lists together with
 * _form.WebDisplay to build each collapsible section's text and tone.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.Configuration;
using GarreLor.Shared.DTOs.Ads;
using GarreLor.Domain.Entities;

namespace GarreLor.App.Shared.Pages.Management;

/// <summary>
/// Ads admin: network/display selection, Monetag zone inventory, AdMob ad-unit inventory.
/// </summary>
public partial class Ads : ComponentBase
{
    /// <summary>
    /// Sorted case-insensitively so the picker lists networks alphabetically, whatever order the
    /// configuration declares them in.
    /// </summary>
    private static readonly string[] WebNetworks =
        GarreLor.Shared.Configuration.AdsNetworkNames.WebDisplay.OrderBy(n => n, StringComparer.OrdinalIgnoreCase).ToArray();

    /// <summary>
    /// Sorted the same way as the web networks, so the audio picker is alphabetical too.
    /// </summary>
    private static readonly string[] AudioNetworks =
        GarreLor.Shared.Configuration.AdsNetworkNames.AudioProviders.OrderBy(n => n, StringComparer.OrdinalIgnoreCase).ToArray();

    /// <summary>
    /// Copied once into arrays that serve as the option lists for the zone format and kind
    /// dropdowns.
    /// </summary>
    private static readonly string[] MonetagFormats = GarreLor.Shared.Monetization.MonetagAdFormats.All.ToArray();
    private static readonly string[] MonetagKinds = GarreLor.Shared.Monetization.MonetagZoneKinds.All.ToArray();

    /// <summary>Networks that can be named as the owner of the web service worker. None = leave it alone.</summary>
    private static readonly string[] ServiceWorkerOwners = { "None", "Monetag", "Advertica" };

    /// <summary>Stats windows offered by the switcher, in days.</summary>
    private static readonly int[] StatWindows = { 7, 30 };

    /// <summary>
    /// Holds the runtime settings bound to the form; SaveAsync sends them through
    /// BuildRuntimeConfigRequest.
    /// </summary>
    private FormModel _form = new();
    /// <summary>
    /// The loading flags start true, so every section shows its loading state until its first fetch
    /// completes.
    /// </summary>
    private bool _loading = true;

    private readonly List<SellerRow> _sellers = new();
    private bool _sellersLoading = true;

    private readonly List<ZoneRow> _zones = new();
    private bool _zonesLoading = true;
    /// <summary>
    /// Derived from _zones by RecomputeZoneWarnings. They must be recomputed after any change to
    /// zone membership, enablement or saved data, or the warnings shown go stale.
    /// </summary>
    private IReadOnlyList<MonetagFormatCollision> _collisions = Array.Empty<MonetagFormatCollision>();
    private IReadOnlyList<MonetagZoneDto> _policyRisks = Array.Empty<MonetagZoneDto>();

    private readonly List<SlotRow> _slots = new();
    private bool _slotsLoading = true;

    private readonly List<UnitRow> _units = new();
    private bool _unitsLoading = true;

    private readonly List<AdverticaSlotRow> _adverticaSlots = new();
    private readonly List<AdverticaZoneRow> _adverticaZones = new();
    private bool _adverticaLoading = true;
    private IReadOnlyList<AdverticaZoneDto> _adverticaPolicyRisks = Array.Empty<AdverticaZoneDto>();
    private IReadOnlyList<AdverticaFormatCollision> _adverticaCollisions = Array.Empty<AdverticaFormatCollision>();

    // ----- House ads (first-party creatives) --------------------------------

    private readonly List<HouseAdRow> _houseAds = new();
    /// <summary>
    /// Stats cover the _houseStatsDays window. A null API result collapses to an empty list, so the
    /// Sum in HouseAdsChip yields zero.
    /// </summary>
    private IReadOnlyList<HouseAdStatsDto> _houseStats = Array.Empty<HouseAdStatsDto>();
    /// <summary>
    /// The default of 30 matches one of the StatWindows entries; LoadHouseAdsAsync requests this
    /// window.
    /// </summary>
    private int _houseStatsDays = 30;
    private bool _houseLoading = true;

    // ----- ads.txt sellers ----------------------------------------------------

    private async Task DeleteSellerAsync(SellerRow row)
    {
        _ = AuthState.IsLoggedIn;
        // An Id of zero marks a draft that was never saved, so it is removed locally without an
        // API call.
        if (row.Id == 0)
        {
            _sellers.Remove(row);
            StateHasChanged();
            return;
        }

        // Busy is set before the await so the row can be disabled meanwhile. The finally block
        // clears it and re-renders on success, failure or exception.
        row.Busy = true;
        row.Status = null;
        try
        {
            // On failure the row stays in the list with an error status. The early return still
            // runs the finally block.
            if (!await Api.DeleteAdsTxtSellerAsync(row.Id))
            {
                row.Status = L["AdsTxt_DeleteError"].Value;
                return;
            }
            _sellers.Remove(row);
        }
        finally
        {
            row.Busy = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// A trimmed, lowercased network name makes the key, so rows that differ only by case or
    /// spacing share it. An unnamed draft at index 2 gets "draft-2", and that key shifts if an
    /// earlier row is removed.
    /// </summary>
    private string RowKey(SellerRow row) =>
        !string.IsNullOrWhiteSpace(row.Network)
            ? row.Network.Trim().ToLowerInvariant()
            : $"draft-{_sellers.IndexOf(row)}";

    // ----- Monetag zones ------------------------------------------------------

    private async Task LoadZonesAsync()
    {
        // Both flags are reset before the fetch, so a retry clears an earlier failure.
        _zonesLoading = true;
        _zonesLoadFailed = false;
        var zones = await Api.GetMonetagZonesAsync();
        // Null means the fetch failed. The existing _zones and the warnings are left untouched.
        if (zones is null)
        {
            _zonesLoadFailed = true;
            _zonesLoading = false;
            return;
        }

        // Clear plus AddRange keeps the same list instance. Zones with SortOrder 10 and ids "b"
        // and "A" come out as "A" then "b", because the tie-break ignores case.
        _zones.Clear();
        _zones.AddRange(zones
            .OrderBy(z => z.SortOrder)
            .ThenBy(z => z.ZoneId, StringComparer.OrdinalIgnoreCase)
            .Select(ZoneRow.From));
        _zonesLoading = false;
        // Warnings are computed only after the list holds the fresh data.
        RecomputeZoneWarnings();
    }

    private void RecomputeZoneWarnings()
    {
        // Rows are converted to DTOs so the planner sees current unsaved edits, including drafts
        // and toggled enablement.
        var dtos = _zones.Select(z => z.ToDto()).ToList();
        _collisions = MonetagZonePlanner.FindFormatCollisions(dtos);
        _policyRisks = MonetagZonePlanner.FindAdSensePolicyRisks(dtos);
    }

    private void ToggleZone(ZoneRow zone, bool enabled)
    {
        // Enablement feeds both collision and policy checks, so the warnings are recomputed
        // immediately, before any save.
        zone.Enabled = enabled;
        RecomputeZoneWarnings();
    }

    private void AddZoneDraft()
    {
        // A new draft sorts after every existing zone. Sort orders 10 and 30 give 40, and an empty
        // list gives 10.
        _zones.Add(new ZoneRow
        {
            Format = "OnClick",
            Kind = "Script",
            SortOrder = _zones.Count == 0 ? 10 : _zones.Max(z => z.SortOrder) + 10,
        });
    }

    private async Task SaveZoneAsync(ZoneRow zone)
    {
        _ = AuthState.IsLoggedIn;
        // A blank ZoneId is rejected locally, before the busy flag or any request.
        if (string.IsNullOrWhiteSpace(zone.ZoneId))
        {
            zone.Status = L["Monetag_ZoneIdRequired"].Value;
            return;
        }

        zone.Busy = true;
        zone.Status = null;
        try
        {
            // Only ZoneId is trimmed; the other fields are sent exactly as typed.
            var saved = await Api.SaveMonetagZoneAsync(new SaveMonetagZoneRequest
            {
                ZoneId = zone.ZoneId.Trim(),
                TagName = zone.TagName,
                Format = zone.Format,
                Kind = zone.Kind,
                Snippet = zone.Snippet,
                Enabled = zone.Enabled,
                Description = zone.Description,
                SortOrder = zone.SortOrder,
            });
            if (saved is null)
            {
                zone.Status = L["Monetag_SaveError"].Value;
                return;
            }

            // Apply copies the server's version, including its Id, so the row stops being a draft
            // and a later delete goes through the API.
            zone.Apply(saved);
            zone.Status = L["Monetag_SaveSuccess"].Value;
            // Invalidation happens only after a successful save. The warnings are recomputed
            // because the server's copy may differ from the edits.
            MonetagZones.Invalidate();
            RecomputeZoneWarnings();
        }
        finally
        {
            zone.Busy = false;
            StateHasChanged();
        }
    }

    private async Task DeleteZoneAsync(ZoneRow zone)
    {
        _ = AuthState.IsLoggedIn;
        // Drafts count in the warnings, so removing one also triggers a recompute.
        if (zone.Id == 0)
        {
            _zones.Remove(zone);
            RecomputeZoneWarnings();
            StateHasChanged();
            return;
        }

        zone.Busy = true;
        zone.Status = null;
        try
        {
            if (!await Api.DeleteMonetagZoneAsync(zone.Id))
            {
                zone.Status = L["Monetag_DeleteError"].Value;
                return;
            }
            _zones.Remove(zone);
            MonetagZones.Invalidate();
            RecomputeZoneWarnings();
        }
        finally
        {
            zone.Busy = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Uses the same keying as RowKey: a trimmed, lowercased ZoneId, or an index-based key for
    /// blank drafts.
    /// </summary>
    private string ZoneKey(ZoneRow zone) =>
        !string.IsNullOrWhiteSpace(zone.ZoneId)
            ? zone.ZoneId.Trim().ToLowerInvariant()
            : $"draft-{_zones.IndexOf(zone)}";

    private static bool IsDirectLink(ZoneRow zone) =>
        string.Equals(zone.Kind, "DirectLink", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Trim drops the stray leading space when TagName is null or empty. A null tag, id "123" and
    /// format "OnClick" give "123 (OnClick)".
    /// </summary>
    private static string DescribeZone(MonetagZoneDto zone) =>
        $"{zone.TagName} {zone.ZoneId} ({zone.Format})".Trim();

    /// <summary>
    /// Matching is exact and case-sensitive. Any format not listed is shown as its raw value.
    /// </summary>
    private string FormatLabel(string format) => format switch
    {
        "MultiTag" => L["Monetag_Format_MultiTag"].Value,
        "OnClick" => L["Monetag_Format_OnClick"].Value,
        "InPagePush" => L["Monetag_Format_InPagePush"].Value,
        "Vignette" => L["Monetag_Format_Vignette"].Value,
        "PushNotifications" => L["Monetag_Format_PushNotifications"].Value,
        "DirectLink" => L["Monetag_Format_DirectLink"].Value,
        _ => format,
    };

    /// <summary>
    /// Any kind not listed falls back to its raw text, as FormatLabel does.
    /// </summary>
    private string KindLabel(string kind) => kind switch
    {
        "Script" => L["Monetag_Kind_Script"].Value,
        "DirectLink" => L["Monetag_Kind_DirectLink"].Value,
        _ => kind,
    };

    // ----- Runtime config -----------------------------------------------------

    private async Task SaveAsync()
    {
        _ = AuthState.IsLoggedIn;
        // _busy and _status are page-level, not tied to any row.
        _busy = true;
        _status = null;
        try
        {
            var saved = await Api.SaveAdsRuntimeConfigAsync(BuildRuntimeConfigRequest());
            // A null response signals failure, so the cache is left valid and the error text is
            // shown.
            if (saved is null)
            {
                _status = L["SaveError"].Value;
                return;
            }

            // Invalidation follows a successful save, so consumers reload the new settings.
            AdsRuntime.Invalidate();
            _status = L["SaveSuccess"].Value;
        }
        finally
        {
            _busy = false;
            StateHasChanged();
        }
    }

    private string WebLabel(string network) => network switch
    {
        "Samples" => L["Web_Samples_Label"].Value,
        "Google" => L["Web_Google_Label"].Value,
        "MediaNet" => L["Web_MediaNet_Label"].Value,
        "PropellerAds" => L["Web_PropellerAds_Label"].Value,
        _ => network,
    };

    /// <summary>
    /// Unknown networks get an empty meta line, unlike the label methods, which fall back to the
    /// raw name.
    /// </summary>
    private string WebMeta(string network) => network switch
    {
        "Samples" => L["Web_Samples_Meta"].Value,
        "Google" => L["Web_Google_Meta"].Value,
        "MediaNet" => L["Web_MediaNet_Meta"].Value,
        "PropellerAds" => L["Web_PropellerAds_Meta"].Value,
        _ => string.Empty,
    };

    private string AudioLabel(string network) => network switch
    {
        "Samples" => L["Audio_Samples_Label"].Value,
        "Vast" => L["Audio_Vast_Label"].Value,
        _ => network,
    };

    // ----- Collapsible section summary chips --------------------------------

    private int ConfiguredAdverticaSlotCount =>
        _adverticaSlots.Count(s => s.Enabled && !string.IsNullOrWhiteSpace(s.Snippet));

    /// <summary>
    /// The slot count always comes first, and the other parts are appended by condition and joined
    /// with " · ". With 2 of 5 slots configured, another network selected, zones off and no risks,
    /// the chip has two parts.
    /// </summary>
    private string AdverticaChip
    {
        get
        {
            var parts = new List<string>
            {
                string.Format(L["Chip_SlotsConfigured"],
                    ConfiguredAdverticaSlotCount, _adverticaSlots.Count),
            };
            // The comparison ignores case, so "advertica" counts as the active network.
            if (!string.Equals(_form.WebDisplay, "Advertica", StringComparison.OrdinalIgnoreCase))
                parts.Add(L["Chip_NotActiveNetwork"].Value);
            if (_form.WebAdverticaZonesEnabled)
                parts.Add(string.Format(L["Chip_ZonesEnabled"], _adverticaZones.Count(z => z.Enabled), _adverticaZones.Count));
            if (_adverticaPolicyRisks.Count > 0)
                parts.Add(string.Format(L["Chip_PolicyRisks"], _adverticaPolicyRisks.Count));
            return string.Join(" · ", parts);
        }
    }

    private CollapsibleChipTone AdverticaChipTone
    {
        get
        {
            // Warnings take precedence over everything. Active needs this network selected and at
            // least one enabled slot with a non-blank snippet.
            if (_adverticaPolicyRisks.Count > 0 || _adverticaCollisions.Count > 0)
                return CollapsibleChipTone.Warning;
            if (!string.Equals(_form.WebDisplay, "Advertica", StringComparison.OrdinalIgnoreCase))
                return CollapsibleChipTone.Neutral;
            return ConfiguredAdverticaSlotCount > 0 ? CollapsibleChipTone.Active : CollapsibleChipTone.Neutral;
        }
    }

    /// <summary>
    /// Explanatory text for the selected service-worker owner.
    /// </summary>
    private string ServiceWorkerOwnerMeta(string owner) =>
        string.Equals(owner, "Monetag", StringComparison.OrdinalIgnoreCase)
            ? L["Advertica_ServiceWorker_Meta_Monetag"].Value
            : string.Equals(owner, "Advertica", StringComparison.OrdinalIgnoreCase)
                ? L["Advertica_ServiceWorker_Meta_Advertica"].Value
                : L["Advertica_ServiceWorker_Meta_None"].Value;

    private string HouseAdsChip
    {
        get
        {
            var active = _houseAds.Count(a => a.Enabled);
            var parts = new List<string>
            {
                string.Format(L["Chip_CreativesEnabled"], active, _houseAds.Count),
            };
            if (!string.Equals(_form.WebDisplay, "House", StringComparison.OrdinalIgnoreCase))
                parts.Add(L["Chip_NotActiveNetwork"].Value);
            // Impressions are summed across every stats row in the current window. They are shown
            // only when positive, formatted with group separators, so 12345 becomes "12,345" under
            // an en-US culture.
            var impressions = _houseStats.Sum(s => s.Impressions);
            if (impressions > 0)
                parts.Add(string.Format(L["Chip_Impressions"], impressions.ToString("N0")));
            return string.Join(" · ", parts);
        }
    }

    /// <summary>
    /// The tone is Neutral unless House is the selected display and at least one creative is
    /// enabled.
    /// </summary>
    private CollapsibleChipTone HouseAdsChipTone =>
        !string.Equals(_form.WebDisplay, "House", StringComparison.OrdinalIgnoreCase)
           || !_houseAds.Any(a => a.Enabled)
           ? CollapsibleChipTone.Neutral
           : CollapsibleChipTone.Active;

    private async Task LoadAdverticaAsync()
    {
        _ = AuthState.IsLoggedIn;
        _adverticaLoading = true;
        _adverticaLoadFailed = false;
        // The two fetches run one after the other. If either returns null, both lists keep their
        // previous contents.
        var slots = await Api.GetAdverticaSlotsAsync();
        var zones = await Api.GetAdverticaZonesAsync();
        if (slots is null || zones is null)
        {
            _adverticaLoadFailed = true;
            _adverticaLoading = false;
            return;
        }

        _adverticaSlots.Clear();
        _adverticaSlots.AddRange(slots.Select(AdverticaSlotRow.From));
        _adverticaZones.Clear();
        _adverticaZones.AddRange(zones.Select(AdverticaZoneRow.From));
        // Warnings are computed before the loading flag is cleared, so the first render shows
        // them.
        RecomputeAdverticaWarnings();
        _adverticaLoading = false;
    }

    private void OnAdverticaZoneEnabledChanged(AdverticaZoneRow zone, bool enabled)
    {
        // The warnings depend on enablement, so they are refreshed as soon as the toggle changes.
        zone.Enabled = enabled;
        RecomputeAdverticaWarnings();
    }

    private void RecomputeAdverticaWarnings()
    {
        // These rows are converted to DTOs and checked by their own planner, in the same way as
        // the other zone list.
        var dtos = _adverticaZones.Select(z => z.ToDto()).ToList();
        _adverticaPolicyRisks = AdverticaZonePlanner.FindAdSensePolicyRisks(dtos);
        _adverticaCollisions = AdverticaZonePlanner.FindFormatCollisions(dtos);
    }

    private async Task SaveAdverticaSlotAsync(AdverticaSlotRow slot)
    {
        _ = AuthState.IsLoggedIn;
        // The busy flag covers the whole section rather than a single slot. Success or failure is
        // reported through the page-level _status.
        _adverticaBusy = true;
        try
        {
            var saved = await Api.SaveAdverticaSlotAsync(new SaveAdverticaSlotRequest
            {
                Placement = slot.Placement,
                Snippet = slot.Snippet,
                TagName = slot.TagName,
                Description = slot.Description,
                Enabled = slot.Enabled,
                SortOrder = slot.SortOrder,
            });
            // On failure the slot keeps its unsaved edits, and the cache is not invalidated.
            if (saved is not null)
            {
                slot.Apply(saved);
                AdverticaSlots.Invalidate();
            }
            _status = saved is null ? L["SaveError"].Value : L["SaveSuccess"].Value;
        }
        finally { _adverticaBusy = false; }
    }

    private async Task SaveAdverticaZoneAsync(AdverticaZoneRow zone)
    {
        _ = AuthState.IsLoggedIn;
        _adverticaBusy = true;
        try
        {
            var saved = await Api.SaveAdverticaZoneAsync(new SaveAdverticaZoneRequest
            {
                TagName = zone.TagName,
                Format = zone.Format,
                Kind = zone.Kind,
                Snippet = zone.Snippet,
                Enabled = zone.Enabled,
                Description = zone.Description,
                SortOrder = zone.SortOrder,
            });
            if (saved is not null)
            {
                zone.Apply(saved);
                // After a successful save the server copy is applied, the cache is invalidated,
                // and the warnings are rebuilt from the saved values.
                AdverticaZones.Invalidate();
                RecomputeAdverticaWarnings();
            }
            _status = saved is null ? L["SaveError"].Value : L["SaveSuccess"].Value;
        }
        finally { _adverticaBusy = false; }
    }

    // ----- House-ad loading & stats windowing --------------------------------

    private async Task LoadHouseAdsAsync()
    {
        _ = AuthState.IsLoggedIn;
        _houseLoading = true;
        _houseLoadFailed = false;
        var ads = await Api.GetHouseAdsAsync();
        // A null ad list marks the whole house section as failed, and the stats are not requested.
        if (ads is null)
        {
            _houseLoadFailed = true;
            _houseLoading = false;
            return;
        }

        _houseAds.Clear();
        _houseAds.AddRange(ads.Select(HouseAdRow.From));

        // Stats are fetched only after the ads load succeeds. A null stats result leaves the
        // section loaded, with empty stats.
        var stats = await Api.GetHouseAdStatsAsync(_houseStatsDays);
        _houseStats = stats ?? Array.Empty<HouseAdStatsDto>();
        _houseLoading = false;
    }

    private async Task ChangeHouseStatsWindowAsync(int days)
    {
        _ = AuthState.IsLoggedIn;
        // The window is stored before the fetch, so a later reload uses the new window even if
        // this fetch returns null.
        _houseStatsDays = days;
        var stats = await Api.GetHouseAdStatsAsync(days);
        _houseStats = stats ?? Array.Empty<HouseAdStatsDto>();
    }

    private async Task SaveHouseAdAsync(HouseAdRow ad)
    {
        _ = AuthState.IsLoggedIn;
        _houseBusy = true;
        try
        {
            // Every creative field is sent as edited, with no trimming or validation here.
            var saved = await Api.SaveHouseAdAsync(new SaveHouseAdRequest
            {
                Brand = ad.Brand,
                DisplayName = ad.DisplayName,
                TargetUrl = ad.TargetUrl,
                LogoUrl = ad.LogoUrl,
                Headline = ad.Headline,
                SubHeadline = ad.SubHeadline,
                CallToAction = ad.CallToAction,
                GradientStart = ad.GradientStart,
                GradientEnd = ad.GradientEnd,
                AccentColor = ad.AccentColor,
                TextColor = ad.TextColor,
                CtaBackground = ad.CtaBackground,
                CtaTextColor = ad.CtaTextColor,
                Language = ad.Language,
                Enabled = ad.Enabled,
                Weight = ad.Weight,
                SortOrder = ad.SortOrder,
            });
            if (saved is not null)
            {
                ad.Apply(saved);
                HouseAds.Invalidate();
            }
            _status = saved is null ? L["SaveError"].Value : L["SaveSuccess"].Value;
        }
        finally { _houseBusy = false; }
    }

    /// <summary>
    /// Any input that fails to parse becomes 1, and values below 1 are raised to 1. "7" gives 7,
    /// while "0", "-5", null and "abc" all give 1.
    /// </summary>
    private static int ParseWeight(object? raw)
    {
        var parsed = int.TryParse(raw?.ToString(), out var value) ? value : 1;
        return Math.Max(1, parsed);
    }

    // ----- Form & row models ---------------------------------------------------

    private sealed class FormModel
    {
        public bool WebMonetagEnabled { get; set; }
        public bool WebAdverticaZonesEnabled { get; set; }
        public string? WebServiceWorkerScript { get; set; }
        public bool WebAutoAdsEnabled { get; set; }
        /// <summary>
        /// The defaults apply until loaded settings replace them. Test mode starts on for web and
        /// for every app platform.
        /// </summary>
        public string WebDisplay { get; set; } = "PropellerAds";
        public bool WebTestMode { get; set; } = true;
        /// <summary>
        /// The default owner must be one of the ServiceWorkerOwners entries for the picker to show
        /// it as selected.
        /// </summary>
        public string WebServiceWorkerOwner { get; set; } = "Monetag";
        public bool ReaderInterstitialEnabled { get; set; } = true;
        public int ReaderInterstitialPagesBetween { get; set; } = 3;
        public bool InterstitialPostImpressionDismissEnabled { get; set; } = true;
        public int InterstitialPostImpressionCeilingSeconds { get; set; } = 75;
        public int ChapterOneProsePageCount { get; set; } = 2;
        public bool AndroidTestMode { get; set; } = true;
        public bool IosTestMode { get; set; } = true;
        public bool MacTestMode { get; set; } = true;
        public bool WindowsTestMode { get; set; } = true;
        public string MobileAdMobAndroidAppId { get; set; } = string.Empty;
        public string MobileAdMobIosAppId { get; set; } = string.Empty;
        public string AudioProvider { get; set; } = "Samples";
        public string AudioVastTagUrl { get; set; } = string.Empty;
    }

    private sealed partial class UnitRow
    {
        public int Id { get; set; }
        public bool Enabled { get; set; }
        public int SortOrder { get; set; }
        /// <summary>
        /// Busy and Status are UI-only state; Apply never touches them, so the caller's finally
        /// block stays in control.
        /// </summary>
        public bool Busy { get; set; }
        public string? Status { get; set; }

        /// <summary>
        /// Construction goes through Apply, so new rows and refreshed rows copy their fields the
        /// same way.
        /// </summary>
        public static UnitRow From(AdMobUnitDto dto)
        {
            var row = new UnitRow();
            row.Apply(dto);
            return row;
        }

        /// <summary>
        /// Copies every persisted field from the server DTO, including Id, overwriting any local
        /// edits to them.
        /// </summary>
        public void Apply(AdMobUnitDto dto)
        {
            Id = dto.Id;
            Platform = dto.Platform;
            Placement = dto.Placement;
            UnitId = dto.UnitId;
            Description = dto.Description;
            Enabled = dto.Enabled;
            SortOrder = dto.SortOrder;
        }
    }
}
