/*
 * Describes one notification; Content and ReadAt may be null, independently of the IsRead flag.
 */
namespace GarreLor.Shared.DTOs;

public sealed record PersonalDataNotificationDto(
    int Id,
    string Type,
    string EventType,
    string Title,
    string? Content,
    bool IsRead,
    DateTime? ReadAt,
    DateTime CreatedAt);
