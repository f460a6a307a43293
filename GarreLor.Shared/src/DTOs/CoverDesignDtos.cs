namespace GarreLor.Shared.DTOs;

/// <summary>
/// A saved revision entry returned to the frontend.
/// </summary>
public sealed record CoverDesignRevisionDto(
    int Id,
    DateTime CreatedAtUtc,
    string CoverUrl);

/// <summary>
/// One entry in the designer's font picker. The frontend renders these
/// as the picker's options without knowing the underlying registry shape.
/// </summary>
public sealed record FontOptionDto(
    /// <summary>Unique stable id — equal to the <see cref="Model.TextRun.FontFamily"/>
    /// value the designer's payload would use when the font is picked.</summary>
    string Id,
    /// <summary>Display label shown in the picker.</summary>
    string DisplayName,
    /// <summary>
    /// Picker category — used by the frontend to group fonts under
    /// headers. Not a design concept; purely UI organization.
    /// </summary>
    string Category);

/// <summary>
/// Server response when the cover designer page loads. Bundles
/// everything the page needs in one shot so it can hydrate without
/// further round-trips: the active design JSON, the revision history,
/// the font picker options, and an authoring-tier flag so the UI can
/// hide premium-only controls.
/// </summary>
/// <param name="DocumentJson">
/// The active design as JSON, or null when the work has no design yet.
/// </param>
/// <param name="Revisions">Most-recent-first history.</param>
/// <param name="Fonts">Picker options.</param>
/// <param name="AuthorIsPremium">
/// Whether the work's author is on premium.
/// </param>
/// <param name="CurrentCoverUrl">
/// The work's currently-active cover URL.
/// </param>
public sealed record CoverDesignStateDto(
    string? DocumentJson,
    IReadOnlyList<CoverDesignRevisionDto> Revisions,
    IReadOnlyList<FontOptionDto> Fonts,
    bool AuthorIsPremium,
    string? CurrentCoverUrl,
    /// <summary>
    /// The labeled author's public display name for the book, or null
    /// when none is set.
    /// </summary>
    string? PublishAsName = null);

/// <summary>
/// Body for <c>POST /api/works/{slug}/cover-design</c>. The frontend
/// posts the full canonical JSON document.
/// </summary>
/// <param name="DocumentJson">
/// The canonical design JSON.
/// </param>
public sealed record SaveCoverDesignRequestDto(string DocumentJson);

/// <summary>
/// Server response after a save attempt. <see cref="ErrorCode"/> is
/// null on success; otherwise it carries an error token.
/// <see cref="CoverUrl"/> is populated only on success.
/// </summary>
/// <param name="Layout">
/// The cover's measured layout, or null when the cover did not compose.
/// </param>
public sealed record SaveCoverDesignResponseDto(
    string? CoverUrl,
    string? ErrorCode,
    CoverDesign.Model.CoverLayoutReport? Layout = null);

/// <summary>
/// Result of the read-only cover preview: the rendered image together
/// with its measured layout.
/// </summary>
public sealed record CoverDesignPreviewResult(
    byte[]? Png,
    string? ErrorCode,
    /// <summary>
    /// MIME type of <see cref="Png"/>; it can differ from
    /// <c>image/png</c>, so the controller must not hardcode it.
    /// </summary>
    string? ContentType = "image/png",
    CoverDesign.Model.CoverLayoutReport? Layout = null)
{
    /// <summary>No preview at all — nothing to show.</summary>
    public static readonly CoverDesignPreviewResult None = new(
        Png: null,
        ErrorCode: null);
}
