namespace GarreLor.Shared.DTOs.Support;

/// <summary>
/// POST body for <c>POST /api/v1.0/support/tickets/{reference}/messages</c>.
/// Authors with <c>CanUseHelpdesk</c> may flag <see cref="IsInternalNote"/> to
/// record a private note that only staff can see — separate from the public
/// reply history that the ticket author also sees.
/// </summary>
public class CreateSupportTicketMessageRequest
{
    public string BodyMarkdown { get; set; } = string.Empty;
    public bool IsInternalNote { get; set; }

    /// <summary>
    /// Needed for body binding; an omitted flag deserializes as false, so a reply defaults to the
    /// public thread.
    /// </summary>
    public CreateSupportTicketMessageRequest() { }

    /// <summary>
    /// isInternalNote defaults to false, so callers must opt in explicitly to a staff-only note.
    /// </summary>
    public CreateSupportTicketMessageRequest(string bodyMarkdown, bool isInternalNote = false)
    {
        BodyMarkdown = bodyMarkdown;
        IsInternalNote = isInternalNote;
    }
}
