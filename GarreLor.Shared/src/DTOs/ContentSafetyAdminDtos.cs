namespace GarreLor.Shared.DTOs;

/// <summary>
/// One content-safety threshold row, keyed by surface and category.
/// </summary>
/// <param name="Surface">Surface the threshold applies to.</param>
/// <param name="Category">Content category the threshold applies to.</param>
/// <param name="BlockSeverity">Severity at or above which content is blocked.</param>
/// <param name="FlagSeverity">Severity at or above which content is flagged.</param>
/// <param name="UpdatedAt">Time of the last change (UTC).</param>
/// <param name="UpdatedByUserId">User who made the last change.</param>
public record ContentSafetyThresholdDto(
    string Surface,
    string Category,
    byte BlockSeverity,
    byte FlagSeverity,
    DateTime UpdatedAt,
    string UpdatedByUserId);

/// <summary>
/// PUT body for changing a single content-safety threshold row.
/// Only <see cref="BlockSeverity"/> and <see cref="FlagSeverity"/> are mutable —
/// the <c>(Surface, Category)</c> composite key is identity, not payload.
/// </summary>
/// <param name="BlockSeverity">New BlockSeverity.</param>
/// <param name="FlagSeverity">New FlagSeverity.</param>
public record UpdateContentSafetyThresholdDto(
    byte BlockSeverity,
    byte FlagSeverity);
