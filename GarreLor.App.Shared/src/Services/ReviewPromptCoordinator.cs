using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// Coordinator implementation. Hooks <see cref="IStoreReviewService"/> to a
/// host DI scope; behaviour is gated by the master kill switch
/// (<see cref="IStoreReviewService.IsEnabled"/>).
///
/// State persistence uses <see cref="IReviewPromptState"/> so state survives
/// app restarts.
/// </summary>
public sealed class ReviewPromptCoordinator : IReviewPromptCoordinator
{
    /// <summary>Minimum positive-event count before eligibility opens.</summary>
    internal const int MinPositiveEvents = 3;

    /// <summary>Minimum days since first launch before eligibility opens.</summary>
    internal const int MinDaysSinceFirstLaunch = 3;

    /// <summary>Minimum days between two prompts on the same install.</summary>
    internal const int MinDaysBetweenPrompts = 120;

    /// <summary>Frequent-use threshold: positive event fires after N clean opens.</summary>
    internal const int CleanOpensForFrequentUse = 5;

    private readonly IStoreReviewService _review;
    private readonly IReviewPromptState _state;
    private readonly IAppVersionService _version;
    private readonly TimeProvider _clock;
    private readonly ILogger<ReviewPromptCoordinator> _log;
    /// <summary>
    /// 0 when no prompt request is running, 1 while one is; only changed through Interlocked so two
    /// concurrent positive events cannot both reach the store dialog.
    /// </summary>
    private int _inFlight;

    public ReviewPromptCoordinator(
        IStoreReviewService review,
        IReviewPromptState state,
        IAppVersionService version,
        TimeProvider clock,
        ILogger<ReviewPromptCoordinator> log)
    {
        _review = review;
        _state = state;
        _version = version;
        _clock = clock;
        _log = log;
    }

    /// <summary>
    /// True when the master flag and
    /// <see cref="IStoreReviewService.CanOpenStoreReviewPage"/> both
    /// allow the manual entry point.
    /// </summary>
    public bool ManualReviewAvailable =>
        _review.IsEnabled && _review.CanOpenStoreReviewPage;

    /// <inheritdoc />
    public async Task OpenManualReviewAsync(CancellationToken ct = default)
    {
        // Checked before the try, so a disabled switch or a store page that can't be opened never
        // reaches the store service and logs nothing.
        if (!ManualReviewAvailable)
        {
            return;                              // silent no-op when disabled
        }

        try
        {
            await _review.OpenStoreReviewPageAsync(ct);
        }
        catch (Exception ex)
        {
            _log.LogWarning(ex, "Manual store-review open failed.");
            // Never escape: a failed open is logged rather than crashing
            // the app.
        }
    }

    /// <inheritdoc />
    public void NoteError()
    {
        // Resetting here means FrequentUse needs five session starts in a row with no error in
        // between.
        _state.CleanOpenCount = 0;
    }

    /// <inheritdoc />
    public async Task NoteSessionStartAsync(CancellationToken ct = default)
    {
        if (!Active())
        {
            return;
        }

        // Stamp the install-relative zero on first launch, then increment
        // the clean-open counter and emit a positive event when we cross
        // the threshold.
        if (_state.FirstLaunchUtc is null)
        {
            _state.FirstLaunchUtc = _clock.GetUtcNow();
        }

        // Only NoteError resets this; reaching the threshold does not, so once the count is 5 or
        // more every later clean session start fires FrequentUse again.
        _state.CleanOpenCount += 1;
        if (_state.CleanOpenCount >= CleanOpensForFrequentUse)
        {
            await SignalPositiveEventAsync(ReviewTrigger.FrequentUse, ct);
        }
    }

    /// <inheritdoc />
    public async Task SignalPositiveEventAsync(
        ReviewTrigger trigger,
        CancellationToken ct = default)
    {
        if (!Active())
        {
            return;
        }

        // Stamped here as well as at session start so a positive event that arrives first still
        // starts the install-age clock.
        if (_state.FirstLaunchUtc is null)
        {
            _state.FirstLaunchUtc = _clock.GetUtcNow();
        }

        // Counted before the eligibility check, so events that arrive during the cooldown or on a
        // too-new install still move toward the threshold.
        _state.PositiveEventCount += 1;

        if (!IsEligible(trigger, out string? currentVersion, out string? reason))
        {
            _log.LogDebug("Review prompt not eligible ({Reason}); trigger={Trigger} count={Count}.",
                reason, trigger, _state.PositiveEventCount);
            return;
        }

        // Claimed only after every eligibility gate passes, so a call that is turned away never
        // blocks a later one. A concurrent call that loses the race returns without prompting.
        if (Interlocked.CompareExchange(ref _inFlight, 1, 0) != 0)
        {
            // Another prompt is already in flight — treat the prompt as
            // covered so we don't pile up dialogs.
            return;
        }

        try
        {
            StoreReviewOutcome outcome = await _review.RequestReviewAsync(ct);
            // Stamped after the request returns, so a request that throws leaves the cooldown and
            // the last-prompt version untouched and the next positive event may retry.
            _state.LastPromptUtc = _clock.GetUtcNow();
            _state.LastPromptVersion = currentVersion;
            if (outcome is StoreReviewOutcome.Launched or StoreReviewOutcome.LaunchedAssumedComplete)
            {
                // Any other outcome still stamps the last-prompt version and time, so it still
                // blocks this build and starts the 120-day cooldown.
                _state.CompletedForVersion = currentVersion;
            }
            _log.LogInformation(
                "Review prompt fired; trigger={Trigger} outcome={Outcome} version={Version}.",
                trigger, outcome, currentVersion);
        }
        catch (Exception ex)
        {
            _log.LogWarning(ex, "Review prompt request failed.");
        }
        finally
        {
            // Released in finally so a failed or cancelled request cannot leave the slot held for
            // the rest of the process.
            Interlocked.Exchange(ref _inFlight, 0);
        }
    }

    private bool Active() => _review.IsEnabled;

    /// <summary>
    /// All gates plus the per-trigger threshold rule. The frequent-use
    /// trigger is allowed to bypass the event-count gate — it represents the
    /// "many small opens" success signal whereas the other triggers are
    /// crossing-a-milestone signals that already imply enough engagement.
    /// </summary>
    private bool IsEligible(ReviewTrigger trigger, out string? currentVersion, out string? reason)
    {
        // Both per-version checks compare ordinally, so "1.2" and "1.2.0" count as different
        // versions.
        currentVersion = _version.Get().AppVersion;
        DateTimeOffset now = _clock.GetUtcNow();

        // Per-version: one prompt per released build.
        if (string.Equals(_state.CompletedForVersion, currentVersion, StringComparison.Ordinal))
        {
            reason = "already-completed-this-version";
            return false;
        }

        // Positive-event threshold — bypassed by frequent use.
        if (trigger != ReviewTrigger.FrequentUse &&
            _state.PositiveEventCount < MinPositiveEvents)
        {
            reason = "below-event-threshold";
            return false;
        }

        // Install age.
        if (_state.FirstLaunchUtc is DateTimeOffset first &&
            (now - first).TotalDays < MinDaysSinceFirstLaunch)
        {
            reason = "install-too-new";
            return false;
        }

        // per-version (already-prompted)
        if (string.Equals(_state.LastPromptVersion, currentVersion, StringComparison.Ordinal))
        {
            reason = "already-prompted-this-version";
            return false;
        }

        // Cooldown.
        if (_state.LastPromptUtc is DateTimeOffset last &&
            (now - last).TotalDays < MinDaysBetweenPrompts)
        {
            reason = "within-cooldown";
            return false;
        }

        reason = "eligible";
        return true;
    }
}
