namespace GarreLor.Shared.DTOs;

public sealed class AppStoreVersionDto
{
    public required string StoreKey { get; init; }
    public string? ResolvedVersion { get; init; }
    /// <summary>
    /// Says which origin ResolvedVersion was taken from; the operator, probe and CI fields below
    /// are kept side by side.
    /// </summary>
    public StoreVersionSource Source { get; init; }
    public string? OperatorVersion { get; init; }
    public DateTime? OperatorSetAtUtc { get; init; }
    public string? OperatorSetBy { get; init; }
    public string? ProbedVersion { get; init; }
    public DateTime? ProbedAtUtc { get; init; }
    /// <summary>
    /// Kept apart from ProbedAtUtc, so a failed probe can be recorded without losing the last good
    /// probed version.
    /// </summary>
    public DateTime? LastProbeAttemptUtc { get; init; }
    public string? LastProbeError { get; init; }

    // The store's most-recently-reported CI version and when it was reported.
    public string? CiVersion { get; init; }
    /// <summary>
    /// Stays null until CI has reported a version for this store.
    /// </summary>
    public DateTime? CiVersionAtUtc { get; init; }

    // The matured candidate tracked behind the grace window.
    public string? MaturedCiVersion { get; init; }
    /// <summary>
    /// Unlike CiVersion, this candidate is the one still tracked behind CiGrace.
    /// </summary>
    public DateTime? MaturedCiVersionAtUtc { get; init; }

    // Grace window a reported CI version must mature past before it becomes the resolved version.
    public TimeSpan CiGrace { get; init; }

    // The instant the CI-reported version becomes the operative version.
    public DateTime? CiVersionOperativeAtUtc { get; init; }

    // The app's per-store URL.
    public string? StoreUrl { get; init; }
}

public sealed class SetAppStoreVersionOverrideRequest
{
    /// <summary>
    /// Nullable, so the request can be sent with no version at all.
    /// </summary>
    public string? Version { get; init; }
}

// CI-side report of a published store version:
//   {"version":"1.2.3","storeKeys":["sa_play","github"]}
public sealed class RecordCiStoreVersionRequestDto
{
    /// <summary>
    /// Both fields are nullable because they come straight from the CI payload; the response echoes
    /// the version and the store keys recorded.
    /// </summary>
    public string? Version { get; init; }
    public IReadOnlyList<string>? StoreKeys { get; init; }
}

public sealed record RecordCiStoreVersionResponseDto(
    string Version,
    IReadOnlyList<string> RecordedStoreKeys);
