using System;

namespace GarreLor.Shared.DTOs.Legal;

/// <summary>List-row projection of a legal document for the admin view. No markdown bodies.</summary>
public record AdminLegalDocumentSummaryDto(
    int Id,
    string Slug,
    int DisplayOrder,
    string DraftTitleDe,
    bool DraftEnglishIsMachineTranslated,
    DateTime? DraftUpdatedAtUtc,
    int? PublishedVersionNumber,
    DateTime? PublishedApprovedAtUtc,
    bool HasUnpublishedChanges,
    bool ChannelOverridesAllowed,
    int ChannelOverrideCount);
