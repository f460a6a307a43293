namespace GarreLor.Shared.DTOs.Admin;

/// <summary>
/// One block or unblock of a user, as listed in the admin user detail's block history.
/// </summary>
public class AdminUserBlockEventDto
{
    public string Action { get; set; } = string.Empty;
    public string Reason { get; set; } = string.Empty;
    public DateTime CreatedAt { get; set; }
    public string ActorUserId { get; set; } = string.Empty;
    public string? ActorDisplayName { get; set; }
    public string? ActorIpAddress { get; set; }
    public string? ActorUserAgent { get; set; }
}
