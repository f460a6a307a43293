namespace GarreLor.Shared.DTOs;

/// <summary>
/// Represents a notification sent to a user.
/// </summary>
public record NotificationDto(
    int Id,
    string Type,
    string Title,
    string Content,
    DateTime Date)
{
    /// <summary>Optional deep-link URL (e.g., /review/chapter/42).</summary>
    public string? ActionUrl { get; init; }

    /// <summary>Discriminator string identifying the notification event type.</summary>
    public string? EventType { get; init; }

    /// <summary>Whether the user has marked this notification as read.</summary>
    public bool IsRead { get; init; }
}
