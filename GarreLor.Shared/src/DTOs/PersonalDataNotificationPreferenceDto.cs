/*
 * Holds the in-app, push and email delivery switches for one event type.
 */
namespace GarreLor.Shared.DTOs;

public sealed record PersonalDataNotificationPreferenceDto(
    string EventType,
    bool InAppEnabled,
    bool PushEnabled,
    bool EmailEnabled);
