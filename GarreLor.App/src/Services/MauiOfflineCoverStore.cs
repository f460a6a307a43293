/*
 * Caches story cover images on disk and serves them to the page as blob object URLs.
 * SaveCoverAsync downloads a 440-wide variant and writes it to a per-user, per-story blob path.
 * TryResolveAsync reads that blob back, streams it to a JavaScript helper that returns an object
 * URL, and records the URL. ReleaseAsync removes and revokes the recorded URL. Save and resolve
 * log and swallow failures other than cancellation, so callers see a missing cover rather than an
 * exception.
 */
using System.Collections.Concurrent;
using Microsoft.JSInterop;
using Microsoft.Extensions.Logging;
using GarreLor.App.Shared.Services;
using GarreLor.App.Shared.Services.Offline;
using GarreLor.Offline;
using GarreLor.Offline.Abstractions;
using GarreLor.Shared.Media;

namespace GarreLor.App.Services;

/// <summary>
/// Repository-owned cover WebP storage. Blazor Hybrid has no service-worker cache, and
/// <see cref="Microsoft.AspNetCore.Components.WebView.Maui.BlazorWebView"/> does not expose a
/// virtual-scheme resource handler, so the bytes are cached through the native HTTP stack,
/// served to the page as a blob object URL, and revoked on release.
/// </summary>
public sealed class MauiOfflineCoverStore : IOfflineCoverStore
{
    private readonly HttpClient _http;
    private readonly IAuthState _authState;
    private readonly IBackupExclusion _backupExclusion;
    private readonly IJSRuntime _js;
    private readonly ILogger<MauiOfflineCoverStore> _logger;
    /// <summary>
    /// Holds at most one live object URL per story id; TryResolveAsync adds entries and
    /// ReleaseAsync removes them.
    /// </summary>
    private readonly ConcurrentDictionary<int, string> _objectUrls = new();

    public MauiOfflineCoverStore(
        IHttpClientFactory httpClientFactory,
        IAuthState authState,
        IBackupExclusion backupExclusion,
        IJSRuntime js,
        ILogger<MauiOfflineCoverStore> logger)
    {
        _http = httpClientFactory.CreateClient("offline-covers");
        _authState = authState;
        _backupExclusion = backupExclusion;
        _js = js;
        _logger = logger;
    }

    /// <summary>
    /// Built afresh on each call, so the root follows whichever user is signed in at that moment; a
    /// null Sub is passed to BlobRootFor as is.
    /// </summary>
    private FileBlobStore Blobs()
        => new(MauiOfflineStorePaths.BlobRootFor(_authState.CurrentUser?.Sub), _backupExclusion);

    public async Task SaveCoverAsync(int storyId, string coverUrl, CancellationToken ct = default)
    {
        // Covers the policy rejects are skipped, with nothing fetched or written.
        if (!OfflineCoverPolicy.ShouldCache(coverUrl)) return;

        try
        {
            var fetchUrl = MediaUrlResolver.Resolve(CoverVariants.WithWidth(coverUrl, 440));
            await using var response = await _http.GetStreamAsync(fetchUrl, ct);
            await Blobs().SaveAsync(OfflineCoverPolicy.BlobPathFor(storyId), response, ct);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // A single missing cover must never fail an otherwise complete Save Offline.
            _logger.LogWarning(ex, "Could not cache the cover for story {StoryId}.", storyId);
        }
    }

    public async Task<string?> TryResolveAsync(int storyId, CancellationToken ct = default)
    {
        // Revokes any URL from an earlier resolve of the same story first, so resolving twice does
        // not leave the older URL alive and untracked.
        await ReleaseAsync(storyId).ConfigureAwait(false);

        try
        {
            var blobs = Blobs();
            var blobPath = OfflineCoverPolicy.BlobPathFor(storyId);
            if (!blobs.Exists(blobPath)) return null;

            byte[] bytes;
            // The blob is read fully into memory because the content type is sniffed from the
            // bytes; a fresh read-only stream over that array then goes to JavaScript from
            // position zero.
            await using (var stream = blobs.OpenRead(blobPath))
            {
                using var buffer = new MemoryStream();
                await stream.CopyToAsync(buffer, ct).ConfigureAwait(false);
                bytes = buffer.ToArray();
            }

            var contentType = OfflineCoverPolicy.ContentTypeFor(bytes);
            await using var payload = new MemoryStream(bytes, writable: false);
            using var streamRef = new DotNetStreamReference(payload, leaveOpen: false);

            var url = await _js
                .InvokeAsync<string?>("garrelorOfflineCovers.createObjectUrlFromStream", ct, streamRef, contentType)
                .ConfigureAwait(false);
            // A null or empty result is returned but not tracked, since there is nothing to
            // revoke.
            if (!string.IsNullOrEmpty(url)) _objectUrls[storyId] = url;
            return url;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogWarning(ex, "Could not serve the cached cover for story {StoryId}.", storyId);
            return null;
        }
    }

    public async ValueTask ReleaseAsync(int storyId)
    {
        // TryRemove gives the URL to only one caller, so concurrent releases revoke it at most
        // once.
        if (_objectUrls.TryRemove(storyId, out var url) && !string.IsNullOrEmpty(url))
        {
            try
            {
                await _js.InvokeVoidAsync("garrelorOfflineCovers.revoke", url).ConfigureAwait(false);
            }
            catch
            {
                // The WebView may already be gone during route teardown; nothing to clean up.
            }
        }
    }
}
