/*
 * Draft German and English Markdown for one legal-document section, keyed by policy group and
 * section key and compared against the published version's copies.
 */
using System;
using GarreLor.Domain;

namespace GarreLor.Domain.Entities.Legal;

public class LegalDocumentSectionOverride : BaseEntity
{
    public int LegalDocumentId { get; set; }
    public LegalDocument LegalDocument { get; set; } = null!;
    public LegalContentPolicyGroup PolicyGroup { get; set; }
    public string SectionKey { get; set; } = null!;
    public string BodyMarkdownDe { get; set; } = string.Empty;
    public string BodyMarkdownEn { get; set; } = string.Empty;
    public DateTime? UpdatedAtUtc { get; set; }
}
