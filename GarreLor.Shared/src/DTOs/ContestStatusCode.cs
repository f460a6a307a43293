namespace GarreLor.Shared.DTOs;

/// <summary>
/// Where a contest stands; <see cref="ContestStatus.From"/> derives the first three from its dates.
/// </summary>
public enum ContestStatusCode
{
    Upcoming,
    Running,
    Finished,
    Cancelled,
}
