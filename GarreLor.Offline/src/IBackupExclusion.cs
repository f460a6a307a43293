namespace GarreLor.Offline;

/// <summary>
/// Marks a path as excluded from cloud backup. App-provided.
/// </summary>
public interface IBackupExclusion
{
    /// <summary>
    /// Expects an absolute path; the host app decides how exclusion is applied.
    /// </summary>
    void Exclude(string absolutePath);
}
