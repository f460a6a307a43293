/*
 * Immutable event message record; when Extras is omitted it is null, not an empty dictionary.
 */
namespace GarreLor.Shared.Messaging;

public record NotificationEventMessage(
    string EventType,
    string ActorUserId,
    string ActorDisplayName,
    string SubjectType,
    int SubjectId,
    DateTime OccurredAt,
    IReadOnlyDictionary<string, string>? Extras = null);
