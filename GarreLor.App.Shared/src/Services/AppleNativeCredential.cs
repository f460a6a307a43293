namespace GarreLor.App.Shared.Services;

/// <summary>
/// What we extract from the native Apple sign-in dialog after the user
/// authorises sign-in with Apple.
///
/// <list type="bullet">
/// <item><description>
/// <paramref name="AuthorizationCode" /> is the authorization code the
/// native dialog returned.
/// </description></item>
/// <item><description>
/// <paramref name="FullName" /> is the name the user chose to share, or
/// <see langword="null" /> when it is unknown.
/// </description></item>
/// <item><description>
/// <paramref name="Email" /> is the e-mail the user chose to share, or
/// <see langword="null" /> when it is unknown.
/// </description></item>
/// </list>
/// </summary>
public sealed record AppleNativeCredential(
    string AuthorizationCode,
    string? FullName,
    string? Email);
