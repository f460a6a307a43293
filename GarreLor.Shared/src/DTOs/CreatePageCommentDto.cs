/*
 * Input for a new paragraph comment, optionally a reply quoting a text span.
 */
namespace GarreLor.Shared.DTOs;

public record CreatePageCommentDto(
    string ParagraphId,
    string Text,
    int? ParentPageCommentId = null,
    string? QuoteText = null,
    int? QuoteStartOffset = null,
    int? QuoteEndOffset = null);
