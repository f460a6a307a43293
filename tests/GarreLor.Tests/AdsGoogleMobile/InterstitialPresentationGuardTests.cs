/*
 * Checks InterstitialPresentationGuard, which watches a presented interstitial and emits actions
 * that dismiss it, report it or leave a breadcrumb. Presented returns an episode id that
 * ImpressionRecorded, Clicked and Dismissed must pass back, while the background and foreground
 * calls take no id. ManualClock runs the guard's timers only when a test advances it, so every
 * collected action is tied to an exact elapsed time.
 */
using GarreLor.Ads.Google.Mobile;

namespace GarreLor.Tests.AdsGoogleMobile;

public class InterstitialPresentationGuardTests
{
    /// <summary>A clock whose timers fire only when the test advances it.</summary>
    private sealed class ManualClock : TimeProvider
    {
        private readonly List<ManualTimer> _timers = [];
        private DateTimeOffset _now = new(2025, 1, 1, 12, 0, 0, TimeSpan.Zero);

        public override DateTimeOffset GetUtcNow() => _now;

        /// <summary>
        /// Timers are one-shot at now plus dueTime; the period is ignored, and Change does nothing.
        /// </summary>
        public override ITimer CreateTimer(TimerCallback callback, object? state, TimeSpan dueTime, TimeSpan period)
        {
            var timer = new ManualTimer(this, () => callback(state), _now + dueTime);
            _timers.Add(timer);
            return timer;
        }

        /// <summary>
        /// Fires due timers in due order, first moving the time to each one's due moment so its
        /// callback sees that time; the list is searched again after each firing, so a timer armed
        /// by a callback within the span also fires.
        /// </summary>
        public void Advance(TimeSpan by)
        {
            DateTimeOffset end = _now + by;
            while (_timers.Where(t => t.DueAt <= end).OrderBy(t => t.DueAt).FirstOrDefault() is { } next)
            {
                _now = next.DueAt;
                _timers.Remove(next);
                next.Fire();
            }

            _now = end;
        }

        private sealed class ManualTimer(ManualClock clock, Action fire, DateTimeOffset dueAt) : ITimer
        {
            public DateTimeOffset DueAt => dueAt;
            public void Fire() => fire();
            public bool Change(TimeSpan dueTime, TimeSpan period) => false;
            /// <summary>
            /// Disposing removes the timer, so a timer the guard cancels never fires.
            /// </summary>
            public void Dispose() => clock._timers.Remove(this);
            public ValueTask DisposeAsync() { Dispose(); return ValueTask.CompletedTask; }
        }
    }

    private static (ManualClock Clock, InterstitialPresentationGuard Guard, List<InterstitialGuardAction> Actions) Create()
    {
        var clock = new ManualClock();
        var actions = new List<InterstitialGuardAction>();
        // The guard gets default options, and every action it emits is appended to the list.
        return (clock, new InterstitialPresentationGuard(clock, () => new InterstitialGuardOptions(), actions.Add), actions);
    }

    [Fact]
    public void A_stall_before_the_impression_is_force_dismissed_and_an_ended_episode_raises_nothing()
    {
        var (clock, guard, actions) = Create();
        long stalled = guard.Presented("unit-1");
        // With no impression, 20 seconds after presentation triggers PreImpressionStall, which
        // dismisses without reporting.
        clock.Advance(TimeSpan.FromSeconds(20));

        var stall = Assert.Single(actions);
        Assert.Equal((InterstitialGuardTrigger.PreImpressionStall, true, false, stalled, "unit-1"), (stall.Trigger, stall.Dismiss, stall.Report, stall.EpisodeId, stall.UnitId));
        Assert.Equal("20", stall.Timings["seconds_since_presented"]);

        guard.Dismissed(stalled);
        long next = guard.Presented("unit-2");
        guard.ImpressionRecorded(next);
        guard.Dismissed(next);
        // The stalled episode was dismissed, and the next one had its impression and was
        // dismissed, so five minutes later no timer of either raises an action.
        clock.Advance(TimeSpan.FromMinutes(5));
        Assert.Single(actions);
        Assert.False(guard.IsPresented);
    }

    [Fact]
    public void After_the_impression_it_reports_a_lingering_ad_then_dismisses_at_the_ceiling()
    {
        var (clock, guard, actions) = Create();
        long episode = guard.Presented("unit-1");
        clock.Advance(TimeSpan.FromSeconds(5));
        guard.ImpressionRecorded(episode);
        // The impression comes at 5 s; by 80 s the guard has reported the lingering ad and then,
        // 75 s after the impression (the default ceiling), dismissed it.
        clock.Advance(TimeSpan.FromSeconds(80));

        Assert.Equal(
            [(InterstitialGuardTrigger.StillPresentedAfterImpression, false, true), (InterstitialGuardTrigger.PostImpressionCeiling, true, true)],
            actions.Select(a => (a.Trigger, a.Dismiss, a.Report)));
        Assert.Equal(("75", "80", "true", "false"), (actions[1].Timings["seconds_since_impression"], actions[1].Timings["seconds_since_presented"], actions[1].Tags["impression_recorded"], actions[1].Tags["clicked"]));
    }

    [Fact]
    public void Time_in_the_background_counts_toward_the_ceiling_and_a_clicked_ad_is_never_dismissed()
    {
        var (clock, guard, actions) = Create();
        long episode = guard.Presented("unit-1");
        guard.ImpressionRecorded(episode);
        clock.Advance(TimeSpan.FromSeconds(10));
        // Backgrounding only leaves a breadcrumb, but its ten seconds still count toward the
        // ceiling.
        guard.AppBackgrounded();
        clock.Advance(TimeSpan.FromSeconds(10));
        guard.AppForegrounded();                   // 20 s since impression: re-armed with the remainder
        clock.Advance(TimeSpan.FromSeconds(55));   // 75 s since impression

        Assert.Equal(
            [InterstitialGuardTrigger.BackgroundedWhilePresented, InterstitialGuardTrigger.StillPresentedAfterImpression, InterstitialGuardTrigger.PostImpressionCeiling],
            actions.Select(a => a.Trigger));
        Assert.True(actions[0].Breadcrumb && !actions[0].Report && !actions[0].Dismiss);

        actions.Clear();
        long clicked = guard.Presented("unit-2");
        guard.ImpressionRecorded(clicked);
        // Once clicked, five minutes in the background bring only a breadcrumb and then a report
        // on resume, never a dismissal.
        guard.Clicked(clicked);
        guard.AppBackgrounded();
        clock.Advance(TimeSpan.FromMinutes(5));
        guard.AppForegrounded();

        Assert.Equal(
            [(InterstitialGuardTrigger.BackgroundedWhilePresented, false, false), (InterstitialGuardTrigger.ResumedWhilePresented, false, true)],
            actions.Select(a => (a.Trigger, a.Dismiss, a.Report)));
    }

    /// <summary>
    /// With no value the ceiling is 75 s; bundled text parses in invariant culture, so "1,5" falls
    /// back to 75; values are clamped to 30 through 600 s; a runtime value wins over the bundled
    /// one and is clamped the same way.
    /// </summary>
    [Theory]
    [InlineData(null, null, 75)]
    [InlineData(null, "90.5", 90.5)]
    [InlineData(null, "5", 30)]
    [InlineData(null, "900", 600)]
    [InlineData(null, "1,5", 75)]      // invariant culture only
    [InlineData(45, "90", 45)]         // a runtime ceiling wins over the bundled one
    [InlineData(5000, null, 600)]      // and is clamped the same way
    public void The_post_impression_ceiling_is_resolved_and_clamped(int? runtimeSeconds, string? bundled, double expectedSeconds)
        => Assert.Equal(TimeSpan.FromSeconds(expectedSeconds), InterstitialGuardOptions.Resolve(null, runtimeSeconds, bundled).PostImpressionCeiling);
}
