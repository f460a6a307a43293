namespace GarreLor.Shared.DTOs.Support;

/// <summary>
/// POST body for <c>POST /api/v1.0/support/tickets</c>. The two guest-only
/// fields are sent as plaintext strings. Logged-in authors leave those
/// two null because their display name comes from the verified author session.
/// </summary>
public class CreateSupportTicketRequest
{
    /// <summary>
    /// Defaults to "other" so a body that omits the topic still carries a topic string rather than
    /// an empty one.
    /// </summary>
    public string Topic { get; set; } = "other";
    public string Subject { get; set; } = string.Empty;
    public string BodyMarkdown { get; set; } = string.Empty;

    /// <summary>
    /// Guest-only contact address.
    /// </summary>
    public string? GuestEmail { get; set; }

    /// <summary>
    /// Guest-only display name.
    /// </summary>
    public string? GuestName { get; set; }

    /// <summary>
    /// The parameterless constructor and public setters let a JSON serializer bind the body; the
    /// property initializers then give the defaults for any omitted field.
    /// </summary>
    public CreateSupportTicketRequest() { }

    public CreateSupportTicketRequest(
        string topic,
        string subject,
        string bodyMarkdown,
        string? guestEmail = null,
        string? guestName = null)
    {
        Topic = topic;
        Subject = subject;
        BodyMarkdown = bodyMarkdown;
        GuestEmail = guestEmail;
        GuestName = guestName;
    }
}
