namespace GarreLor.App.Services;

/// <summary>
/// Observability-only outcome of UMP's consent-info update. Carries the failure code and message so
/// the cause of a failed update can be reported.
/// </summary>
/// <param name="Updated"><c>true</c> when the consent-info update succeeded; <c>false</c> on failure.</param>
/// <param name="ErrorCode">On <c>false</c>: the failure code. On <c>true</c>: <c>null</c>.</param>
/// <param name="ErrorMessage">On <c>false</c>: the failure message. On <c>true</c>: <c>null</c>.</param>
internal sealed record AdConsentInfoUpdate(bool Updated, string? ErrorCode = null, string? ErrorMessage = null)
{
    /// <summary>
    /// This is a shared instance with both error fields null, which keeps the pairing rule that
    /// success carries no code or message.
    /// </summary>
    public static readonly AdConsentInfoUpdate Succeeded = new(true);

    /// <summary>
    /// Builds a failure outcome. A blank/whitespace code collapses to <c>"unknown"</c>.
    /// </summary>
    public static AdConsentInfoUpdate Failed(string? code, string? message) =>
        new(false, string.IsNullOrWhiteSpace(code) ? "unknown" : code, message);
}
