using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.Configuration;
using GarreLor.Shared.DTOs;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GarreLor.App.Shared.Pages.VoicesPages;

public partial class Marketplace : ComponentBase, System.IDisposable
{
    [Inject] private IGarreLorApiClient ApiClient { get; set; } = null!;
    [Inject] private IAuthState AuthState { get; set; } = null!;
    [Inject] private IFeatureFlags Flags { get; set; } = null!;
    [Inject] private IStringLocalizer<MarketplaceResource> L { get; set; } = null!;

    private bool? _isWriter;
    private IReadOnlyList<MarketplaceVoiceDto> _voices = System.Array.Empty<MarketplaceVoiceDto>();
    private bool _loading = true;

    // A role resolved after the first render (a restored session or a sign-in) runs the gating
    // again.
    protected override void OnInitialized() => AuthState.OnAuthChanged += HandleAuthChanged;

    private void HandleAuthChanged() => _ = InvokeAsync(() => OnAfterRenderAsync(true));

    public void Dispose() => AuthState.OnAuthChanged -= HandleAuthChanged;

    /// <summary>
    /// Gating runs on the first render and again on each auth change; a flag that changes later is
    /// not picked up until the page is created again.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender) return;

        _ = AuthState.IsLoggedIn;

        // Feature flags gate.
        if (!Flags.VoiceSharingEnabled || !Flags.CreditsEnabled)
        {
            // _isWriter stays null here, but the markup checks the flags itself and shows "not
            // available" without reading it.
            _loading = false;
            return;
        }

        // Client-side role gate. Writer-only page — a non-writer user sees "unavailable"
        // without the API call. Until the role is resolved, the loading skeleton renders.
        _isWriter = AuthState.IsWriter;
        // A null role counts as not a writer, yet the markup only hides the list when _isWriter is
        // false, so null leaves the skeleton and then the empty state.
        if (_isWriter != true)
        {
            _loading = false;
            StateHasChanged();
            return;
        }

        // If this call throws, the list stays empty and the skeleton is cleared.
        try
        {
            _voices = await ApiClient.GetVoiceMarketplaceAsync();
        }
        catch (System.Exception)
        {
            _voices = System.Array.Empty<MarketplaceVoiceDto>();
        }
        _loading = false;
        StateHasChanged();
    }
}
