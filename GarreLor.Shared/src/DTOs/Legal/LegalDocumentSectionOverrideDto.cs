/*
 * Immutable record holding one section override: a policy group, a section key, German and English
 * markdown bodies, and an optional update time.
 */
using GarreLor.Domain.Entities.Legal;

namespace GarreLor.Shared.DTOs.Legal;

public record LegalDocumentSectionOverrideDto(
    LegalContentPolicyGroup PolicyGroup,
    string SectionKey,
    string BodyMarkdownDe,
    string BodyMarkdownEn,
    DateTime? UpdatedAtUtc);
