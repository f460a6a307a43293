namespace GarreLor.Shared.DTOs.Support;

/// <summary>
/// Row shape for ticket lists (both the requester's own history and the
/// admin queue). Deliberately omits the ticket body and the message thread.
/// </summary>
public record SupportTicketDto(
    int Id,
    string Reference,
    int? AuthorId,
    string? AuthorDisplayName,
    string? GuestEmail,
    string? GuestName,
    string Topic,
    string Subject,
    string Status,
    string Priority,
    int? AssignedModeratorAuthorId,
    string? AssignedModeratorDisplayName,
    DateTime CreatedAt,
    DateTime LastActivityAt,
    DateTime? ResolvedAt,
    DateTime? ClosedAt,
    int MessageCount);
