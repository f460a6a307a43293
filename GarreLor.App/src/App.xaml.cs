/*
 * Starts the app with one MainPage window. On launch, three ads caches are registered with an
 * optional cold-cache primer, which is then started, and the other startup services are kicked off
 * without being awaited. Each cache is described by its refresh, liveness, invalidate and
 * last-failure callbacks. Without a primer, each refresh is fired once with the default timeout.
 * On resume, only the purchase drain runs again.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using GarreLor.App.Services;
using GarreLor.App.Shared.Services.Offline;
using GarreLor.App.Shared;
using GarreLor.App.Shared.Services;
using GarreLor.App.Shared.Services.Iap;
using Sentry;

namespace GarreLor.App;

public partial class App : Application
{
    public App()
    {
        InitializeComponent();
    }

    protected override Window CreateWindow(IActivationState? activationState) => new(new MainPage());

    // Launch: the ads caches are handed to the primer and warmed, the runtime-flags snapshot is
    // fetched, and the services that wait on sign-in, reconnects and resumes start.
    protected override void OnStart()
    {
        var services = IPlatformApplication.Current!.Services;
        // GetService is used rather than GetRequiredService, so the primer may be absent. When it
        // is null, each Prime call refreshes its cache directly and Start below is skipped.
        var primer = services.GetService<IColdCachePrimer>();
        var houseAds = services.GetRequiredService<IHouseAdState>();
        Prime(primer, ColdCacheNames.HouseAds, houseAds.PrimeAsync, () => houseAds.HasLiveSnapshot, houseAds.Invalidate, () => houseAds.LastFetchFailure!);
        var runtimeConfig = services.GetRequiredService<IAdsRuntimeConfigState>();
        Prime(primer, ColdCacheNames.AdsRuntimeConfig, runtimeConfig.PrimeAsync, () => runtimeConfig.Current is not null, runtimeConfig.Invalidate, () => runtimeConfig.LastFetchFailure!);
        var adMobUnits = services.GetRequiredService<IAdMobUnitState>();
        Prime(primer, ColdCacheNames.AdMobUnits, adMobUnits.PrimeAsync, () => adMobUnits.HasLiveSnapshot, adMobUnits.Invalidate, () => adMobUnits.LastFetchFailure!);
        primer?.Start();

        // These returned tasks are discarded, so OnStart does not wait for them and any exception
        // they throw is not observed here.
        _ = services.GetRequiredService<MauiRuntimeFlagsProvider>().PrimeAsync();
        _ = services.GetRequiredService<MauiAdMobBridge>().StartAsync();
        services.GetRequiredService<OneSignalPushClientBinder>().Initialize();
        services.GetRequiredService<DraftSyncReconnectTrigger>().Start();
        services.GetRequiredService<PurchaseDrainCoordinator>().Start();
    }

    /// <summary>
    /// Each resume starts a new drain pass and drops the task, while the coordinator's Start runs
    /// only in OnStart.
    /// </summary>
    protected override void OnResume() =>
        _ = IPlatformApplication.Current!.Services.GetRequiredService<PurchaseDrainCoordinator>().DrainOnResumeAsync();

    // Warms one cold cache through the primer, or starts its refresh directly
    // when no primer is given.
    private static void Prime(
        IColdCachePrimer? primer,
        string name,
        Func<TimeSpan, CancellationToken, Task> refreshAsync,
        Func<bool> isLive,
        Action invalidate,
        Func<ColdCacheFailure> lastFailure)
    {
        if (primer is null)
        {
            // Fire-and-forget with no cancellation; isLive, invalidate and lastFailure go unused
            // on this path.
            _ = refreshAsync(ColdCachePrimerOptions.DefaultPrimeApiTimeout, CancellationToken.None);
            return;
        }

        primer.Add(new ColdCacheTarget(name, refreshAsync, isLive, invalidate, lastFailure));
    }
}
