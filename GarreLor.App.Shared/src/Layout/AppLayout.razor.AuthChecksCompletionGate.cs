/*
 * Runs the shell's one-time boot after the first render: theme and culture, auth, analytics, the
 * bundled starter-set import, a profile-completion redirect for logged-in users, then notification
 * startup. Later theme and auth changes arrive as events that either re-render the layout or
 * re-run the import, and disposal removes those handlers and stops notifications. The starter-set
 * pass is also a static method over a raw service provider, so it can run without a layout
 * instance.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.App.Shared.Services.Offline;
using GarreLor.Shared.Configuration;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Layout;

public partial class AppLayout
{

    /// <summary>
    /// Null until the theme service has initialised; afterwards it mirrors the dark-mode flag and
    /// drives the layout's theme attribute.
    /// </summary>
    private bool? _isDark;
    private GarreLor.App.Shared.Components.PageHost? _pageHost;

    [Inject] private ILogger<AppLayout> Logger { get; set; } = default!;
    [Inject] private IStringLocalizer<LayoutResource> L { get; set; } = default!;
    [Inject] private IStringLocalizer<GeneralResource> LG { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private IFeatureFlags Flags { get; set; } = default!;
    [Inject] private IFormFactor FormFactor { get; set; } = default!;
    [Inject] private IAuthState AuthState { get; set; } = default!;
    [Inject] private IThemeService ThemeService { get; set; } = default!;
    [Inject] private ICultureService CultureService { get; set; } = default!;
    [Inject] private INotificationPoller NotificationPoller { get; set; } = default!;
    [Inject] private ILiveNotificationClient LiveNotifications { get; set; } = default!;
    [Inject] private IGarreLorApiClient ApiClient { get; set; } = default!;
    [Inject] private IClientAnalyticsBootstrapper AnalyticsBootstrapper { get; set; } = default!;

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            await ThemeService.InitializeAsync();
            await CultureService.InitializeAsync();
            // Theme and culture come first so the re-render below can apply the theme before the
            // slower steps; auth is then initialised ahead of every IsLoggedIn read further down.
            _isDark = ThemeService.IsDarkMode;
            ThemeService.OnThemeChanged += HandleThemeChanged;
            this.StateHasChanged();

            await AuthState.InitializeAsync();

            try
            {
                await AnalyticsBootstrapper.BootstrapAsync(CancellationToken.None);
            }
            catch (Exception ex)
            {
                Logger.LogDebug(ex, "Analytics bootstrap failed; events will not flow this session.");
            }

            await this.ImportBundledStarterSetAsync();
            AuthState.OnAuthChanged += HandleAuthChangedForStarterSet;

            // Profile-completion guard. One-shot at layout-after-render, before the
            // notification poller starts. Skips exempt routes (the gate page itself,
            // /account/*, /signin, /signup and the legal pages) so we never wedge the user.
            if (AuthState.IsLoggedIn && !IsCompletionRouteExempt(Navigation.Uri))
            {
                try
                {
                    var status = await ApiClient.GetProfileCompletionStatusAsync(CancellationToken.None);
                    if (status is not null && !status.IsComplete)
                    {
                        // Example: at base-relative path decks/5?tab=2 the return URL is
                        // /decks/5?tab=2, escaped into the query; at the app root the relative
                        // path is empty, so /home is used. forceLoad makes a full page load, and
                        // the return skips starting the notification services.
                        var relative = Navigation.ToBaseRelativePath(Navigation.Uri);
                        var returnUrl = string.IsNullOrEmpty(relative) ? "/home" : "/" + relative;
                        Navigation.NavigateTo("/account/complete?returnUrl=" + Uri.EscapeDataString(returnUrl), forceLoad: true);
                        return;
                    }
                }
                catch (Exception ex)
                {
                    // Don't block the user on a transient API failure.
                    Logger.LogWarning(ex, "AppLayout profile-completion check threw — letting user proceed");
                }
            }

            // Start background notification polling
            NotificationPoller.StartAsync();

            // The poller's StartAsync above is not awaited, so the final re-render does not wait
            // on polling; live notifications start only for a logged-in user, also without
            // awaiting.
            if (AuthState.IsLoggedIn)
            {
                LiveNotifications.StartAsync();
            }

            this.StateHasChanged();
        }
    }

    /// <summary>
    /// True when <paramref name="absoluteUrl"/> points at a route on which the
    /// profile-completion gate must NOT fire (the gate page itself plus the
    /// account, sign-in/sign-up and legal pages).
    /// </summary>
    internal static bool IsCompletionRouteExempt(string absoluteUrl)
    {
        if (string.IsNullOrWhiteSpace(absoluteUrl)) return true;
        if (!Uri.TryCreate(absoluteUrl, UriKind.Absolute, out var uri)) return false;
        var path = uri.AbsolutePath;
        return path.Equals("/account/complete", StringComparison.OrdinalIgnoreCase)
            || path.StartsWith("/legal", StringComparison.OrdinalIgnoreCase)
            || path.StartsWith("/Account/", StringComparison.OrdinalIgnoreCase)
            || path.Equals("/signin", StringComparison.OrdinalIgnoreCase)
            || path.Equals("/signup", StringComparison.OrdinalIgnoreCase);
    }

    private void HandleThemeChanged()
    {
        // The event may be raised outside the renderer's context, so the re-render is marshalled
        // through InvokeAsync.
        _isDark = ThemeService.IsDarkMode;
        InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Imports the bundled starter set, then refreshes it when due. Both
    /// services are resolved at runtime and may be absent on a platform;
    /// failures are best-effort and never block the boot render.
    /// </summary>
    private Task ImportBundledStarterSetAsync()
    {
        return ImportBundledStarterSetAsync(ServiceProvider, Logger);
    }

    /// <summary>Runs the bundle import then the refresh pass against a raw
    /// <see cref="IServiceProvider"/>.</summary>
    internal static async Task ImportBundledStarterSetAsync(IServiceProvider provider, ILogger logger)
    {
        BundledStarterSet? set;
        StarterSetRefresher? refresher;
        // GetService returns null for an unregistered service; resolving from a disposed scope
        // throws ObjectDisposedException, which ends the pass quietly. Without a bundled set the
        // refresher is not run either.
        try
        {
            set = provider.GetService<BundledStarterSet>();
            refresher = provider.GetService<StarterSetRefresher>();
        }
        catch (ObjectDisposedException ex)
        {
            logger.LogDebug(ex, "Bundled starter-set import skipped: the Blazor circuit was torn down before it ran.");
            return;
        }
        if (set is null)
        {
            return;
        }

        // A disposal during import stops the pass before the refresh, while any other import
        // failure is logged and the refresh still runs.
        try
        {
            await set.ImportAsync();
        }
        catch (ObjectDisposedException ex)
        {
            logger.LogDebug(ex, "Bundled starter-set import aborted: the Blazor circuit was torn down.");
            return;
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "Bundled starter-set import failed; the app is unaffected.");
        }

        if (refresher is not null)
        {
            try
            {
                await refresher.RefreshIfDueAsync(["en", "de"]);
            }
            catch (ObjectDisposedException ex)
            {
                logger.LogDebug(ex, "Starter-set refresh aborted: the Blazor circuit was torn down.");
            }
            catch (Exception ex)
            {
                logger.LogWarning(ex, "Starter-set refresh failed; the app is unaffected.");
            }
        }
    }

    private void HandleAuthChangedForStarterSet()
    {
        // Runs the import on the renderer's dispatcher on each auth change; the returned task is
        // not awaited, and the import catches and logs its own failures.
        InvokeAsync(ImportBundledStarterSetAsync);
    }

    public void Dispose()
    {
        // Removing a handler that was never added does nothing in C#, so these lines also hold
        // when disposal comes before the first render finished.
        ThemeService.OnThemeChanged -= HandleThemeChanged;
        AuthState.OnAuthChanged -= HandleAuthChangedForStarterSet;
        NotificationPoller.Stop();
    }

    public async ValueTask DisposeAsync()
    {
        // When a component implements both interfaces Blazor calls only DisposeAsync, so this
        // method chains the synchronous cleanup before disposing the live-notification client.
        Dispose();
        await LiveNotifications.DisposeAsync();
    }
}
