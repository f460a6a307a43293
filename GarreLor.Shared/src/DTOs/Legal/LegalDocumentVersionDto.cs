using System;
namespace GarreLor.Shared.DTOs.Legal;

/// <summary>A single entry in a document's published-version history. The approver is given by display name.</summary>
public record LegalDocumentVersionDto(
    int VersionNumber,
    DateTime ApprovedAtUtc,
    string ApprovedByName,
    bool EnglishWasMachineTranslated);
