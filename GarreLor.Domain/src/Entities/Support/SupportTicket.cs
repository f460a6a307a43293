using System;
using System.Collections.Generic;
using GarreLor.Domain;

namespace GarreLor.Domain.Entities.Support;

/// <summary>A request / question / bug report raised by a (possibly guest) reader.</summary>
public class SupportTicket : BaseEntity
{
    /// <summary>
    /// Human-facing ticket reference.
    /// </summary>
    public string Reference { get; set; } = string.Empty;
    /// <summary>Raiser's author id. Null for a guest ticket.</summary>
    public int? AuthorId { get; set; }
    /// <summary>
    /// Null together with AuthorId for a guest ticket; the guest fields then carry the contact.
    /// </summary>
    public Author? Author { get; set; }
    /// <summary>Guest contact email.</summary>
    public string? GuestEmail { get; set; }
    public string? GuestName { get; set; }
    /// <summary>
    /// Status, topic and priority are free strings with these defaults, so a new ticket starts as
    /// "awaiting-staff" with "normal" priority under "other".
    /// </summary>
    public string Topic { get; set; } = "other";
    public string Subject { get; set; } = string.Empty;
    public string Status { get; set; } = "awaiting-staff";
    public string Priority { get; set; } = "normal";
    /// <summary>The moderator who took the ticket.</summary>
    public int? AssignedModeratorAuthorId { get; set; }
    public DateTime? ResolvedAt { get; set; }
    public DateTime? ClosedAt { get; set; }
    /// <summary>
    /// Non-nullable: set it when the ticket is created and on each new message, or it stays
    /// DateTime's default.
    /// </summary>
    public DateTime LastActivityAt { get; set; }
    /// <summary>
    /// The thread, including staff-only internal notes that must be filtered out before showing it
    /// to the requester.
    /// </summary>
    public ICollection<SupportTicketMessage> Messages { get; set; } = new List<SupportTicketMessage>();

    /// <summary>
    /// E2E-test: persisted flag (default false) marking tickets seeded by
    /// end-to-end tests so cleanup hooks can target them.
    /// </summary>
    public bool IsE2eTest { get; set; }
}
