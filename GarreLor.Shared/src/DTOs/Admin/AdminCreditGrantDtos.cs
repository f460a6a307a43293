namespace GarreLor.Shared.DTOs.Admin;

/// <summary>The credit amounts and reason codes an admin may pick from when granting credits.</summary>
public sealed record AdminCreditGrantOptionsDto(
    IReadOnlyList<long> Amounts,
    IReadOnlyList<string> ReasonCodes);

/// <summary>
/// An admin credit grant. The idempotency key makes a resent request grant once; Note is
/// required by the server for the "other" reason.
/// </summary>
public sealed record AdminCreditGrantRequest(
    int TargetAuthorId,
    long Amount,
    string ReasonCode,
    string? Note,
    string IdempotencyKey);

/// <summary>One role of the admin role catalogue, with the text the role editor shows.</summary>
public sealed record AdminUserRoleDto(string Name, string? Description);

/// <summary>The server's answer to a successful grant: the user's balance after it.</summary>
public sealed record AdminCreditGrantResultDto(long Balance);
