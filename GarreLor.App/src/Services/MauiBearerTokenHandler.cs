using Microsoft.Extensions.Logging;
using GarreLor.App.Shared.Auth;
using GarreLor.App.Shared.Services;

namespace GarreLor.App.Services;

// Concrete `BearerTokenAuthHandler` for MAUI apps. The shared base does the
// heavy lifting; this class exists so DI in the MAUI app can register a
// handler type of its own.
public class MauiBearerTokenHandler : BearerTokenAuthHandler
{
    /// <summary>
    /// The logger is typed to the base class, so DI must resolve
    /// ILogger&lt;BearerTokenAuthHandler&gt; rather than one for this type.
    /// </summary>
    public MauiBearerTokenHandler(
        IAuthState authState,
        IAccessTokenStore tokens,
        ILogger<BearerTokenAuthHandler> logger)
        : base(authState, tokens, logger)
    {
    }
}

// MAUI's `IAccessTokenStore` implementation. Reads from MAUI `SecureStorage`,
// which on Android/iOS uses the platform Keystore/Keychain.
/// <summary>
/// MAUI access-token store backed by <c>SecureStorage</c>; the token is read
/// from the <c>access_token</c> entry.
/// </summary>
public sealed class SecureStorageAccessTokenStore : IAccessTokenStore
{
    /// <summary>
    /// Returns null when no "access_token" entry exists; the caller's token is never cancelled
    /// early because the read cannot observe ct.
    /// </summary>
    public async Task<string?> GetAccessTokenAsync(CancellationToken ct = default)
    {
        // SecureStorage is async-only; the IAccessTokenStore contract permits it.
        // No ct propagation needed — SecureStorage doesn't accept cancellation.
        return await SecureStorage.Default.GetAsync("access_token");
    }
}
