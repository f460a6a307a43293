using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.App.Shared.Versioning;

namespace GarreLor.App.Shared.Components;

/// <summary>
/// A non-blocking banner shown when a NEWER app version is available than the one running. A WEB app announces that a new
/// release has been published and "Refresh" navigates with a forced reload (<c>NavigateTo(uri, forceLoad: true)</c>); a MOBILE
/// app announces that a store release is out and opens that platform's store listing.
///
/// Web compares the running version against the published release marker; mobile compares it against the released version for
/// its platform's store key. Both comparisons are done by <see cref="AppVersionUpdate"/>.
/// While hidden the notice polls the runtime flags every 5 minutes and shows the banner once the versions disagree; dismissing
/// is per page session, per target version. The poll loop stops when the component is disposed.
/// </summary>
public class VersionUpdateNotice : ComponentBase, IDisposable
{
    private static readonly TimeSpan PollInterval = TimeSpan.FromMinutes(5);

    [Inject] private IGarreLorApiClient Api { get; set; } = null!;
    [Inject] private IAppVersionService AppVersion { get; set; } = null!;
    [Inject] private IFormFactor FormFactor { get; set; } = null!;
    [Inject] private IPlatformInfoService Platform { get; set; } = null!;
    [Inject] private IExternalUrlOpener ExternalUrlOpener { get; set; } = null!;
    [Inject] private NavigationManager Navigation { get; set; } = null!;
    /// <summary>
    /// Every user-visible string here comes from <see cref="VersionUpdateResource"/> via <c>IStringLocalizer</c>.
    /// </summary>
    [Inject] private IStringLocalizer<VersionUpdateResource> L { get; set; } = null!;
    [Inject] private ILogger<VersionUpdateNotice> Logger { get; set; } = null!;

    // Render-thread state. Web = the refresh case (release marker); mobile = the store-release case (store URL under the
    // platform's key). _targetVersion is the version the banner is about. TargetDisplay strips its "+build" half, leaving
    // the semver ("1.0").
    private string _running = "";
    private bool _isWeb;
    private bool _show;
    private string? _storeUrl;
    private string? _targetVersion;
    private string? _dismissedVersion;
    /// <summary>
    /// Split always yields at least one element, so [0] is safe. Without a '+' the whole string is
    /// kept, e.g. "2.3.1+45" becomes "2.3.1" and "2.3.1" stays "2.3.1".
    /// </summary>
    private string? TargetDisplay => _targetVersion?.Split('+')[0];

    private CancellationTokenSource? _cts;
    // Guards _cts against the teardown race: a Dispose() can arrive before OnAfterRenderAsync(firstRender) creates the CTS.
    // Every touch of _cts/_disposed happens under _lifecycleLock, and Dispose hands the CTS over and clears the field in the
    // same critical section so a racing Dispose cannot cancel+dispose the same instance twice.
    private readonly object _lifecycleLock = new();
    private bool _disposed;

    /// <summary>
    /// Sequence numbers are hard-coded constants. The diff algorithm relies on them staying the
    /// same for the same element across renders, so keep each one fixed when editing.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Hidden renders nothing at all. The banner's DOM is rebuilt from scratch each time it is
        // shown.
        if (!_show)
        {
            return;
        }

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "version-update-notice");
        builder.AddAttribute(2, "role", "status");
        builder.AddAttribute(3, "aria-live", "polite");
        builder.AddAttribute(4, "data-testid", "version-update-notice");

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "version-update-notice__text");

        builder.OpenElement(9, "strong");
        builder.AddAttribute(10, "class", "version-update-notice__title");
        builder.AddContent(12, _isWeb ? L["Web_Title"].Value : L["Mobile_Title"].Value);
        // Without a target version the title renders without the "(v…)" suffix.
        if (!string.IsNullOrWhiteSpace(TargetDisplay))
        {
            builder.OpenElement(13, "span");
            builder.AddAttribute(14, "class", "version-update-notice__version");
            builder.AddAttribute(15, "data-testid", "version-update-target");
            builder.AddContent(17, " (v" + TargetDisplay + ")");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(18, "\n            ");

        builder.OpenElement(19, "span");
        builder.AddAttribute(20, "class", "version-update-notice__body");
        builder.AddContent(22, _isWeb ? L["Web_Body"].Value : L["Mobile_Body"].Value);
        builder.CloseElement();

        builder.CloseElement();
        builder.AddMarkupContent(23, "\n        ");

        builder.OpenElement(24, "div");
        builder.AddAttribute(25, "class", "version-update-notice__actions");

        builder.OpenElement(27, "button");
        builder.AddAttribute(28, "type", "button");
        builder.AddAttribute(29, "class", "version-update-notice__action");
        builder.AddAttribute(30, "data-testid", "version-update-action");
        builder.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnActionAsync));
        builder.AddContent(33, _isWeb ? L["Web_Action"].Value : L["Mobile_Action"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(34, "\n            ");

        builder.OpenElement(35, "button");
        builder.AddAttribute(36, "type", "button");
        builder.AddAttribute(37, "class", "version-update-notice__dismiss");
        builder.AddAttribute(38, "aria-label", L["Dismiss"].Value);
        builder.AddAttribute(39, "data-testid", "version-update-dismiss");
        builder.AddAttribute(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnDismiss));
        builder.AddMarkupContent(42,
            "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\"><line x1=\"18\" y1=\"6\" x2=\"6\" y2=\"18\"></line><line x1=\"6\" y1=\"6\" x2=\"18\" y2=\"18\"></line></svg>");
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        _running = AppVersion.Get().AppVersion;
        // Only a form factor equal to "Web" in any casing takes the reload path. Every other value
        // is treated as mobile.
        _isWeb = string.Equals(FormFactor.GetFormFactor(), "Web", StringComparison.OrdinalIgnoreCase);
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // One start, torn down on Dispose. The CTS is created under the lock, so a disposed instance never starts the loop.
        if (!firstRender)
        {
            return;
        }

        CancellationToken token;
        lock (_lifecycleLock)
        {
            if (_disposed)
            {
                return;
            }
            // Created only on first render, so prerendering, which has no after-render, never
            // starts polling.
            _cts = new CancellationTokenSource();
            token = _cts.Token;
        }

        await CheckOnceAsync(token);

        // A Dispose() that arrived during the initial check cancelled the token; do not start a loop that nothing will stop.
        if (token.IsCancellationRequested)
        {
            Logger.LogDebug("VersionUpdateNotice: disposed during the initial version check; not starting the poll loop.");
            return;
        }
        // The loop is fire-and-forget. It catches its own cancellation, and CheckOnceAsync
        // swallows everything else, so no exception is left unobserved.
        _ = PollLoopAsync(token);
    }

    private async Task PollLoopAsync(CancellationToken ct)
    {
        try
        {
            using var timer = new PeriodicTimer(PollInterval);
            // The first tick comes one PollInterval after the initial check, not immediately.
            // Cancelling the token makes the wait throw OperationCanceledException instead of
            // returning false.
            while (await timer.WaitForNextTickAsync(ct))
            {
                await CheckOnceAsync(ct);
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (ObjectDisposedException)
        {
            // The CTS can be disposed out from under a pending tick; treat it as a clean stop.
        }
    }

    private async Task CheckOnceAsync(CancellationToken ct)
    {
        try
        {
            // A cancelled token surfaces here as an exception. The catch-all below logs it at
            // Debug and leaves the banner as it is.
            GarreLor.Shared.DTOs.RuntimeFlagsSnapshotDto? flags = await Api.GetRuntimeFlagsAsync(ct);

            // With no snapshot, the banner state is left untouched. A shown banner stays shown.
            if (flags is null)
            {
                return;
            }

            bool updateNeeded;
            string? updateStoreUrl = null;
            // The version the running build is measured against.
            string? updateTargetVersion;

            if (_isWeb)
            {
                // WEB: the running version compared against the published release marker.
                updateTargetVersion = flags.CurrentReleaseVersion;
                updateNeeded = AppVersionUpdate.WebRefreshNeeded(_running, flags.CurrentReleaseVersion);
            }
            else
            {
                // MOBILE: the released version for this platform's store key, compared only when that key is listed.
                string? latest;
                // A missing map or a missing key leaves latest null. MobileUpdateNeeded then
                // decides with no released version.
                if (flags.LatestStoreVersions is not null
                    && flags.LatestStoreVersions.TryGetValue(Platform.StoreUpdateKey, out var mine))
                {
                    latest = mine;
                }
                else
                {
                    latest = null;
                }

                updateNeeded = AppVersionUpdate.MobileUpdateNeeded(_running, latest);

                // The per-platform store link. An absent/empty URL stays null (the button then navigates home).
                if (updateNeeded
                    && flags.MobileStoreUrls is not null
                    && flags.MobileStoreUrls.TryGetValue(Platform.StoreUpdateKey, out var url)
                    && !string.IsNullOrWhiteSpace(url))
                {
                    updateStoreUrl = url;
                }

                // Dismissal is keyed on the store version, so dismissing hides the banner until a
                // different store version appears.
                updateTargetVersion = latest;
            }

            // Ordinal match against the dismissed version only. When the server advertises a
            // different target, the banner shows again. A null target equals a null
            // _dismissedVersion, so it never counts as dismissed before any dismissal.
            if (updateNeeded && string.Equals(updateTargetVersion, _dismissedVersion, StringComparison.Ordinal))
            {
                updateNeeded = false;
            }

            // Store URL and target are captured only on the hidden-to-shown transition. While the
            // banner stays up, later polls do not change the version or link it shows.
            if (updateNeeded && !_show)
            {
                _storeUrl = updateStoreUrl;
                _targetVersion = updateTargetVersion;
                _show = true;
                // After the awaited API call this may run off the renderer's sync context, so
                // StateHasChanged is marshalled through InvokeAsync.
                await InvokeAsync(StateHasChanged);
            }
            else if (!updateNeeded && _show)
            {
                _show = false;
                await InvokeAsync(StateHasChanged);
            }
        }
        catch (Exception ex)
        {
            // Any failure, including cancellation, keeps the current _show value. Despite the
            // message, a visible banner is not hidden here.
            Logger.LogDebug(ex, "VersionUpdateNotice: runtime-flags poll failed; leaving notice hidden.");
        }
    }

    private async Task OnActionAsync()
    {
        if (_isWeb)
        {
            // forceLoad reloads so the browser fetches the new bundle.
            Navigation.NavigateTo(Navigation.Uri, forceLoad: true);
            return;
        }

        // No store URL was advertised: go home rather than opening nothing.
        if (string.IsNullOrWhiteSpace(_storeUrl))
        {
            Logger.LogDebug("VersionUpdateNotice: no store URL for store key {StoreKey}; navigating home instead (the old /about/apps fallback is web-only now).",
                Platform.StoreUpdateKey);
            // forceLoad false keeps the SPA state. replace false adds a history entry, so Back
            // returns to the current page.
            Navigation.NavigateTo("/", forceLoad: false, replace: false);
            return;
        }

        try
        {
            // Opening failures are logged and swallowed. The banner stays visible so the user can
            // retry.
            await ExternalUrlOpener.OpenAsync(_storeUrl);
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "VersionUpdateNotice: failed to open store URL {Url}", _storeUrl);
        }
    }

    private void OnDismiss()
    {
        // Dismissal holds for this target version for the rest of the page session.
        _dismissedVersion = _targetVersion;
        // No StateHasChanged is needed because the EventCallback re-renders the component after
        // the handler.
        _show = false;
    }

    public void Dispose()
    {
        // Set the flag, hand the CTS over and clear the field under the lock in one critical section (so a racing second
        // Dispose cannot cancel+dispose the same instance twice), then cancel and dispose outside the lock.
        CancellationTokenSource? cts;
        lock (_lifecycleLock)
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            cts = _cts;
            _cts = null;
        }
        // Null when Dispose runs before OnAfterRenderAsync created the CTS. _disposed already
        // stops a later start.
        if (cts == null)
        {
            return;
        }

        // Cancel first so a pending WaitForNextTickAsync or API call observes the token before the
        // source is disposed.
        cts.Cancel();
        cts.Dispose();
    }
}
