/*
 * Classifies a contest's time window against a supplied current instant.
 */
namespace GarreLor.Shared.DTOs;

public static class ContestStatus
{
    public static ContestStatusCode From(DateTime startsAtUtc, DateTime endsAtUtc, DateTime nowUtc)
    {
        if (nowUtc < startsAtUtc) return ContestStatusCode.Upcoming;
        // The end is exclusive: a nowUtc equal to endsAtUtc counts as Finished, not Running.
        if (nowUtc >= endsAtUtc) return ContestStatusCode.Finished;
        return ContestStatusCode.Running;
    }
}
