using GarreLor.Shared.Http;

namespace GarreLor.Shared.DTOs.Legal;

/// <summary>
/// One stored override of a single section for one distribution policy group; UpdatedAtUtc is null
/// when no save time is known.
/// </summary>
public record LegalDocumentSectionOverrideDto(
    DistributionChannelPolicyGroup PolicyGroup,
    string SectionKey,
    string BodyMarkdownDe,
    string BodyMarkdownEn,
    DateTime? UpdatedAtUtc);
