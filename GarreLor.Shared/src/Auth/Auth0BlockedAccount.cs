namespace GarreLor.Shared.Auth;

/// <summary>
/// Recognises Auth0's answer for a blocked user: error "unauthorized" with the description
/// "user is blocked" (compared without regard to case or surrounding blanks).
/// </summary>
public static class Auth0BlockedAccount
{
    public static bool IsBlockedAccount(string? error, string? errorDescription) =>
        string.Equals(error?.Trim(), "unauthorized", StringComparison.OrdinalIgnoreCase)
        && string.Equals(errorDescription?.Trim(), "user is blocked", StringComparison.OrdinalIgnoreCase);
}
