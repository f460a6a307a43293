/*
 * Initializes against a JS runtime, returning a success flag, and opens external URLs
 * asynchronously.
 */
using Microsoft.JSInterop;

namespace GarreLor.App.Shared.Services;

public interface IHouseAdClickBridge
{
    Task<bool> InitializeAsync(IJSRuntime js);
    Task OpenExternalAsync(string url);
}
