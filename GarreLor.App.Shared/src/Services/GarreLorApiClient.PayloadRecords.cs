/*
 * Private nested records that give fixed shapes to request and response bodies; each one is sealed
 * and has only positional properties.
 */
namespace GarreLor.App.Shared.Services;

public partial class GarreLorApiClient : IGarreLorApiClient
{
    private sealed partial record CloseSelfPayload(int AuthorId, long AbsorbedCents);
    private sealed record BioTargetResponse(string Slug);
    private sealed record CreditIapRedeemResponse(long Balance);
    private sealed record AudioVersionCreateBody(
        int AudioId, int Version, string Status);
    private sealed record PvcErrorBody(string Error);
    /// <summary>
    /// Adds the required amount and the current balance to the plain error text.
    /// </summary>
    private sealed record PvcInsufficientCreditsBody(
        string Error, long Required, long Balance);
    /// <summary>
    /// Verify outcomes use two shapes, both with Verified: this one carries error text, and the
    /// next carries a Charged flag.
    /// </summary>
    private sealed record PvcVerifyErrorBody(bool Verified, string Error);
    private sealed record PvcVerifySuccessBody(bool Verified, bool Charged);
    private sealed record AdminGrantErrorBody(string Error);
}
