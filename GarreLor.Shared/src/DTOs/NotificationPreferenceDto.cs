namespace GarreLor.Shared.DTOs;

/// <summary>
/// Per-event-type notification channel preferences for a user.
/// </summary>
public record NotificationPreferenceDto(
    string EventType,
    bool InAppEnabled,
    bool PushEnabled,
    bool EmailEnabled = true);
