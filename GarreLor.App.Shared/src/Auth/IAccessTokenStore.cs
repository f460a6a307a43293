namespace GarreLor.App.Shared.Auth;

/// <summary>Reads the current access token for outgoing API requests.</summary>
public interface IAccessTokenStore
{
    /// <summary>Returns the stored access token, or <c>null</c>/empty when there is none.</summary>
    Task<string?> GetAccessTokenAsync(CancellationToken ct = default);
}
