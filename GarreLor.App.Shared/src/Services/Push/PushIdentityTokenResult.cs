using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Services.Push;

/// <summary>
/// The three answers of the push identity-token endpoint: a token was issued, the server has no
/// signing key configured (stable until an operator configures one), or the call failed and may
/// be retried.
/// </summary>
public sealed record PushIdentityTokenResult
{
    private PushIdentityTokenResult(bool isConfigured, PushIdentityTokenDto? token)
    {
        IsConfigured = isConfigured;
        Token = token;
    }

    public static readonly PushIdentityTokenResult NotConfigured = new(false, null);

    public static readonly PushIdentityTokenResult Failed = new(true, null);

    public static PushIdentityTokenResult Issued(PushIdentityTokenDto token) => new(true, token);

    /// <summary>False only for the "no signing key configured" answer.</summary>
    public bool IsConfigured { get; }

    /// <summary>The issued token; null when none was issued.</summary>
    public PushIdentityTokenDto? Token { get; }

    public bool IsIssued => Token is not null;
}
