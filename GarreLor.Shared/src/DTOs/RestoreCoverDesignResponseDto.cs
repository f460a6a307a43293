namespace GarreLor.Shared.DTOs;

/// <summary>
/// Server response for <c>POST /api/works/{slug}/cover-design/restore</c>.
/// The frontend replaces its document state and revision-list state
/// with what's returned here. Server-side failures land as a non-null
/// <see cref="ErrorCode"/>; <see cref="State"/> is null then.
/// </summary>
public sealed record RestoreCoverDesignResponseDto(
    CoverDesignStateDto? State,
    string? ErrorCode);
