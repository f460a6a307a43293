/*
 * Checks MobileSdkInitGate, which runs an SDK's initialisation delegate once for all waiting
 * callers and limits failed tries to a budget. The delegates count their calls, and a
 * TaskCompletionSource keeps the first attempt pending so later callers arrive while it is in
 * flight. The tests then read Attempts, HasGivenUp and IsInitialized to see what was spent.
 */
using GarreLor.Ads.Abstractions;
using Microsoft.Extensions.Logging.Abstractions;

namespace GarreLor.Tests.AdsAbstractions;

public class MobileSdkInitGateTests
{
    [Fact]
    public async Task Concurrent_callers_share_one_successful_initialisation()
    {
        var calls = 0;
        var release = new TaskCompletionSource<MobileSdkInitOutcome>();
        using var gate = new MobileSdkInitGate("Sdk", _ => { Interlocked.Increment(ref calls); return release.Task; }, NullLogger.Instance);

        var first = gate.EnsureInitializedAsync();
        var second = gate.EnsureInitializedAsync();
        // Both callers are waiting on the one pending attempt before it completes.
        release.SetResult(MobileSdkInitOutcome.Succeeded);

        Assert.True(await first);
        Assert.True(await second);
        // A call after success returns true without invoking the delegate again, so calls stays at
        // 1.
        Assert.True(await gate.EnsureInitializedAsync());
        Assert.Equal(1, calls);
        Assert.True(gate.IsInitialized);
    }

    [Fact]
    public async Task Callers_queued_behind_a_failed_attempt_get_its_result_without_spending_the_budget()
    {
        var calls = 0;
        var release = new TaskCompletionSource<MobileSdkInitOutcome>();
        using var gate = new MobileSdkInitGate("Sdk", _ => { Interlocked.Increment(ref calls); return release.Task; }, NullLogger.Instance);

        var first = gate.EnsureInitializedAsync();
        var queued = gate.EnsureInitializedAsync();
        release.SetResult(MobileSdkInitOutcome.Failed);

        Assert.False(await first);
        Assert.False(await queued);
        // The queued caller shared the failed attempt, so only one try was spent and, with the
        // default budget, the gate has not given up.
        Assert.Equal(1, gate.Attempts);
        Assert.False(gate.HasGivenUp);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]   // a throwing initialisation counts exactly like a Failed outcome
    public async Task Gives_up_once_the_attempt_budget_is_spent(bool throws)
    {
        var calls = 0;
        using var gate = new MobileSdkInitGate("Sdk", _ =>
        {
            calls++;
            return throws ? throw new InvalidOperationException("boom") : Task.FromResult(MobileSdkInitOutcome.Failed);
        }, NullLogger.Instance, maxAttempts: 2);

        // With maxAttempts 2, the first failure leaves one try, the second spends the budget, and
        // the third returns false without calling the delegate, so calls ends at 2.
        Assert.False(await gate.EnsureInitializedAsync());
        Assert.False(gate.HasGivenUp);
        Assert.False(await gate.EnsureInitializedAsync());
        Assert.True(gate.HasGivenUp);
        Assert.False(await gate.EnsureInitializedAsync());
        Assert.Equal(2, calls);
    }

    [Fact]
    public async Task A_cancelled_request_spends_no_attempt()
    {
        using var cts = new CancellationTokenSource();
        using var gate = new MobileSdkInitGate("Sdk", async ct =>
        {
            // The delegate waits until the token is cancelled, so cancellation is its only way
            // out.
            await Task.Delay(Timeout.Infinite, ct);
            return MobileSdkInitOutcome.Succeeded;
        }, NullLogger.Instance, maxAttempts: 1);

        var pending = gate.EnsureInitializedAsync(cts.Token);
        cts.Cancel();

        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => pending);
        // The cancelled attempt is not counted, so even a budget of one is left unspent.
        Assert.Equal(0, gate.Attempts);
        Assert.False(gate.HasGivenUp);
    }

    [Fact]
    public async Task A_permanent_failure_gives_up_without_retrying()
    {
        var calls = 0;
        using var gate = new MobileSdkInitGate("Sdk", _ => { calls++; return Task.FromResult(MobileSdkInitOutcome.PermanentlyUnavailable); }, NullLogger.Instance);

        // PermanentlyUnavailable gives up at once: the second call does not invoke the delegate.
        Assert.False(await gate.EnsureInitializedAsync());
        Assert.False(await gate.EnsureInitializedAsync());
        Assert.True(gate.HasGivenUp);
        Assert.Equal(1, calls);
    }
}
