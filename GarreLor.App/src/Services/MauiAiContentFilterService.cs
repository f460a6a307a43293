using System.Text.Json;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using GarreLor.App.Shared.Services;

namespace GarreLor.App.Services;

/// <summary>
/// MAUI Hybrid client-side <see cref="IAiContentFilterService"/> implementation.
///
/// <para><b>Storage:</b> <c>Microsoft.Maui.Storage.Preferences.Default</c> — a synchronous
/// per-platform key-value bag whose value outlives the app process. The JS bridge is the
/// runtime mutation path via <see cref="SetAsync"/>.</para>
///
/// <para><b>Initialization handshake:</b> on <see cref="InitializeAsync"/> we read the
/// persisted preference, then ask the JS bridge for its snapshot. If the bridge
/// disagrees with the preference, we re-push the preference, so once
/// <see cref="InitializeAsync"/> returns, <see cref="HideAiContent"/> reflects the
/// persisted value.</para>
///
/// <para>InvalidOperationException, JSException and JSDisconnectedException are caught because
/// the WebView may not be ready for JS interop yet; a throw here would crash the app.</para>
/// </summary>
public sealed class MauiAiContentFilterService : IAiContentFilterService
{
    // Single key, stored as "1"/"0" strings.
    private const string PreferenceKey = "os-hide-ai-content";

    private readonly IJSRuntime _js;
    private readonly ILogger<MauiAiContentFilterService> _logger;
    private bool _hideAiContent;

    public MauiAiContentFilterService(IJSRuntime js, ILogger<MauiAiContentFilterService> logger)
    {
        _js     = js;
        _logger = logger;
    }

    public bool HideAiContent => _hideAiContent;

    public event Action? OnChanged;

    public async Task InitializeAsync(CancellationToken ct = default)
    {
        // The preference is read before the JS snapshot, so the persisted value can override
        // whatever the WebView reports.
        var pref = SafeReadPreference();

        try
        {
            var snap = await _js.InvokeAsync<JsonElement>("garreLorAiFilter.initState", ct);
            // No event fires here; a single OnChanged comes from the reconciliation below, if at
            // all.
            ApplySnapshot(snap, fireEvent: false);
        }
        catch (InvalidOperationException)
        {
            // Prerender context: JS interop is not available yet.
        }
        catch (JSException ex)
        {
            _logger.LogWarning(ex, "MauiAiContentFilterService.InitializeAsync: WebView JS interop failed.");
        }
        catch (JSDisconnectedException)
        {
            // Ignore: page reload / Blazor circuit reset.
        }

        // Authoritative sync: if the JS-side hideAiContent disagrees with the persisted
        // preference, prefer Preferences and re-push.
        if (pref is { } p && p != _hideAiContent)
        {
            // CancellationToken.None keeps caller cancellation from stopping the re-push part-way
            // through a sync.
            await PushToJsBridgeAsync(p, CancellationToken.None);
            // This runs even when the push failed, so in-memory state still follows the persisted
            // value.
            if (_hideAiContent != p) { _hideAiContent = p; OnChanged?.Invoke(); }
        }
    }

    public async Task SetAsync(bool hideAiContent, CancellationToken ct = default)
    {
        // Persisting first keeps the stored choice even when the WebView is unavailable.
        SafeWritePreference(hideAiContent);
        await PushToJsBridgeAsync(hideAiContent, ct);
        if (_hideAiContent != hideAiContent)
        {
            _hideAiContent = hideAiContent;
            OnChanged?.Invoke();
        }
    }

    private async Task PushToJsBridgeAsync(bool hideAiContent, CancellationToken ct)
    {
        try
        {
            await _js.InvokeVoidAsync("garreLorAiFilter.setState", ct, hideAiContent);
        }
        catch (InvalidOperationException)
        {
            // Prerender context — Preferences already persisted the value.
        }
        catch (JSException ex)
        {
            _logger.LogWarning(ex, "MauiAiContentFilterService: pushing hideAiContent={HideAiContent} to WebView failed.", hideAiContent);
        }
        catch (JSDisconnectedException)
        {
            // WebView wasn't ready. Preferences is already updated.
        }
    }

    private void ApplySnapshot(JsonElement snapshot, bool fireEvent)
    {
        // A non-object snapshot, or a hideAiContent that is missing or not a boolean, leaves the
        // current value unchanged.
        if (snapshot.ValueKind != JsonValueKind.Object) return;
        if (snapshot.TryGetProperty("hideAiContent", out var h)
            && (h.ValueKind == JsonValueKind.True || h.ValueKind == JsonValueKind.False))
        {
            var b = h.GetBoolean();
            if (_hideAiContent != b)
            {
                _hideAiContent = b;
                if (fireEvent) OnChanged?.Invoke();
            }
        }
    }

    /// <summary>
    /// MAUI <c>Preferences.Default.Get</c> can throw, so any failure reads as "no value".
    /// </summary>
    private static bool? SafeReadPreference()
    {
        try
        {
            var raw = Microsoft.Maui.Storage.Preferences.Default.Get(PreferenceKey, (string?)null);
            // Both "1"/"0" and boolean text are accepted. Any other stored string reads as no
            // preference, so the JS snapshot decides.
            return raw switch
            {
                "1" or "true" or "True" => true,
                "0" or "false" or "False" => false,
                _ => null,
            };
        }
        catch
        {
            return null;
        }
    }

    private static void SafeWritePreference(bool value)
    {
        try
        {
            // Values are written as "1"/"0", which the reader parses.
            Microsoft.Maui.Storage.Preferences.Default.Set(PreferenceKey, value ? "1" : "0");
        }
        catch
        {
            // Best-effort: in-memory state still flips via SetAsync.
        }
    }
}
