using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using GarreLor.App.Services;
using GarreLor.App.Shared.Services.Offline;
using GarreLor.App.Shared;
using GarreLor.App.Shared.Services;
using Sentry;

namespace GarreLor.App;

public partial class App : Application
{
    public App()
    {
        InitializeComponent();
    }

    protected override Window CreateWindow(IActivationState? activationState) => new(new MainPage());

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
            // Without a primer the refresh is fired and not awaited, so a failure is not observed
            // here and the call never blocks app start.
            _ = refreshAsync(ColdCachePrimerOptions.DefaultPrimeApiTimeout, CancellationToken.None);
            return;
        }

        // With a primer, the refresh, liveness, invalidation and failure callbacks are handed over
        // together under one name.
        primer.Add(new ColdCacheTarget(name, refreshAsync, isLive, invalidate, lastFailure));
    }
}
