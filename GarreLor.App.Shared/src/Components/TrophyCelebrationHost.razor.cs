using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.Configuration;
using GarreLor.Shared.DTOs.Trophies;

namespace GarreLor.App.Shared.Components;

/// <summary>
/// On first render, fetches the signed-in user's unannounced trophies
/// and plays a celebration for each, in a queue. Each trophy is
/// acknowledged server-side once it is dismissed, so it is not
/// celebrated again on a later visit.
/// </summary>
public class TrophyCelebrationHost : ComponentBase
{
    [Inject]
    ILogger<TrophyCelebrationHost> Logger { get; set; } = null!;

    [Inject]
    GarreLor.Shared.Configuration.IFeatureFlags Flags { get; set; } = null!;

    [Inject]
    IGarreLorApiClient ApiClient { get; set; } = null!;

    [Inject]
    IAuthState AuthState { get; set; } = null!;

    private readonly Queue<UnnotifiedTrophyDto> _queue = new();
    private UnnotifiedTrophyDto? _current;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (_current is null)
        {
            return;
        }

        builder.OpenComponent<TrophyCelebration>(0);
        builder.AddComponentParameter(1, "Trophy", _current);
        builder.AddComponentParameter(2, "IsVisible", true);
        builder.AddComponentParameter(3, "OnDismissed", EventCallback.Factory.Create(this, HandleDismissedAsync));
        // Keying on the trophy code makes Blazor build a new celebration component for each
        // trophy, rather than reusing the previous one with only its parameters changed.
        builder.SetKey(_current.Code);
        builder.CloseComponent();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The fetch runs once, after the first render only. Later renders come from this
        // component's own StateHasChanged calls and must not enqueue the same trophies twice.
        if (!firstRender)
        {
            return;
        }

        var isLoggedIn = AuthState.IsLoggedIn;

        // Signed-out readers and a disabled trophy feature get no fetch at all, so nothing
        // renders.
        if (!isLoggedIn || !Flags.Trophies)
        {
            return;
        }

        var unannounced = await ApiClient.GetUnnotifiedTrophiesAsync();
        if (unannounced.Count == 0)
        {
            return;
        }

        foreach (var trophy in unannounced)
        {
            _queue.Enqueue(trophy);
        }

        // Only the first trophy becomes current here. Each later one is shown by
        // HandleDismissedAsync, one per dismissal.
        ShowNext();
        await InvokeAsync(StateHasChanged);
    }

    private void ShowNext()
    {
        _current = _queue.Count > 0
            ? _queue.Dequeue()
            : null;
    }

    /// <summary>
    /// The trophy just dismissed is the one we acknowledge — captured
    /// before <c>_current</c> moves on to the next trophy in the queue.
    /// </summary>
    private async Task HandleDismissedAsync()
    {
        var justDismissed = _current;
        // The next trophy is shown before the acknowledge call returns, so a slow server never
        // delays the queue.
        ShowNext();
        await InvokeAsync(StateHasChanged);

        if (justDismissed is null)
        {
            return;
        }

        // A failed acknowledge is only logged. The trophy stays unannounced on the server and will
        // be fetched again on a later first render.
        var ok = await ApiClient.AcknowledgeTrophyAsync(justDismissed.Code);
        if (!ok)
        {
            Logger.LogWarning(
                "TrophyCelebrationHost: AcknowledgeTrophyAsync returned false for {Code} (isLoggedIn={IsLoggedIn}) — it will celebrate again on the next load.",
                justDismissed.Code,
                AuthState.IsLoggedIn);
        }
    }
}
