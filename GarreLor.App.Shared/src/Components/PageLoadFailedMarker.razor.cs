/*
 * Marks the page's load as failed through PageReconnectSignal on initialization, keeps the
 * returned token and disposes it with the component; with no signal registered it does nothing.
 */
using Microsoft.AspNetCore.Components;
using GarreLor.App.Shared.Services.Offline;

namespace GarreLor.App.Shared.Components;

public class PageLoadFailedMarker : ComponentBase, IDisposable
{
[Inject] private IServiceProvider Services { get; set; } = default!;

private IDisposable? _token;

protected override void OnInitialized()
{
if (Services.GetService(typeof(PageReconnectSignal)) is PageReconnectSignal signal)
{
_token = signal.MarkLoadFailed();
}
}

public void Dispose() => _token?.Dispose();
}
