/*
 * Downloads one story for offline use in this order: the story text row, its cover, the audio
 * manifest, then each chapter's audio. Before anything is fetched, the stores must be supported,
 * the entitlement store must allow downloads, and the network must be unmetered unless the caller
 * overrides that. Once the text row is saved, any failure or cancellation rolls back both audio
 * and text, so a partial story never looks complete. The same rollback serves explicit removal,
 * and CacheChapterOnPlayAsync quietly caches single chapters during playback.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using GarreLor.Offline.Abstractions;
using GarreLor.Shared.DTOs;
using StoryAudioStatus = GarreLor.Domain.Entities.StoryAudioStatus;

namespace GarreLor.App.Shared.Services.Offline;

public sealed class OfflineDownloadManager : IOfflineDownloadManager
{
    private readonly IAuthState _authState;
    private readonly IOfflineStoryCache _cache;
    private readonly IOfflineAudioStore _audioStore;
    private readonly IOfflineEntitlementStore _entitlementStore;
    private readonly INetworkPolicy _networkPolicy;
    private readonly IGarreLorApiClient _apiClient;
    private readonly IOfflineCoverStore _coverStore;
    private readonly ILogger<OfflineDownloadManager> _logger;

    public OfflineDownloadManager(
        IAuthState authState,
        IOfflineStoryCache cache,
        IOfflineAudioStore audio,
        IOfflineEntitlementStore entitlement,
        INetworkPolicy network,
        IGarreLorApiClient api,
        IOfflineCoverStore coverStore,
        ILogger<OfflineDownloadManager>? logger = null)
    {
        _authState = authState;
        _cache = cache;
        _audioStore = audio;
        _entitlementStore = entitlement;
        _networkPolicy = network;
        _apiClient = api;
        _coverStore = coverStore;
        // The logger is optional; falling back to NullLogger lets every logging call skip null
        // checks.
        _logger = logger ?? NullLogger<OfflineDownloadManager>.Instance;
    }

    /// <summary>
    /// Both stores must be available; DownloadAsync and CacheChapterOnPlayAsync check this before
    /// doing anything else.
    /// </summary>
    public bool IsSupported => _cache.IsSupported && _audioStore.IsSupported;

    public async Task<DownloadOutcome> DownloadAsync(
        int storyId,
        DownloadOptions options,
        IProgress<DownloadProgress>? progress,
        CancellationToken ct)
    {
        if (!IsSupported)
        {
            _logger.LogWarning(
                "Download of story {StoryId} refused: no offline store on this host (cache={CacheSupported} audio={AudioSupported}).",
                storyId, _cache.IsSupported, _audioStore.IsSupported);
            return DownloadOutcome.Failed;
        }

        // A signed-out user is evaluated with a null Sub and IsPremium false; whether downloading
        // is allowed is left entirely to the entitlement store.
        var decision = await _entitlementStore
            .EvaluateAsync(_authState.CurrentUser?.Sub, _authState.CurrentUser?.IsPremium ?? false, ct)
            .ConfigureAwait(false);
        if (!decision.CanDownload)
        {
            _logger.LogInformation(
                "Download of story {StoryId} refused: not Premium (or no live/grace confirmation).", storyId);
            return DownloadOutcome.NotPremium;
        }

        // A metered network blocks the download only when the caller has not set
        // AllowMeteredNetwork; on an unmetered network the option is ignored.
        if (!_networkPolicy.IsOnUnmeteredNetwork && !options.AllowMeteredNetwork)
        {
            _logger.LogInformation(
                "Download of story {StoryId} deferred: metered network and no override.", storyId);
            return DownloadOutcome.NeedsUnmeteredNetwork;
        }

        // The counters are declared outside the try so the catch blocks can log progress;
        // totalChapters stays 0 for failures that happen before the manifest arrives.
        var totalChapters = 0;
        var doneChapters = 0;
        // Once the prefetched row is saved the story is "downloaded" as far as the library is
        // concerned, so ANY failure past that point must evict it — else a half-downloaded
        // story (text but missing audio/cover) would look complete.
        var textSaved = false;

        try
        {
            StoryDetailDto? detail = await _apiClient
                .GetStoryAsync(storyId, ct).ConfigureAwait(false);
            // A null story returns before anything is saved, so there is nothing to roll back.
            if (detail is null)
            {
                _logger.LogWarning(
                    "Download of story {StoryId} failed: the API returned no story (gone or age-filtered).", storyId);
                return DownloadOutcome.Failed;
            }

            await _cache.SaveAsync(detail, OfflineCacheSource.Explicit, ct: ct).ConfigureAwait(false);
            textSaved = true;

            // The cover is saved after textSaved is set, so a cover failure also evicts the text
            // row.
            await _coverStore.SaveCoverAsync(detail.Id, detail.CoverUrl, ct).ConfigureAwait(false);

            var manifest = await _apiClient.GetStoryAudioAsync(storyId, ct: ct).ConfigureAwait(false);
            // A missing, not-ready or empty manifest still counts as Completed, with text and
            // cover only and no rollback.
            if (manifest is null || manifest.Status != StoryAudioStatus.Ready || manifest.Tracks.Count == 0)
            {
                _logger.LogInformation(
                    "Download of story {StoryId} completed text-only (audio status={AudioStatus}, tracks={TrackCount}).",
                    storyId, manifest?.Status.ToString() ?? "none", manifest?.Tracks.Count ?? 0);
                return DownloadOutcome.Completed;
            }

            totalChapters = manifest.Tracks.Count;
            // The manifest metadata is stored before any chapter; a failure after this point calls
            // the audio store's DeleteAsync during rollback.
            await _audioStore.SaveAudioMetadataAsync(storyId, manifest, ct).ConfigureAwait(false);

            foreach (var track in manifest.Tracks)
            {
                // Cancellation is checked between chapters, so a cancel lands in the
                // OperationCanceledException catch and rolls back even if the API call never
                // observes the token.
                ct.ThrowIfCancellationRequested();
                Stream? chapterStream = await _apiClient
                    .GetChapterAudioStreamAsync(storyId, track.ChapterId, ct: ct).ConfigureAwait(false);
                try
                {
                    // One missing chapter fails the whole story: with 3 tracks and a null stream
                    // on the second, the log reads 1/3, audio and text are rolled back, and the
                    // result is Failed.
                    if (chapterStream is null)
                    {
                        _logger.LogWarning(
                            "Download of story {StoryId} failed: chapter {ChapterId} returned no audio stream after {Done}/{Total} chapters.",
                            storyId, track.ChapterId, doneChapters, totalChapters);
                        await RollbackAsync(storyId, evictTextRow: textSaved).ConfigureAwait(false);
                        return DownloadOutcome.Failed;
                    }

                    await _audioStore.SaveChapterAsync(
                            storyId, track.ChapterId, chapterStream, ct).ConfigureAwait(false);
                }
                finally
                {
                    // The stream is disposed on success, on a null return path and when
                    // SaveChapterAsync throws.
                    if (chapterStream is not null)
                        await chapterStream.DisposeAsync();
                }

                doneChapters++;
                // Progress is reported after each saved chapter (1/4, 2/4 and so on) and never for
                // text-only downloads.
                progress?.Report(new DownloadProgress(doneChapters, totalChapters));
            }

            _logger.LogInformation(
                "Download of story {StoryId} completed with {Total} audio chapters.", storyId, totalChapters);
            return DownloadOutcome.Completed;
        }
        catch (OperationCanceledException)
        {
            // Cancellation maps to Cancelled; rollback runs with CancellationToken.None, so the
            // already-cancelled token cannot abort the cleanup.
            _logger.LogInformation(
                "Download of story {StoryId} cancelled after {Done}/{Total} chapters — rolling back.",
                storyId, doneChapters, totalChapters);
            await RollbackAsync(storyId, evictTextRow: textSaved).ConfigureAwait(false);
            return DownloadOutcome.Cancelled;
        }
        catch (IOException ex)
        {
            // Every IOException is reported as OutOfSpace, whatever its actual cause.
            _logger.LogWarning(ex,
                "Download of story {StoryId} hit an I/O failure (likely out of space) after {Done}/{Total} chapters — rolling back.",
                storyId, doneChapters, totalChapters);
            await RollbackAsync(storyId, evictTextRow: textSaved).ConfigureAwait(false);
            return DownloadOutcome.OutOfSpace;
        }
        catch (Exception ex)
        {
            // Whether the error is transient only changes the log level; the outcome is Failed
            // either way.
            if (TransientNetworkFailure.IsTransient(ex))
            {
                _logger.LogWarning(ex,
                    "Download of story {StoryId} failed on a transport error after {Done}/{Total} chapters — rolling back.",
                    storyId, doneChapters, totalChapters);
            }
            else
            {
                _logger.LogError(ex,
                    "Download of story {StoryId} failed unexpectedly after {Done}/{Total} chapters — rolling back.",
                    storyId, doneChapters, totalChapters);
            }

            await RollbackAsync(storyId, evictTextRow: textSaved).ConfigureAwait(false);
            return DownloadOutcome.Failed;
        }
    }

    public async Task RemoveAsync(int storyId, CancellationToken ct)
    {
        _logger.LogInformation("Removing downloaded story {StoryId} (audio + text row).", storyId);
        // Removal is a full rollback including the text row; ct is not passed on, so removal
        // cannot be cancelled.
        await RollbackAsync(storyId, evictTextRow: true).ConfigureAwait(false);
    }

    public async Task CacheChapterOnPlayAsync(int storyId, int chapterId, StoryAudioDto? dto, CancellationToken ct)
    {
        // Caching on play silently does nothing unless the stores are supported and the network is
        // unmetered; unlike DownloadAsync, there is no metered override here.
        if (!IsSupported || !_networkPolicy.IsOnUnmeteredNetwork)
            return;

        OfflineEntitlementDecision decision = await _entitlementStore
            .EvaluateAsync(_authState.CurrentUser?.Sub, _authState.CurrentUser?.IsPremium ?? false, ct)
            .ConfigureAwait(false);
        if (!decision.CanDownload)
            return;

        // Cache the manifest first (when we have it) so later offline plays resolve tracks
        // through the ordinary manifest path.
        if (dto is not null)
        {
            try
            {
                // Existing metadata is never overwritten; a failure here is only logged, and
                // chapter caching still proceeds.
                if (await _audioStore.TryGetAudioMetadataAsync(storyId, ct).ConfigureAwait(false) is null)
                    await _audioStore.SaveAudioMetadataAsync(storyId, dto, ct).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Auto-caching the audio metadata for story {StoryId} failed.", storyId);
            }
        }

        // An already-cached chapter makes this a no-op — the cost is then one presence probe.
        if (await _audioStore.TryResolveLocalPathAsync(storyId, chapterId, ct).ConfigureAwait(false) is not null)
            return;

        // Fetch and save errors, including cancellation, are logged and swallowed so playback does
        // not see them; the entitlement and presence checks above are outside this guard.
        try
        {
            Stream? stream = await _apiClient
                .GetChapterAudioStreamAsync(storyId, chapterId, ct: ct).ConfigureAwait(false);
            try
            {
                // A null stream caches nothing and logs nothing.
                if (stream is not null)
                    await _audioStore.SaveChapterAsync(storyId, chapterId, stream, ct).ConfigureAwait(false);
            }
            finally
            {
                if (stream is not null)
                    await stream.DisposeAsync();
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex,
                "Auto-caching chapter {ChapterId} of story {StoryId} on play failed.", chapterId, storyId);
        }
    }

    /// <summary>
    /// Audio is always deleted and the text row only when evictTextRow is true. Each step catches
    /// its own errors, so a failed audio delete does not skip the eviction. CancellationToken.None
    /// lets cleanup finish after a cancel.
    /// </summary>
    private async Task RollbackAsync(int storyId, bool evictTextRow)
    {
        try
        {
            await _audioStore.DeleteAsync(storyId, CancellationToken.None).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Rolling back the audio of story {StoryId} failed.", storyId);
        }

        if (!evictTextRow)
            return;

        try
        {
            await _cache.EvictAsync(storyId, CancellationToken.None).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Rolling back the cached text of story {StoryId} failed.", storyId);
        }
    }
}
