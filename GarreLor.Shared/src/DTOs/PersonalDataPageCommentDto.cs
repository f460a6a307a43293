namespace GarreLor.Shared.DTOs;

/// <summary>
/// Page-comment row inside the GDPR personal-data export. Mirrors <c>ChapterPageComment</c>
/// minus internal moderation flags. Soft-deleted rows are included so users can verify
/// we honour the deletion request.
/// </summary>
public sealed record PersonalDataPageCommentDto(
    int Id,
    int ChapterId,
    string ParagraphId,
    int? ParentPageCommentId,
    string Text,
    bool IsDeleted,
    DateTime CreatedAt,
    string? QuoteText,
    int? QuoteStartOffset,
    int? QuoteEndOffset);
