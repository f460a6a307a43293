using System.Threading;
using System.Threading.Tasks;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// No-op Windows release seam for browser / non-Windows / test builds: there is never a release manifest.
/// </summary>
public sealed class NoOpWindowsReleaseService : IWindowsReleaseService
{
    /// <summary>
    /// Null is the only result, so callers must treat a missing manifest as a normal outcome.
    /// </summary>
    public Task<WindowsReleaseManifest?> GetManifestAsync(CancellationToken ct = default)
        => Task.FromResult<WindowsReleaseManifest?>(null);
}
