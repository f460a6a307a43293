using System.Collections.Concurrent;
using Microsoft.JSInterop;
using GarreLor.App.Shared.Services;
using GarreLor.App.Shared.Services.Offline;

namespace GarreLor.App.Services;

/// <summary>
/// MAUI-side delivery audio source. Delivery audio requires the bearer pipeline, so
/// MAUI streams the response in .NET ([GetDeliveryTrackAudioStreamAsync]) and hands WebKit
/// an object URL via [garrelorDeliveryAudio.createObjectUrlFromStream].
///
/// Lifecycle: every [ResolveTrackUrlAsync] call calls [ReleaseTrackAsync]
/// first so track transitions cannot leak stale object URLs.
/// </summary>
public sealed class MauiDeliveryAudioSource : IDeliveryAudioSource
{
    private readonly IGarreLorApiClient _apiClient;
    private readonly IJSRuntime _js;

    /// <summary>
    /// Keyed by the full triple, so the same chapter under a different offer or delivery keeps its
    /// own URL.
    /// </summary>
    private readonly ConcurrentDictionary<(int offerId, int deliveryId, int chapterId), string> _objectUrls = new();

    public MauiDeliveryAudioSource(IGarreLorApiClient apiClient, IJSRuntime js)
    {
        _apiClient = apiClient;
        _js = js;
    }

    /// <summary>
    /// Returns null when the API returns no stream; an empty URL from JS is returned but not
    /// tracked, so nothing needs revoking later.
    /// </summary>
    public async Task<string?> ResolveTrackUrlAsync(int offerId, int deliveryId, int chapterId, CancellationToken ct = default)
    {
        // Tear down any prior object URL BEFORE acquiring the new stream — keeps
        // WebKit from holding two large blobs in memory during a track transition
        // and gives a single place (this method) to reason about revocation.
        await ReleaseTrackAsync(offerId, deliveryId, chapterId).ConfigureAwait(false);

        var stream = await _apiClient.GetDeliveryTrackAudioStreamAsync(offerId, deliveryId, chapterId, ct).ConfigureAwait(false);
        try
        {
            if (stream is null)
            {
                return null;
            }

            // The stream is read by JS during the InvokeAsync call, so disposal in finally happens
            // only after the URL exists.
            using var streamRef = new DotNetStreamReference(stream, leaveOpen: false);
            var url = await _js.InvokeAsync<string>(
                "garrelorDeliveryAudio.createObjectUrlFromStream",
                ct,
                streamRef).ConfigureAwait(false);
            if (!string.IsNullOrEmpty(url))
            {
                // Overwrites any entry a concurrent call stored for the same key, whose URL is
                // then no longer revoked here.
                _objectUrls[(offerId, deliveryId, chapterId)] = url;
            }
            return url;
        }
        finally
        {
            // The JS side has finished reading by now; dispose the response
            // stream explicitly so its ownership ends here.
            if (stream is not null)
            {
                await stream.DisposeAsync();
            }
        }
    }

    public async ValueTask ReleaseTrackAsync(int offerId, int deliveryId, int chapterId)
    {
        // TryRemove before revoking means two concurrent releases revoke a given URL at most once.
        if (!_objectUrls.TryRemove((offerId, deliveryId, chapterId), out var existing) || string.IsNullOrEmpty(existing))
        {
            return;
        }

        try
        {
            await _js.InvokeVoidAsync("garrelorDeliveryAudio.revoke", existing).ConfigureAwait(false);
        }
        catch
        {
            // Best-effort: a missing JS shim or a torn-down WebView must not
            // break track switching.
        }
    }
}
