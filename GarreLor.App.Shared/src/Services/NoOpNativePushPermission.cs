namespace GarreLor.App.Shared.Services;

/// <summary>Fallback for builds with no native notification pipeline (tests, guest fixtures).</summary>
public sealed class NoOpNativePushPermission : INativePushPermission
{
    /// <summary>
    /// HasPermissionAsync and RequestPermissionAsync both report false, so callers see
    /// notifications as unavailable.
    /// </summary>
    public bool IsAvailable => false;

    public Task<bool> HasPermissionAsync() => Task.FromResult(false);

    public Task<bool> RequestPermissionAsync() => Task.FromResult(false);
}
