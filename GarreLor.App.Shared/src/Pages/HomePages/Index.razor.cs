/*
 * Renders the home page from one of three sources. When a compressed snapshot was persisted during
 * prerendering, it is restored. Otherwise live data is loaded from the API, either as one
 * catalogue payload resolved by story id or as rails composed here from raw lists. When the device
 * is offline or the live load fails, the page falls back to an offline shelf. All rail data sits
 * in private fields that ApplySnapshot, LoadDataAsync and the personalized and hero loaders
 * overwrite. PersistSnapshot copies those fields into a HomeSnapshot, strips story descriptions
 * and Brotli-compresses the result. After the first interactive render, missing personalized
 * rails, the hero and reading progress are filled in, and event subscriptions keep them current
 * until Dispose detaches them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Components.Home;
using GarreLor.App.Shared.Components.Recommendations;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.App.Shared.Services.Offline;
using GarreLor.Shared.Ads;
using GarreLor.Shared.Configuration;
using GarreLor.Ads.Abstractions;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Pages.HomePages;

[Route("/")]
[Route("/home")]
public partial class Index : ComponentBase, IDisposable
{
    [Inject] private ILogger<Index> Logger { get; set; } = null!;
    [Inject] private IStringLocalizer<ComponentsResource> LC { get; set; } = null!;
    [Inject] private IStringLocalizer<GeneralResource> LG { get; set; } = null!;
    [Inject] private IStringLocalizer<HomeResource> L { get; set; } = null!;
    [Inject] private PersistentComponentState PersistState { get; set; } = null!;
    [Inject] private IAnonIdProvider AnonId { get; set; } = null!;
    [Inject] private IFeatureFlags Flags { get; set; } = null!;
    [Inject] private IAiContentFilterService AiFilter { get; set; } = null!;
    [Inject] private IShareUrlService ShareUrls { get; set; } = null!;
    [Inject] private ICultureService CultureService { get; set; } = null!;
    [Inject] private IReadingProgressService ReadingProgress { get; set; } = null!;
    [Inject] private IGarreLorApiClient ApiClient { get; set; } = null!;
    [Inject] private IAuthState AuthState { get; set; } = null!;
    [Inject] private NavigationManager Navigation { get; set; } = null!;
    [Inject] private OfflineHomeShelf OfflineShelf { get; set; } = null!;
    /// <summary>
    /// Resolves optional services (BundledStarterSet, IFormFactor, IAnonymousReadingProgressStore)
    /// through GetService, which returns null when a service is not registered; each caller checks
    /// for null before using one.
    /// </summary>
    [Inject] private IServiceProvider Services { get; set; } = null!;

    private IReadOnlyList<StoryDto> _trendingStories = [];
    private IReadOnlyList<AuthorDto> _featuredAuthors = [];
    private IReadOnlyList<StoryDto> _newReleases = [];
    private IReadOnlyList<StoryDto> _topRated = [];
    private IReadOnlyList<StoryDto> _completeStories = [];
    private IReadOnlyList<StoryWithProgressDto> _continueReading = [];
    private IReadOnlyList<StoryWithProgressDto> _readAgain = [];
    /// <summary>
    /// Keyed by story id and rebuilt by RefreshProgressAsync; the progress lookup helpers read it,
    /// and it returns null or false for stories with no entry.
    /// </summary>
    private Dictionary<int, StoryWithProgressDto> _progressByStoryId = new();
    private IReadOnlyList<StoryDto> _foreignStories = [];
    private IReadOnlyList<StoryDto> _lastChanceStories = [];
    private IReadOnlyList<StoryDto> _recommendedAudio = [];
    private IReadOnlyList<StoryDto> _newVersionAvailable = [];
    /// <summary>
    /// Catalogue stories that RefreshProgressAsync hands to ReadingProgress for signed-out readers.
    /// They are filled either by EnsureProgressPoolAsync or by ComposeRailsInMemoryAsync, and
    /// _progressPoolLoaded stops a second fetch.
    /// </summary>
    private IReadOnlyList<StoryDto> _progressPool = [];
    private List<CategorySection> _categorySections = [];
    private List<CategoryDto> _topLevelCategories = [];
    /// <summary>
    /// Top category ids from the personalized response; they are empty whenever no personalized
    /// response was applied, and they are one input of RebuildBrowseCategories.
    /// </summary>
    private IReadOnlyList<int> _topCategoryIds = [];
    /// <summary>
    /// Derived only by RebuildBrowseCategories, so every change to _topLevelCategories,
    /// _topCategoryIds or _personalizedDto is followed by a rebuild.
    /// </summary>
    private List<CategoryDto> _browseCategories = [];
    private List<StoryDto> _klassikerStories = [];
    /// <summary>
    /// Story count per top-level category id, covering the category and its whole subtree.
    /// </summary>
    private Dictionary<int, int> _storyCountByCategoryId = new();
    /// <summary>
    /// Starts true so the skeleton shows until a restored snapshot, a finished live load or the
    /// offline shelf clears it.
    /// </summary>
    private bool _isLoading = true;
    private bool _progressPoolLoaded;
    private bool _isLoggedIn;
    /// <summary>
    /// When set, ReloadEverythingAsync resets it after every reload.
    /// </summary>
    private HomeRailFeed? _railFeed;
    /// <summary>
    /// Per-row depth keyed by row name; a row with no entry draws InitialRowDepth cards.
    /// </summary>
    private readonly Dictionary<string, int> _rowDepth = new();
    private bool _usePersonalized;
    private PersonalizedHomeDto? _personalizedDto;
    private HomeHeroDto? _hero;
    private ActivePromoCampaignDto? _promoCampaign;
    private BundledStarterSet? _starterSet;
    /// <summary>
    /// Result of the last ResolveOfflineShelfAsync call; its Show flag ends initialization early
    /// and stops after-render loading.
    /// </summary>
    private OfflineHomeShelfResult _offlineShelf;
    // A row draws its first 8 cards and grows to 20 once the reader engages with it.
    private const int InitialRowDepth = 8;
    /// <summary>
    /// Also serves as the fetch and Take limit for every rail composed in memory.
    /// </summary>
    private const int FullRowDepth = 20;
    // Category-section pagination. We show the first 3 sections and reveal 3 more
    // whenever the user scrolls near the sentinel at the bottom.
    private const int InitialCategorySections = 3;
    /// <summary>
    /// Reset to InitialCategorySections whenever the sections are rebuilt; ShowMoreCategorySections
    /// raises it in steps of three, capped at the section count.
    /// </summary>
    private int _visibleCategorySections = InitialCategorySections;

    private const string PersistKey = "home-snapshot";
    /// <summary>
    /// The promo has its own key so it can be restored only on the web host and only when the main
    /// snapshot was restored.
    /// </summary>
    private const string PromoPersistKey = "home-promo";
    private PersistingComponentStateSubscription _persistSub;
    /// <summary>
    /// Ensures the persist callback is registered at most once per instance.
    /// </summary>
    private bool _persistRegistered;
    /// <summary>
    /// Set first in Dispose, so a persist callback that arrives later sees it and skips.
    /// </summary>
    private bool _disposed;

    // The snapshot travels inside the host HTML, so it is Brotli-compressed to keep
    // the persisted state small.
    private const int SnapshotBrotliQuality = 5;

    /// <summary>
    /// Web defaults give camelCase property names and case-insensitive reads; the same options
    /// serve compression and decompression, so a blob round-trips.
    /// </summary>
    private static readonly JsonSerializerOptions s_snapshotJsonOptions =
        new(JsonSerializerDefaults.Web);

    /// <summary>
    /// The order matters: subscribe, try the snapshot, settle the AI filter and the promo, then
    /// either stop on a restored snapshot or do the live load with its offline fallback, then
    /// personalized data and the hero.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // Captured before subscribing, so HandleAuthChanged only has to refresh it on later
        // changes.
        _isLoggedIn = AuthState.IsLoggedIn;
        // Each handler subscribed here is removed again in Dispose.
        AuthState.OnAuthChanged += HandleAuthChanged;
        ReadingProgress.OnChanged += HandleProgressChanged;
        AiFilter.OnChanged += HandleAiFilterChanged;

        // Refresh the offline shelf when more starter packs arrive.
        _starterSet = Services.GetService<BundledStarterSet>();
        if (_starterSet is not null)
        {
            _starterSet.Imported += HandleStarterSetImported;
        }

        if (!_persistRegistered)
        {
            _persistSub = PersistState.RegisterOnPersisting(PersistSnapshot);
            _persistRegistered = true;
        }

        HomeSnapshot? snapshot = null;
        try
        {
            // Returns false when prerendering did not persist the key. Restore failures listed in
            // IsRecoverableSnapshotRestoreFailure are logged and turn into a live load; any other
            // exception propagates.
            if (PersistState.TryTakeFromJson<byte[]>(PersistKey, out var compressed)
                && compressed is not null)
            {
                snapshot = DecompressSnapshot(compressed);
            }
        }
        catch (Exception ex) when (IsRecoverableSnapshotRestoreFailure(ex))
        {
            Logger.LogWarning(ex, "Home snapshot under key {Key} could not be restored; falling back to a live load.", PersistKey);
        }

        // Only the web host shows the promo. It is persisted under its own key; when it
        // was not restored it is fetched from the campaign API.
        var isWebHost = Services.GetService(typeof(IFormFactor)) is IFormFactor formFactor
            && formFactor.GetFormFactor() == "Web";
        var promoRestored = false;
        // A restored snapshot paints at once; the promo restore is attempted only on this path.
        if (snapshot is not null)
        {
            ApplySnapshot(snapshot);
            _isLoading = false;

            if (isWebHost
                && PersistState.TryTakeFromJson<ActivePromoCampaignDto>(PromoPersistKey, out var restoredPromo))
            {
                _promoCampaign = restoredPromo;
                promoRestored = true;
            }
        }

        // Awaited before any load below that reads HideAiContent to decide includeAi.
        await AiFilter.InitializeAsync();

        if (isWebHost && !promoRestored)
        {
            _promoCampaign = await ApiClient.GetActivePromoCampaignAsync();
        }

        // The snapshot path ends here; OnAfterRenderAsync still loads personalized data, the hero
        // and progress when they are missing.
        if (snapshot is not null)
        {
            return;
        }

        // When the device is already known to be offline there is no point in
        // attempting the live load; go straight to the offline shelf.
        var deviceOffline = await OfflineShelf.ShouldSkipLiveLoadAsync();

        var loadSw = System.Diagnostics.Stopwatch.StartNew();
        Exception? loadFailure = null;
        if (deviceOffline)
        {
            Logger.LogInformation("Home skipped its live load: the device is already known to be offline.");
        }
        else
        {
            Logger.LogInformation("Home skeleton shown reason=initial-load loggedIn={LoggedIn}", AuthState.IsLoggedIn);
            try
            {
                await LoadDataAsync();
                Logger.LogInformation("Home data loaded after {ElapsedMs}ms; skeletons replaced with live sections", loadSw.ElapsedMilliseconds);
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex, "Home primary load failed after {ElapsedMs}ms", loadSw.ElapsedMilliseconds);
                loadFailure = ex;
            }
        }

        // Runs after a skipped load, a failed load and a successful one alike, passing whether the
        // live load failed; the shelf's Show flag decides what renders.
        await ResolveOfflineShelfAsync(liveLoadFailed: loadFailure is not null);
        // The failure is rethrown only when no offline shelf can stand in; loading is cleared
        // first so the skeleton does not stay on screen.
        if (loadFailure is not null && !_offlineShelf.Show)
        {
            _isLoading = false;
            // Rethrow with the original stack trace intact.
            ExceptionDispatchInfo.Capture(loadFailure).Throw();
        }

        if (_offlineShelf.Show)
        {
            // Nothing healthy to paint below this point; skip the personalized fetches.
            return;
        }

        // Only signed-in readers get personalized data here; for signed-out readers
        // OnAfterRenderAsync loads it, because _usePersonalized is still false then.
        if (Flags.PersonalizedHomeEnabled && AuthState.IsLoggedIn)
        {
            await TryLoadPersonalizedAsync();
        }

        // The hero is loaded for every reader, signed in or not.
        await TryLoadHeroAsync();
    }

    /// <summary>
    /// Work runs once, on the first render only, and never while the offline shelf is showing.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender)
        {
            return;
        }

        if (_offlineShelf.Show)
        {
            return;
        }

        // Also retries for a signed-in reader whose earlier response was not personalized.
        if (Flags.PersonalizedHomeEnabled && !_usePersonalized)
        {
            await TryLoadPersonalizedAsync();
            await InvokeAsync(StateHasChanged);
        }

        if (_hero is null)
        {
            await TryLoadHeroAsync();
            await InvokeAsync(StateHasChanged);
        }

        // Stored progress may only be reachable once the page is interactive, so
        // hydrate continue-reading after the first render.
        await HydrateCatalogueAndProgressAsync();
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Swallows every exception, so event handlers and after-render work can call it without
    /// guarding.
    /// </summary>
    private async Task HydrateCatalogueAndProgressAsync()
    {
        try
        {
            _ = AuthState.IsLoggedIn;
            // The pool must come first, because RefreshProgressAsync reads _progressPool for
            // signed-out readers.
            await EnsureProgressPoolAsync();
            await RefreshProgressAsync();
        }
        catch
        {
            // Reader progress hydration is best effort.
        }
    }

    /// <summary>
    /// Signed-in readers need no pool, since RefreshProgressAsync passes them an empty list.
    /// </summary>
    private async Task EnsureProgressPoolAsync()
    {
        if (AuthState.IsLoggedIn || _progressPoolLoaded)
        {
            return;
        }

        // Don't fetch the catalogue when the device has no stored progress.
        if (Services.GetService(typeof(IAnonymousReadingProgressStore)) is IAnonymousReadingProgressStore progressStore
            && (await progressStore.GetAllAsync()).Count == 0)
        {
            return;
        }

        // False asks the API to leave out AI-generated stories; null leaves the parameter unset.
        bool? includeAi = AiFilter.HideAiContent ? false : null;
        _progressPool = await ApiClient.GetStoriesByLanguageAsync(CurrentLanguage, includeAi: includeAi);
        // Set only after a successful fetch, so a failed fetch or an empty progress store leaves
        // the check to run again on the next hydration.
        _progressPoolLoaded = true;
    }

    /// <summary>
    /// Returns the German text when the current UI language is "de" and the English text otherwise,
    /// falling back to the other text when the chosen one is blank; with a German UI, de "" and en
    /// "Sale" give "Sale".
    /// </summary>
    private static string PromoPick(string en, string de)
    {
        var de2 = string.Equals(System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName, "de", StringComparison.OrdinalIgnoreCase);
        var first = de2 ? de : en;
        var other = de2 ? en : de;
        return !string.IsNullOrWhiteSpace(first) ? first : other;
    }

    // ---------------------------------------------------------------------
    // Persisted home snapshot
    //
    // The prerendered home state is handed to the first interactive render, so the
    // interactive page paints the same rows without loading them again.
    // ---------------------------------------------------------------------
    internal Task PersistSnapshot()
    {
        if (_disposed)
        {
            // A persist callback can still fire against an instance that has already
            // been disposed; persisting again would throw inside the state store.
            Logger.LogDebug("Home snapshot persist skipped under key {Key}; this instance is already disposed.", PersistKey);
            return Task.CompletedTask;
        }

        try
        {
            // Captures the current field values, so a persist before loading finishes stores
            // whatever the fields hold at that moment, possibly empty lists.
            var snapshot = new HomeSnapshot(
                _trendingStories,
                _featuredAuthors,
                _newReleases,
                _topRated,
                _completeStories,
                _continueReading,
                _readAgain,
                _progressByStoryId,
                _foreignStories,
                _lastChanceStories,
                _recommendedAudio,
                _newVersionAvailable,
                _categorySections,
                _topLevelCategories,
                _klassikerStories,
                _storyCountByCategoryId,
                _isLoggedIn,
                _usePersonalized,
                _personalizedDto,
                _hero,
                _topCategoryIds);

            // Descriptions are stripped before compression. The promo is written only when
            // present, so a restore that finds nothing fetches it from the campaign API.
            PersistState.PersistAsJson(PersistKey, CompressSnapshot(ForPersistence(snapshot)));
            if (_promoCampaign is not null)
            {
                PersistState.PersistAsJson(PromoPersistKey, _promoCampaign);
            }
        }
        catch (ArgumentException ex)
        {
            // "Unable to persist state because it was already persisted", raised by the
            // state store when the same key is written twice within one persist cycle.
            // Dropping the duplicate write is the correct outcome.
            Logger.LogInformation(ex,
                "Home snapshot already persisted this cycle under key {Key}; skipping the duplicate. RegisteredOnThisInstance={RegisteredOnThisInstance} Disposed={Disposed} ExceptionMessage={ExceptionMessage}",
                PersistKey, _persistRegistered, _disposed, ex.Message);
        }

        return Task.CompletedTask;
    }

    // Brotli-compressed JSON keeps the host HTML payload small.
    internal static byte[] CompressSnapshot(HomeSnapshot snapshot)
    {
        var json = JsonSerializer.SerializeToUtf8Bytes(snapshot, s_snapshotJsonOptions);
        using var output = new MemoryStream();
        // leaveOpen keeps output usable after the Brotli stream is disposed; that disposal flushes
        // the final block, so ToArray must come after the using block.
        using (var brotli = new BrotliStream(
            output,
            new BrotliCompressionOptions { Quality = SnapshotBrotliQuality },
            leaveOpen: true))
        {
            brotli.Write(json);
        }
        return output.ToArray();
    }

    // Restore also accepts the legacy gzip encoding.
    internal static HomeSnapshot? DecompressSnapshot(byte[] compressed)
    {
        // The decoder is chosen from the blob's first bytes, so gzip and Brotli blobs restore
        // through one path.
        using var input = new MemoryStream(compressed);
        using Stream decompressor = LooksLikeGzip(compressed)
            ? new GZipStream(input, CompressionMode.Decompress)
            : new BrotliStream(input, CompressionMode.Decompress);
        using var json = new MemoryStream();
        decompressor.CopyTo(json);
        // JSON "null" deserializes to null, which the caller treats as no snapshot and answers
        // with a live load.
        return JsonSerializer.Deserialize<HomeSnapshot>(json.ToArray(), s_snapshotJsonOptions);
    }

    /// <summary>
    /// Gzip streams start with the magic bytes 0x1F 0x8B, while Brotli has no fixed header, so
    /// anything else, including a blob shorter than two bytes, is decoded as Brotli.
    /// </summary>
    private static bool LooksLikeGzip(byte[] blob)
        => blob.Length >= 2 && blob[0] == 0x1F && blob[1] == 0x8B;

    // Restore failures that are safe to absorb: a corrupt or stale-schema blob must
    // degrade to a clean live load, not break the page. Kept exhaustive so a new
    // failure family is a deliberate decision rather than a quiet swallow.
    internal static bool IsRecoverableSnapshotRestoreFailure(Exception ex)
        => ex is JsonException or InvalidDataException or FormatException
            or NotSupportedException or ArgumentException or OverflowException
            or InvalidOperationException;

    // Strip story descriptions from the persisted snapshot; they dominate its size.
    internal static HomeSnapshot ForPersistence(HomeSnapshot live) => live with
    {
        Trending = TrimDescriptions(live.Trending),
        NewReleases = TrimDescriptions(live.NewReleases),
        TopRated = TrimDescriptions(live.TopRated),
        CompleteStories = TrimDescriptions(live.CompleteStories),
        ContinueReading = TrimProgressDescriptions(live.ContinueReading),
        ReadAgain = TrimProgressDescriptions(live.ReadAgain),
        ProgressByStoryId = TrimProgressDescriptions(live.ProgressByStoryId),
        Foreign = TrimDescriptions(live.Foreign),
        LastChance = TrimDescriptions(live.LastChance),
        Audio = TrimDescriptions(live.Audio),
        NewVersionAvailable = TrimDescriptions(live.NewVersionAvailable),
        CategorySections = TrimCategorySections(live.CategorySections),
        Klassiker = TrimDescriptions(live.Klassiker),
        Personalized = TrimPersonalized(live.Personalized),
    };

    /// <summary>
    /// Always returns a new list; a story whose description is already empty is reused, others are
    /// copied with `with`, so the live fields keep their descriptions. Featured authors, categories
    /// and the hero pass through ForPersistence unchanged.
    /// </summary>
    private static List<StoryDto> TrimDescriptions(IReadOnlyList<StoryDto> stories)
    {
        var result = new List<StoryDto>(stories.Count);
        foreach (var story in stories)
        {
            result.Add(story.Description.Length == 0 ? story : story with { Description = string.Empty });
        }
        return result;
    }

    /// <summary>
    /// Same trimming for progress entries, copying the nested Story record as well as the entry.
    /// </summary>
    private static List<StoryWithProgressDto> TrimProgressDescriptions(IReadOnlyList<StoryWithProgressDto> items)
    {
        var result = new List<StoryWithProgressDto>(items.Count);
        foreach (var entry in items)
        {
            result.Add(entry.Story.Description.Length == 0
                ? entry
                : entry with { Story = entry.Story with { Description = string.Empty } });
        }
        return result;
    }

    /// <summary>
    /// Dictionary variant of the trimming; it keeps every key, so progress lookups by story id
    /// still work after a restore.
    /// </summary>
    private static Dictionary<int, StoryWithProgressDto> TrimProgressDescriptions(Dictionary<int, StoryWithProgressDto> byStoryId)
    {
        var result = new Dictionary<int, StoryWithProgressDto>(byStoryId.Count);
        foreach (var (storyId, entry) in byStoryId)
        {
            result[storyId] = entry.Story.Description.Length == 0
                ? entry
                : entry with { Story = entry.Story with { Description = string.Empty } };
        }
        return result;
    }

    /// <summary>
    /// Only the stories are trimmed; section name and slug are carried over by `with`.
    /// </summary>
    private static List<CategorySection> TrimCategorySections(List<CategorySection> sections)
    {
        var result = new List<CategorySection>(sections.Count);
        foreach (var section in sections)
        {
            result.Add(section with { Stories = TrimDescriptions(section.Stories) });
        }
        return result;
    }

    private static PersonalizedHomeDto? TrimPersonalized(PersonalizedHomeDto? personalized)
    {
        if (personalized is null)
        {
            return null;
        }
        // Each personalized rail is copied with trimmed stories; the other fields of the
        // personalized response are kept.
        var rails = new List<HomeRailDto>(personalized.Rails.Count);
        foreach (var rail in personalized.Rails)
        {
            rails.Add(rail with { Stories = TrimDescriptions(rail.Stories) });
        }
        return personalized with { Rails = rails };
    }

    private void ApplySnapshot(HomeSnapshot s)
    {
        _trendingStories = s.Trending;
        _featuredAuthors = s.FeaturedAuthors;
        _newReleases = s.NewReleases;
        _topRated = s.TopRated;
        _completeStories = s.CompleteStories;
        _continueReading = s.ContinueReading;
        _readAgain = s.ReadAgain;
        _progressByStoryId = s.ProgressByStoryId;
        _foreignStories = s.Foreign;
        _lastChanceStories = s.LastChance;
        _recommendedAudio = s.Audio;
        _newVersionAvailable = s.NewVersionAvailable;
        _categorySections = s.CategorySections;
        // Pagination restarts, since the visible-section count is not part of the snapshot.
        _visibleCategorySections = InitialCategorySections;
        _topLevelCategories = s.TopLevelCategories;
        _klassikerStories = s.Klassiker;
        _storyCountByCategoryId = s.StoryCountByCategoryId;
        _isLoggedIn = s.IsLoggedIn;
        _usePersonalized = s.UsePersonalized;
        _personalizedDto = s.Personalized;
        _hero = s.Hero;
        // A snapshot whose JSON lacks this property deserializes it as null, so it falls back to
        // an empty list.
        _topCategoryIds = s.TopCategoryIds ?? [];
        // Browse categories are not persisted, so they are recomputed from the restored inputs.
        RebuildBrowseCategories();
    }

    private async Task TryLoadPersonalizedAsync()
    {
        // With the flag off, every personalized input is cleared and the browse categories are
        // rebuilt without them.
        if (!Flags.PersonalizedHomeEnabled)
        {
            _usePersonalized = false;
            _personalizedDto = null;
            _topCategoryIds = [];
            RebuildBrowseCategories();
            return;
        }

        try
        {
            _ = AuthState.IsLoggedIn;
            // Signed-out readers send their anonymous id so the personalized home can
            // still be tailored to the device.
            var anonId = AuthState.IsLoggedIn ? null : await AnonId.GetAsync();
            var dto = await ApiClient.GetPersonalizedHomeAsync(CurrentLanguage, AiFilter.HideAiContent ? false : null, anonId);
            // The response is kept only when IsPersonalized is true; otherwise the default rails
            // render.
            if (dto is not null && dto.IsPersonalized)
            {
                _personalizedDto = dto;
                _usePersonalized = true;
            }
            else
            {
                _personalizedDto = null;
                _usePersonalized = false;
            }
            // Top category ids are taken even from a non-personalized response; no response gives
            // an empty list.
            _topCategoryIds = dto?.TopCategoryIds ?? [];
        }
        catch
        {
            _personalizedDto = null;
            _usePersonalized = false;
            _topCategoryIds = [];
        }

        RebuildBrowseCategories();
    }

    /// <summary>
    /// LoadAsync decides whether to show the shelf from liveLoadFailed; when it shows, loading is
    /// cleared so the skeleton gives way.
    /// </summary>
    private async Task ResolveOfflineShelfAsync(bool liveLoadFailed)
    {
        var shelf = await OfflineShelf.LoadAsync(liveLoadFailed);
        _offlineShelf = shelf;
        if (_offlineShelf.Show)
        {
            _isLoading = false;
            Logger.LogInformation(
                "Home rendered the offline shelf with {Count} cached stories (liveLoadFailed={Failed}).",
                _offlineShelf.Stories.Count, liveLoadFailed);
        }
    }

    // A failed hero load leaves the hero empty rather than breaking the page.
    private async Task TryLoadHeroAsync()
    {
        try
        {
            _ = AuthState.IsLoggedIn;
            // Signed-in readers send no anonymous id, signed-out readers send theirs.
            var anonId = AuthState.IsLoggedIn ? null : await AnonId.GetAsync();
            var hero = await ApiClient.GetHomeHeroAsync(
                CurrentLanguage,
                AiFilter.HideAiContent ? false : null,
                anonId);
            _hero = hero;
        }
        catch
        {
            _hero = null;
        }
    }

    /// <summary>
    /// showSkeleton false lets a reload keep the current rows on screen instead of flipping to the
    /// skeleton.
    /// </summary>
    private async Task LoadDataAsync(bool showSkeleton = true)
    {
        _isLoading = showSkeleton;
        string lang = CurrentLanguage;
        bool isEnglish = lang == "en";
        bool? includeAi = AiFilter.HideAiContent ? false : null;

        // Primary path: fetch the whole page from the catalogue endpoint and resolve every
        // rail from its embedded story table. When the endpoint is disabled the rails are
        // composed in memory from the raw catalogue instead. The last-chance, audio and
        // new-version rows load alongside either path.
        Task<HomeCatalogueDto?> catalogueTask = Flags.HomeCatalogueEndpointEnabled
            ? ApiClient.GetHomeCatalogueAsync(lang, includeAi)
            : Task.FromResult<HomeCatalogueDto?>(null);

        Task<IReadOnlyList<StoryDto>> lastChanceTask = ApiClient.GetLastChanceStoriesAsync(lang, includeAi: includeAi);
        // Audio only exists in German or English, so any other language asks for English; "fr"
        // becomes "en".
        string audioLang = lang == "de" ? "de" : "en";
        Task<IReadOnlyList<StoryDto>> audioTask = Flags.HomeAudioRowEnabled
            ? ApiClient.GetRecommendedAudioStoriesAsync(audioLang, 10, AuthState.IsLoggedIn ? null : await AnonId.GetAsync(), includeAi: includeAi)
            : Task.FromResult<IReadOnlyList<StoryDto>>([]);

        // New-version stories are requested for signed-in readers only; signed-out readers get an
        // empty list.
        Task<IReadOnlyList<StoryDto>> newVersionTask = AuthState.IsLoggedIn
            ? ApiClient.GetNewVersionAvailableStoriesAsync(lang, 12, includeAi: includeAi)
            : Task.FromResult<IReadOnlyList<StoryDto>>([]);
        // If any task fails, the exception leaves this method before the assignments below, so
        // every rail keeps its previous contents.
        await Task.WhenAll(catalogueTask, lastChanceTask, audioTask, newVersionTask);
        _lastChanceStories = lastChanceTask.Result;
        _recommendedAudio = audioTask.Result;
        _newVersionAvailable = newVersionTask.Result;

        var catalogue = catalogueTask.Result;
        if (catalogue is not null)
        {
            ApplyHomeCatalogue(catalogue);
        }
        else
        {
            await ComposeRailsInMemoryAsync(lang, isEnglish, includeAi);
        }

        // Progress is refreshed after the rails, since the in-memory path has just replaced
        // _progressPool.
        await RefreshProgressAsync();
        _isLoading = false;
    }

    // Resolve every rail from the catalogue payload by id lookup into its own story table.
    private void ApplyHomeCatalogue(HomeCatalogueDto catalogue)
    {
        // Every rail resolves its story ids against this one table from the payload.
        var byId = catalogue.ToStoryLookup();
        _trendingStories = catalogue.Trending.Resolve(byId);
        _newReleases = catalogue.NewReleases.Resolve(byId);
        _topRated = catalogue.TopRated.Resolve(byId);
        _completeStories = catalogue.CompleteStories.Resolve(byId);
        _klassikerStories = catalogue.Klassiker.Resolve(byId);
        _foreignStories = catalogue.Foreign.Resolve(byId);
        _featuredAuthors = catalogue.FeaturedAuthors;
        // Copied into a new list, so later filtering never touches the payload.
        _topLevelCategories = [.. catalogue.TopLevelCategories];
        RebuildBrowseCategories();
        // Copied into a mutable dictionary, as the snapshot type requires.
        _storyCountByCategoryId = catalogue.StoryCountByCategoryId.ToDictionary(kv => kv.Key, kv => kv.Value);

        _categorySections = [.. catalogue.CategorySections.Select(section => new CategorySection(
            section.Name,
            section.Slug,
            section.StoryIds.Resolve(byId)))];
        _visibleCategorySections = InitialCategorySections;
    }

    // Fallback when the catalogue endpoint is not available: load the raw stories, authors
    // and categories and compose the rails here.
    private async Task ComposeRailsInMemoryAsync(string lang, bool isEnglish, bool? includeAi)
    {
        Task<IReadOnlyList<StoryDto>> storiesTask = ApiClient.GetStoriesByLanguageAsync(lang, includeAi: includeAi);
        Task<IReadOnlyList<AuthorDto>> authorsTask = ApiClient.GetAuthorsAsync();
        Task<IReadOnlyList<CategoryDto>> categoriesTask = ApiClient.GetCategoriesAsync();
        // Non-English readers get an English rail as foreign stories; English readers get an empty
        // list.
        Task<IReadOnlyList<StoryDto>> foreignTask = isEnglish
            ? Task.FromResult<IReadOnlyList<StoryDto>>([])
            : ApiClient.GetStoriesByLanguageAsync("en", includeAi: includeAi);
        // Requests the first page of FullRowDepth "klassiker" stories, sorted top rated, in the
        // reader's language.
        Task<PagedResult<StoryDto>> klassikerTask = ApiClient.GetStoriesByCategoryAsync(
            "klassiker",
            1,
            FullRowDepth,
            StorySortOrder.TopRated,
            default,
            lang,
            false,
            includeAi,
            false);

        await Task.WhenAll(storiesTask, authorsTask, categoriesTask, foreignTask, klassikerTask);
        var stories = storiesTask.Result;
        // The same stories double as the progress pool, so EnsureProgressPoolAsync will not fetch
        // them again.
        _progressPool = stories;
        _progressPoolLoaded = true;
        var authors = authorsTask.Result;
        var categories = categoriesTask.Result;
        var foreign = foreignTask.Result;
        _klassikerStories = [.. klassikerTask.Result.Items.Take(FullRowDepth)];

        // Ranks by reviews plus comments, then rating; a story with 5 reviews and 3 comments (8)
        // beats one with 6.
        _trendingStories = [.. stories
            .OrderByDescending(s => s.ReviewCount + s.CommentCount)
            .ThenByDescending(s => s.Rating)
            .Take(FullRowDepth)];
        // Featured authors are the six with the most followers.
        _featuredAuthors = [.. authors
            .OrderByDescending(a => a.FollowerCount)
            .Take(6)];
        _newReleases = [.. stories
            .OrderByDescending(s => s.PublishedDate)
            .Take(FullRowDepth)];
        // Only stories with at least three reviews and comments combined qualify, so a single
        // five-star rating cannot top the rail.
        _topRated = [.. stories
            .Where(s => s.ReviewCount + s.CommentCount >= 3)
            .OrderByDescending(s => s.Rating)
            .ThenByDescending(s => s.ReviewCount + s.CommentCount)
            .Take(FullRowDepth)];
        _completeStories = [.. stories
            .Where(s => s.IsComplete)
            .OrderByDescending(s => s.Rating)
            .Take(FullRowDepth)];
        // First pass keeps root categories whose discoverable count is non-empty; a second pass
        // below also drops roots whose counted subtree holds no stories.
        _topLevelCategories = [.. categories
            .Where(c => !c.ParentCategoryId.HasValue)
            .Where(c => !AdEligibility.IsCategorySubtreeEmpty(c.DiscoverableStoryCount))];
        RebuildBrowseCategories();

        // Category story counts: build a parent → children map in one pass, then walk each
        // parent's subtree collecting every category name it contains.
        var childrenByParent = categories
            .Where(c => c.ParentCategoryId.HasValue)
            .GroupBy(c => c.ParentCategoryId!.Value)
            .ToDictionary(g => g.Key, g => g.ToList());

        // Collects the names of all descendants, not ids, because stories refer to their category
        // by name.
        HashSet<string> subtreeNames(int parentId)
        {
            var names = new HashSet<string>();
            if (!childrenByParent.TryGetValue(parentId, out var direct))
            {
                return names;
            }
            foreach (var child in direct)
            {
                names.Add(child.Name);
                foreach (var n in subtreeNames(child.Id))
                {
                    names.Add(n);
                }
            }
            return names;
        }

        // A parent "Fantasy" with child "Epic" and grandchild "High" counts stories whose Category
        // is any of Fantasy, Epic or High.
        _storyCountByCategoryId = _topLevelCategories.ToDictionary(
            c => c.Id,
            c =>
            {
                var names = subtreeNames(c.Id);
                names.Add(c.Name);
                return stories.Count(s => names.Contains(s.Category));
            });

        // Drop any top-level category whose entire subtree is empty.
        _topLevelCategories = [.. _topLevelCategories
            .Where(c => _storyCountByCategoryId.GetValueOrDefault(c.Id) > 0)];
        RebuildBrowseCategories();

        // Sections follow DisplayOrder, and each one holds the eight best-rated stories from its
        // subtree.
        _categorySections = [.. _topLevelCategories
            .OrderBy(c => c.DisplayOrder)
            .Select(c =>
            {
                var names = subtreeNames(c.Id);
                // Reset the section pagination while the sections are rebuilt.
                _visibleCategorySections = InitialCategorySections;
                names.Add(c.Name);
                return new CategorySection(
                    c.DisplayName(CurrentLanguage),
                    c.Slug,
                    stories
                        .Where(s => names.Contains(s.Category))
                        .OrderByDescending(s => s.Rating)
                        .Take(InitialRowDepth)
                        .ToList());
            })];

        _foreignStories = [.. foreign
            .OrderByDescending(s => s.Rating)
            .Take(FullRowDepth)];
    }

    private async Task RefreshProgressAsync()
    {
        // Signed-in readers pass an empty list; signed-out readers pass the pool so stored
        // progress can be matched to stories.
        var source = AuthState.IsLoggedIn
            ? (IReadOnlyList<StoryDto>)[]
            : _progressPool;

        _ = AuthState.IsLoggedIn;
        var all = await ReadingProgress.GetAllForHomeAsync(source);
        // AI-generated stories are dropped from every progress row when the filter hides them.
        if (AiFilter.HideAiContent)
        {
            all = all.Where(p => !p.Story.IsAiGenerated).ToList();
        }

        // ToDictionary throws ArgumentException if the same story id appears twice.
        _progressByStoryId = all.ToDictionary(p => p.Story.Id);
        // Stories at 0% are not shown as continue reading even when a progress entry exists.
        _continueReading = [.. all.Where(p => !p.IsCompleted && p.PercentComplete > 0)];
        _readAgain = [.. all.Where(p => p.IsCompleted)];
    }

    private int? GetProgressPercent(int storyId)
        => _progressByStoryId.TryGetValue(storyId, out var progress) ? progress.PercentComplete : null;

    private bool IsReadingComplete(int storyId)
        => _progressByStoryId.TryGetValue(storyId, out var progress) && progress.IsCompleted;

    private (int Pct, bool Done)? GetProgressTuple(int storyId)
        => _progressByStoryId.TryGetValue(storyId, out var progress)
            ? (progress.PercentComplete, progress.IsCompleted)
            : null;

    /// <summary>
    /// Any exception from hydration is already swallowed; InvokeAsync brings the re-render onto the
    /// renderer's context.
    /// </summary>
    private async void HandleAuthChanged()
    {
        _isLoggedIn = AuthState.IsLoggedIn;
        await HydrateCatalogueAndProgressAsync();
        await InvokeAsync(StateHasChanged);
    }

    private async void HandleProgressChanged()
    {
        await HydrateCatalogueAndProgressAsync();
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// A filter change reloads every source with the skeleton shown, running on the renderer's
    /// context.
    /// </summary>
    private async void HandleAiFilterChanged()
        => await InvokeAsync(async () => await ReloadEverythingAsync(true));

    /// <summary>
    /// Personalized data and the hero load first, then the rails; the offline shelf is resolved
    /// after both success and failure, so it can appear or go away.
    /// </summary>
    private async Task ReloadEverythingAsync(bool showSkeleton)
    {
        await TryLoadPersonalizedAsync();
        await TryLoadHeroAsync();
        bool liveLoadFailed = false;
        try
        {
            await LoadDataAsync(showSkeleton);
        }
        catch (Exception ex)
        {
            // A failed live reload must still give an offline user the shelf,
            // not a stale page or a permanent skeleton.
            Logger.LogWarning(ex, "Home reload failed; falling back to the offline shelf if there is one.");
            liveLoadFailed = true;
            _isLoading = false;
        }
        await ResolveOfflineShelfAsync(liveLoadFailed);
        if (_railFeed is not null)
        {
            await _railFeed.ResetAsync();
        }
        StateHasChanged();
    }

    private void NavigateToCategory(string slug)
    {
        // Each segment of the slug is escaped separately, so nested slugs keep their separators.
        Navigation.NavigateTo($"/category/{CategorySlugPath.EscapeSegments(slug)}");
    }

    private void HandleStarterSetImported()
    {
        // Fire and forget; new starter content matters only while the offline shelf is showing,
        // and the shelf is rebuilt as if the live load had failed.
        _ = InvokeAsync(async () =>
        {
            // Fresh content exists, and if we are showing the offline shelf
            // it should grow to include it.
            if (!_offlineShelf.Show)
            {
                return;
            }
            await ResolveOfflineShelfAsync(liveLoadFailed: true);
            StateHasChanged();
        });
    }

    public void Dispose()
    {
        // Marks the instance first, then detaches every event handler that initialization added,
        // and ends the persist subscription.
        _disposed = true;
        AuthState.OnAuthChanged -= HandleAuthChanged;
        ReadingProgress.OnChanged -= HandleProgressChanged;
        AiFilter.OnChanged -= HandleAiFilterChanged;
        if (_starterSet is not null)
        {
            _starterSet.Imported -= HandleStarterSetImported;
        }
        _persistSub.Dispose();
    }

    private int RowDepth(string key)
        => _rowDepth.TryGetValue(key, out var depth) ? depth : InitialRowDepth;

    // The reader engaged with a row: grow it to its full depth and repaint.
    private Task ExpandRowAsync(string key)
    {
        // Once expanded, a row stays at FullRowDepth until this component is recreated.
        _rowDepth[key] = FullRowDepth;
        return InvokeAsync(StateHasChanged);
    }

    // The sentinel below the last section: when it scrolls into view, reveal another batch.
    private Task ShowMoreCategorySections()
    {
        if (_visibleCategorySections >= _categorySections.Count)
        {
            return Task.CompletedTask;
        }
        // With 7 sections, the visible count goes from 3 to 6 to 7, and later calls return early.
        _visibleCategorySections = Math.Min(_visibleCategorySections + InitialCategorySections, _categorySections.Count);
        return InvokeAsync(StateHasChanged);
    }

    // The hero carousel, shown only when the hero carries carousel items.
    private RenderFragment? CarouselFragment =>
        _hero?.Carousel is { Count: > 0 } carousel
            ? builder =>
            {
                // Fixed sequence numbers keep the render tree diff stable between renders.
                builder.OpenComponent<HeroCarousel>(0);
                builder.AddComponentParameter(1, "Items", carousel);
                builder.AddComponentParameter(2, "Title", L["Hero_Discover"].Value);
                builder.CloseComponent();
            }
            : null;

    // The recommended audio stories strip, behind its feature flag.
    private RenderFragment? AudioRowFragment => Flags.HomeAudioRowEnabled && _recommendedAudio.Count > 0
        ? builder =>
        {
            builder.OpenComponent<StoryRail>(0);
            builder.AddComponentParameter(1, "Title", L["Home_AudioStories"].Value);
            builder.AddComponentParameter(2, "Stories", _recommendedAudio);
            // Cards look up progress by id; the lookup returns null when there is no entry.
            builder.AddComponentParameter(3, "ReadingProgressLookup", new Func<int, (int, bool)?>(id => GetProgressTuple(id)));
            builder.CloseComponent();
        }
        : null;

    /// <summary>
    /// The personalized seed is null when no personalized response was applied.
    /// </summary>
    private void RebuildBrowseCategories()
        => _browseCategories = BrowseCategorySelector.Select(_topLevelCategories, _topCategoryIds, _personalizedDto?.Seed);

    /// <summary>
    /// The first two characters of the culture name: "de-AT" gives "de", and a name shorter than
    /// two characters gives "en".
    /// </summary>
    private string CurrentLanguage
        => CultureService.CurrentCulture.Length >= 2
            ? CultureService.CurrentCulture[..2]
            : "en";

    // og:locale uses an underscore between language and region.
    private string OgLocale
    {
        get
        {
            // "de-DE" becomes "de_DE"; an empty culture name falls back to "en_US".
            var normalized = CultureService.CurrentCulture.Replace('-', '_');
            return string.IsNullOrEmpty(normalized) ? "en_US" : normalized;
        }
    }

    internal sealed record CategorySection(string Name, string Slug, IReadOnlyList<StoryDto> Stories);

    /// <summary>
    /// A positional record serialized as camelCase JSON; PersistSnapshot passes fields in exactly
    /// this order, and ApplySnapshot reads them back by name.
    /// </summary>
    internal sealed record HomeSnapshot(
        IReadOnlyList<StoryDto> Trending,
        IReadOnlyList<AuthorDto> FeaturedAuthors,
        IReadOnlyList<StoryDto> NewReleases,
        IReadOnlyList<StoryDto> TopRated,
        IReadOnlyList<StoryDto> CompleteStories,
        IReadOnlyList<StoryWithProgressDto> ContinueReading,
        IReadOnlyList<StoryWithProgressDto> ReadAgain,
        Dictionary<int, StoryWithProgressDto> ProgressByStoryId,
        IReadOnlyList<StoryDto> Foreign,
        IReadOnlyList<StoryDto> LastChance,
        IReadOnlyList<StoryDto> Audio,
        IReadOnlyList<StoryDto> NewVersionAvailable,
        List<CategorySection> CategorySections,
        List<CategoryDto> TopLevelCategories,
        List<StoryDto> Klassiker,
        Dictionary<int, int> StoryCountByCategoryId,
        bool IsLoggedIn,
        bool UsePersonalized,
        PersonalizedHomeDto? Personalized,
        HomeHeroDto? Hero,
        IReadOnlyList<int> TopCategoryIds);
}
