/*
 * Loads and saves the story-deletion grace period, in days, through the API client, and only once
 * the user is signed in. OnInitialized subscribes to auth changes so that a later sign-in
 * re-renders the page, and the next OnAfterRenderAsync then runs the single LoadAsync. SaveAsync
 * sends the current value, shows a toast, and reloads on success. The _loading, _loadFailed and
 * _saving flags carry the request state between these methods.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Pages.Management;

public partial class StoryDeletionSettings : IDisposable
{
    [Inject] private IGarreLorApiClient              Api              { get; set; } = null!;
    [Inject] private IToastService                    Toast            { get; set; } = null!;
    [Inject] private IStringLocalizer<StoryDeletionResource> L         { get; set; } = null!;
    [Inject] private IAuthState                       AuthState        { get; set; } = null!;
    [Inject] private NavigationManager                Navigation       { get; set; } = null!;

    /// <summary>
    /// 30 is shown until a load replaces it, and it stays if the load fails.
    /// </summary>
    private int  _gracePeriodDays = 30;
    private bool _loading         = true;
    private bool _loadFailed;
    private bool _saving;

    private bool _initialLoadDone;

    // A sign-in that completes after the first render re-renders the page, so OnAfterRenderAsync
    // starts the initial load then.
    protected override void OnInitialized() => AuthState.OnAuthChanged += HandleAuthChanged;

    /// <summary>
    /// InvokeAsync moves the re-render onto the component's dispatcher, since the event may fire
    /// from elsewhere.
    /// </summary>
    private void HandleAuthChanged() => _ = InvokeAsync(StateHasChanged);

    public void Dispose() => AuthState.OnAuthChanged -= HandleAuthChanged;

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Loads only once, after the first render at which the user is signed in; the flag stops a
        // second load.
        if (AuthState.IsLoggedIn && !_initialLoadDone)
        {
            // The flag is set before awaiting, so a render during the load cannot start a second
            // one.
            _initialLoadDone = true;
            await LoadAsync();
            // The page does not re-render by itself after OnAfterRenderAsync, so this shows the
            // loaded value or the error state.
            await InvokeAsync(StateHasChanged);
        }
    }

    private async Task LoadAsync()
    {
        _loading    = true;
        _loadFailed = false;
        try
        {
            var dto = await Api.GetStoryDeletionSettingsAsync();
            _gracePeriodDays = dto.GracePeriodDays;
            _loadFailed      = false;
        }
        catch
        {
            // Any exception counts as a failure, and the previous _gracePeriodDays is kept.
            _loadFailed = true;
        }
        finally
        {
            _loading = false;
        }
    }

    private async Task SaveAsync()
    {
        _saving = true;
        try
        {
            var payload = new UpdateStoryDeletionSettingsDto(_gracePeriodDays);
            // An exception here is not caught, but finally still clears _saving.
            var ok = await Api.UpdateStoryDeletionSettingsAsync(payload);

            if (ok)
            {
                // The tick suffix gives each toast its own id.
                Toast.Show(new ToastNotification(
                    $"story-deletion-save-ok-{DateTime.UtcNow.Ticks}",
                    L["SaveSuccess_Title"],
                    L["SaveSuccess_Body"],
                    null,
                    "system"));
                // Reloading shows the value the server now holds.
                await LoadAsync();
            }
            else
            {
                Toast.Show(new ToastNotification(
                    $"story-deletion-save-err-{DateTime.UtcNow.Ticks}",
                    L["SaveError_Title"],
                    L["SaveError_Body"],
                    null,
                    "error"));
            }
        }
        finally
        {
            _saving = false;
        }
    }

    /// <summary>
    /// Null or non-integer input yields fallback; otherwise the value is clamped, so "500" gives
    /// 365, "0" gives 1 and "abc" gives fallback.
    /// </summary>
    private static int ParseDays(object? raw, int fallback)
    {
        if (raw is null) return fallback;
        return int.TryParse(raw.ToString(), out var v) ? Math.Clamp(v, 1, 365) : fallback;
    }
}
