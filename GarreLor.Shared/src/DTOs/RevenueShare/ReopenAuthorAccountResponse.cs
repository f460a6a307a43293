namespace GarreLor.Shared.DTOs.RevenueShare;

/// <summary>
/// Story 34.10: returned when an author's account is reopened, with the
/// reason recorded for it.
/// </summary>
public sealed record ReopenAuthorAccountResponse(
    int AuthorId,
    string Reason);
