using System.Text.Json.Serialization;

namespace GarreLor.Shared.DTOs;

/// <summary>Snapshot of a story's deletion state. Returned by POST/DELETE /api/user/stories/{id}/delete.</summary>
public sealed record DeletionStatusDto(
    bool IsDeletionRequested,
    DateTime? DeletionRequestedAt,
    DateTime? FinalisesAtUtc,
    [property: JsonPropertyName("contentDispositionChoice")] string? CommentDisposition)
{
    /// <summary>
    /// An init-only property declared outside the positional parameters, so it is not part of the
    /// constructor; it defaults to false unless set in an object initializer.
    /// </summary>
    public bool ReadersAreNotified { get; init; }
}
