/*
 * Describes binding a push identity to the signed-in account: a retry policy with capped
 * exponential backoff, a request carrying login state, Sub and the policy to use, and a result
 * pairing the action taken with a failure kind. ShouldRetry and DelayBefore both count attempts
 * from 1.
 */
namespace GarreLor.App.Shared.Services.Push;

public sealed record PushIdentityRetryPolicy(int MaxAttempts, TimeSpan InitialDelay, double Multiplier, TimeSpan MaxDelay)
{
    public static readonly PushIdentityRetryPolicy Default = new(3, TimeSpan.FromSeconds(2), 3.0, TimeSpan.FromSeconds(30));

    /// <summary>
    /// Allows a single attempt, so ShouldRetry is false for every attemptsMade.
    /// </summary>
    public static readonly PushIdentityRetryPolicy None = new(1, TimeSpan.Zero, 1.0, TimeSpan.Zero);

    /// <summary>
    /// With Default, attemptsMade 1 or 2 retries and 3 stops; zero, negative counts and
    /// non-retryable failures never retry.
    /// </summary>
    public bool ShouldRetry(int attemptsMade, bool retryable)
        => retryable && attemptsMade >= 1 && attemptsMade < MaxAttempts;

    public TimeSpan DelayBefore(int nextAttempt)
    {
        // Attempt 1 waits nothing and attempt 2 waits InitialDelay; each later attempt multiplies
        // by Multiplier, so Default gives 2s, 6s, 18s, then 54s capped to 30s.
        if (nextAttempt <= 1) return TimeSpan.Zero;
        var delay = InitialDelay;
        for (var i = 2; i < nextAttempt; i++)
        {
            delay = TimeSpan.FromTicks((long)(delay.Ticks * Multiplier));
            if (delay >= MaxDelay) return MaxDelay;
        }
        // Also caps InitialDelay itself when it already exceeds MaxDelay and the loop never ran.
        return delay > MaxDelay ? MaxDelay : delay;
    }
}

public sealed record PushIdentityBindRequest(
    bool AppIdConfigured,
    bool IsLoggedIn,
    string? Sub,
    bool EnforceVerifiedIdentity,
    PushIdentityRetryPolicy Retry);

/// <summary>What the bind did with the push identity: nothing, a login under the account's sub, or a logout.</summary>
public enum PushIdentityBindAction
{
    None,
    Login,
    Logout,
}

public readonly record struct PushIdentityBindResult(
    PushIdentityBindAction Action,
    PushIdentityBindFailure Failure,
    int TokenAttempts,
    bool ShouldReport)
{
    /// <summary>
    /// IdentificationSkipped still counts as success.
    /// </summary>
    public bool IsSuccess => Failure is PushIdentityBindFailure.None
        or PushIdentityBindFailure.IdentificationSkipped;

    public bool ShouldRetryLater => Failure is PushIdentityBindFailure.TokenRetryable
        or PushIdentityBindFailure.IdentificationError
        or PushIdentityBindFailure.TokenIdentityMismatch;
}
