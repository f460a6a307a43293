/*
 * Approved snapshot of a legal document's German and English titles and bodies, with its section
 * overrides and approver details, and the document's PublishedVersion points to one of these.
 */
using System;
using System.Collections.Generic;
using GarreLor.Domain;

namespace GarreLor.Domain.Entities.Legal;

public class LegalDocumentVersion : BaseEntity
{
    public int LegalDocumentId { get; set; }
    public LegalDocument LegalDocument { get; set; } = null!;
    public int VersionNumber { get; set; }
    public string TitleDe { get; set; } = string.Empty;
    public string BodyMarkdownDe { get; set; } = string.Empty;
    public string TitleEn { get; set; } = string.Empty;
    public string BodyMarkdownEn { get; set; } = string.Empty;
    public bool EnglishWasMachineTranslated { get; set; }
    public DateTime ApprovedAtUtc { get; set; }
    /// <summary>
    /// ApprovedBySub may be null, while ApprovedByName defaults to an empty string, so the name is
    /// always non-null.
    /// </summary>
    public string? ApprovedBySub { get; set; }
    public string ApprovedByName { get; set; } = string.Empty;

    public ICollection<LegalDocumentVersionSectionOverride> SectionOverrides { get; set; } = new List<LegalDocumentVersionSectionOverride>();
}
