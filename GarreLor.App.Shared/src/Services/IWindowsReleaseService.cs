/*
 * Fetches the Windows release manifest asynchronously; the result may be null.
 */
namespace GarreLor.App.Shared.Services;

public interface IWindowsReleaseService
{
    Task<WindowsReleaseManifest?> GetManifestAsync(CancellationToken ct = default);
}
