using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using GarreLor.Offline.Abstractions;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// The one place the cold-cache prime is scheduled, retried and reported.
///
/// 1. ROUND-TRIP COST. <see cref="Start"/> primes every registered target in parallel. Only
///    the lead target's first attempt runs ahead of the others, so its handshake warms the
///    connection they then share. Readiness costs one slow probe rather than their sum.
///
/// 2. RETRIES. Each target retries around ITS OWN outcome on a short exponential backoff
///    with a bounded attempt count. The cache is invalidated between attempts, so each one
///    reaches the network rather than replaying the recorded result.
///
/// 3. RE-ARMING. <see cref="Rearm"/> invalidates and primes again every cache that is not
///    live yet, a bounded number of times per process.
///
/// 4. THE OPERATOR HEARS ABOUT IT. A cache that runs out of attempts is reported &#8212;
///    which caches, how long they were given, their last failure, and what is still left to
///    them &#8212; together with the network probe, if one is registered.
/// </summary>
public sealed class ColdCachePrimer : IColdCachePrimer, IDisposable
{
    /// <summary>
    /// One registered cache, with its running flag, its re-arm count and the live source of
    /// its current round.
    /// </summary>
    private sealed class Entry(ColdCacheTarget target, int sequence)
    {
        private int _running;                              // 0/1, interlocked
        private int _rearms;
        private volatile TaskCompletionSource<bool> _live = NewSource();

        public ColdCacheTarget Target { get; } = target;
        public int Sequence { get; } = sequence;

        /// <summary>The current round's verdict. Completes <c>false</c> on exhaustion.</summary>
        public Task<bool> LiveTask => _live.Task;

        public int Rearms => Volatile.Read(ref _rearms);

        /// <summary>
        /// TrySetResult keeps the first verdict of a round. Later calls against the same source
        /// have no effect.
        /// </summary>
        public void Complete(bool live) => _live.TrySetResult(live);

        /// <returns>false if a round is already running for this entry.</returns>
        public bool TryBeginFirstRound() =>
            Interlocked.CompareExchange(ref _running, 1, 0) == 0;

        /// <summary>
        /// Takes the single running flag AND a re-arm in one step, so two overlapping
        /// triggers cannot start concurrent rounds.
        /// </summary>
        public bool TryBeginRearm(int maxRearms, out int round)
        {
            round = 0;
            if (Interlocked.CompareExchange(ref _running, 1, 0) != 0)
            {
                return false;
            }
            if (Volatile.Read(ref _rearms) >= maxRearms)
            {
                // Hand the flag straight back: this entry has spent its re-arms for the
                // rest of the process, and nobody else will.
                Volatile.Write(ref _running, 0);
                return false;
            }

            // The re-arm count is taken only after the running flag is held, so it can never pass
            // maxRearms. The value it returns becomes this round's number, starting at 1.
            round = Interlocked.Increment(ref _rearms);
            // Swapped after the flag is taken, so waiters that arrive from now on see this round's
            // source and not the previous verdict.
            RefreshLiveSource();
            return true;
        }

        public void EndRound() => Volatile.Write(ref _running, 0);

        // A completed source is replaced, so waiters of the new round are not answered
        // with the previous round's verdict.
        private void RefreshLiveSource()
        {
            var current = Volatile.Read(ref _live);

            // A source that has not completed yet is kept, and its waiters are answered by this
            // new round.
            if (!current.Task.IsCompleted)
            {
                return;
            }

            // Compare-and-swap against the source that was read, so a source already swapped in by
            // someone else is not replaced again.
            Interlocked.CompareExchange(ref _live, NewSource(), current);
        }
    }

    /// <summary>
    /// The aggregate a round's exhausted targets report into — so an operator sees one
    /// summary per round rather than one line per cache.
    /// </summary>
    private sealed class PrimeRound(string label, int roundNumber, int outstanding)
    {
        // Each exhausted target arrives on its own task.
        public ConcurrentQueue<ExhaustedTarget> Exhausted { get; } = new();

        public string Label { get; } = label;
        public int RoundNumber { get; } = roundNumber;

        /// <returns>true when every target in the round has returned.</returns>
        public bool Settle() =>
            Interlocked.Decrement(ref _outstanding) == 0 &&
            Interlocked.Exchange(ref _reported, 1) == 0;

        private int _outstanding = outstanding;
        private int _reported;
    }

    private sealed record ExhaustedTarget(string Name, int Round, TimeSpan Elapsed, string LastFailure, int RearmsLeft);

    private int _nextSequence;

    private readonly ConcurrentDictionary<string, Entry> _entries =
        new(StringComparer.Ordinal);

    private readonly TaskCompletionSource _connectionWarm =
        new(TaskCreationOptions.RunContinuationsAsynchronously);

    private readonly CancellationTokenSource _cts = new();
    private readonly ColdCachePrimerOptions _options;
    private readonly TimeProvider _clock;
    private readonly ILogger<ColdCachePrimer> _logger;
    private readonly IColdCachePrimeProbe? _probe;

    private int _started;

    public ColdCachePrimer(
        ILogger<ColdCachePrimer> logger,
        TimeProvider clock,
        IColdCachePrimeProbe? probe = null)
        : this(logger, clock, ColdCachePrimerOptions.Default, probe)
    {
    }

    internal ColdCachePrimer(
        ILogger<ColdCachePrimer> logger,
        TimeProvider clock,
        ColdCachePrimerOptions options,
        IColdCachePrimeProbe? probe = null)
    {
        _logger = logger;
        _clock = clock;
        _options = options;
        _probe = probe;
    }

    /// <inheritdoc />
    /// <remarks>
    /// Surfaced as its own field so a consumer never restates the budget it is waiting
    /// under.
    /// </remarks>
    public TimeSpan ReadinessBudget => _options.ReadinessBudget;

    /// <inheritdoc />
    public void Add(ColdCacheTarget target)
    {
        ArgumentNullException.ThrowIfNull(target);

        // The sequence records registration order, which Start uses to choose the lead when no
        // cache is readiness-critical.
        if (!_entries.TryAdd(target.Name, new Entry(target, Interlocked.Increment(ref _nextSequence))))
        {
            _logger.LogWarning(
                "ColdCachePrimer: {Name} was registered twice; keeping the first registration.",
                target.Name);
            return;
        }

        // A target may be registered after Start(). Running it then, rather than never, is
        // what keeps registration order-independent.
        if (Volatile.Read(ref _started) != 0 &&
            _entries.TryGetValue(target.Name, out var entry) &&
            entry.TryBeginFirstRound())
        {
            // A late target reports as a round of its own, because the launch round's count was
            // fixed when Start ran.
            var round = new PrimeRound("a late registration", roundNumber: 0, outstanding: 1);

            _ = PrimeLoopAsync(entry, round, isLead: false, _cts.Token);
        }
    }

    /// <inheritdoc />
    public void Start()
    {
        if (Interlocked.Exchange(ref _started, 1) != 0)
        {
            return;
        }

        var entries = _entries.Values.OrderBy(e => e.Sequence).ToList();

        // With no targets there is no lead, so the gate is opened for any target registered later.
        if (entries.Count == 0)
        {
            _connectionWarm.TrySetResult();
            return;
        }

        // The lead target's handshake completes first so the rest of the batch reuses the
        // warm connection; the others are never serialised behind IT, only behind the
        // handshake itself.
        var leadName = SelectLeadName(entries.Select(e => e.Target.Name).ToList());
        var lead = entries.First(e => string.Equals(e.Target.Name, leadName, StringComparison.Ordinal));

        var startedNow = new List<Entry>(entries.Count);

        // Claim the lead first so the overlapping Add path cannot win the one running flag
        // and leave the coordinator waiting on a warm connection that never starts.
        var leadStarted = lead.TryBeginFirstRound();

        if (leadStarted)
        {
            startedNow.Add(lead);
        }

        foreach (var entry in entries)
        {
            if (!ReferenceEquals(entry, lead) && entry.TryBeginFirstRound())
            {
                startedNow.Add(entry);
            }
        }

        var round = new PrimeRound("the launch-time prime", roundNumber: 0, outstanding: startedNow.Count);

        // Lead FIRST: its first attempt establishes the connection every other target then
        // shares, and the others wait for it before their own first attempt.
        if (leadStarted)
        {
            _ = PrimeLoopAsync(lead, round, isLead: true, _cts.Token);
        }
        else
        {
            // A lead that is already running elsewhere leaves nobody here to open the
            // connection the others are waiting on. Without this stand-down each of them
            // would stall for the full PrimeApiTimeout before its first attempt.
            _connectionWarm.TrySetResult();
        }

        foreach (var entry in startedNow)
        {
            if (!ReferenceEquals(entry, lead))
            {
                _ = PrimeLoopAsync(entry, round, isLead: false, _cts.Token);
            }
        }
    }

    /// <summary>
    /// Prefers a readiness-critical cache as lead, falling back to the first in
    /// registration order when none is readiness-critical.
    /// </summary>
    internal static string? SelectLeadName(IReadOnlyList<string> registrationOrder)
    {
        // Start never calls this with an empty list. Null is returned for callers that have no
        // registrations.
        if (registrationOrder.Count == 0)
        {
            return null;
        }

        foreach (var name in registrationOrder)
        {
            if (ColdCacheNames.IsReadinessCritical(name))
            {
                return name;
            }
        }

        // If no name is readiness-critical, the first one registered leads.
        return registrationOrder[0];
    }

    /// <inheritdoc />
    public int Rearm(string trigger)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(trigger);

        // Re-arming before Start would compete with the launch-time round for the running flag, so
        // it is a no-op until then.
        if (Volatile.Read(ref _started) == 0)
        {
            return 0;
        }

        var chosen = new List<(Entry Entry, int Round)>();

        foreach (var entry in _entries.Values)
        {
            // A cache that IS live is left alone — re-priming it would replace good data
            // with whatever the network returns this time, including nothing.
            if (entry.Target.IsLive)
            {
                continue;
            }

            // Entries that are already running, or have used up their re-arms, are skipped. For
            // those, TryBeginRearm returns false and has released the flag itself.
            if (entry.TryBeginRearm(_options.MaxRearms, out var round))
            {
                chosen.Add((entry, round));

                _logger.LogInformation(
                    "ColdCachePrimer: re-arming {Name} (re-arm {Round} of {MaxRearms}) because {Trigger}. Its launch-time prime had exhausted all {MaxAttempts} attempts, so every read of it since then has served the cold-cache fallback.",
                    entry.Target.Name,
                    round,
                    _options.MaxRearms,
                    trigger,
                    _options.MaxAttempts);
            }
        }

        if (chosen.Count == 0)
        {
            return 0;
        }

        // The whole set primes in parallel and reports as one round rather than N separate
        // alarms.
        var roundNumber = chosen.Max(c => c.Round);
        var primeRound = new PrimeRound(
            $"re-arm {roundNumber} of {_options.MaxRearms} (on {trigger})",
            roundNumber,
            chosen.Count);

        foreach (var (entry, r) in chosen)
        {
            _ = PrimeLoopAsync(
                entry,
                r,
                primeRound,
                isLead: false,
                _cts.Token);
        }

        return chosen.Count;
    }

    /// <inheritdoc />
    public bool IsLive(string name) => _entries.TryGetValue(name, out var entry) && entry.Target.IsLive;

    /// <inheritdoc />
    public async Task<bool> WaitUntilLiveAsync(
        IReadOnlyCollection<string> names,
        TimeSpan budget,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(names);

        // Unknown names never stand in for readiness.
        var entries = new List<Entry>(names.Count);

        // Any unknown name fails the call immediately. An empty collection passes at once, since
        // there is nothing left to wait on.
        foreach (var name in names)
        {
            if (!_entries.TryGetValue(name, out var entry))
            {
                return false;
            }

            entries.Add(entry);
        }

        // The budget covers the whole wait, including any restarts caused by a re-arm, and is not
        // reset on each pass.
        var startedAt = _clock.GetTimestamp();

        while (true)
        {
            // Captured BEFORE waiting: a re-arm can swap an entry's source mid-wait, and
            // only a mismatch afterwards is evidence that the previous round's verdict is
            // stale rather than decided.
            var waited = new List<(Entry Entry, Task<bool> Sampled)>(entries.Count);

            foreach (var entry in entries)
            {
                if (!entry.Target.IsLive)
                {
                    waited.Add((entry, entry.LiveTask));
                }
            }

            // Only caches that are not live yet are waited on. A source that has already completed
            // is returned as it is, without blocking.
            if (waited.Count == 0)
            {
                return true;
            }

            var remaining = budget - _clock.GetElapsedTime(startedAt);

            if (remaining <= TimeSpan.Zero || ct.IsCancellationRequested)
            {
                return false;
            }

            // Sources complete only with true or false and are never faulted, so WhenAll here
            // always finishes successfully once every round has a verdict.
            var all = Task.WhenAll(waited.Select(w => w.Sampled));

            // The Delay task is raced, not awaited, so its outcome is observed explicitly.
            var timeout = Task.Delay(remaining, _clock, ct);

            var first = await Task.WhenAny(all, timeout).ConfigureAwait(false);

            Observe(timeout);
            Observe(all);

            // The budget or the token ran out before every sampled round finished.
            if (!ReferenceEquals(first, all))
            {
                return false;
            }

            // Re-read the entries themselves rather than trusting the aggregate: "determined
            // not live" is not the same thing as "is not live".
            var allLive = true;

            foreach (var entry in entries)
            {
                if (!entry.Target.IsLive)
                {
                    allLive = false;
                    break;
                }
            }

            if (allLive)
            {
                return true;
            }

            // Loop only when a waited source differs from the entry's current one.
            // Otherwise return false at once rather than spinning on the same settled
            // attempt until the budget runs out.
            var restarted = false;

            foreach (var (entry, sampled) in waited)
            {
                if (!entry.Target.IsLive && !ReferenceEquals(sampled, entry.LiveTask))
                {
                    restarted = true;
                    break;
                }
            }

            if (!restarted)
            {
                return false;
            }
        }
    }

    private async Task WaitForWarmConnectionAsync(CancellationToken ct)
    {
        // Fast path that skips creating a timer once the lead has released the gate.
        if (_connectionWarm.Task.IsCompleted)
        {
            return;
        }

        var timeout = Task.Delay(_options.PrimeApiTimeout, _clock, ct);

        // Whether it was the gate or the timeout that finished first, the follower goes ahead. A
        // slow lead delays the others by at most PrimeApiTimeout.
        await Task.WhenAny(_connectionWarm.Task, timeout).ConfigureAwait(false);

        // The losing Delay task is raced, not awaited, so its outcome is observed
        // explicitly.
        Observe(timeout);
    }

    // The AggregateException is assigned and dropped deliberately: the only reason to
    // observe a task here is to stop an abandoned Delay becoming an unobserved fault, and
    // every outcome of it is already represented elsewhere.
    private static void Observe(Task task)
    {
        // Reading Exception marks the task's fault as observed. The continuation runs whatever the
        // outcome, and the result is discarded.
        _ = task.ContinueWith(
            static t => t.Exception,
            CancellationToken.None,
            TaskContinuationOptions.ExecuteSynchronously,
            TaskScheduler.Default);
    }

    private Task PrimeLoopAsync(Entry entry, PrimeRound round, bool isLead, CancellationToken ct) =>
        PrimeLoopAsync(entry, round.RoundNumber, round, isLead, ct);

    private async Task PrimeLoopAsync(
        Entry entry,
        int round,
        PrimeRound primeRound,
        bool isLead,
        CancellationToken ct)
    {
        var startedAt = _clock.GetTimestamp();
        var delay = _options.InitialRetryDelay;
        var settled = false;

        try
        {
            // Only first-round followers wait for the warm connection. Re-arms run when the
            // connection has been used before, and the lead is the one that warms it.
            if (round == 0 && !isLead)
            {
                await WaitForWarmConnectionAsync(ct).ConfigureAwait(false);
            }

            // A re-arm exists because the cache's value was wrong this time; if the cache
            // can still serve the old one we would be re-priming nothing.
            if (round > 0)
            {
                TryInvalidate(entry);
            }

            for (var attempt = 1; attempt <= _options.MaxAttempts; attempt++)
            {
                // The cache may have gone live through some other path since the last check. In
                // that case the round ends without spending an attempt.
                if (entry.Target.IsLive)
                {
                    entry.Complete(true);

                    return;
                }

                try
                {
                    await entry.Target.RefreshAsync(_options.PrimeApiTimeout, ct).ConfigureAwait(false);
                }
                catch (OperationCanceledException) when (ct.IsCancellationRequested)
                {
                    entry.Complete(false);

                    return;
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(
                        ex,
                        "ColdCachePrimer: {Name} threw on prime attempt {Attempt} of {MaxAttempts}.",
                        entry.Target.Name,
                        attempt,
                        _options.MaxAttempts);
                }
                finally
                {
                    // Released even when the prime THROWS — otherwise one thrown exception
                    // holds the whole batch for PrimeApiTimeout.
                    if (isLead && attempt == 1)
                    {
                        _connectionWarm.TrySetResult();
                    }
                }

                if (entry.Target.IsLive)
                {
                    ReportWentLive(entry, round, attempt, _clock.GetElapsedTime(startedAt));
                    entry.Complete(true);

                    return;
                }

                // No invalidation or delay after the final attempt. The loop leaves straight away
                // so the exhaustion can be recorded.
                if (attempt == _options.MaxAttempts)
                {
                    break;
                }

                // Invalidated before the wait, so the next attempt reaches the network and does
                // not replay the recorded result.
                TryInvalidate(entry);

                try
                {
                    await Task.Delay(delay, _clock, ct).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    entry.Complete(false);

                    return;
                }

                // Exponential backoff, capped at MaxRetryDelay. For example, 200ms becomes 400ms
                // and then 800ms, and after that it stays at the cap.
                var doubled = delay + delay;
                delay = doubled > _options.MaxRetryDelay ? _options.MaxRetryDelay : doubled;
            }

            // Set before recording so the finally block does not settle the round a second time.
            // RecordExhaustedAsync settles it itself, and a double settle would push the count
            // below zero.
            settled = true;

            await RecordExhaustedAsync(entry, round, primeRound, _clock.GetElapsedTime(startedAt)).ConfigureAwait(false);

            entry.Complete(false);
        }
        finally
        {
            // Every exit that did NOT record an exhaustion settles the round here, so an
            // early return cannot strand the round's report.
            if (!settled)
            {
                // Early returns (went live, cancelled) reach this point and still count down the
                // round, so the last target to finish can report for the whole round.
                await SettleRoundAsync(primeRound, ct).ConfigureAwait(false);
            }

            entry.EndRound();

            // Also released here, so a lead that is cancelled before its first attempt does not
            // leave the others waiting out PrimeApiTimeout.
            if (isLead)
            {
                _connectionWarm.TrySetResult();
            }
        }
    }

    /// <summary>
    /// Invalidate is called between attempts and at the start of a re-arm, so a throw from it is
    /// logged and must not end the loop.
    /// </summary>
    private void TryInvalidate(Entry entry)
    {
        try
        {
            entry.Target.Invalidate();
        }
        catch (Exception ex)
        {
            // Invalidation is local bookkeeping; a throw here must not turn a cache-level
            // problem into a process-level one or skip the round report.
            _logger.LogWarning(
                ex,
                "ColdCachePrimer: {Name} threw on Invalidate() between prime attempts.",
                entry.Target.Name);
        }
    }

    private void ReportWentLive(Entry entry, int round, int attempt, TimeSpan elapsed)
    {
        // A re-arm that succeeds is always reported, whatever the attempt.
        if (round > 0)
        {
            _logger.LogWarning(
                "ColdCachePrimer: {Name} went live on re-arm {Round} of {MaxRearms}, prime attempt {Attempt} of {MaxAttempts}, {ElapsedMs}ms into that round. Its launch-time prime had failed outright, so every read of it before now this session served the cold-cache fallback.",
                entry.Target.Name,
                round,
                _options.MaxRearms,
                attempt,
                _options.MaxAttempts,
                (long)elapsed.TotalMilliseconds);
        }
        else if (attempt > 1)
        {
            // The mirror of the exhaustion report: the operator learns a cache was saved,
            // not only that it died.
            _logger.LogInformation(
                "ColdCachePrimer: {Name} went live on prime attempt {Attempt} of {MaxAttempts}. Every earlier read of it this session served the cold-cache fallback.",
                entry.Target.Name,
                attempt,
                _options.MaxAttempts);
        }
    }

    private async Task RecordExhaustedAsync(Entry entry, int round, PrimeRound primeRound, TimeSpan elapsed)
    {
        // For example, MaxRearms 3 with 1 re-arm used gives 2 left. Rearms is read at the time of
        // recording, so it includes the current round.
        var rearmsLeft = _options.MaxRearms - entry.Rearms;

        var lastFailure = ColdCacheFailure.Describe(entry.Target.LastFailure);

        // Keep the wide attempt context for the task's own diagnostics, then hand a compact
        // per-cache summary to the round aggregate reported after every exhausted task lands.
        primeRound.Exhausted.Enqueue(new ExhaustedTarget(entry.Target.Name, round, elapsed, lastFailure, rearmsLeft));

        _logger.LogInformation(
            "ColdCachePrimer: {Name} never produced a live snapshot after {MaxAttempts} attempts over {ElapsedMs}ms ({Round}). Last failure the cache recorded: {LastFailure}. {RearmsLeft} of {MaxRearms} re-arms left.",
            entry.Target.Name,
            _options.MaxAttempts,
            (long)elapsed.TotalMilliseconds,
            RoundLabel(round),
            lastFailure,
            rearmsLeft,
            _options.MaxRearms);

        // Settles with no token, so an exhausted target still counts toward its round even while
        // the primer is shutting down.
        await SettleRoundAsync(primeRound, CancellationToken.None).ConfigureAwait(false);
    }

    private async Task SettleRoundAsync(PrimeRound primeRound, CancellationToken ct)
    {
        // The round is reported only by the call that settles it last, and only if at least one
        // target ran out of attempts. A round where every target went live stays silent.
        if (!primeRound.Settle() || primeRound.Exhausted.IsEmpty)
        {
            return;
        }

        if (ct.IsCancellationRequested)
        {
            return;
        }

        await ReportRoundAsync(primeRound).ConfigureAwait(false);
    }

    private string RoundLabel(int round) =>
        round == 0 ? "the launch-time prime" : $"re-arm {round} of {_options.MaxRearms}";

    private async Task ReportRoundAsync(PrimeRound primeRound)
    {
        // Sorted by name, so the summary does not depend on the order in which the tasks finished.
        var exhausted = primeRound.Exhausted
            .OrderBy(e => e.Name, StringComparer.Ordinal)
            .ToList();

        // The summary promises a retry only if every exhausted cache has a re-arm left. The count
        // it quotes is the smallest one among them.
        var rearmsRemain = exhausted.All(e => e.RearmsLeft > 0);

        var perCache = string.Join(
            "; ",
            exhausted.Select(e => $"{e.Name}: no live snapshot after {_options.MaxAttempts} attempts over {(long)e.Elapsed.TotalMilliseconds}ms, last failure {e.LastFailure}"));

        var outlook = rearmsRemain
            ? $"They will be re-armed when the app next returns to the foreground or " +
              $"connectivity is restored ({exhausted.Min(e => e.RearmsLeft)} of {_options.MaxRearms} re-arms left)."
            : "The re-arm budget for this process is spent, so nothing will retry them again this session.";

        var probe = await ProbeAsync().ConfigureAwait(false);

        var names = string.Join(", ", exhausted.Select(e => e.Name));

        _logger.Log(
            rearmsRemain ? LogLevel.Warning : LogLevel.Error,
            "ColdCachePrimer: {FailedCount} cache(s) never produced a live snapshot during {Round} — {FailedNames} — so the prime did NOT complete for them. Per cache: {PerCache}. {RearmOutlook} Network at the moment of the report: {Probe}. Until they go live, every synchronous read of these caches serves the cold-cache fallback — for AdMobUnits on mobile that fallback is the configured Ads:Google:Mobile:*UnitIds, which the MAUI head does not ship, so NO AD RENDERS this session and the operator's /management/ads table is not in effect at all.",
            exhausted.Count,
            primeRound.Label,
            names,
            perCache,
            outlook,
            probe);
    }

    /// <summary>
    /// Asks whether the device currently has a way to talk to the API at all.
    /// </summary>
    private async Task<string> ProbeAsync()
    {
        if (_probe is null)
        {
            return "no probe registered";
        }

        try
        {
            // The probe has its own ceiling, so a probe that hangs cannot hold back the round
            // report indefinitely.
            using var ceiling = new CancellationTokenSource(ColdCachePrimerOptions.DefaultPrimeApiTimeout, _clock);

            return await _probe.DescribeAsync(ceiling.Token).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // A probe that itself throws must never be able to swallow the report.
            return $"probe threw {ex.GetType().Name}";
        }
    }

    /// <summary>
    /// Cancelling stops every running loop. Each of them completes its source with false, so
    /// waiters are released.
    /// </summary>
    public void Dispose()
    {
        _cts.Cancel();
        _cts.Dispose();
    }

    private static TaskCompletionSource<bool> NewSource() =>
        new(TaskCreationOptions.RunContinuationsAsynchronously);
}
