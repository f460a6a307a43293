namespace GarreLor.App.Shared.Auth;

/// <summary>
/// Recognises a login the user abandoned: the provider's <c>error</c> or
/// <c>error_description</c> contains the word <c>cancel</c>.
///
/// Centralised here so every platform's login path classifies a cancellation
/// identically.
/// </summary>
public static class LoginCancellation
{
    /// <summary>
    /// <c>true</c> when either the error code or its description contains
    /// <c>cancel</c> (case-insensitive).
    /// </summary>
    public static bool IsUserCancellation(string? error, string? errorDescription = null)
    {
        // The error code is checked first, and the description is read only when the code does not
        // mention cancel.
        if (ContainsCancelToken(error))
        {
            return true;
        }

        return ContainsCancelToken(errorDescription);
    }

    private static bool ContainsCancelToken(string? value)
    {
        // Null, empty or whitespace-only values never count as a cancellation.
        if (string.IsNullOrWhiteSpace(value))
        {
            return false;
        }

        // This is a substring match, so "cancelled" or "user_canceled" also counts.
        return value.Contains("cancel", StringComparison.OrdinalIgnoreCase);
    }
}

/// <summary>The non-success result of a login callback.</summary>
public enum LoginFailureKind
{
    /// <summary>An ordinary login error or a bare transport failure: the user
    /// may retry.</summary>
    None,

    /// <summary>The login service could not be reached.</summary>
    Unreachable,

    /// <summary>The account is blocked.</summary>
    AccountBlocked,
}
