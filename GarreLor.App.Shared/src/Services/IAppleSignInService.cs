namespace GarreLor.App.Shared.Services;

public interface IAppleSignInService
{
    bool IsSupported { get; }
    /// <summary>
    /// The credential is non-nullable, so a sign-in that fails cannot come back as null.
    /// </summary>
    Task<AppleNativeCredential> AuthenticateAsync(CancellationToken ct = default);
}
