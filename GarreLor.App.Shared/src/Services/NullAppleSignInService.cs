using System;
using System.Threading;
using System.Threading.Tasks;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// Web-host stand-in for native Sign in with Apple, which is not available there.
/// Callers check <see cref="IsSupported"/> before authenticating.
/// </summary>
public sealed class NullAppleSignInService : IAppleSignInService
{
    /// <summary>
    /// Always false on this host, so callers that check it never reach AuthenticateAsync.
    /// </summary>
    public bool IsSupported => false;

    public Task<AppleNativeCredential> AuthenticateAsync(CancellationToken ct = default)
    {
        // Throws instead of returning a faulted task, so the exception surfaces at the call
        // itself.
        throw new PlatformNotSupportedException(
            "Native Sign in with Apple is not available on the Web host. Check IsSupported first.");
    }
}
