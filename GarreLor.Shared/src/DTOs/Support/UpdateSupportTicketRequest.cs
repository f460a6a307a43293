using GarreLor.Domain.Entities.Support;

namespace GarreLor.Shared.DTOs.Support;

/// <summary>
/// PATCH body for an admin user updating ticket metadata. All fields optional
/// — clients only send what changed. Status / priority are strings (the
/// enums' names) so the client and server can evolve the enum independently;
/// the backend validates the string against the enum at write-time.
/// </summary>
public class UpdateSupportTicketRequest
{
    /// <summary>
    /// Null on any of these three means "not sent"; an unchanged field is left out rather than
    /// echoed back.
    /// </summary>
    public string? Status { get; set; }
    public string? Priority { get; set; }
    /// <summary>
    /// Because null means "not sent", this shape cannot express clearing an assignment through this
    /// property alone.
    /// </summary>
    public int? AssignedModeratorAuthorId { get; set; }

    public UpdateSupportTicketRequest() { }

    public UpdateSupportTicketRequest(
        string? status = null,
        string? priority = null,
        int? assignedModeratorAuthorId = null)
    {
        Status = status;
        Priority = priority;
        AssignedModeratorAuthorId = assignedModeratorAuthorId;
    }
}
