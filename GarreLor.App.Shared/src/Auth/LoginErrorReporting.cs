namespace GarreLor.App.Shared.Auth;

/// <summary>
/// Decides whether an <c>error</c> value reaching a login callback should be
/// reported to Sentry, and classifies it for the login result.
///
/// <para>A user's own cancellation and a blocked-account reply are expected
/// outcomes, not app faults, so neither is reported.</para>
/// </summary>
public static class LoginErrorReporting
{
    /// <summary>
    /// <c>true</c> when the error is a genuine login failure worth a Sentry report;
    /// <c>false</c> for a user cancellation or a blocked account.
    /// </summary>
    public static bool ShouldReportToSentry(string? error, string? errorDescription)
    {
        // A cancellation is checked first, so a value that is both cancelled and blocked is still
        // not reported.
        if (LoginCancellation.IsUserCancellation(error, errorDescription))
        {
            return false;
        }

        if (GarreLor.Shared.Auth.Auth0BlockedAccount.IsBlockedAccount(error, errorDescription))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Classifies a login-callback error: a blocked account maps to
    /// <see cref="LoginFailureKind.AccountBlocked"/>, everything else to
    /// <see cref="LoginFailureKind.None"/>.
    /// </summary>
    public static LoginFailureKind ClassifyError(string? error, string? errorDescription)
    {
        // Cancellation is not checked here, so a cancelled login classifies as None.
        return GarreLor.Shared.Auth.Auth0BlockedAccount.IsBlockedAccount(
            error, errorDescription)
            ? LoginFailureKind.AccountBlocked
            : LoginFailureKind.None;
    }
}
