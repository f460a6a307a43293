/*
 * Shows a splash page and, two seconds after the first render, moves to /home once. Disposing the
 * component disposes the timer.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Layout;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;

namespace GarreLor.App.Shared.Pages.Onboarding;

public partial class Splash : ComponentBase, IDisposable
{
    private Timer? _timer;

    protected override void OnAfterRender(bool firstRender)
    {
        if (firstRender)
        {
            // An infinite period makes this a one-shot timer.
            _timer = new Timer(_ =>
            {
                // The timer fires off the render thread, so `InvokeAsync` runs the navigation on
                // the component's dispatcher.
                _ = InvokeAsync(() => Navigation.NavigateTo("/home"));
            }, null, TimeSpan.FromSeconds(2), Timeout.InfiniteTimeSpan);
        }
    }

    public void Dispose() => _timer?.Dispose();
}
