using System;

namespace GarreLor.Domain.Deletion;

/// <summary>
/// The delete-account grace window. A reader or author who requests erasure is not
/// deleted on the spot — the data is removed after a grace period (30 days for an
/// unpublished account, 90 days once published work exists), which they can cancel
/// any time before it lapses.
/// </summary>
public static class DeletionGrace
{
    /// <summary>Default grace window length (days) for an account with no published work.</summary>
    public const int UnpublishedGraceDays = 30;

    /// <summary>Default grace window length (days) for an account whose work has been published.</summary>
    public const int PublishedGraceDays = 90;

    /// <summary>
    /// Grace window length in days. Published work lengthens the window.
    /// </summary>
    public static int GraceDaysFor(
        bool hasPublishedWork,
        int unpublishedGraceDays = UnpublishedGraceDays,
        int publishedGraceDays = PublishedGraceDays)
    {
        // Callers may override both lengths; nothing here checks that they are positive.
        return hasPublishedWork ? publishedGraceDays : unpublishedGraceDays;
    }

    /// <summary>The instant the deletion becomes due for a request made at <paramref name="requestedAtUtc"/>.</summary>
    public static DateTime ComputeEffectiveAtUtc(
        DateTime requestedAtUtc,
        bool hasPublishedWork,
        int unpublishedGraceDays = UnpublishedGraceDays,
        int publishedGraceDays = PublishedGraceDays)
    {
        // AddDays keeps the Kind of requestedAtUtc, so pass UTC. Example: 1 March 10:00
        // unpublished gives 31 March 10:00; published gives 30 May.
        return requestedAtUtc.AddDays(GraceDaysFor(hasPublishedWork, unpublishedGraceDays, publishedGraceDays));
    }

    /// <summary>
    /// Whether the deletion notice is shown publicly: only when published work exists.
    /// </summary>
    public static bool NoticeIsPublic(bool hasPublishedWork) => hasPublishedWork;

    /// <summary>Whether the deletion is due to run at <paramref name="nowUtc"/>.</summary>
    public static bool IsDue(DateTime effectiveAtUtc, DateTime nowUtc) => effectiveAtUtc <= nowUtc;
}
