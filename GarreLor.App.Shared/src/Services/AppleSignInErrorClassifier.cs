namespace GarreLor.App.Shared.Services;

/// <summary>
/// Pure mapping table from <c>AuthenticationServices.ASAuthorizationError</c>
/// numeric codes onto the seam's reaction vocabulary, unit-testable from any
/// host without an Apple SDK linkage.
/// </summary>
public static class AppleSignInErrorClassifier
{
    /// <summary>Apple's <c>ASAuthorizationErrorUnknown</c>.</summary>
    public const long UnknownCode = 1000;

    /// <summary>Apple's <c>ASAuthorizationErrorCanceled</c>.</summary>
    public const long CanceledCode = 1001;

    /// <summary>Apple's <c>ASAuthorizationErrorInvalidResponse</c>.</summary>
    public const long InvalidResponseCode = 1002;

    /// <summary>Apple's <c>ASAuthorizationErrorNotHandled</c>.</summary>
    public const long NotHandledCode = 1003;

    /// <summary>Apple's <c>ASAuthorizationErrorFailed</c>.</summary>
    public const long FailedCode = 1004;

    /// <summary>Apple's <c>ASAuthorizationErrorNotInteractive</c>.</summary>
    public const long NotInteractiveCode = 1005;

    /// <summary>Apple's <c>ASAuthorizationErrorMatchedExcludedCredential</c>.</summary>
    public const long MatchedExcludedCredentialCode = 1006;

    /// <summary>
    /// Maps a numeric Apple error code onto <see cref="AppleSignInErrorReaction"/>.
    /// 1001 maps to <see cref="AppleSignInErrorReaction.Cancelled"/>;
    /// 1000 / 1003 / 1005 / 1006 map to <see cref="AppleSignInErrorReaction.SoftFailure"/>;
    /// any other code maps to <see cref="AppleSignInErrorReaction.HardFailure"/>.
    /// </summary>
    public static AppleSignInErrorReaction Classify(long code) => code switch
    {
        CanceledCode
            => AppleSignInErrorReaction.Cancelled,
        UnknownCode or NotHandledCode or NotInteractiveCode or MatchedExcludedCredentialCode
            => AppleSignInErrorReaction.SoftFailure,
        _ => AppleSignInErrorReaction.HardFailure,
    };
}
