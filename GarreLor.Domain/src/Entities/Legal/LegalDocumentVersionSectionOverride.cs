/*
 * Per-version copy of one section override, which the draft-state check pairs with draft overrides
 * by policy group and section key.
 */
using GarreLor.Domain;

namespace GarreLor.Domain.Entities.Legal;

public class LegalDocumentVersionSectionOverride : BaseEntity
{
    public int LegalDocumentVersionId { get; set; }
    public LegalDocumentVersion LegalDocumentVersion { get; set; } = null!;
    public LegalContentPolicyGroup PolicyGroup { get; set; }
    public string SectionKey { get; set; } = null!;
    public string BodyMarkdownDe { get; set; } = string.Empty;
    public string BodyMarkdownEn { get; set; } = string.Empty;
}
