using System;

namespace GarreLor.Offline;

/// <summary>
/// Used on platforms where nothing needs to be opted out, and in tests that
/// exercise the store against real temp directories.
/// </summary>
public sealed class NoOpBackupExclusion : IBackupExclusion
{
    /// <inheritdoc/>
    public void Exclude(string absolutePath)
    {
    }
}
/// <summary>
/// Outcome of <see cref="OfflineStoreSelfTest.RunAsync"/>.
/// </summary>
public sealed record OfflineStoreSelfTestResult(
    bool Succeeded,
    string Detail,
    Exception? Error = null);
