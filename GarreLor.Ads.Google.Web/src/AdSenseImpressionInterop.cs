using System.Text.Json;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using GarreLor.Ads.Abstractions;

namespace GarreLor.Ads.Google.Web;

/// <summary>
/// Scoped bridge between the page's JS impression tracker and the revenue-share reporter; the JS
/// side holds a reference back to this instance until disposal.
/// </summary>
public sealed class AdSenseImpressionInterop : IAsyncDisposable
{
    public const string ModulePath = "./_content/GarreLor.Ads.Google.Web/adsense-impression-tracker.js";

    private readonly IJSRuntime _js;
    private readonly IRevenueShareImpressionReporter? _reporter;   // nullable: optional registration
    private readonly ILogger<AdSenseImpressionInterop> _logger;
    private DotNetObjectReference<AdSenseImpressionInterop>? _selfRef;
    private IJSObjectReference? _module;
    private bool _initialized;

    public AdSenseImpressionInterop(
        IJSRuntime js,
        ILogger<AdSenseImpressionInterop> logger,
        IRevenueShareImpressionReporter? reporter = null)
    {
        _js = js;
        _logger = logger;
        _reporter = reporter;
    }

    /// <summary>Imports the impression tracker JS module and hands it a reference to this instance.
    /// Does nothing when no impression reporter is registered.</summary>
    public async Task InitializeAsync(CancellationToken ct = default)
    {
        // Idempotent: a second call after success, or after the no-reporter path, does nothing.
        if (_initialized) return;

        if (_reporter is null)
        {
            _logger.LogInformation(
                "AdSense impression tracker not initialised: no IRevenueShareImpressionReporter registered.");
            // Marked initialised so later calls skip the log line; the JS module is never loaded
            // in this case.
            _initialized = true;
            return;
        }

        try
        {
            var module = await _js.InvokeAsync<IJSObjectReference>("import", ct, ModulePath);
            _module = module;
            _selfRef = DotNetObjectReference.Create(this);
            await _module.InvokeVoidAsync("init", ct, _selfRef);
            // Set only after init succeeds, so a JSException leaves this false and a later call
            // retries the import.
            _initialized = true;
        }
        catch (JSException jsEx)
        {
            // JS module load failed — logged + swallowed (never break the page).
            _logger.LogWarning(jsEx, "AdSense impression tracker JS init failed.");
        }
    }

    /// <summary>Callback from the JS module. Forwards the impression to the reporter with
    /// ServedAdNetwork=Google; failures are logged, never surfaced to the page.</summary>
    [JSInvokable]
    public async Task ReportImpressionAsync(int storyId, string placement, string? slotId)
    {
        // Guard for calls made without a reporter, even though init never wires JS in that case.
        if (_reporter is null) return;
        // Placement arrives as free text from the browser; names not in AdPlacement are dropped,
        // matched case-insensitively.
        if (!Enum.TryParse<AdPlacement>(placement, ignoreCase: true, out var parsed))
        {
            _logger.LogWarning(
                "AdSense impression callback got unknown placement '{Placement}' — dropped.",
                placement);
            return;
        }
        try
        {
            // Example: slotId "123" becomes {"slotId":"123"}; a null slot id sends no context at
            // all.
            string? placementContextJson = slotId is null
                ? null
                : JsonSerializer.Serialize(new { slotId });

            // When attribution fails to resolve, nothing is reported.
            if (!ImpressionAttributionResolver.TryResolve(
                _logger, "Google", parsed, storyId,
                out var resolvedStoryId, out var hasStoryContext)) return;

            await _reporter.ReportAsync(new ImpressionPayload(
                StoryId: resolvedStoryId,
                Network: "Google",
                Placement: parsed,
                RawNetworkPayload: placementContextJson,
                HasStoryContext: hasStoryContext));
        }
        catch (Exception ex)
        {
            // Never break the page: a failed/rejected report must not surface to the user.
            _logger.LogWarning(ex,
                "AdSense impression report forwarding failed for placement {Placement} story {StoryId}.",
                parsed, storyId);
        }
    }

    public async ValueTask DisposeAsync()
    {
        if (_module is not null)
        {
            try
            {
                // Tells the module to detach before its reference is released; order matters
                // because the module is unusable after DisposeAsync.
                await _module.InvokeVoidAsync("dispose");
                await _module.DisposeAsync();
            }
            catch (JSDisconnectedException)
            {
                // Circuit already gone — nothing to clean up.
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "AdSense impression tracker JS dispose failed.");
            }
        }

        // Released last so the JS side cannot call back into a disposed reference while the module
        // is tearing down.
        _selfRef?.Dispose();
    }
}
