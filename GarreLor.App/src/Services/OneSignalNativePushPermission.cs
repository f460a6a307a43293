using GarreLor.App.Shared.Services;

namespace GarreLor.App.Services;

/// <summary>
/// MAUI implementation of <see cref="INativePushPermission"/>. Wraps the
/// <see cref="OneSignalPushClientBinder.RequestPermissionAsync"/> and
/// <see cref="OneSignalPushClientBinder.HasPermission"/> helpers so shared
/// code can prompt for permission through the platform-neutral interface.
/// </summary>
public sealed class OneSignalNativePushPermission : INativePushPermission
{
    private readonly OneSignalPushClientBinder _binder;

    public OneSignalNativePushPermission(OneSignalPushClientBinder binder)
    {
        _binder = binder;
    }

    /// <summary>
    /// Passes through the binder, which always reports false here, so shared code sees push as
    /// unavailable.
    /// </summary>
    public bool IsAvailable => _binder.IsAvailable;

    /// <summary>
    /// The binder's property is synchronous, so it is wrapped in an already-completed task.
    /// </summary>
    public Task<bool> HasPermissionAsync() => Task.FromResult(_binder.HasPermission);

    public Task<bool> RequestPermissionAsync() => _binder.RequestPermissionAsync();
}
