using GarreLor.Domain.Age;

namespace GarreLor.App.Shared.Services.MobileAnalytics;

/// <summary>
/// The separate "help improve GarreLor" choice for native analytics.
///
/// <para>
/// This is deliberately NOT the web cookie consent: loading a non-essential cookie
/// on the web and sending native analytics events are different questions, and
/// native telemetry has its own opt-in.
/// </para>
/// </summary>
public interface IMobileAnalyticsConsent
{
    /// <summary>
    /// Whether the consent UI can be shown at all on this build.
    ///
    /// <para>
    /// <b>False</b> on any build without the host's analytics dependency: hiding the
    /// row keeps the build from claiming a capability it does not have.
    /// </para>
    /// </summary>
    bool IsAvailable { get; }

    /// <summary>
    /// The persisted choice for the <b>current userId</b>.
    ///
    /// <para>
    /// <b>Off is an ANSWER, not an absence.</b>
    /// <see cref="MobileAnalyticsConsentState.Unanswered"/> means this account has never
    /// recorded an answer; <see cref="MobileAnalyticsConsentState.Denied"/> means it said no.
    /// </para>
    /// </summary>
    MobileAnalyticsConsentState State { get; }

    /// <summary>Persists <see cref="MobileAnalyticsConsentState.Granted"/> for the current userId.</summary>
    Task GrantAsync(CancellationToken ct = default);

    /// <summary>
    /// Persists <see cref="MobileAnalyticsConsentState.Denied"/> for the current userId. This is the withdraw
    /// path.
    /// </summary>
    Task DenyAsync(CancellationToken ct = default);

    /// <summary>
    /// Raised when the answer for the current account may have changed.
    /// </summary>
    event Action? OnConsentChanged;

    /// <summary>
    /// True iff an event may be REPORTED right now: the surface is available AND the
    /// account has granted consent.
    /// </summary>
    bool CanCollect => IsAvailable && State is MobileAnalyticsConsentState.Granted;
}

/// <summary>
/// A tri-state recording an account's current native-analytics consent.
/// </summary>
public enum MobileAnalyticsConsentState
{
    /// <summary>No answer recorded for this account. Never reported.</summary>
    Unanswered,
    /// <summary>The account has opted in.</summary>
    Granted,
    /// <summary>The account has declined or withdrawn consent.</summary>
    Denied
}

/// <summary>
/// Safe default for hosts that have not — or cannot — compile the platform
/// analytics SDK: <see cref="IsAvailable"/> is false, so <see cref="MobileAnalyticsConsentState.Unanswered"/> is the truthful answer and
/// nothing is reported.
///
/// <para>
/// <b>Never substitute <c>Granted</c>.</b> A granted toggle with nothing to turn off
/// would be dishonest.
/// </para>
/// </summary>
public sealed class NoOpMobileAnalyticsConsent : IMobileAnalyticsConsent
{
    /// <summary>
    /// Shared singleton. It keeps no state, so every host can use the same instance.
    /// </summary>
    public static readonly NoOpMobileAnalyticsConsent Instance = new();
    public bool IsAvailable => false;
    public MobileAnalyticsConsentState State => MobileAnalyticsConsentState.Unanswered;
    public Task GrantAsync(CancellationToken ct = default) => Task.CompletedTask;
    public Task DenyAsync(CancellationToken ct = default) => Task.CompletedTask;
    /// <summary>
    /// Empty accessors: the answer never changes, so no subscriber is stored or ever called.
    /// </summary>
    public event Action? OnConsentChanged
    {
        add { }
        remove { }
    }
}

/// <summary>
/// In-memory dedupe store: each key can be claimed once for the lifetime of the
/// instance. A blank key is never deduplicated.
/// </summary>
public sealed class InMemoryMobileAnalyticsDedupeStore : IMobileAnalyticsDedupeStore
{
    /// <summary>
    /// Ordinal comparison: keys differing only in case or culture are claimed separately.
    /// </summary>
    private readonly HashSet<string> _claimed = new(StringComparer.Ordinal);
    private readonly Lock _gate = new();
    public bool TryClaim(string key)
    {
        // A blank key is always granted, so every call with a blank key is sent.
        if (string.IsNullOrWhiteSpace(key))
        {
            return true;
        }

        lock (_gate)
        {
            // Add returns false when the key is already present, so only the first claim of a key
            // wins.
            return _claimed.Add(key);
        }
    }
}

/// <summary>No-op event sink. <see cref="IsAvailable"/> is false, so
/// <see cref="MobileAnalyticsTracker.TrackAsync"/> neither reports nor claims a
/// dedupe token.</summary>
public sealed class NoOpMobileAnalyticsEventSink : IMobileAnalyticsEventSink
{
    /// <summary>
    /// With IsAvailable false, the tracker returns before it sanitises parameters or claims a
    /// dedupe key.
    /// </summary>
    public static readonly NoOpMobileAnalyticsEventSink Instance = new();
    public bool IsAvailable => false;
    public Task LogEventAsync(string eventName, IReadOnlyDictionary<string, object?>? parameters) => Task.CompletedTask;
}

/// <summary>No-op tracker used by tests and by hosts without platform analytics.</summary>
public sealed class NoOpMobileAnalyticsTracker : IMobileAnalyticsTracker
{
    public static readonly NoOpMobileAnalyticsTracker Instance = new();
    public Task TrackAsync(
        string eventName,
        IReadOnlyDictionary<string, object?>? parameters = null,
        string? dedupeKey = null)
    {
        // Does nothing at all: no consent check, no logging and no dedupe claim.
        return Task.CompletedTask;
    }
}

/// <summary>
/// Decides whether a native host may SHOW the analytics consent row, from platform
/// and account facts only — kept data-driven rather than embedding a clock, so it
/// is testable without a device.
///
/// <para>
/// <see cref="MobileAnalyticsAskability.NotSignedIn"/> and
/// <see cref="MobileAnalyticsAskability.AgeUnknown"/> do not ask.
/// </para>
/// </summary>
public static class MobileAnalyticsConsentEligibility
{
    /// <summary>
    /// The minimum age at which the row is shown.
    /// </summary>
    public const int MinimumAgeToAsk = 16;

    /// <param name="platformSupportsAnalytics">
    /// Whether this host can act on an opt-in at all; a host that cannot must not
    /// show a control for a capability it does not have.
    /// </param>
    /// <param name="isSignedIn">Consent is per userId: there is no account to scope it to otherwise.</param>
    /// <param name="birthDate">The account's date of birth, or <c>null</c> if it carries none.</param>
    /// <param name="today">
    /// Injected rather than read, so a test can pin the boundary day without a clock.
    /// </param>
    public static MobileAnalyticsAskability Evaluate(
        bool platformSupportsAnalytics,
        bool isSignedIn,
        DateOnly? birthDate,
        DateOnly today)
    {
        // The checks run in a fixed order, and the first failing fact decides the result. For
        // example, a signed-out user on an unsupported platform gets NotOnThisPlatform.
        if (!platformSupportsAnalytics)
        {
            return MobileAnalyticsAskability.NotOnThisPlatform;
        }

        if (!isSignedIn)
        {
            return MobileAnalyticsAskability.NotSignedIn;
        }

        // A missing birth date gives AgeUnknown, which never asks.
        if (birthDate is not { } dob)
        {
            return MobileAnalyticsAskability.AgeUnknown;
        }

        // A future date of birth would compute a negative age: treat it as unknown.
        if (AgeCalculator.IsFutureBirthDate(dob, today))
        {
            return MobileAnalyticsAskability.AgeUnknown;
        }

        // Everyone from the minimum age of 16 onward gets MayAsk; anyone younger gets the
        // under-threshold result.
        return AgeCalculator.IsUnder(dob, MinimumAgeToAsk, today)
            ? MobileAnalyticsAskability.UnderArt8Threshold
            : MobileAnalyticsAskability.MayAsk;
    }

    /// <summary>Convenience for the surface's render predicate — <c>true</c> only where the row may be shown.</summary>
    public static bool MayAsk(
        bool platformSupportsAnalytics,
        bool isSignedIn,
        DateOnly? birthDate,
        DateOnly today)
        => Evaluate(platformSupportsAnalytics, isSignedIn, birthDate, today)
            == MobileAnalyticsAskability.MayAsk;
}
