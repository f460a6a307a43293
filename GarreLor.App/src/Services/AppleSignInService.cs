using GarreLor.App.Shared.Services;

namespace GarreLor.App.Services;

// Native Sign in with Apple is not available on this platform; IsSupported is always false.
public sealed class AppleSignInService : IAppleSignInService
{
    /// <summary>
    /// This is always false, so callers check it before calling AuthenticateAsync, which always
    /// throws.
    /// </summary>
    public bool IsSupported => false;

    public Task<AppleNativeCredential> AuthenticateAsync(CancellationToken ct = default) =>
        throw new PlatformNotSupportedException(
            "Native Sign in with Apple is only available on iOS and Mac Catalyst. Check IsSupported first.");
}
