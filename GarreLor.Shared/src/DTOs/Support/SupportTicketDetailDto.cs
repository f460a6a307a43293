namespace GarreLor.Shared.DTOs.Support;

/// <summary>One support ticket with its message thread, oldest message first.</summary>
public sealed record SupportTicketDetailDto(
    SupportTicketDto Ticket,
    IReadOnlyList<SupportTicketMessageDto> Messages);

/// <summary>
/// One message of a ticket thread. The body comes rendered as HTML; internal notes are only
/// returned to staff.
/// </summary>
public sealed record SupportTicketMessageDto(
    int Id,
    int? AuthorId,
    string? AuthorDisplayName,
    string? GuestName,
    string BodyHtml,
    bool IsStaffReply,
    bool IsInternalNote,
    DateTime CreatedAt);
