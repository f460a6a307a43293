/*
 * Models a bilingual legal document whose German and English draft fields and draft section
 * overrides live on the document itself, while approved snapshots are kept as Versions, one of
 * which PublishedVersionId marks as live.
 */
using System;
using System.Collections.Generic;
using GarreLor.Domain;

namespace GarreLor.Domain.Entities.Legal;

public class LegalDocument : BaseEntity
{
    public string Slug { get; set; } = string.Empty;
    public int DisplayOrder { get; set; }
    /// <summary>
    /// Null means no version is published yet, and the draft-state check then looks only at the
    /// German draft and overrides.
    /// </summary>
    public int? PublishedVersionId { get; set; }
    public LegalDocumentVersion? PublishedVersion { get; set; }
    public string DraftTitleDe { get; set; } = string.Empty;
    public string DraftBodyMarkdownDe { get; set; } = string.Empty;
    public string DraftTitleEn { get; set; } = string.Empty;
    public string DraftBodyMarkdownEn { get; set; } = string.Empty;
    public bool DraftEnglishIsMachineTranslated { get; set; }
    public DateTime? DraftUpdatedAtUtc { get; set; }

    public ICollection<LegalDocumentVersion> Versions { get; set; } = new List<LegalDocumentVersion>();
    public ICollection<LegalDocumentSectionOverride> SectionOverrides { get; set; } = new List<LegalDocumentSectionOverride>();
}
