using System;
using System.Collections.Generic;

namespace GarreLor.Shared.DTOs.Legal;

/// <summary>Full document detail (draft + published fields) with version history and per-channel overrides.</summary>
public record AdminLegalDocumentDto(
    int Id,
    string Slug,
    int DisplayOrder,
    string DraftTitleDe,
    string DraftBodyMarkdownDe,
    string DraftTitleEn,
    string DraftBodyMarkdownEn,
    bool DraftEnglishIsMachineTranslated,
    DateTime? DraftUpdatedAtUtc,
    int? PublishedVersionNumber,
    DateTime? PublishedApprovedAtUtc,
    bool HasUnpublishedChanges,
    IReadOnlyList<LegalDocumentVersionDto> Versions,
    bool ChannelOverridesAllowed,
    IReadOnlyList<LegalDocumentSectionOverrideDto> ChannelOverrides);
