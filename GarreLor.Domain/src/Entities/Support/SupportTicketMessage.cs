using GarreLor.Domain;

namespace GarreLor.Domain.Entities.Support;

/// <summary>
/// One entry in a ticket thread — from the requester, a staff answer, or an
/// internal note. (IsInternalNote = staff-only, never shown to the requester.)
/// </summary>
public class SupportTicketMessage : BaseEntity
{
    public int SupportTicketId { get; set; }
    public SupportTicket SupportTicket { get; set; } = null!;
    /// <summary>
    /// Null for a guest message; the guest fields then identify the sender.
    /// </summary>
    public int? AuthorId { get; set; }
    public Author? Author { get; set; }
    public string? GuestEmail { get; set; }
    public string? GuestName { get; set; }
    public string BodyMarkdown { get; set; } = string.Empty;
    public bool IsStaffReply { get; set; }
    /// <summary>
    /// Filter on this before rendering a thread to the requester.
    /// </summary>
    public bool IsInternalNote { get; set; }
}
