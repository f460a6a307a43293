using System.Diagnostics.CodeAnalysis;

namespace GarreLor.Shared.DTOs;

/// <summary>
/// Story-engagement event posted by the mobile client: the story id and the event type name.
/// </summary>
[SuppressMessage("Maintainability", "CA1515:Consider making public types internal",
    Justification = "DTO shipped to the mobile client wire contract")]
public record StoryActivityDto(
    int StoryId,
    string EventType);
