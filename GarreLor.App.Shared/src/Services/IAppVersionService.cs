namespace GarreLor.App.Shared.Services;

public interface IAppVersionService
{
    /// <summary>
    /// Get is synchronous, so version info can be read without awaiting.
    /// </summary>
    AppVersionInfo Get();
}
