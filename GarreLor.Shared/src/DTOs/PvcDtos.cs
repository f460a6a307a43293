namespace GarreLor.Shared.DTOs;

/// <summary>
/// What <c>SubmitDraftAsync</c> hands back: whether the submit was accepted, why it
/// was not, and the draft the satellite returned.
/// </summary>
/// <param name="Ok">True when the satellite accepted the submit.</param>
/// <param name="Error">Why it did not (<c>401</c>, <c>409 stale-pointer</c>, ...), or null.</param>
/// <param name="Draft">What the satellite returned — on a 409 that is the current draft.</param>
public record PvcSubmitResultDto(
    bool Ok,
    string? Error,
    PvcDraftDto? Draft);

/// <summary>
/// The verdict of <c>ConfirmDraftAsync</c>. Richer than a <c>bool</c> because the
/// caller's reaction depends on which failure occurred, e.g. insufficient credits.
/// </summary>
/// <param name="Verified">True when the draft was confirmed.</param>
/// <param name="Charged">True when the spend was debited.</param>
/// <param name="InsufficientCredits">True when the wallet could not cover the spend.</param>
/// <param name="Required">Credits the spend cost, when credits were insufficient.</param>
/// <param name="Balance">The wallet's balance, when credits were insufficient.</param>
/// <param name="Error">The failure reason otherwise, or null on success.</param>
public record PvcVerifyResultDto(
    bool Verified,
    bool Charged,
    bool InsufficientCredits,
    long Required,
    long Balance,
    string? Error);
