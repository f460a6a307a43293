using GarreLor.Ads.Abstractions;

namespace GarreLor.Ads.Google.Mobile;

/// <summary>
/// The link between one mobile ad impression and the paid-event telemetry AdMob reports for it.
///
/// One instance is one request, so one claim: whichever of "paid event arrived" or "the grace period ended" calls
/// <see cref="TryClaim"/> first reports the impression. That single-claim shape is what keeps every served impression
/// reported exactly once even when the paid event and the deadline race.
/// </summary>
public sealed class AdImpressionSlot
{
    /// <summary>
    /// 0 or 1 only, flipped by Interlocked.Exchange; once set it never returns to 0, so a slot
    /// reports at most once.
    /// </summary>
    private int _claimed;
    /// <summary>
    /// Separate from _claimed: a paid event can arrive after the grace deadline already claimed the
    /// report, and must still be seen as recorded.
    /// </summary>
    private int _paidRecorded;
    private long _paidValueMicros;
    private string? _paidCurrencyCode;
    /// <summary>
    /// RunContinuationsAsynchronously keeps the waiter's continuation off the thread that calls
    /// RecordPaid.
    /// </summary>
    private readonly TaskCompletionSource _paidArrived = new(TaskCreationOptions.RunContinuationsAsynchronously);

    /// <summary>
    /// The idempotency key the impression is reported under. A fresh one per slot, so a report that is sent twice
    /// collapses instead of counting twice.
    /// </summary>
    public Guid ImpressionId { get; } = Guid.NewGuid();

    public AdImpressionSlot(AdPlacement placement, int storyId, string unitId)
    {
        Placement = placement;
        StoryId = storyId;
        UnitId = unitId;
    }

    public AdPlacement Placement { get; }

    public int StoryId { get; }

    public string UnitId { get; }

    /// <summary>
    /// The impression value in <see cref="PaidCurrencyCode"/> micros — <c>0</c> until a paid event is recorded.
    /// </summary>
    public long PaidValueMicros => Volatile.Read(ref _paidValueMicros);

    /// <summary>The currency <see cref="PaidValueMicros"/> is denominated in — <c>null</c> while unpriced.</summary>
    public string? PaidCurrencyCode => Volatile.Read(ref _paidCurrencyCode);

    /// <summary>
    /// Takes the exclusive right to report this impression. Exactly one caller (paid event or grace deadline) gets
    /// <c>true</c>; every later call gets <c>false</c>.
    /// </summary>
    public bool TryClaim() => Interlocked.Exchange(ref _claimed, 1) == 0;

    /// <summary>
    /// Records the AdMob paid-event value. The first paid event for a slot is the one that counts — duplicates return
    /// <see cref="AdPaidEventOutcome.Duplicate"/>.
    /// </summary>
    public AdPaidEventOutcome RecordPaid(long valueMicros, string currencyCode)
    {
        if (Interlocked.Exchange(ref _paidRecorded, 1) != 0)
        {
            return AdPaidEventOutcome.Duplicate;
        }

        // The value and currency are written before the completion is signalled, so a woken waiter
        // already reads them.
        Volatile.Write(ref _paidValueMicros, valueMicros);
        Volatile.Write(ref _paidCurrencyCode, currencyCode);
        // TrySetResult, not SetResult: it is reached at most once here, but it must never throw on
        // the paid path.
        _paidArrived.TrySetResult();

        // The claim decides which context owns the report.
        return TryClaim() ? AdPaidEventOutcome.Report : AdPaidEventOutcome.TooLate;
    }

    /// <summary>
    /// Waits until a paid event has been recorded, or <paramref name="grace"/> elapses. Returns <c>true</c> when a
    /// paid event made it in and <c>false</c> on a grace timeout. A non-positive grace doesn't wait at all.
    /// </summary>
    public async Task<bool> WaitForPaidEventAsync(TimeSpan grace, TimeProvider? timeProvider = null, CancellationToken cancellationToken = default)
    {
        // Fast path when the paid event already landed; also covers a grace of zero after the
        // event arrived.
        if (Volatile.Read(ref _paidRecorded) != 0)
        {
            return true;
        }

        if (grace <= TimeSpan.Zero)
        {
            return false;
        }

        try
        {
            // A cancelled token surfaces as OperationCanceledException, a lapsed grace as
            // TimeoutException; both are handled below.
            await _paidArrived.Task.WaitAsync(grace, timeProvider ?? TimeProvider.System, cancellationToken).ConfigureAwait(false);
            return true;
        }
        catch (TimeoutException)
        {
            // The grace deadline — the value is just absent.
            return false;
        }
        catch (OperationCanceledException)
        {
            // The paid event may have landed in the same instant the token was cancelled; report
            // what was actually recorded.
            return Volatile.Read(ref _paidRecorded) != 0;
        }
    }
}
