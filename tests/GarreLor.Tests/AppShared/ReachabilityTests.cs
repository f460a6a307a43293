/*
 * Tests two pieces of reachability logic. One is a pure evaluator that turns the OS network flag
 * and the times of the latest successful and failed API calls into a connectivity status. The
 * other is a signal that stamps each call outcome with an injected clock and raises Changed.
 */
using GarreLor.App.Shared.Services.Offline;
using GarreLor.Offline.Abstractions;

namespace GarreLor.Tests.AppShared;

public sealed class ReachabilityTests
{
    /// <summary>
    /// GetUtcNow returns the settable Now, so the test decides the time the signal stamps on each
    /// outcome.
    /// </summary>
    private sealed class Clock : TimeProvider
    {
        public DateTimeOffset Now { get; set; } = new(2026, 1, 1, 0, 0, 0, TimeSpan.Zero);
        public override DateTimeOffset GetUtcNow() => Now;
    }

    [Theory]
    [InlineData(false, null, null, ConnectivityStatus.Offline)]   // no OS network outweighs everything
    [InlineData(true, null, null, ConnectivityStatus.Online)]     // nothing called yet
    [InlineData(true, 1, 2, ConnectivityStatus.Offline)]          // latest call failed
    [InlineData(true, 3, 2, ConnectivityStatus.Online)]           // a success after the failure
    public void Connectivity_follows_the_os_and_the_latest_api_call(bool os, int? successMinute, int? failureMinute, ConnectivityStatus expected)
    {
        // Turns a minute count into the Unix epoch plus that many minutes, or null for "never
        // called". For example, success 3 and failure 2 give a success one minute after the
        // failure.
        DateTimeOffset? At(int? minute) => minute is int m ? DateTimeOffset.UnixEpoch.AddMinutes(m) : null;
        Assert.Equal(expected, ConnectivityEvaluator.Evaluate(os, At(successMinute), At(failureMinute)));
    }

    [Fact]
    public void The_signal_reports_only_flips_between_reachable_and_unreachable()
    {
        var clock = new Clock();
        var signal = new ApiReachabilitySignal(clock);
        var flips = 0;
        signal.Changed += () => flips++;

        signal.RecordSuccess();
        clock.Now = clock.Now.AddSeconds(1);
        signal.RecordFailure();
        clock.Now = clock.Now.AddSeconds(1);
        signal.RecordFailure();
        clock.Now = clock.Now.AddSeconds(1);
        signal.RecordSuccess();

        // Success, failure, failure, success raises Changed only twice; the repeated failure
        // leaves the state unchanged and adds no flip.
        Assert.Equal(2, flips);
        // Snapshot pairs the latest success time (+3 s, the current clock) with the latest failure
        // time (+2 s), so the second failure replaced the first one's stamp.
        Assert.Equal((clock.Now, clock.Now.AddSeconds(-1)), signal.Snapshot());
    }
}
