/*
 * Builds the ads management page's jump-navigation summaries and loads and saves its runtime
 * config, AdSense slots, AdMob units and ads.txt sellers. Each chip and tone property is
 * recomputed on every read from the shared `_form`, `_slots`, `_units`, `_sellers`, `_zones`,
 * `_policyRisks` and `_collisions` state, and `NavSections` gathers them in display order. Loading
 * waits until a render finds the user signed in; `LoadAsync` then fills `_form` and each list in
 * turn, every list keeping its own loading and failure flags. The save methods send one row or the
 * whole form, store a localized status message and clear their busy flag in a `finally`.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.Configuration;
using GarreLor.Shared.DTOs.Ads;

namespace GarreLor.App.Shared.Pages.Management;

public partial class Ads : ComponentBase, IDisposable
{
    /// <summary>
    /// Every load and save goes through this client, and a null result from any of its calls is
    /// treated as failure rather than as an empty answer.
    /// </summary>
    [Inject] private IGarreLorApiClient Api { get; set; } = default!;

    /// <summary>
    /// Invalidated after each successful runtime-config save, so readers of that config do not keep
    /// the values from before the save.
    /// </summary>
    [Inject] private IAdsRuntimeConfigState AdsRuntime { get; set; } = null!;

    [Inject] private IMonetagZoneState MonetagZones { get; set; } = default!;

    [Inject] private IAdSenseSlotState AdSenseSlots { get; set; } = default!;

    [Inject] private IAdverticaSlotState AdverticaSlots { get; set; } = default!;

    [Inject] private IAdverticaZoneState AdverticaZones { get; set; } = default!;

    [Inject] private IHouseAdState HouseAds { get; set; } = default!;

    [Inject] private IAdMobUnitState AdMobUnits { get; set; } = default!;

    [Inject] private IStringLocalizer<AdsAdminResource> L { get; set; } = null!;
    [Inject] private IAuthState AuthState { get; set; } = default!;

    /// <summary>
    /// Counts only slots that are enabled and have a non-blank slot id; with three slots, one
    /// disabled and one with a blank id, this gives 1.
    /// </summary>
    private int ConfiguredSlotCount => _slots.Count(s => s.Enabled && !string.IsNullOrWhiteSpace(s.SlotId));

    private string WebChip
    {
        get
        {
            var parts = new List<string>
            {
                WebLabel(_form.WebDisplay),
            };
            // Test mode and Monetag are appended after the display label, so with both on the chip
            // reads as three parts joined by " · ".
            if (_form.WebTestMode)
                parts.Add(L["Chip_TestMode"]);
            if (_form.WebMonetagEnabled)
                parts.Add(L["Chip_PlusMonetag"]);
            return string.Join(" · ", parts);
        }
    }

    private CollapsibleChipTone WebChipTone =>
        _form.WebTestMode ? CollapsibleChipTone.Warning : CollapsibleChipTone.Active;

    private String MobileChip
    {
        get
        {
            var parts = new List<String>();
            // Only the Android and iOS flags feed this chip; the Mac and Windows test-mode flags
            // do not change it.
            if (_form.AndroidTestMode)
                parts.Add("Android");
            if (_form.IosTestMode)
                parts.Add("iOS");
            if (parts.Count == 0)
                return L["Chip_Production"];
            // With both flags on, the localized format receives "Android + iOS".
            return String.Format(L["Chip_TestModeOn"], string.Join(" + ", parts));
        }
    }

    private CollapsibleChipTone MobileChipTone =>
        _form.AndroidTestMode || _form.IosTestMode
            ? CollapsibleChipTone.Warning
            : CollapsibleChipTone.Active;

    private String ReaderInterstitialChip =>
        _form.ReaderInterstitialEnabled
            ? String.Format(L["Chip_ReaderInterstitialEvery"], _form.ReaderInterstitialPagesBetween)
            : L["Chip_ReaderInterstitialOff"];

    private CollapsibleChipTone ReaderInterstitialChipTone =>
        _form.ReaderInterstitialEnabled ? CollapsibleChipTone.Active : CollapsibleChipTone.Neutral;

    /// <summary>
    /// Turns the raw input into a page gap of at least 2: "1" becomes 2, "5" stays 5, and text that
    /// is not a number keeps the current form value.
    /// </summary>
    private int ParsePagesBetween(string raw)
    {
        if (!int.TryParse(raw, out var parsed))
            return _form.ReaderInterstitialPagesBetween;
        return Math.Max(2, parsed);
    }

    /// <summary>
    /// Clamps to 30–600 seconds: "15" becomes 30, "900" becomes 600, and text that is not a number
    /// keeps the current value.
    /// </summary>
    private int ParseInterstitialCeilingSeconds(string raw)
    {
        if (!int.TryParse(raw, out var parsed))
            return _form.InterstitialPostImpressionCeilingSeconds;
        return Math.Clamp(parsed, 30, 600);
    }

    /// <summary>
    /// Clamps to 1–10 pages: "0" becomes 1, "12" becomes 10, and text that is not a number keeps
    /// the current value.
    /// </summary>
    private int ParseChapterOneProsePageCount(string raw)
    {
        if (!int.TryParse(raw, out var parsed))
            return _form.ChapterOneProsePageCount;
        return Math.Clamp(parsed, 1, 10);
    }

    private string AudioChip => _form.AudioProvider;

    /// <summary>
    /// Only the "Samples" provider, in any letter case, shows as neutral; any other provider name
    /// counts as active.
    /// </summary>
    private CollapsibleChipTone AudioChipTone => string.Equals(
        _form.AudioProvider,
        "Samples",
        StringComparison.OrdinalIgnoreCase
    )
        ? CollapsibleChipTone.Neutral
        : CollapsibleChipTone.Active;

    private string AdSenseChip
    {
        get
        {
            var parts = new List<string>
            {
                String.Format(L["Chip_SlotsConfigured"], ConfiguredSlotCount, _slots.Count),
                _form.WebAutoAdsEnabled ? L["Chip_AutoAdsOn"] : L["Chip_AutoAdsOff"],
            };
            return string.Join(" · ", parts);
        }
    }

    /// <summary>
    /// Active needs at least one configured slot and web test mode off, so test mode shows the
    /// section as neutral even with slots set up.
    /// </summary>
    private CollapsibleChipTone AdSenseChipTone =>
        ConfiguredSlotCount > 0 && !_form.WebTestMode
            ? CollapsibleChipTone.Active
            : CollapsibleChipTone.Neutral;

    /// <summary>
    /// Sums the per-platform counts over `AdMobPlatforms.All`, so a unit whose platform is not in
    /// that list adds to `_units.Count` in the chip but never to this total.
    /// </summary>
    private int ConfiguredUnitCountTotal =>
        AdMobPlatforms.All.Sum(ConfiguredUnitCount);

    private string AdMobChip =>
        String.Format(L["Chip_UnitsConfigured"], ConfiguredUnitCountTotal, _units.Count);

    private CollapsibleChipTone AdMobChipTone =>
        ConfiguredUnitCountTotal > 0
            ? CollapsibleChipTone.Active
            : CollapsibleChipTone.Neutral;

    private string AdsTxtChip =>
        String.Format(
            L["Chip_SellersEnabled"],
            _sellers.Count(s => s.Enabled),
            _sellers.Count
        );

    /// <summary>
    /// With no enabled sellers, including an empty list, the section is flagged as a warning.
    /// </summary>
    private CollapsibleChipTone AdsTxtChipTone =>
        _sellers.Count(s => s.Enabled) > 0
            ? CollapsibleChipTone.Active
            : CollapsibleChipTone.Warning;

    private string MonetagChip
    {
        get
        {
            // When the Monetag master switch is off the chip says only that, and zone, risk and
            // collision counts are not shown.
            if (!_form.WebMonetagEnabled)
                return L["Chip_MasterOff"];

            var parts = new List<string>
            {
                String.Format(L["Chip_ZonesEnabled"], _zones.Count(z => z.Enabled), _zones.Count),
            };
            // Risk and collision parts are added only when their counts are above zero.
            if (_policyRisks.Count > 0)
                parts.Add(String.Format(L["Chip_PolicyRisks"], _policyRisks.Count));
            if (_collisions.Count > 0)
                parts.Add(String.Format(L["Chip_Collisions"], _collisions.Count));
            return string.Join(" · ", parts);
        }
    }

    private CollapsibleChipTone MonetagChipTone
    {
        get
        {
            // Master-off wins over any risks or collisions; otherwise any risk or collision turns
            // the tone to warning.
            if (!_form.WebMonetagEnabled)
                return CollapsibleChipTone.Neutral;
            if (_policyRisks.Count > 0 || _collisions.Count > 0)
                return CollapsibleChipTone.Warning;
            return CollapsibleChipTone.Active;
        }
    }

    /// <summary>
    /// Only the active and warning tones get a modifier class; neutral and any other tone yield an
    /// empty string.
    /// </summary>
    private static String JumpChipClass(CollapsibleChipTone tone) =>
        tone switch
        {
            CollapsibleChipTone.Active => "ads-admin-page__jump-chip--active",
            CollapsibleChipTone.Warning => "ads-admin-page__jump-chip--warning",
            _ => string.Empty,
        };

    /// <summary>
    /// Each tuple is a section id, its localized label, its chip text and tone, and the yield order
    /// below is the order the sections are listed in.
    /// </summary>
    private IEnumerable<(string Id, string Label, string Chip, CollapsibleChipTone Tone)>
        NavSections()
    {
        yield return ("web", L["Section_Web"], WebChip, WebChipTone);
        yield return ("mobile", L["Section_Mobile"], MobileChip, MobileChipTone);
        yield return ("audio", L["Section_Audio"], AudioChip, AudioChipTone);
        yield return ("adsense", L["Section_AdSense"], AdSenseChip, AdSenseChipTone);
        yield return ("advertica", L["Section_Advertica"], AdverticaChip, AdverticaChipTone);
        yield return ("houseads", L["Section_HouseAds"], HouseAdsChip, HouseAdsChipTone);
        yield return ("admob", L["Section_AdMob"], AdMobChip, AdMobChipTone);
        yield return ("adstxt", L["Section_AdsTxt"], AdsTxtChip, AdsTxtChipTone);
        yield return ("monetag", L["Section_Monetag"], MonetagChip, MonetagChipTone);
    }

    // A sign-in that completes after the first render re-renders the page, so OnAfterRenderAsync
    // starts the initial load then.
    protected override void OnInitialized() => AuthState.OnAuthChanged += HandleAuthChanged;

    /// <summary>
    /// The auth event can be raised outside the renderer's context, so the re-render is dispatched
    /// through `InvokeAsync`; the task is not awaited.
    /// </summary>
    private void HandleAuthChanged() => _ = InvokeAsync(StateHasChanged);

    /// <summary>
    /// Removes the handler attached in `OnInitialized`, so the auth state holds no reference to
    /// this page after disposal.
    /// </summary>
    public void Dispose() => AuthState.OnAuthChanged -= HandleAuthChanged;

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Loads once, after the first render at which the user is signed in.
        if (AuthState.IsLoggedIn && !_initialLoadDone)
        {
            // The flag is set before the first await, so a render that runs while the load is
            // still pending does not start a second load.
            _initialLoadDone = true;
            _ = AuthState.IsLoggedIn;
            await LoadAsync();
            // A render is requested explicitly because the data arrives after the render that
            // started the load.
            await InvokeAsync(StateHasChanged);
        }
    }

    private async Task LoadAsync()
    {
        _loading = true;
        _loadFailed = false;
        // If the runtime config fails to load, the method returns before any list is requested, so
        // the slot, unit and seller lists stay empty and their own failure flags are not set.
        var config = await Api.GetAdsRuntimeConfigAsync();
        if (config is null)
        {
            _loadFailed = true;
            _loading = false;
            return;
        }

        // Optional app ids and the VAST tag URL become empty strings when absent, so the form
        // never holds null for them.
        _form = new FormModel
        {
            WebDisplay = config.WebDisplay,
            WebTestMode = config.WebTestMode,
            WebMonetagEnabled = config.WebMonetagEnabled,
            WebAdverticaZonesEnabled = config.WebAdverticaZonesEnabled,
            WebServiceWorkerOwner = config.WebServiceWorkerOwner,
            WebServiceWorkerScript = config.WebServiceWorkerScript,
            WebAutoAdsEnabled = config.WebAutoAdsEnabled,
            ReaderInterstitialEnabled = config.ReaderInterstitialEnabled,
            ReaderInterstitialPagesBetween = config.ReaderInterstitialPagesBetween,
            InterstitialPostImpressionDismissEnabled =
                config.InterstitialPostImpressionDismissEnabled,
            InterstitialPostImpressionCeilingSeconds =
                config.InterstitialPostImpressionCeilingSeconds,
            ChapterOneProsePageCount = config.ChapterOneProsePageCount,
            AndroidTestMode = config.AndroidTestMode,
            IosTestMode = config.IosTestMode,
            MacTestMode = config.MacTestMode,
            WindowsTestMode = config.WindowsTestMode,
            MobileAdMobAndroidAppId = config.MobileAdMobAndroidAppId ?? string.Empty,
            MobileAdMobIosAppId = config.MobileAdMobIosAppId ?? string.Empty,
            AudioProvider = config.AudioProvider,
            AudioVastTagUrl = config.AudioVastTagUrl ?? string.Empty,
        };
        // The lists load one after another; each list loader records its own failure and returns
        // instead of throwing, so one failed list does not stop the ones after it.
        _loading = false;
        await LoadSlotsAsync();
        await LoadUnitsAsync();
        await LoadSellersAsync();
        await LoadZonesAsync();
        await LoadAdverticaAsync();
        await LoadHouseAdsAsync();
    }

    private async Task LoadUnitsAsync()
    {
        _unitsLoading = true;
        _unitsLoadFailed = false;
        var units = await Api.GetAdMobUnitsAsync();
        if (units is null)
        {
            _unitsLoadFailed = true;
            _unitsLoading = false;
            return;
        }

        // The list is cleared only after a successful fetch, so a failed reload leaves the
        // previous rows in place.
        _units.Clear();
        _units.AddRange(units.Select(UnitRow.From));
        _unitsLoading = false;
    }

    /// <summary>
    /// Units are kept in server order and sorted only here, per platform, by sort order and then by
    /// placement ignoring case.
    /// </summary>
    private List<UnitRow> UnitsFor(string platform) =>
        _units.Where(u => string.Equals(u.Platform, platform, StringComparison.OrdinalIgnoreCase))
            .OrderBy(u => u.SortOrder)
            .ThenBy(u => u.Placement, StringComparer.OrdinalIgnoreCase)
            .ToList();

    /// <summary>
    /// Like the slot count, a unit counts only when it matches the platform ignoring case, is
    /// enabled and has a non-blank unit id.
    /// </summary>
    private int ConfiguredUnitCount(string platform) =>
        _units.Count(u =>
            string.Equals(u.Platform, platform, StringComparison.OrdinalIgnoreCase) &&
            u.Enabled &&
            !string.IsNullOrWhiteSpace(u.UnitId));

    private async Task SaveUnitAsync(UnitRow unit)
    {
        _ = AuthState.IsLoggedIn;
        unit.Busy = true;
        unit.Status = null;

        try
        {
            // The unit id is trimmed and a null becomes empty before sending; the row's own value
            // stays untrimmed until `Apply` copies the saved result back.
            var updated = await Api.SaveAdMobUnitAsync(
                new SaveAdMobUnitRequest
                {
                    Platform = unit.Platform,
                    Placement = unit.Placement,
                    UnitId = (unit.UnitId ?? string.Empty).Trim(),
                    Description = unit.Description,
                    Enabled = unit.Enabled,
                    SortOrder = unit.SortOrder,
                }
            );
            // On a null response the row gets an error status and keeps its edits; the `finally`
            // block still clears `Busy` and re-renders.
            if (updated is null)
            {
                unit.Status = L["AdMob_SaveError"];
                return;
            }

            unit.Apply(updated);
            unit.Status = L["AdMob_SaveSuccess"];
            // Shared unit state is invalidated only after a successful save.
            AdMobUnits.Invalidate();
        }
        finally
        {
            unit.Busy = false;
            StateHasChanged();
        }
    }

    private async Task SaveAppIdsAsync()
    {
        _ = AuthState.IsLoggedIn;
        _appIdsBusy = true;
        _appIdsStatus = null;

        try
        {
            // Sends the whole form, not just the app ids, so unsaved edits in other form sections
            // are saved too; the other runtime-config save methods below work the same way and
            // differ only in their busy and status fields.
            var updated = await Api.SaveAdsRuntimeConfigAsync(BuildRuntimeConfigRequest());
            if (updated is null)
            {
                _appIdsStatus = L["SaveError"];
                return;
            }

            AdsRuntime.Invalidate();
            _appIdsStatus = L["SaveSuccess"];
        }
        finally
        {
            _appIdsBusy = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Lower-cases and trims both parts, so " Android " and "Banner" give "android-banner".
    /// </summary>
    private static string UnitKey(UnitRow unit) =>
        $"{unit.Platform.Trim().ToLowerInvariant()}-{unit.Placement.Trim().ToLowerInvariant()}";

    private static string PlatformKey(string platform) =>
        platform.Trim().ToLowerInvariant();

    /// <summary>
    /// Matching is case-sensitive, so "android" is not translated and is shown as given.
    /// </summary>
    private string PlatformLabel(string platform) =>
        platform switch
        {
            "Android" => L["AdMob_Platform_Android"],
            "iOS" => L["AdMob_Platform_Ios"],
            _ => platform,
        };

    private async Task LoadSlotsAsync()
    {
        _slotsLoading = true;
        _slotsLoadFailed = false;
        var slots = await Api.GetAdSenseSlotsAsync();
        if (slots is null)
        {
            _slotsLoadFailed = true;
            _slotsLoading = false;
            return;
        }

        // Slots, unlike units, are sorted once here by sort order and then by placement ignoring
        // case.
        _slots.Clear();
        _slots.AddRange(
            slots.OrderBy(s => s.SortOrder).ThenBy(s => s.Placement, StringComparer.OrdinalIgnoreCase)
                .Select(SlotRow.From)
        );
        _slotsLoading = false;
    }

    /// <summary>
    /// Stores the typed value untrimmed; trimming happens only when the slot is saved.
    /// </summary>
    private void UpdateSlotId(SlotRow slot, string value)
    {
        slot.SlotId = value;
    }

    private async Task SaveSlotAsync(SlotRow slot)
    {
        _ = AuthState.IsLoggedIn;
        slot.Busy = true;
        slot.Status = null;

        try
        {
            // As with units, a null slot id is sent as empty and surrounding spaces are removed.
            var updated = await Api.SaveAdSenseSlotAsync(
                new SaveAdSenseSlotRequest
                {
                    Placement = slot.Placement,
                    SlotId = (slot.SlotId ?? string.Empty).Trim(),
                    Description = slot.Description,
                    Enabled = slot.Enabled,
                    SortOrder = slot.SortOrder,
                }
            );
            if (updated is null)
            {
                slot.Status = L["AdSense_SaveError"];
                return;
            }

            slot.Apply(updated);
            slot.Status = L["AdSense_SaveSuccess"];
            // Shared slot state is invalidated only when the server returns the saved slot.
            AdSenseSlots.Invalidate();
        }
        finally
        {
            slot.Busy = false;
            StateHasChanged();
        }
    }

    private async Task SaveAutoAdsAsync()
    {
        _ = AuthState.IsLoggedIn;
        _autoAdsBusy = true;
        _autoAdsStatus = null;

        try
        {
            // The whole form is sent, so other pending form edits are saved along with the
            // auto-ads setting.
            var updated = await Api.SaveAdsRuntimeConfigAsync(BuildRuntimeConfigRequest());
            if (updated is null)
            {
                _autoAdsStatus = L["SaveError"];
                return;
            }

            AdsRuntime.Invalidate();
            _autoAdsStatus = L["SaveSuccess"];
        }
        finally
        {
            _autoAdsBusy = false;
            StateHasChanged();
        }
    }

    private async Task SaveReaderInterstitialAsync()
    {
        _ = AuthState.IsLoggedIn;
        _readerInterstitialBusy = true;
        _readerInterstitialStatus = null;

        try
        {
            // Sends the full form; the page gap and ceiling values it carries have already been
            // limited by the parse helpers.
            var updated = await Api.SaveAdsRuntimeConfigAsync(BuildRuntimeConfigRequest());
            if (updated is null)
            {
                _readerInterstitialStatus = L["SaveError"];
                return;
            }

            AdsRuntime.Invalidate();
            _readerInterstitialStatus = L["SaveSuccess"];
        }
        finally
        {
            _readerInterstitialBusy = false;
            StateHasChanged();
        }
    }

    private async Task SaveChapterOneProseAsync()
    {
        _ = AuthState.IsLoggedIn;
        _chapterOneProseBusy = true;
        _chapterOneProseStatus = null;

        try
        {
            // The full form is sent here too, so this save also stores any other unsaved form
            // edits.
            var updated = await Api.SaveAdsRuntimeConfigAsync(BuildRuntimeConfigRequest());
            if (updated is null)
            {
                _chapterOneProseStatus = L["SaveError"];
                return;
            }

            AdsRuntime.Invalidate();
            _chapterOneProseStatus = L["SaveSuccess"];
        }
        finally
        {
            _chapterOneProseBusy = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Copies every form field into the request; only the service-worker script is changed on the
    /// way, with null sent as an empty string.
    /// </summary>
    private SaveAdsRuntimeConfigRequest BuildRuntimeConfigRequest() =>
        new()
        {
            WebDisplay = _form.WebDisplay,
            WebTestMode = _form.WebTestMode,
            WebMonetagEnabled = _form.WebMonetagEnabled,
            WebAdverticaZonesEnabled = _form.WebAdverticaZonesEnabled,
            WebServiceWorkerOwner = _form.WebServiceWorkerOwner,
            WebServiceWorkerScript = _form.WebServiceWorkerScript ?? string.Empty,
            WebAutoAdsEnabled = _form.WebAutoAdsEnabled,
            ReaderInterstitialEnabled = _form.ReaderInterstitialEnabled,
            ReaderInterstitialPagesBetween = _form.ReaderInterstitialPagesBetween,
            InterstitialPostImpressionDismissEnabled =
                _form.InterstitialPostImpressionDismissEnabled,
            InterstitialPostImpressionCeilingSeconds =
                _form.InterstitialPostImpressionCeilingSeconds,
            ChapterOneProsePageCount = _form.ChapterOneProsePageCount,
            AndroidTestMode = _form.AndroidTestMode,
            IosTestMode = _form.IosTestMode,
            MacTestMode = _form.MacTestMode,
            WindowsTestMode = _form.WindowsTestMode,
            MobileAdMobAndroidAppId = _form.MobileAdMobAndroidAppId,
            MobileAdMobIosAppId = _form.MobileAdMobIosAppId,
            AudioProvider = _form.AudioProvider,
            AudioVastTagUrl = _form.AudioVastTagUrl,
        };

    /// <summary>
    /// Trims and lower-cases the placement, so " Top " and "top" give the same key.
    /// </summary>
    private static string SlotKey(SlotRow slot) => slot.Placement.Trim().ToLowerInvariant();

    private async Task LoadSellersAsync()
    {
        _sellersLoading = true;
        _sellersLoadFailed = false;
        var sellers = await Api.GetAdsTxtSellersAsync();
        if (sellers is null)
        {
            _sellersLoadFailed = true;
            _sellersLoading = false;
            return;
        }

        _sellers.Clear();
        // Sellers are ordered by sort order and then by network name ignoring case, so rows with
        // equal order appear alphabetically.
        _sellers.AddRange(
            sellers
                .OrderBy(r => r.SortOrder)
                .ThenBy(r => r.Network, StringComparer.OrdinalIgnoreCase)
                .Select(SellerRow.From)
        );
        _sellersLoading = false;
    }

    /// <summary>
    /// Adds an unsaved row locally, with a sort order 10 past the highest: with orders 10 and 30
    /// the draft gets 40, and with no rows it gets 10.
    /// </summary>
    private void AddSellerDraft()
    {
        _sellers.Add(
            new SellerRow
            {
                SortOrder = _sellers.Count == 0 ? 10 : _sellers.Max(r => r.SortOrder) + 10,
            }
        );
    }

    private async Task SaveSellerAsync(SellerRow row)
    {
        _ = AuthState.IsLoggedIn;
        // A blank network is rejected before the row is marked busy, so nothing is sent and the
        // `finally` block is not reached.
        if (string.IsNullOrWhiteSpace(row.Network))
        {
            row.Status = L["AdsTxt_NetworkRequired"];
            return;
        }

        row.Busy = true;
        row.Status = null;

        try
        {
            // Only the network is trimmed; display name, records and notes are sent as entered.
            var updated = await Api.SaveAdsTxtSellerAsync(
                new SaveAdsTxtSellerRequest
                {
                    Network = row.Network.Trim(),
                    DisplayName = row.DisplayName,
                    Enabled = row.Enabled,
                    IncludeInAppAdsTxt = row.IncludeInAppAdsTxt,
                    Records = row.Records,
                    SortOrder = row.SortOrder,
                    Notes = row.Notes,
                }
            );
            if (updated is null)
            {
                row.Status = L["AdsTxt_SaveError"];
                return;
            }

            // On success the server's copy replaces the row's fields; on a null response the edits
            // stay and the row shows an error status.
            row.Apply(updated);
            row.Status = L["AdsTxt_SaveSuccess"];
        }
        finally
        {
            row.Busy = false;
            StateHasChanged();
        }
    }
}
