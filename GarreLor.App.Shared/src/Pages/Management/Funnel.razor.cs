/*
 * Fetches funnel analytics for the last _rangeDays days and holds the loading, failure and result
 * state the page renders. The first fetch waits until the user is signed in: auth changes only
 * trigger a re-render, and OnAfterRenderAsync starts the load once. ReloadAsync wraps the API call
 * in the _loading flag and ignores outdated responses by checking _loadVersion. On failure it
 * logs, sends telemetry and shows a toast. Dispose removes the handler added in OnInitialized.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Pages.Management;

public partial class Funnel : IDisposable
{
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private ILogger<Funnel> Logger { get; set; } = default!;
    [Inject] private IStringLocalizer<DeveloperResource> L { get; set; } = default!;
    [Inject] private IToastService Toast { get; set; } = default!;
    [Inject] private IClientTelemetry Telemetry { get; set; } = default!;
    [Inject] private IAuthState AuthState { get; set; } = default!;
    [Inject] private IGarreLorApiClient Api { get; set; } = default!;

    private int _rangeDays = 30;
    private bool _loading = true;
    private bool _loadFailed;
    private AnalyticsPremiumFunnelDto? _funnel;
    private bool _initialLoadDone;
    private int _loadVersion;

    // A sign-in that completes after the first render re-renders the page, so OnAfterRenderAsync
    // starts the initial load then.
    protected override void OnInitialized() => AuthState.OnAuthChanged += HandleAuthChanged;

    /// <summary>
    /// InvokeAsync moves the re-render onto the component's dispatcher, because the auth event may
    /// be raised from elsewhere. The returned task is discarded.
    /// </summary>
    private void HandleAuthChanged() => _ = InvokeAsync(StateHasChanged);

    public void Dispose() => AuthState.OnAuthChanged -= HandleAuthChanged;

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (AuthState.IsLoggedIn && !_initialLoadDone)
        {
            // The flag is set before the await because ReloadAsync calls StateHasChanged, which
            // triggers more renders. Without it, those renders would start further loads.
            _initialLoadDone = true;
            await ReloadAsync();
        }
    }

    private async Task ReloadAsync()
    {
        var wasLoggedInAtStart = AuthState.IsLoggedIn;
        Logger.LogInformation(
            "Funnel load — fetching data signedIn={SignedIn} sub={Sub}",
            wasLoggedInAtStart,
            AuthState.CurrentUser?.Sub);

        _loading = true;
        StateHasChanged();
        try
        {
            var to = DateTime.UtcNow;
            var from = to.AddDays(-_rangeDays);
            // Each call takes a new number before awaiting. If call 1 and then call 2 start, call
            // 1 holds 1 while _loadVersion is 2, so call 1's result is dropped.
            var version = ++_loadVersion;
            var result = await Api.GetAnalyticsPremiumFunnelAsync(from, to);
            // A result from an older request is ignored when a newer one has started.
            if (version == _loadVersion)
            {
                _funnel = result;
                _loadFailed = false;
            }
        }
        catch (Exception ex)
        {
            // The previous _funnel is kept, so earlier data may still be displayed alongside the
            // failure state.
            _loadFailed = true;
            Logger.LogError(
                ex,
                "Funnel load — failed signedIn={SignedIn} sub={Sub}",
                wasLoggedInAtStart,
                AuthState.CurrentUser?.Sub);
            await Telemetry.CaptureExceptionAsync(ex, new Dictionary<string, object?>
            {
                ["page"] = "/management/analytics/funnel",
                ["signedInAtStart"] = wasLoggedInAtStart,
                ["subAtStart"] = AuthState.CurrentUser?.Sub ?? "(none)",
            });
            Toast.Show(new ToastNotification(
                Id: $"funnel-load-failed-{DateTime.UtcNow.Ticks}",
                Title: L["Admin_LoadFailed_Title"],
                Body: L["Admin_LoadFailed_Body"],
                ActionUrl: null,
                Type: "error"));
        }
        finally
        {
            _loading = false;
            StateHasChanged();
        }
    }

    private static string FormatPct(int top, int bottom)
    {
        // A zero or negative denominator gives a dash instead of dividing. For example, 3 and 8
        // give 37.5, shown as "37.5%".
        if (bottom <= 0) return "—";
        var pct = top * 100.0 / bottom;
        return pct.ToString("F1") + "%";
    }
}
