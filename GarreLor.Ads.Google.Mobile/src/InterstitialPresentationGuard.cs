using System.Globalization;
using System.Threading;

namespace GarreLor.Ads.Google.Mobile;

/// <summary>
/// Watches one fullscreen-ad episode at a time after the interstitial is handed to the
/// runtime: the window before the platform reports an impression, the window between
/// that impression and the close callback, and the moments relative to the host app's
/// own lifecycle. When one of those conditions holds, the guard publishes an
/// <see cref="InterstitialGuardAction"/> that may ask for a dismissal, a crash-telemetry
/// report and a breadcrumb.
///
/// Every interval is measured with the injected <see cref="TimeProvider"/>.
///
/// Thread-safe. A stale timer firing for an episode that already ended is turned away at
/// the point it is delivered rather than relying on the timer being cancelled in time.
/// </summary>
public sealed partial class InterstitialPresentationGuard : IDisposable
{
    /// <summary>
    /// Every interval is measured against this clock and every timer is created from it, so a fake
    /// provider drives the whole guard deterministically.
    /// </summary>
    private readonly TimeProvider _time;
    private readonly Func<InterstitialGuardOptions> _options;
    private readonly Action<InterstitialGuardAction> _onAction;
    /// <summary>
    /// Guards every field below; callbacks to _onAction always run after the lock is released, so a
    /// handler that calls back into the guard cannot deadlock.
    /// </summary>
    private readonly object _gate = new();

    /// <summary>
    /// Only ever incremented, so an id is never reused and a stale timer's id can never match a
    /// later episode.
    /// </summary>
    private long _nextEpisodeId;
    private Episode? _current;
    private bool _backgrounded;
    private bool _disposed;

    /// <param name="time">Clock for every interval this class measures.</param>
    /// <param name="options">
    /// Read once per episode, when it starts. An options change in flight does not
    /// reschedule the episode it happened during.
    /// </param>
    /// <param name="onAction">
    /// Called by a timer or a lifecycle notification.
    /// </param>
    public InterstitialPresentationGuard(
        TimeProvider time,
        Func<InterstitialGuardOptions> options,
        Action<InterstitialGuardAction> onAction)
    {
        ArgumentNullException.ThrowIfNull(time);
        ArgumentNullException.ThrowIfNull(options);
        ArgumentNullException.ThrowIfNull(onAction);

        _time = time;
        _options = options;
        _onAction = onAction;
    }

    /// <summary>
    /// True from <see cref="Presented"/> until that episode is dismissed or fails to show.
    /// </summary>
    public bool IsPresented
    {
        get
        {
            lock (_gate)
            {
                // An episode stays in _current after it ends, so a non-null _current alone does
                // not mean presented.
                return _current is { EndedAt: null };
            }
        }
    }

    /// <summary>
    /// An interstitial has been handed to the runtime, and a fresh episode — at most one
    /// at a time — is now armed with its pre-impression timer running. Returns the
    /// episode's id.
    /// </summary>
    public long Presented(string unitId)
    {
        // Read outside the lock so a slow or reentrant options delegate does not hold the gate; a
        // null result falls back to defaults.
        InterstitialGuardOptions configured = _options() ?? new InterstitialGuardOptions();
        Episode episode;
        long episodeId;

        lock (_gate)
        {
            // A new episode before the last one reported its close still winds that
            // one's timers down, so they cannot survive into the new episode.
            _current?.DisposeTimers();

            episodeId = ++_nextEpisodeId;
            episode = new Episode(episodeId, unitId, _time.GetUtcNow(), configured);
            _current = episode;
            // The timer captures only the id, not the episode, so a late fire is resolved through
            // Live and rejected once the episode has ended or been replaced.
            episode.PreImpressionTimer = CreateTimer(
                episode.Id, InterstitialGuardTrigger.PreImpressionStall, configured.PreImpressionTimeout);
            episodeId = episode.Id;
        }

        return episodeId;
    }

    /// <summary>The platform reported that the interstitial's content actually reached the screen.</summary>
    public void ImpressionRecorded(long episodeId)
    {
        lock (_gate)
        {
            Episode? episode = Live(episodeId);
            // A duplicate impression callback is ignored so the impression time, and the
            // post-impression deadlines measured from it, are fixed by the first one.
            if (episode is null || episode.ImpressionAt is not null)
            {
                return;
            }

            episode.ImpressionAt = _time.GetUtcNow();
            DisposeTimer(ref episode.PreImpressionTimer);

            // A clicked or backgrounded episode gets no post-impression timers here;
            // AppForegrounded arms them on return, crediting the time already spent.
            if (!episode.Clicked && !_backgrounded)
            {
                ArmPostImpressionTimers(episode, TimeSpan.Zero);
            }
        }
    }

    /// <summary>
    /// The viewer followed the ad. Every checkpoint is cancelled and no dismissal is asked
    /// for this episode from then on: the viewer chose to leave for an advertiser site or
    /// a store.
    /// </summary>
    public void Clicked(long episodeId)
    {
        lock (_gate)
        {
            Episode? episode = Live(episodeId);
            if (episode is null)
            {
                return;
            }

            episode.Clicked = true;
            // Setting Clicked also stops any timer already mid-fire, because OnTimer checks the
            // flag under the lock.
            episode.DisposeTimers();
        }
    }

    /// <summary>The ad's close callback fired.</summary>
    public void Dismissed(long episodeId)
    {
        End(episodeId);
    }

    /// <summary>The ad failed to show.</summary>
    public void FailedToShow(long episodeId)
    {
        End(episodeId);
    }

    /// <summary>
    /// The host app's last view stopped. The guard stands down the post-impression timers
    /// of an open episode and leaves a breadcrumb; <see cref="AppForegrounded"/> re-arms
    /// what is still due, so a backgrounded viewer is not reported as stuck the instant
    /// they return.
    /// </summary>
    public void AppBackgrounded()
    {
        InterstitialGuardAction? action = null;

        lock (_gate)
        {
            // Recorded even with no episode open, so a later AppForegrounded can still report a
            // resume soon after an episode that ended meanwhile.
            _backgrounded = true;

            Episode? episode = _current;
            if (episode is { EndedAt: null })
            {
                episode.BackgroundedDuringEpisode = true;
                DisposeTimer(ref episode.StillPresentedTimer);
                DisposeTimer(ref episode.CeilingTimer);
                // Pre-impression timer is left running: a stall before the impression is still
                // worth a dismissal even while backgrounded.
                action = Raise(episode, InterstitialGuardTrigger.BackgroundedWhilePresented, dismiss: false, report: false, breadcrumb: true);
            }
        }

        Publish(action);
    }

    /// <summary>The host app's first view came back.</summary>
    public void AppForegrounded()
    {
        InterstitialGuardAction? action = null;

        lock (_gate)
        {
            // A foreground without a matching background, or a repeated one, does nothing.
            if (!_backgrounded)
            {
                return;
            }
            _backgrounded = false;

            Episode? episode = _current;
            if (episode is null)
            {
                return;
            }

            if (episode.EndedAt is DateTimeOffset endedAt)
            {
                // Example: with a window of 5 s, an episode ended at 12:00:00 and a resume at
                // 12:00:04 leaves a breadcrumb; at 12:00:06 nothing is raised.
                if (_time.GetUtcNow() - endedAt <= episode.Options.ResumeReportWindow)
                {
                    action = Raise(episode, InterstitialGuardTrigger.ResumedSoonAfterInterstitial,
                        dismiss: false, report: false, breadcrumb: true);
                }
            }
            else if (episode.Clicked)
            {
                // The viewer followed the ad out. Never dismissible, though still worth a
                // report.
                action = Raise(episode, InterstitialGuardTrigger.ResumedWhilePresented,
                    dismiss: false, report: true, breadcrumb: false);
            }
            else if (episode.ImpressionAt is not null)
            {
                // Measured from the impression, not from presentation, so time spent waiting for
                // the impression does not count toward dismissal.
                TimeSpan sinceImpression = _time.GetUtcNow() - episode.ImpressionAt.Value;

                if (sinceImpression >= episode.Options.ResumeDismissMinimumSinceImpression)
                {
                    action = Raise(episode, InterstitialGuardTrigger.ResumedWhilePresented,
                        dismiss: episode.Options.ForceDismissAfterImpression, report: true);
                }
                else
                {
                    // Re-arms with only the remainder: with a 30 s ceiling and 12 s already
                    // elapsed, the ceiling fires 18 s from now.
                    ArmPostImpressionTimers(episode, sinceImpression);
                }
            }
            // Resumed before the platform reported an impression: the pre-impression timer
            // is still armed and is left to run.
        }

        Publish(action);
    }

    /// <summary>The guard cancels its checkpoints; timers no longer fire into it.</summary>
    public void Dispose()
    {
        lock (_gate)
        {
            // Set before the timers are disposed so a callback already queued is still turned away
            // by OnTimer.
            _disposed = true;
            Episode? episode = _current;
            if (episode is null)
            {
                return;
            }

            episode.DisposeTimers();
        }
    }

    private void End(long episodeId)
    {
        lock (_gate)
        {
            Episode? episode = Live(episodeId);
            if (episode is null)
            {
                return;
            }

            // The episode is kept as _current with its end time, which AppForegrounded uses for
            // the resume-soon window.
            episode.EndedAt = _time.GetUtcNow();
            episode.DisposeTimers();
        }
    }

    private void OnTimer(long episodeId, InterstitialGuardTrigger trigger)
    {
        InterstitialGuardAction? action = null;

        lock (_gate)
        {
            // Each condition is rechecked under the lock because disposing a timer does not stop a
            // callback already in flight.
            if (_disposed || Live(episodeId) is not { } episode || episode.Clicked)
            {
                return;
            }

            switch (trigger)
            {
                // A stall is only raised if the impression still has not arrived; otherwise the
                // fire is dropped without marking the trigger raised.
                case InterstitialGuardTrigger.PreImpressionStall when episode.ImpressionAt is null:
                    action = Raise(episode, trigger, dismiss: true, report: false);
                    break;

                // The impression arrived, the close callback has not, and the app is still
                // in the foreground. Backgrounding is reported by AppBackgrounded instead.
                case InterstitialGuardTrigger.StillPresentedAfterImpression when !_backgrounded:
                    action = Raise(episode, trigger, dismiss: false, report: true);
                    break;

                case InterstitialGuardTrigger.PostImpressionCeiling when !_backgrounded:
                    // May be re-raised after a background and foreground cycle only when it asks
                    // for a dismissal; Raise drops a repeated report.
                    action = Raise(episode, trigger, dismiss: episode.Options.ForceDismissAfterImpression, report: true);
                    break;
            }
        }

        Publish(action);
    }

    private void ArmPostImpressionTimers(Episode episode, TimeSpan elapsed)
    {
        if (_disposed)
        {
            return;
        }

        // A trigger already raised is not re-armed, so a background and foreground cycle cannot
        // report the same checkpoint twice.
        if (!episode.Raised.Contains(InterstitialGuardTrigger.StillPresentedAfterImpression))
        {
            DisposeTimer(ref episode.StillPresentedTimer);
            episode.StillPresentedTimer = CreateTimer(
                episode.Id,
                InterstitialGuardTrigger.StillPresentedAfterImpression,
                Remaining(episode.Options.StillPresentedReportAfter, elapsed));
        }

        if (!episode.Raised.Contains(InterstitialGuardTrigger.PostImpressionCeiling))
        {
            DisposeTimer(ref episode.CeilingTimer);
            episode.CeilingTimer = CreateTimer(
                episode.Id,
                InterstitialGuardTrigger.PostImpressionCeiling,
                Remaining(episode.Options.PostImpressionCeiling, elapsed));
        }
    }

    /// <summary>
    /// Clamped at zero so an overdue checkpoint fires at once instead of receiving a negative due
    /// time.
    /// </summary>
    private static TimeSpan Remaining(TimeSpan total, TimeSpan elapsed)
        => total > elapsed ? total - elapsed : TimeSpan.Zero;

    /// <summary>
    /// Returns null when the trigger has already been raised for the episode and no
    /// dismissal is asked for. A repeated dismissal is still returned, but without a
    /// report or a breadcrumb.
    /// </summary>
    private InterstitialGuardAction? Raise(
        Episode episode,
        InterstitialGuardTrigger trigger,
        bool dismiss,
        bool report,
        bool breadcrumb = false)
    {
        // Add both marks the trigger and reports whether this is its first raise; report and
        // breadcrumb are sent only on the first.
        bool first = episode.Raised.Add(trigger);
        if (!first && !dismiss)
        {
            return null;
        }

        (Dictionary<string, string> breadcrumbData, Dictionary<string, string> dashboardTags) =
            Describe(episode, trigger, dismiss);

        return new InterstitialGuardAction(
            Trigger: trigger,
            Dismiss: dismiss,
            Report: report && first,
            Breadcrumb: breadcrumb && first,
            EpisodeId: episode.Id,
            UnitId: episode.UnitId,
            Tags: dashboardTags,
            Timings: breadcrumbData);
    }

    /// <summary>
    /// The episode's timings (whole seconds since presentation, impression and end, as far as each
    /// happened) and its low-cardinality tags (trigger and flags), kept apart so timings never
    /// become dashboard tags.
    /// </summary>
    private (Dictionary<string, string> Timings, Dictionary<string, string> Tags) Describe(
        Episode episode,
        InterstitialGuardTrigger trigger,
        bool dismiss)
    {
        DateTimeOffset now = _time.GetUtcNow();
        var timings = new Dictionary<string, string>
        {
            ["seconds_since_presented"] = Seconds(now - episode.PresentedAt),
        };
        if (episode.ImpressionAt is { } impressionAt)
        {
            timings["seconds_since_impression"] = Seconds(now - impressionAt);
        }

        if (episode.EndedAt is { } endedAt)
        {
            timings["seconds_since_ended"] = Seconds(now - endedAt);
        }

        var tags = new Dictionary<string, string>
        {
            ["trigger"] = trigger.ToString(),
            ["force_dismiss"] = Flag(dismiss),
            ["impression_recorded"] = Flag(episode.ImpressionAt is not null),
            ["clicked"] = Flag(episode.Clicked),
            ["backgrounded"] = Flag(episode.BackgroundedDuringEpisode),
        };

        return (timings, tags);
    }

    private Episode? Live(long episodeId)
    {
        Episode? current = _current;
        // Returns null for a stale id or an ended episode, which is how late timers and duplicate
        // callbacks are made harmless.
        return current is not null && current.Id == episodeId && current.EndedAt is null ? current : null;
    }

    private ITimer? CreateTimer(long episodeId, InterstitialGuardTrigger trigger, TimeSpan dueTime)
        => _disposed ? null : _time.CreateTimer(_ => OnTimer(episodeId, trigger), null, dueTime, Timeout.InfiniteTimeSpan);

    private static void DisposeTimer(ref ITimer? timer)
    {
        timer?.Dispose();
        timer = null;
    }

    private void Publish(InterstitialGuardAction? action)
    {
        if (action is not null)
        {
            _onAction(action);
        }
    }

    private static string Flag(bool value) => value ? "true" : "false";

    /// <summary>
    /// Whole seconds, never negative, culture-neutral.
    /// </summary>
    private static string Seconds(TimeSpan span)
        => ((long)Math.Max(0, Math.Floor(span.TotalSeconds)))
            .ToString(CultureInfo.InvariantCulture);

    /// <summary>Mutable state for one interstitial. Not shared outside the guard's lock.</summary>
    private sealed class Episode
    {
        public readonly long Id;
        public readonly string UnitId;
        public readonly DateTimeOffset PresentedAt;
        public readonly InterstitialGuardOptions Options;
        public readonly HashSet<InterstitialGuardTrigger> Raised = [];

        public DateTimeOffset? ImpressionAt;
        public DateTimeOffset? EndedAt;
        public bool Clicked;
        public bool BackgroundedDuringEpisode;

        public ITimer? PreImpressionTimer;
        public ITimer? StillPresentedTimer;
        public ITimer? CeilingTimer;

        public Episode(long id, string unitId, DateTimeOffset presentedAt, InterstitialGuardOptions options)
        {
            Id = id;
            UnitId = unitId;
            PresentedAt = presentedAt;
            Options = options;
        }

        public void DisposeTimers()
        {
            DisposeTimer(ref PreImpressionTimer);
            DisposeTimer(ref StillPresentedTimer);
            DisposeTimer(ref CeilingTimer);
        }
    }
}
