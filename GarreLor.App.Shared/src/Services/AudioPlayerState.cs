/*
 * Holds the shared state of a story audio player and drives an IAudioEngine with it. The public
 * methods load a story's audio, move between chapters, switch to another audio version or close
 * the player; each one loads a track into the engine, starts it, updates the skip buttons and
 * raises OnChanged. The engine reports back through six events that the constructor subscribes to.
 * Position updates are throttled into analytics events and into resume and listening-progress
 * writes, and the end of a track may play an audio ad before the next chapter. The
 * _isPlayingAudioAd flag is shared by all of these paths, so ad playback never writes resume or
 * progress data. DisposeAsync must run to detach the engine handlers.
 */
using System.Text.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using GarreLor.Ads.Abstractions;
using GarreLor.App.Shared.Services.Ga4;
using GarreLor.App.Shared.Services.Offline;
using GarreLor.Shared.DTOs;
using StoryAudioStatus = GarreLor.Domain.Entities.StoryAudioStatus;
using GarreLor.Shared.Media;

namespace GarreLor.App.Shared.Services;

public class AudioPlayerState : IAudioPlayerState, IAsyncDisposable
{
    private readonly IJSRuntime _js;
    private readonly IGarreLorApiClient _api;
    private readonly NavigationManager _nav;
    private readonly IAudioAdService _adService;
    private readonly IAdAudience _adAudience;
    private readonly IAdvertisingConsent _adConsent;
    private readonly IAudioAdImpressionTracker? _adImpressions;
    private readonly IAudioEngine _engine;
    private readonly IAudioResumeStore _resume;
    private readonly IOfflineAudioStore _offlineAudio;
    private readonly IOfflineDownloadManager _downloads;
    private readonly IReadingProgressService? _readingProgress;

    /// <summary>
    /// True while an interstitial ad, not a chapter, is loaded in the engine; it is cleared by the
    /// ad's own end, by every chapter change, by a version switch and by closing.
    /// </summary>
    private bool _isPlayingAudioAd;
    /// <summary>
    /// Passed to BuildTrackUrl as the audioId query value; SwitchVersionAsync sets it and
    /// LoadAndPlayAsync resets it.
    /// </summary>
    private int? _selectedAudioId;          // null = "latest"
    private double _lastAudioProgressPos;   // last emitted audio_progress position (seconds)
    /// <summary>
    /// Both throttle positions are reset to 0 on each play start, not to the current position, so
    /// resuming at 120 s passes both thresholds on the first update (120 - 0 ≥ 15) and writes at
    /// once.
    /// </summary>
    private double _lastResumeWritePos;
    /// <summary>
    /// Feeds the audio_complete event's millisecond duration; unlike Duration, CloseAsync does not
    /// reset it.
    /// </summary>
    private double _lastKnownDurationSeconds;

    private readonly IGa4EventTracker? _ga4;

    public event Action? OnChanged;

    public StoryDetailDto? CurrentStory { get; private set; }

    public StoryAudioDto? CurrentAudio { get; private set; }

    public int CurrentChapterIndex { get; private set; }

    public bool IsPlaying { get; private set; }

    public double Position { get; private set; }

    public double Duration { get; private set; }

    public bool IsLoading { get; private set; }

    /// <summary>
    /// These use the same bounds as every SetSkipAvailability call, so the UI and the engine's skip
    /// controls agree.
    /// </summary>
    public bool HasPrevious => CurrentAudio is not null && CurrentChapterIndex > 0;
    public bool HasNext => CurrentAudio is not null && CurrentChapterIndex + 1 < CurrentAudio.Tracks.Count;
    public string? LastError { get; private set; }

    public AudioPlayerState(
        IJSRuntime js,
        IGarreLorApiClient api,
        NavigationManager nav,
        IAudioAdService adService,
        IAdAudience adAudience,
        IAdvertisingConsent adConsent,
        IAudioEngine engine,
        IAudioResumeStore resume,
        IOfflineAudioStore offlineAudio,
        IOfflineDownloadManager downloads,
        IAudioAdImpressionTracker? adImpressions = null,
        IGa4EventTracker? ga4 = null,
        IReadingProgressService? readingProgress = null)
    {
        _js = js;
        _api = api;
        _nav = nav;
        _adService = adService;
        _adAudience = adAudience;
        _adConsent = adConsent;
        _adImpressions = adImpressions;
        _ga4 = ga4;
        _engine = engine;
        _resume = resume;
        _offlineAudio = offlineAudio;
        _downloads = downloads;
        _readingProgress = readingProgress;

        // DisposeAsync removes exactly these six handlers.
        _engine.PositionChanged += OnPositionChanged;
        _engine.PlayStateChanged += OnPlayStateChanged;
        _engine.TrackEnded += OnTrackEnded;
        _engine.Errored += OnError;
        _engine.NextRequested += OnNextRequested;
        _engine.PreviousRequested += OnPreviousRequested;
    }

    /// <summary>
    /// Example: if the last progress event was at 15.0 s, an update at 30.2 s emits audio_progress
    /// and moves the mark to 30.2, so the next event waits until 45.2 s or later.
    /// </summary>
    private void OnPositionChanged(AudioEnginePosition pos)
    {
        Position = pos.PositionSeconds;
        Duration = pos.DurationSeconds;
        _lastKnownDurationSeconds = pos.DurationSeconds;
        OnChanged?.Invoke();
        if (pos.PositionSeconds - _lastAudioProgressPos >= 15.0)
        {
            _lastAudioProgressPos = pos.PositionSeconds;
            _ = EmitAudioEventAsync("audio_progress", 15000);
        }
        if (pos.PositionSeconds - _lastResumeWritePos >= 10.0)
        {
            _lastResumeWritePos = pos.PositionSeconds;
            WriteResumeSnapshot();
        }
    }

    /// <summary>
    /// A pause or stop saves a resume snapshot right away, so the stored position does not depend
    /// on the 10 s throttle.
    /// </summary>
    private void OnPlayStateChanged(bool isPlaying)
    {
        IsPlaying = isPlaying;
        OnChanged?.Invoke();

        if (isPlaying)
        {
            _lastAudioProgressPos = 0;
            _lastResumeWritePos = 0;
            _ = EmitAudioEventAsync("audio_play_start", null);
        }
        else
        {
            WriteResumeSnapshot();
        }
    }

    /// <summary>
    /// These handlers start async work without awaiting it, because the engine's events are
    /// synchronous.
    /// </summary>
    private void OnTrackEnded() => _ = HandleTrackEndedAsync();
    /// <summary>
    /// CurrentAudio and the chapter index are kept, so the user can still skip or retry after an
    /// error.
    /// </summary>
    private void OnError() { LastError = "playback_error"; IsPlaying = false; OnChanged?.Invoke(); }
    private void OnNextRequested() => _ = NextChapterAsync();
    private void OnPreviousRequested() => _ = PreviousChapterAsync();

    /// <summary>
    /// Order of checks: an ad that just ended moves to the next chapter; the last chapter ends
    /// playback; otherwise an ad may be played; in every other case the next chapter starts.
    /// </summary>
    private async Task HandleTrackEndedAsync()
    {
        if (CurrentAudio is null) return;

        // An ad's end emits no audio_complete and reports no progress.
        if (_isPlayingAudioAd)
        {
            _isPlayingAudioAd = false;
            await NextChapterAsync();
            return;
        }

        // Awaited before advancing, so ResolveCurrentChapterId still points at the chapter that
        // just finished.
        await EmitAudioEventAsync("audio_complete", (int)(_lastKnownDurationSeconds * 1000));
        _lastAudioProgressPos = 0;

        // A story with a single chapter always ends here, so no interstitial is ever played for
        // it.
        if (CurrentChapterIndex + 1 >= CurrentAudio.Tracks.Count)
        {
            var originalChapterId = ResolveCurrentChapterId();
            if (originalChapterId is int completedChapterId)
            {
                ReportListeningProgress(CurrentAudio, completedChapterId, isAudioCompleted: true);
            }

            IsPlaying = false;
            Notify();
            return;
        }

        // A missing CurrentStory counts as ads enabled.
        if (_adAudience.ShouldShowAds && _adConsent.HasAdvertisingConsent && (CurrentStory?.AdsEnabled ?? true))
        {
            try
            {
                var ad = await _adService.GetAudioAdAsync(AdPlacement.AudioInterstitial);
                if (ad is not null && !string.IsNullOrEmpty(ad.AudioUrl))
                {
                    // Set before LoadAsync, so the play and pause events the ad raises skip GA4
                    // counting and resume writes.
                    _isPlayingAudioAd = true;
                    var adTrack = new AudioEngineTrack(
                        ad.AudioUrl,
                        "Advertisement",
                        CurrentStory?.Title ?? "",
                        CurrentStoryArtworkUrl(),
                        null);
                    // If loading, playing or reporting throws, the catch clears the flag and
                    // control falls through to NextChapterAsync.
                    await _engine.LoadAsync(adTrack);
                    await _engine.PlayAsync();
                    await ReportAudioAdImpressionAsync(ad);
                    Notify();
                    return;
                }
            }
            catch
            {
                // Audio ad failed — reset state, don't block chapter playback
                _isPlayingAudioAd = false;
            }
        }
        await NextChapterAsync();
    }

    /// <summary>
    /// Story id 0 is sent when no story detail is loaded.
    /// </summary>
    private async Task ReportAudioAdImpressionAsync(AudioAd ad)
    {
        if (_adImpressions is null) return;
        try
        {
            await _adImpressions.ReportPlaybackStartedAsync(ad, CurrentStory?.Id ?? 0);
        }
        catch
        {
            // Tracking failed — ad already played
        }
    }

    /// <summary>
    /// Always starts from chapter 0; a saved resume position is not applied here. The offline
    /// metadata is read only when the server returns null, and an exception from the API call is
    /// not caught here.
    /// </summary>
    public async Task LoadAndPlayAsync(int storyId)
    {
        _selectedAudioId = null;
        IsLoading = true;
        LastError = null;
        Notify();
        var serverAudio = await _api.GetStoryAudioAsync(storyId, audioId: null);
        var audio = serverAudio ?? await _offlineAudio.TryGetAudioMetadataAsync(storyId);
        // Fails for null audio, a non-Ready status or zero tracks, using the server's ErrorMessage
        // when there is one.
        if (audio is null || audio.Status != StoryAudioStatus.Ready || audio.Tracks.Count == 0)
        {
            LastError = audio?.ErrorMessage ?? "audio_not_ready";
            IsLoading = false;
            Notify();
            return;
        }

        if (serverAudio is not null)
        {
            // Runs only with fresh server data, so offline metadata is never rewritten from
            // itself.
            _ = ReconcileOfflineAudioSnapshotAsync(storyId, serverAudio);
        }

        // Prefetch story detail so resume snapshot and GA4 have slug/category/language
        try
        {
            // If this fails, CurrentStory stays null, which stops analytics events and leaves the
            // slug, title and cover in resume snapshots empty.
            var story = await _api.GetStoryAsync(storyId);
            CurrentStory = story;
        }
        catch
        {
            CurrentStory = null;
        }

        CurrentAudio = audio;
        CurrentChapterIndex = 0;
        _isPlayingAudioAd = false;
        IsLoading = false;

        // The local path is preferred by BuildAudioEngineTrack when the chapter is already
        // downloaded.
        var chapter = audio.Tracks[0];
        var localPath = await _offlineAudio.TryResolveLocalPathAsync(storyId, chapter.ChapterId);
        var track = BuildAudioEngineTrack(storyId, chapter, chapterIndex: 0, audio, localPath);
        await _engine.LoadAsync(track);
        await _engine.PlayAsync();
        _engine.SetSkipAvailability(CurrentChapterIndex > 0, CurrentChapterIndex + 1 < CurrentAudio.Tracks.Count);

        // Cache current chapter in background for next-time offline support.
        _ = _downloads.CacheChapterOnPlayAsync(storyId, chapter.ChapterId, audio, CancellationToken.None);
        Notify();
    }

    /// <summary>
    /// Rewrites saved offline metadata only if some already exists, keeping just the tracks with a
    /// local file. Example: server lists 5 tracks and 3 are downloaded, so those 3 are saved; if
    /// all 5 are downloaded, the server object is saved unchanged.
    /// </summary>
    private async Task ReconcileOfflineAudioSnapshotAsync(int storyId, StoryAudioDto serverAudio)
    {
        try
        {
            if (await _offlineAudio.TryGetAudioMetadataAsync(storyId, CancellationToken.None) is null)
            {
                return;
            }

            var offlineTracks = new List<StoryAudioTrackDto>(serverAudio.Tracks.Count);
            foreach (var track in serverAudio.Tracks)
            {
                if (await _offlineAudio.TryResolveLocalPathAsync(storyId, track.ChapterId, CancellationToken.None) is not null)
                {
                    offlineTracks.Add(track);
                }
            }

            var offlineAudio = offlineTracks.Count == serverAudio.Tracks.Count
                ? serverAudio
                : serverAudio with { Tracks = offlineTracks };
            await _offlineAudio.SaveAudioMetadataAsync(storyId, offlineAudio, CancellationToken.None);
        }
        catch
        {
            // Offline metadata is opportunistic and never required for playback.
        }
    }

    public Task PlayAsync() => _engine.PlayAsync();
    public Task PauseAsync() => _engine.PauseAsync();
    /// <summary>
    /// Chooses the action from the last play state the engine reported.
    /// </summary>
    public Task TogglePlayPauseAsync() => IsPlaying ? PauseAsync() : PlayAsync();
    public Task SeekAsync(double seconds) => _engine.SeekAsync(seconds);

    /// <summary>
    /// The ad flag is cleared before the bounds check, so a skip at the last chapter still ends ad
    /// mode without loading anything.
    /// </summary>
    public async Task NextChapterAsync()
    {
        if (CurrentAudio is null) return;
        _isPlayingAudioAd = false;
        var next = CurrentChapterIndex + 1;
        if (next >= CurrentAudio.Tracks.Count) return;
        CurrentChapterIndex = next;
        var chapter = CurrentAudio.Tracks[next];
        var localPath = await _offlineAudio.TryResolveLocalPathAsync(CurrentAudio.StoryId, chapter.ChapterId);
        var track = BuildAudioEngineTrack(CurrentAudio.StoryId, chapter, chapterIndex: next, CurrentAudio, localPath);
        await _engine.LoadAsync(track);
        await _engine.PlayAsync();
        _engine.SetSkipAvailability(CurrentChapterIndex > 0, CurrentChapterIndex + 1 < CurrentAudio.Tracks.Count);
        _ = _downloads.CacheChapterOnPlayAsync(CurrentAudio.StoryId, chapter.ChapterId, CurrentAudio, CancellationToken.None);
        Notify();
    }

    /// <summary>
    /// Mirrors NextChapterAsync; at chapter 0 it returns after clearing the ad flag.
    /// </summary>
    public async Task PreviousChapterAsync()
    {
        if (CurrentAudio is null) return;
        _isPlayingAudioAd = false;
        var prev = CurrentChapterIndex - 1;
        if (prev < 0) return;
        CurrentChapterIndex = prev;
        var chapter = CurrentAudio.Tracks[prev];
        var localPath = await _offlineAudio.TryResolveLocalPathAsync(CurrentAudio.StoryId, chapter.ChapterId);
        var track = BuildAudioEngineTrack(CurrentAudio.StoryId, chapter, chapterIndex: prev, CurrentAudio, localPath);
        await _engine.LoadAsync(track);
        await _engine.PlayAsync();
        _engine.SetSkipAvailability(CurrentChapterIndex > 0, CurrentChapterIndex + 1 < CurrentAudio.Tracks.Count);
        _ = _downloads.CacheChapterOnPlayAsync(CurrentAudio.StoryId, chapter.ChapterId, CurrentAudio, CancellationToken.None);
        Notify();
    }

    /// <summary>
    /// The snapshot is written first because it needs CurrentAudio, the chapter index and Position,
    /// which are cleared below; LastError and _selectedAudioId are kept.
    /// </summary>
    public async Task CloseAsync()
    {
        WriteResumeSnapshot();
        _isPlayingAudioAd = false;
        await _engine.StopAsync();
        _engine.SetSkipAvailability(false, false);
        CurrentStory = null;
        CurrentAudio = null;
        CurrentChapterIndex = 0;
        IsPlaying = false;
        Position = 0;
        Duration = 0;
        Notify();
    }

    /// <summary>
    /// On failure the current playback is left untouched and only LastError changes. On success the
    /// new version starts at chapter 0 without checking for local files or caching.
    /// </summary>
    public async Task SwitchVersionAsync(int audioId)
    {
        if (CurrentAudio is null) return;
        var newAudio = await _api.GetStoryAudioAsync(CurrentAudio.StoryId, audioId);
        if (newAudio is null || newAudio.Status != StoryAudioStatus.Ready || newAudio.Tracks.Count == 0)
        {
            LastError = newAudio?.ErrorMessage ?? "audio_not_ready";
            Notify();
            return;
        }
        // Set before BuildAudioEngineTrack so the plain track URL carries the new audioId.
        _selectedAudioId = audioId;
        _isPlayingAudioAd = false;
        CurrentAudio = newAudio;
        CurrentChapterIndex = 0;
        var track = BuildAudioEngineTrack(newAudio.StoryId, newAudio.Tracks[0], 0, newAudio);
        await _engine.LoadAsync(track);
        await _engine.PlayAsync();
        _engine.SetSkipAvailability(CurrentChapterIndex > 0, CurrentChapterIndex + 1 < CurrentAudio.Tracks.Count);
        Notify();
    }

    private string? CurrentStoryArtworkUrl() =>
        CurrentStory?.CoverUrl is { } cover ? CoverVariants.WithWidth(cover, CoverVariants.NativeArtworkWidth) : null;

    /// <summary>
    /// Source precedence: local file, then ordered segments, then the server MP3 path. The label is
    /// 1-based, so chapterIndex 2 gives "Chapter 3".
    /// </summary>
    private AudioEngineTrack BuildAudioEngineTrack(
        int storyId, StoryAudioTrackDto trackDto, int chapterIndex, StoryAudioDto audio, string? localPath = null)
    {
        var chapterLabel = $"Chapter {chapterIndex + 1}";
        var voice = audio.VoiceName;
        var artwork = CurrentStoryArtworkUrl();
        if (!string.IsNullOrEmpty(localPath))
        {
            // Offline playback uses the local file path directly, no segments.
            return new AudioEngineTrack(
                AudioTrackUrlMapper.Resolve(string.Empty, string.Empty, localPath),
                chapterLabel, voice, artwork, trackDto.DurationSeconds);
        }
        if (trackDto.Segments is { Count: > 0 })
        {
            // Segments are sorted by Index; the main URL is FallbackMp3Url when present, otherwise
            // the first segment's URL, and the duration comes from TotalDurationSeconds.
            var segs = trackDto.Segments.OrderBy(s => s.Index).Select(s => new AudioEngineSegment(s.Url, s.DurationSeconds)).ToList();
            var fallbackUrl = !string.IsNullOrEmpty(trackDto.FallbackMp3Url)
                ? trackDto.FallbackMp3Url
                : segs[0].Url;
            return new AudioEngineTrack(fallbackUrl, chapterLabel, voice, artwork, trackDto.TotalDurationSeconds, segs);
        }
        return new AudioEngineTrack(
            BuildTrackUrl(storyId, trackDto.ChapterId, _selectedAudioId), chapterLabel, voice, artwork, trackDto.DurationSeconds);
    }

    /// <summary>
    /// Example: story 7, chapter 12, audioId 3 gives "/media/audio/7/12.mp3?audioId=3"; the
    /// invariant culture keeps the number free of locale formatting.
    /// </summary>
    private static string BuildTrackUrl(int storyId, int chapterId, int? audioId = null)
    {
        var baseUrl = $"/media/audio/{storyId}/{chapterId}.mp3";
        return audioId.HasValue ? $"{baseUrl}?audioId={audioId.Value.ToString(System.Globalization.CultureInfo.InvariantCulture)}" : baseUrl;
    }

    /// <summary>
    /// Returns null when there is no audio or the index is out of range, so callers can skip
    /// reporting.
    /// </summary>
    private int? ResolveCurrentChapterId()
    {
        var tracks = CurrentAudio?.Tracks;
        if (tracks is null || CurrentChapterIndex < 0 || CurrentChapterIndex >= tracks.Count) return null;
        return tracks[CurrentChapterIndex].ChapterId;
    }

    /// <summary>
    /// Does nothing without CurrentStory; failures of the JS analytics call are ignored.
    /// </summary>
    private async Task EmitAudioEventAsync(string kind, int? durationMs)
    {
        var story = CurrentStory;
        if (story is null) return;

        var chapterId = ResolveCurrentChapterId();

        try
        {
            await _js.InvokeVoidAsync(
                "garrelorAnalytics.recordEvent",
                kind, new { storyId = story.Id, chapterId, durationMs });
        }
        catch (Exception)
        {
            // best-effort, swallow
        }

        // GA4 audio_play counter — only on actual play start, not piggyback ads
        if (_ga4 is not null && !_isPlayingAudioAd && string.Equals(kind, "audio_play_start", StringComparison.Ordinal))
        {
            await _ga4.TrackAudioPlayAsync(story.Id, story.Category, story.Language);
        }
    }

    /// <summary>
    /// Skipped when there is no audio, the chapter cannot be resolved or an ad is playing; the save
    /// is not awaited, and listening progress is reported along with it.
    /// </summary>
    private void WriteResumeSnapshot()
    {
        var audio = CurrentAudio;
        var chapterId = ResolveCurrentChapterId();
        if (audio is null || chapterId is null || _isPlayingAudioAd) return;

        var state = new AudioResumeState(
            audio.StoryId,
            CurrentStory?.Slug ?? string.Empty,
            chapterId.Value,
            Position,
            CurrentStory?.Title ?? string.Empty,
            CurrentStory?.CoverUrl ?? string.Empty,
            CurrentStory?.AuthorName ?? string.Empty,
            DateTime.UtcNow);

        _ = _resume.SaveAsync(state);
        ReportListeningProgress(audio, chapterId.Value, isAudioCompleted: false);
    }

    /// <summary>
    /// Completion reports a flat 100 percent; otherwise the percent comes from the chapter index
    /// and the position.
    /// </summary>
    private void ReportListeningProgress(StoryAudioDto audio, int chapterId, bool isAudioCompleted)
    {
        if (_readingProgress is null) return;
        if (_isPlayingAudioAd) return; // never log progress for piggyback ads
        if (audio.StoryId <= 0) return;

        var percent = isAudioCompleted
            ? 100
            : ComputeAudioPercent();

        _ = _readingProgress.ReportListeningAsync(
            audio.StoryId,
            percent,
            isAudioCompleted,
            chapterId,
            Position);
    }

    /// <summary>
    /// Treats every chapter as an equal share. Example: 4 tracks, index 1, 30 s of 120 s gives (1 +
    /// 0.25) / 4 = 0.3125, so 31.
    /// </summary>
    private int ComputeAudioPercent()
    {
        var tracks = CurrentAudio?.Tracks.Count ?? 0;
        if (tracks <= 0) return 0;
        var chapterIndex = Math.Clamp(CurrentChapterIndex, 0, tracks - 1);
        var chapterPosition = Duration > 0
            ? Math.Clamp(Position / Duration, 0.0, 1.0)
            : 0.0;
        var overallFraction = (chapterIndex + chapterPosition) / tracks;
        return Math.Clamp((int)Math.Round(overallFraction * 100, MidpointRounding.AwayFromZero), 0, 100);
    }

    private void Notify() => OnChanged?.Invoke();

    public ValueTask DisposeAsync()
    {
        _engine.PositionChanged -= OnPositionChanged;
        _engine.PlayStateChanged -= OnPlayStateChanged;
        _engine.TrackEnded -= OnTrackEnded;
        _engine.Errored -= OnError;
        _engine.NextRequested -= OnNextRequested;
        _engine.PreviousRequested -= OnPreviousRequested;
        return ValueTask.CompletedTask;
    }
}
