/*
 * How an Apple sign-in error is handled: cancelled, soft or hard.
 */
namespace GarreLor.App.Shared.Services;

public enum AppleSignInErrorReaction
{
    Cancelled,
    SoftFailure,
    HardFailure,
}
