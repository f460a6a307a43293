using System;
using GarreLor.Domain;

namespace GarreLor.Domain.Entities.Onboarding;

/// <summary>
/// Per-(user, tour) progress row for the guided product tour. One row
/// per user × tour maintained server-side so the resume path survives a
/// device change.
/// </summary>
public class AuthorTourProgress : BaseEntity
{
    /// <summary>
    /// User id of the author.
    /// </summary>
    public string UserId { get; set; } = string.Empty;

    /// <summary>
    /// The tour identifier the row tracks.
    /// </summary>
    public string TourKey { get; set; } = string.Empty;

    /// <summary>
    /// Tour definition version the completion was measured against.
    /// </summary>
    public int TourVersion { get; set; }

    /// <summary>
    /// CompletedAt and SkippedAt are independent nullable stamps; both null means the tour is still
    /// in progress.
    /// </summary>
    public DateTime? CompletedAt { get; set; }
    /// <summary>
    /// Set when the user dismissed the tour instead of finishing it.
    /// </summary>
    public DateTime? SkippedAt { get; set; }
}
