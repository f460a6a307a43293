using System.Collections.Concurrent;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace GarreLor.Ads.Abstractions;

/// <summary>
/// Where an advertisement is being displayed — the in-app key into the per-placement unit configuration.
/// The host declares this enum so that the shared vocabulary stays in sync across all clients (web, Android, iOS).
///
/// Each placement maps to a single ad serving area / network placement that the operator configures via Settings > Ads > Placement Configuration.
/// The enum value is stable and rendered in config files and admin UIs, so additions must be appended (do not renumber existing entries).
/// </summary>
public enum AdPlacement
{
    /// <summary>Home screen, above the main content (banner).</summary>
    HomeTop = 0,

    /// <summary>Home screen, between content sections (banner).</summary>
    HomeBetweenSections = 1,

    /// <summary>Category screen, top of the page (banner).</summary>
    CategoryTop = 2,

    /// <summary>My Stories list, above the list (banner).</summary>
    MyStoriesTop = 3,

    /// <summary>Story detail page (banner).</summary>
    StoryDetail = 4,

    /// <summary>Reader screen — shown on the forward page turn that the interstitial cadence fires on.</summary>
    ReaderInterstitial = 5,

    /// <summary>Audiobook player page.</summary>
    AudioInterstitial = 6,

    /// <summary>Home, just below "New stories" — the banner that stands between a reader and the first story list.</summary>
    HomeAfterNewReleases = 7,

    /// <summary>Home — each category row re-serves this placement, interleaved between the categories.</summary>
    HomeInCategoriesLoop = 8,

    /// <summary>Home, just below "Complete stories published this month".</summary>
    HomeAfterComplete = 9,

    /// <summary>Home, just below "From other platforms".</summary>
    HomeAfterForeign = 10,

    /// <summary>Category page — inline inside the story grid. Unlike every other banner this one sits mid-scroll.</summary>
    CategoryInGrid = 11,

    /// <summary>Search results, below the results.</summary>
    SearchResultsBottom = 12,

    /// <summary>The authors grid — the browse-by-author list.</summary>
    AuthorsInList = 13,

    /// <summary>Help and Guides, below the featured story.</summary>
    HelpFeaturedBottom = 14,

    /// <summary>
    /// The left vertical banner inside the reader column.
    /// Persisted to user preferences (placements are stored by enum name), so the name is load-bearing — rename it through a migration, never alone.
    /// </summary>
    ReaderSidebarLeft = 15,

    /// <summary>The right vertical banner inside the reader column — see <see cref="ReaderSidebarLeft"/> for why the name is load-bearing.</summary>
    ReaderSidebarRight = 16,
}

/// <summary>How the client should render the ad response.</summary>
public enum AdRenderKind
{
    /// <summary>A banner image URL — render with &lt;img&gt; + click wrapper.</summary>
    Image,

    /// <summary>A pre-rendered HTML snippet — render inside a sandboxed container.</summary>
    Html,

    /// <summary>No real ad available — the client renders a placeholder fallback.</summary>
    Placeholder,
}

/// <summary>
/// Optional capability of a display-ad service: serving a banner whose impression is attributed to a story.
/// </summary>
public interface IStoryAttributableDisplayAdService
{
    /// <summary>
    /// Gets a banner for the given placement, attributing the resulting impression to <paramref name="storyId"/>.
    /// </summary>
    Task<BannerAd?> GetBannerAsync(AdPlacement placement, AdSize preferredSize, int storyId, CancellationToken ct = default);
}

/// <summary>
/// Service registration helpers for the ads kernel.
/// </summary>
public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Binds <see cref="AdsOptions"/> to the "Ads" section and registers the default <see cref="IAdAudience"/>, which always shows ads.
    /// A distribution whose monetisation model differs registers its own <see cref="IAdAudience"/> after this — registration order decides the winner.
    /// </summary>
    public static IServiceCollection AddGarreLorAdsCore(this IServiceCollection services, IConfiguration configuration)
    {
        // Every option bound here is read from the "Ads" section, so a key placed outside that
        // section never reaches AdsOptions.
        services.Configure<AdsOptions>(configuration.GetSection("Ads"));
        // Registered as scoped so that an audience which depends on the current request or user
        // can replace it. When several IAdAudience registrations exist, resolving a single one
        // returns the last registered.
        services.AddScoped<IAdAudience, AlwaysShowAdsAudience>();
        return services;
    }

    /// <summary>
    /// Binds the reporter options to "Ads:RevenueShareImpressions" and registers the HTTP-based <see cref="IRevenueShareImpressionReporter"/>.
    /// </summary>
    public static IServiceCollection AddGarreLorAdsImpressionReporter(this IServiceCollection services, IConfiguration configuration)
    {
        // The reporter options live in a subsection of "Ads", so they bind independently of
        // AdsOptions.
        services.Configure<RevenueShareImpressionReporterOptions>(configuration.GetSection("Ads:RevenueShareImpressions"));
        // A typed client with a named registration. Configuration aimed at this reporter's
        // HttpClient must use this exact name.
        services.AddHttpClient<IRevenueShareImpressionReporter, HttpRevenueShareImpressionReporter>("GarreLor.Ads.RevenueShareImpressions");
        return services;
    }

    /// <summary>
    /// Registers <see cref="IInstallBeaconTokenProvider"/> plus the handler that stamps its token onto outgoing requests.
    /// </summary>
    public static IServiceCollection AddGarreLorAdsInstallBeaconToken(this IServiceCollection services)
    {
        // Singleton, so every handler instance the HTTP client factory creates shares one token.
        services.AddSingleton<IInstallBeaconTokenProvider, HttpInstallBeaconTokenProvider>();
        // Transient, because the HTTP client factory owns and pools delegating handlers. A handler
        // instance must not be shared between pipelines.
        services.AddTransient<InstallBeaconTokenHandler>();
        // TryAdd keeps a TimeProvider the host registered earlier, such as a fake clock in tests,
        // and only falls back to the system clock.
        services.TryAddSingleton(TimeProvider.System);
        return services;
    }
}

/// <summary>Event data for an impression reported by a mobile ad SDK.</summary>
public sealed class MobileImpressionEventArgs : EventArgs
{
    /// <summary>
    /// Required, so that every mobile impression carries its placement and story. For an impression
    /// outside a story, the StoryId value is whatever the emitter chose to send.
    /// </summary>
    public required AdPlacement Placement { get; init; }
    public required int StoryId { get; init; }
    public string? UnitId { get; init; }
    public long? EstimatedRevenueMicros { get; init; }
    public string? CurrencyCode { get; init; }
    public string? RawNetworkPayload { get; init; }
    /// <summary>
    /// A fresh id is generated per instance unless one is supplied. Re-raising the same impression
    /// should copy the id rather than let a new one be generated.
    /// </summary>
    public Guid ImpressionId { get; init; } = Guid.NewGuid();
}
