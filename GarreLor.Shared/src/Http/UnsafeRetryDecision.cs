namespace GarreLor.Shared.Http;

/// <summary>
/// What <see cref="UnsafeHttpMethodRetry.Decide"/> made of one retrying attempt.
/// </summary>
public enum UnsafeRetryDecision
{
    /// <summary>A safe verb, or no request to inspect: the caller's strategy decides.</summary>
    SafeMethod,

    /// <summary>An unsafe verb whose call site opted in to retries.</summary>
    OptedIn,

    /// <summary>An unsafe verb whose request never reached the server, so a repeat is safe.</summary>
    NotDelivered,

    /// <summary>An unsafe verb that may have run server-side: the retry is suppressed.</summary>
    Suppressed,
}
