/*
 * Data carriers for a list of Auth0 orphan rows plus two summary counts; each row holds ids,
 * timestamps, an attempt count and an optional error.
 */
namespace GarreLor.Shared.DTOs.AccountPurge;

public sealed class Auth0OrphanListDto
{
    /// <summary>
    /// Defaults to an empty array, so a list built without setting Items enumerates as empty rather
    /// than null.
    /// </summary>
    public IReadOnlyList<Auth0OrphanRowDto> Items { get; init; } = Array.Empty<Auth0OrphanRowDto>();
    public int TotalPending { get; init; }
    public int ResolvedLast30d { get; init; }
}

public sealed class Auth0OrphanRowDto
{
    public int Id { get; init; }
    public int OriginalAuthorId { get; init; }
    public string Auth0UserId { get; init; } = string.Empty;
    public DateTime OriginalPurgeAtUtc { get; init; }
    public DateTime LastAttemptAtUtc { get; init; }
    public int AttemptCount { get; init; }
    public string? LastError { get; init; }
    public DateTime? ResolvedAtUtc { get; init; }
}
