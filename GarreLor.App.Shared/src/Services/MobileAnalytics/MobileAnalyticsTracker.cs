using Microsoft.Extensions.Logging;
using GarreLor.App.Shared.Services.Ga4;

namespace GarreLor.App.Shared.Services.MobileAnalytics;

/// <summary>
/// The native <see cref="IMobileAnalyticsTracker"/>: one place that decides
/// whether a mobile event may leave the device, and one that shapes it on the way out.
///
/// <para>
/// Consent is read at <em>event time</em> through a live
/// <see cref="IMobileAnalyticsConsent"/>, so withdrawing consent or switching account
/// takes effect on the next event. Every event must be on
/// <see cref="MobileAnalyticsEvents.All"/>, and its parameters pass the
/// no-personal-data allowlist.
/// </para>
///
/// <para>
/// <b>Every drop is a SILENCE, and every silence is designed.</b> There is no error
/// UI and no retry queue. Consent absent, sink unavailable, an unknown name, a
/// duplicate — each one returns without telling the creator, and most leave a log
/// line so the cause can be told apart later.
/// </para>
/// </summary>
public sealed class MobileAnalyticsTracker : IMobileAnalyticsTracker
{
    private readonly IMobileAnalyticsConsent _consent;
    private readonly IMobileAnalyticsEventSink _sink;
    private readonly IMobileAnalyticsDedupeStore _dedupe;
    private readonly ILogger<MobileAnalyticsTracker> _logger;

    public MobileAnalyticsTracker(
        IMobileAnalyticsConsent consent,
        IMobileAnalyticsEventSink sink,
        IMobileAnalyticsDedupeStore dedupe,
        ILogger<MobileAnalyticsTracker> logger)
    {
        _consent = consent;
        _sink = sink;
        _dedupe = dedupe;
        _logger = logger;
    }

    public async Task TrackAsync(
        string eventName,
        IReadOnlyDictionary<string, object?>? parameters = null,
        string? dedupeKey = null)
    {
        // A blank name returns silently, before the allowlist check, so it leaves no warning.
        if (string.IsNullOrWhiteSpace(eventName))
        {
            return;
        }

        // The name is checked before consent, so an unapproved name is logged even when consent is
        // absent.
        if (!MobileAnalyticsEvents.All.Contains(eventName))
        {
            // A typo, or a host reporting an event it was never approved for. A warning,
            // not a debug line, so it is not mistaken for a consent or transport drop.
            _logger.LogWarning(
                "Mobile analytics event={EventName} is NOT on MobileAnalyticsEvents.All and was DROPPED. "
                + "Add it there — and to docs/product/analytics.md — only after a privacy review.",
                eventName);
            return;
        }

        // Consent is read on every call, so a withdrawal affects the very next event.
        if (!CanCollect())
        {
            _logger.LogDebug(
                "Mobile analytics event={EventName} was dropped: consent has not been granted on this host.",
                eventName);
            return;
        }

        if (!_sink.IsAvailable)
        {
            return;
        }

        // Only the sanitised parameters are sent. Rejected keys are logged by name, never by
        // value.
        var sanitized = Ga4EventParameters.Sanitize(parameters);
        if (sanitized.RejectedKeys.Count > 0)
        {
            _logger.LogWarning(
                "Mobile analytics event={EventName} carried {Count} parameter(s) that are NOT on the "
                + "no-personal-data allowlist and were DROPPED: {RejectedKeys}. Add them to "
                + "Ga4EventParameters.Allowed only after a privacy review — see docs/product/analytics.md.",
                eventName,
                sanitized.RejectedKeys.Count,
                string.Join(",", sanitized.RejectedKeys));
        }

        // Claimed last, so a dropped or consent-blocked call never burns its token:
        // otherwise denying in settings and granting later would leave the same
        // story permanently mute for that account.
        if (!string.IsNullOrWhiteSpace(dedupeKey) && !TryClaim(dedupeKey))
        {
            _logger.LogDebug(
                "Mobile analytics event={EventName} was already reported for dedupeKey={DedupeKey}; skipping.",
                eventName,
                dedupeKey);
            return;
        }

        try
        {
            // A sink failure after the claim leaves the token spent, so the event is not retried
            // under the same key.
            await _sink.LogEventAsync(eventName, sanitized.Parameters);
        }
        catch (Exception ex)
        {
            // The sink is a native-SDK seam; a throw here must never reach the reader,
            // and a missing measurement is always preferable to a native crash.
            _logger.LogDebug(ex, "Mobile analytics event={EventName} was NOT reported — the native sink threw.", eventName);
        }
    }

    private bool CanCollect()
    {
        try
        {
            // Any exception while reading consent counts as not granted.
            return _consent.CanCollect;
        }
        catch (Exception ex)
        {
            // A consent-store read failure must not throw on the reader's tap — and an
            // UNREADABLE consent must never be treated as a yes.
            _logger.LogDebug(ex, "Mobile analytics consent could not be read; treating it as NOT granted.");
            return false;
        }
    }

    private bool TryClaim(string dedupeKey)
    {
        try
        {
            return _dedupe.TryClaim(dedupeKey);
        }
        catch (Exception ex)
        {
            // A store failure fails OPEN: a duplicated number is preferable to a
            // silently missing one.
            _logger.LogDebug(ex, "Mobile analytics dedupe store threw for dedupeKey={DedupeKey}; sending the event anyway.", dedupeKey);
            // Returning true lets the event be sent; the tracker prefers a duplicate over a silent
            // miss.
            return true;
        }
    }
}
