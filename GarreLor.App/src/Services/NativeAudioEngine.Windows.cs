#if WINDOWS
using Microsoft.Extensions.Configuration;
using GarreLor.App.Shared.Services;
using Windows.Media;
using Windows.Media.Core;
using Windows.Media.Playback;
using Windows.Storage.Streams;

namespace GarreLor.App.Services;

public sealed partial class NativeAudioEngine : IAudioEngine
{
    private MediaPlayer? _player;
    private SystemMediaTransportControls? _smtc;

    private MediaPlaybackList? _playbackList;
    private IReadOnlyList<AudioEngineSegment>? _segments;
    private double _pendingSeekOffset = -1;
    private int _listErrorRetriedIndex = -1;

    private void InitPlatform()
    {
        _player = new MediaPlayer();
        _player.CommandManager.IsEnabled = false;

        _smtc = _player.SystemMediaTransportControls;
        _smtc.IsEnabled = true;
        _smtc.IsPlayEnabled = true;
        _smtc.IsPauseEnabled = true;
        _smtc.ButtonPressed += OnSmtcButtonPressed;

        _player.PlaybackSession.PositionChanged += OnPositionChanged;
        _player.PlaybackSession.PlaybackStateChanged += OnPlaybackStateChanged;
        _player.MediaEnded += OnMediaEnded;
        _player.MediaFailed += OnMediaFailed;
    }

    private void DisposePlatform()
    {
        if (_smtc is not null)
        {
            _smtc.ButtonPressed -= OnSmtcButtonPressed;
            _smtc = null;
        }

        if (_player is not null)
        {
            _player.PlaybackSession.PositionChanged -= OnPositionChanged;
            _player.PlaybackSession.PlaybackStateChanged -= OnPlaybackStateChanged;
            _player.MediaEnded -= OnMediaEnded;
            _player.MediaFailed -= OnMediaFailed;
            _player.Dispose();
            _player = null;
        }

        DetachPlaybackList();
    }

    public Task LoadAsync(AudioEngineTrack track)
    {
        if (_player is null || _smtc is null) return Task.CompletedTask;

        DetachPlaybackList();
        _lastTrack = track;
        _listErrorRetriedIndex = -1;

        if (SegmentQueuePlanner.UseFallback(track))
        {
            _segments = null;
            _playbackList = null;
            var single = ResolveAbsoluteUrl(track.Url, _apiBase);
            _player.Source = MediaSource.CreateFromUri(new Uri(single));
        }
        else
        {
            AttachFullPlaybackList(track.Segments);
        }

        var d = _smtc.DisplayUpdater;
        d.Type = MediaPlaybackType.Music;
        d.MusicProperties.Title  = track.Title;
        d.MusicProperties.Artist = track.Artist;
        d.Thumbnail = string.IsNullOrEmpty(track.ArtworkUrl)
            ? null
            : RandomAccessStreamReference.CreateFromUri(new Uri(track.ArtworkUrl));
        d.Update();

        return Task.CompletedTask;
    }

    public void SetSkipAvailability(bool hasPrevious, bool hasNext)
    {
        if (_smtc is null) return;
        _smtc.IsPreviousEnabled = hasPrevious;
        _smtc.IsNextEnabled     = hasNext;
    }

    public Task PlayAsync() { _player?.Play(); return Task.CompletedTask; }
    public Task PauseAsync() { _player?.Pause(); return Task.CompletedTask; }

    /// <summary>Maps a chapter-relative seek onto the playback list (segmented chapters) or the player directly.</summary>
    public Task SeekAsync(double seconds)
    {
        if (_player is null) return Task.CompletedTask;

        if (_segments is not null && _playbackList is not null)
        {
            var (index, offset) = SegmentQueuePlanner.ResolveStart(seconds, _segments);
            if ((int)_playbackList.CurrentItemIndex == index)
            {
                _pendingSeekOffset = -1;
                _player.PlaybackSession.Position = TimeSpan.FromSeconds(offset);
            }
            else
            {
                _pendingSeekOffset = offset;
                _playbackList.MoveTo((uint)index);
            }
        }
        else
        {
            _player.PlaybackSession.Position = TimeSpan.FromSeconds(seconds);
        }

        return Task.CompletedTask;
    }
    public Task StopAsync()
    {
        if (_player is not null)
        {
            _player.Pause();
            _player.PlaybackSession.Position = TimeSpan.Zero;
            _pendingSeekOffset = -1;
        }
        return Task.CompletedTask;
    }

    void DetachPlaybackList()
    {
        if (_playbackList is not null)
        {
            _playbackList.CurrentItemChanged -= OnCurrentItemChanged;
            _playbackList = null;
        }
        _segments = null;
        _pendingSeekOffset = -1;
    }

    void AttachFullPlaybackList(IReadOnlyList<AudioEngineSegment> segments)
    {
        var list = new MediaPlaybackList { AutoRepeatEnabled = false };
        foreach (var s in segments)
        {
            var abs = ResolveAbsoluteUrl(s.Url, _apiBase);
            list.Items.Add(new MediaPlaybackItem(MediaSource.CreateFromUri(new Uri(abs))));
        }
        list.CurrentItemChanged += OnCurrentItemChanged;
        _segments = segments;
        _playbackList = list;
        _player!.Source = list;
    }

    void OnSmtcButtonPressed(SystemMediaTransportControls sender, SystemMediaTransportControlsButtonPressedEventArgs args)
    {
        switch (args.Button)
        {
            case SystemMediaTransportControlsButton.Play:
                MainThread.BeginInvokeOnMainThread(() => _player?.Play());
                break;
            case SystemMediaTransportControlsButton.Pause:
                MainThread.BeginInvokeOnMainThread(() => _player?.Pause());
                break;
            case SystemMediaTransportControlsButton.Next:
                MainThread.BeginInvokeOnMainThread(RaiseNext);
                break;
            case SystemMediaTransportControlsButton.Previous:
                MainThread.BeginInvokeOnMainThread(RaisePrevious);
                break;
        }
    }

    void OnPositionChanged(MediaPlaybackSession session, object args)
    {
        double pos, dur;
        if (_segments is not null && _playbackList is not null)
        {
            var idx = (int)_playbackList.CurrentItemIndex;
            var segPos = session.Position.TotalSeconds;
            pos = SegmentQueuePlanner.ChapterPosition(idx, segPos, _segments);
            dur = SegmentQueuePlanner.TotalDuration(_segments);
        }
        else
        {
            pos = session.Position.TotalSeconds;
            dur = session.NaturalDuration.TotalSeconds;
        }
        MainThread.BeginInvokeOnMainThread(() => RaisePosition(pos, dur));
    }

    void OnPlaybackStateChanged(MediaPlaybackSession session, object args)
    {
        var playing = session.PlaybackState == MediaPlaybackState.Playing;
        MainThread.BeginInvokeOnMainThread(() => RaiseState(playing));
    }

    void OnMediaEnded(MediaPlayer sender, object args)
        => MainThread.BeginInvokeOnMainThread(RaiseEnded);

    void OnMediaFailed(MediaPlayer sender, MediaPlayerFailedEventArgs args)
    {
        if (_playbackList is not null && _segments is not null && _lastTrack is not null)
        {
            var failedIndex = (int)_playbackList.CurrentItemIndex;
            if (_listErrorRetriedIndex != failedIndex)
            {
                _listErrorRetriedIndex = failedIndex;
                var segs = _segments;
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    if (_player is null || _smtc is null)
                    {
                        RaiseError();
                        return;
                    }
                    DetachPlaybackList();
                    AttachFullPlaybackList(segs);
                    _playbackList!.MoveTo((uint)failedIndex);
                    _player.Play();
                });
                return;
            }
        }
        MainThread.BeginInvokeOnMainThread(RaiseError);
    }

    void OnCurrentItemChanged(MediaPlaybackList sender, CurrentMediaPlaybackItemChangedEventArgs args)
    {
        if (_pendingSeekOffset >= 0 && _player is not null)
        {
            var offset = _pendingSeekOffset;
            _pendingSeekOffset = -1;
            MainThread.BeginInvokeOnMainThread(() =>
            {
                var player = _player;
                if (player is null) return;
                player.PlaybackSession.Position = TimeSpan.FromSeconds(offset);
            });
        }
    }

    // -- bridge helpers ------------------------------------------------------

    internal void RaisePosition(double pos, double dur) => PositionChanged?.Invoke(new AudioEnginePosition(pos, dur));
    internal void RaiseState(bool playing) => PlayStateChanged?.Invoke(playing);
    internal void RaiseEnded() => TrackEnded?.Invoke();
    internal void RaiseError() => Errored?.Invoke();
    internal void RaiseNext() => NextRequested?.Invoke();
    internal void RaisePrevious() => PreviousRequested?.Invoke();
}
#endif
