// Stand-in for Windows.System.User and its age-consent query (Windows SDK, not served here). No Windows account
// stands behind this host, so the age-consent check answers Unknown.
using Windows.Foundation;

namespace Windows.System;

public sealed class User
{
    private User()
    {
    }

    public static User? GetDefault() => new();

    public IAsyncOperation<UserAgeConsentResult> CheckUserAgeConsentGroupAsync(UserAgeConsentGroup consentGroup) =>
        new AsyncOperation<UserAgeConsentResult>(Task.FromResult(UserAgeConsentResult.Unknown));
}

public enum UserAgeConsentGroup
{
    Child,
    Minor,
    Adult,
}

public enum UserAgeConsentResult
{
    NotEnforced,
    Included,
    NotIncluded,
    Unknown,
    Ambiguous,
}
