using Microsoft.JSInterop;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// JS-backed implementation of <see cref="IAnonIdProvider"/>. Talks to
/// the <c>garreLorAnonId</c> helper, which returns the browser's
/// anonymous id (creating it on first call).
/// </summary>
public sealed class JsAnonIdProvider : IAnonIdProvider
{
    private readonly IJSRuntime _js;

    public JsAnonIdProvider(IJSRuntime js)
    {
        _js = js;
    }

    /// <summary>
    /// Never throws for JS-side failures; null means no anonymous id could be obtained, and callers
    /// must handle it.
    /// </summary>
    public async Task<string?> GetAsync(CancellationToken ct = default)
    {
        try
        {
            // The JS helper creates the id on the first call, so the first call may take longer
            // than later ones.
            return await _js.InvokeAsync<string?>("garreLorAnonId.getOrCreate", ct);
        }
        catch
        {
            // Treat every JS-side failure as "no anon id available".
            // Throwing here would force every call site to wrap its own
            // try/catch.
            return null;
        }
    }
}
