/*
 * Tells whether native push is available, and checks or requests permission asynchronously.
 */
namespace GarreLor.App.Shared.Services;

public interface INativePushPermission
{
    bool IsAvailable { get; }
    Task<bool> HasPermissionAsync();
    Task<bool> RequestPermissionAsync();
}
