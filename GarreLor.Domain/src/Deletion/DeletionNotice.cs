using System;
using GarreLor.Domain;

namespace GarreLor.Domain.Deletion;

/// <summary>
/// Resolves the single instant the "scheduled for deletion" notice should show for
/// an author whose account and pseudonym may each carry their own notice time.
/// </summary>
/// <remarks>
/// The notice carries only the EARLIEST of the supplied times; nothing supplied → <c>null</c>.
/// </remarks>
public static class DeletionNotice
{
    /// <summary>
    /// Picks the earliest of the supplied notice times, ignoring null. Returns
    /// <c>null</c> when both inputs are null.
    /// </summary>
    /// <param name="accountNoticeAt">Notice time for the account-level deletion (null = nothing visible).</param>
    /// <param name="pseudonymNoticeAt">Notice time for the pseudonym-level deletion (null = nothing visible).</param>
    public static DateTime? ResolveAt(DateTime? accountNoticeAt, DateTime? pseudonymNoticeAt)
    {
        // A null side drops out, so only the other time is returned, which may itself be null.
        if (accountNoticeAt == null)
        {
            return pseudonymNoticeAt;
        }

        if (pseudonymNoticeAt == null)
        {
            return accountNoticeAt;
        }

        // Ties return the pseudonym time; with equal values the result is the same either way.
        return pseudonymNoticeAt <= accountNoticeAt ? pseudonymNoticeAt : accountNoticeAt;
    }
}
