namespace GarreLor.App.Shared.Services;

public interface IAnonIdProvider
{
    /// <summary>
    /// May return null, so callers must handle a device that has no id yet.
    /// </summary>
    Task<string?> GetAsync(CancellationToken ct = default);
}
