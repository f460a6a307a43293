namespace GarreLor.Domain.Entities;

/// <summary>
/// Records which seed job last ran with which source hash, so a job reruns only when its hash
/// changes.
/// </summary>
public class SeedFingerprint
{
    /// <summary>Unique get-or-create key, e.g. "test-data.sql", "area-defaults", "story-65-e2e-test-data.sql".</summary>
    public string JobName { get; set; } = string.Empty;

    /// <summary>Hex SHA-256 of the normalized fingerprint source.</summary>
    public string Hash { get; set; } = string.Empty;

    /// <summary>
    /// When this hash was applied.
    /// </summary>
    public DateTime AppliedAt { get; set; }
}
