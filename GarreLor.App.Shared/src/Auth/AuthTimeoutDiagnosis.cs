using System.Globalization;

namespace GarreLor.App.Shared.Auth;

/// <summary>
/// The structured reading of one login timeout: what the callback signal knew about the redirect at
/// the moment the attempt was given up on.
/// </summary>
/// <remarks>
/// Pure, so the verdict is deterministic and testable without a device: the classification is a
/// function of the transport and the delivered/consumed flags, computed once here so no call site
/// can drift.
/// </remarks>
public sealed record AuthTimeoutDiagnosis(
    string Verdict,
    string Summary,
    string Message,
    IReadOnlyDictionary<string, string> Tags,
    IReadOnlyDictionary<string, string> Extras)
{
    /// <summary><c>callback.consumed</c> — the redirect reached the app AND the auth SDK accepted it.</summary>
    public const string VerdictConsumed = "callback.consumed";

    /// <summary><c>callback.delivered_not_consumed</c> — delivered, then REFUSED by the SDK.</summary>
    public const string VerdictDeliveredNotConsumed = "callback.delivered_not_consumed";

    /// <summary><c>callback.delivered_consumption_unobservable</c> — delivered, but this transport
    /// cannot observe whether the SDK consumed it.</summary>
    public const string VerdictDeliveredConsumptionUnobservable = "callback.delivered_consumption_unobservable";

    /// <summary><c>callback.never_delivered</c> — no redirect reached the app at all.</summary>
    public const string VerdictNeverDelivered = "callback.never_delivered";

    /// <summary><c>callback.uninstrumented</c> — no signal exists on this platform.</summary>
    public const string VerdictUninstrumented = "callback.uninstrumented";

    /// <summary>
    /// Reads the attempt. Pure: the same inputs always produce the same diagnosis.
    /// </summary>
    /// <param name="connection">The Auth0 connection in use, or null. Recorded verbatim — it is an
    /// identifier of an identity provider, never a secret.</param>
    /// <param name="screenHint">The last UI action, so one aggregated issue is traceable to a user
    /// action.</param>
    /// <param name="appInForeground">Whether the app was in the foreground when the attempt was
    /// given up on; <c>null</c> when unknown.</param>
    /// <param name="orphanedCallbacks">Callback reports that found no in-flight attempt — see
    /// <see cref="AuthCallbackSignal.OrphanedCallbackCount"/>.</param>
    /// <exception cref="ArgumentNullException"><paramref name="attempt"/> is null.</exception>
    public static AuthTimeoutDiagnosis Describe(
        AuthLoginAttempt attempt,
        TimeSpan timeout,
        string? connection = null,
        string? screenHint = null,
        bool? appInForeground = null,
        int orphanedCallbacks = 0)
    {
        ArgumentNullException.ThrowIfNull(attempt);

        // Each attempt property takes its own lock, so these reads are separate and a callback
        // arriving between them can leave them out of step.
        var observes = AuthCallbackTransports.ObservesConsumption(attempt.Transport);
        var delivered = attempt.CallbackDelivered;
        var consumed = attempt.CallbackConsumed;

        // Classification uses the snapshot taken above, so the verdict agrees with the delivered
        // tag even if a callback lands during Describe.
        var (verdict, meaning) = Classify(attempt.Transport, delivered, consumed, observes);

        // Queryable forms — what a dashboard can actually group and split by.
        var tags = new Dictionary<string, string>(StringComparer.Ordinal)
        {
            ["auth.stage"] = "login.timeout",
            ["auth.callback_outcome"] = verdict,
            ["auth.callback_delivered"] = delivered ? "true" : "false",
            ["auth.callback_consumed"] = observes ? (consumed ? "true" : "false") : "unobservable",
            ["auth.callback_transport"] = AuthCallbackTransports.ToTagValue(attempt.Transport),
            ["auth.connection"] = connection is { Length: > 0 } ? connection : "(none)",
            ["auth.screen_hint"] = screenHint is { Length: > 0 } ? screenHint : "(none)",
            ["auth.app_in_foreground"] = appInForeground switch
            {
                true => "true",
                false => "false",
                _ => "unknown",
            },
        };

        // Quantities — durations, counts and the callback's scheme and host.
        var extras = new Dictionary<string, string>(StringComparer.Ordinal)
        {
            ["auth.attempt_id"] = attempt.Id.ToString(CultureInfo.InvariantCulture),
            ["auth.elapsed_ms"] = Ms(attempt.Elapsed),
            ["auth.timeout_ms"] = Ms(timeout),
            ["auth.callback_delivered_ms"] = attempt.TimeToCallbackDelivery is { } d ? Ms(d) : "(never)",
            ["auth.callback_consumed_ms"] = attempt.TimeToCallbackConsumption is { } c ? Ms(c) : "(never)",
            ["auth.callback_delivery_count"] = attempt.CallbackDeliveryCount.ToString(CultureInfo.InvariantCulture),
            ["auth.callback_scheme"] = attempt.CallbackScheme is { Length: > 0 } scheme ? scheme : "(none)",
            ["auth.callback_host"] = attempt.CallbackHost is { Length: > 0 } host ? host : "(none)",
            ["auth.orphaned_callbacks"] = orphanedCallbacks.ToString(CultureInfo.InvariantCulture),
        };

        // Minutes use format "0", which rounds: a 90-second timeout prints as "2 minutes".
        var message = $"MauiAuth0StateService: Auth0Client.LoginAsync did not return within {timeout.TotalMinutes:0} minutes. " +
                      $"Callback verdict: {verdict}. {meaning} " +
                      $"(transport={AuthCallbackTransports.ToTagValue(attempt.Transport)} " +
                      $"delivered={tags["auth.callback_delivered"]} at {extras["auth.callback_delivered_ms"]}, " +
                      $"consumed={tags["auth.callback_consumed"]} at {extras["auth.callback_consumed_ms"]}, " +
                      $"deliveries={attempt.CallbackDeliveryCount}, orphaned={orphanedCallbacks}, " +
                      $"foreground={tags["auth.app_in_foreground"]}, connection={tags["auth.connection"]}, " +
                      $"screenHint={tags["auth.screen_hint"]}, attempt={attempt.Id}). " +
                      "The Sign-In button will be re-enabled; the ghost LoginAsync task is left to " +
                      "self-terminate when the OS reclaims the browser session " +
                      "(Auth0.OidcClient.MAUI 1.4.0 exposes no CancellationToken).";

        // Summary carries only the verdict meaning; the full context is in Message.
        return new AuthTimeoutDiagnosis(verdict, meaning, message, tags, extras);
    }

    /// <summary>The full truth table: uninstrumented, consumed, refused, unobservable, never delivered.</summary>
    private static (string Verdict, string Meaning) Classify(
        AuthCallbackTransport transport,
        bool delivered,
        bool consumed,
        bool observesConsumption)
    {
        // Checked first, so an Unknown transport yields uninstrumented even if its flags are set.
        if (transport == AuthCallbackTransport.Unknown)
        {
            return (
                VerdictUninstrumented,
                "This platform records no callback signal, so neither 'the callback was never " +
                "routed to the app' nor 'the user abandoned the browser session' can be excluded. " +
                "Wire a reporter for this platform before triaging this event any further.");
        }

        // Consumed is tested before delivered; consumption always marks delivery too, so no
        // consumed attempt reaches the later branches.
        if (consumed)
        {
            return (
                VerdictConsumed,
                "The redirect reached the app AND the auth SDK accepted it, so the callback " +
                "pipeline is proven healthy for this attempt: the hang is downstream of the " +
                "redirect — the OIDC code exchange or the SDK's own completion path — not a " +
                "routing failure and not an abandoned sheet.");
        }

        // Only transports that observe consumption can call a delivery refused; elsewhere
        // not-consumed means unknown.
        if (delivered && observesConsumption)
        {
            return (
                VerdictDeliveredNotConsumed,
                "The OS routed the redirect to this app but the auth SDK REFUSED it — there was no " +
                "pending WebAuthenticator session to complete, or the OIDC state did not match. " +
                "This is the 'callback not routed through' cause, confirmed, and it is a code " +
                "defect rather than user behaviour.");
        }

        if (delivered)
        {
            return (
                VerdictDeliveredConsumptionUnobservable,
                "The redirect reached the app, so the user did NOT abandon the flow and the " +
                "URL-scheme routing works. Whether the SDK consumed it is not observable on this " +
                "transport (MAUI's callback activity swallows the result), so the remaining " +
                "candidates are an SDK-side rejection or a hang after the exchange.");
        }

        // Reached only when nothing was delivered on an instrumented transport.
        return (
            VerdictNeverDelivered,
            "No redirect ever reached this app. On Apple platforms this is also the shape of the " +
            "healthy in-process ASWebAuthenticationSession path, so it does not by itself prove " +
            "abandonment — it proves only that nothing came in through the URL-scheme route. " +
            "Read it together with auth.app_in_foreground: backgrounded means the user left, " +
            "foregrounded means the sheet is still up or never presented.");
    }

    /// <summary>
    /// Truncated toward zero and invariant-formatted: 1234.9 ms becomes "1234".
    /// </summary>
    private static string Ms(TimeSpan value) =>
        ((long)value.TotalMilliseconds).ToString(CultureInfo.InvariantCulture);
}
