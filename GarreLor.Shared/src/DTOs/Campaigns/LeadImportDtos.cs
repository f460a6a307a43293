namespace GarreLor.Shared.DTOs.Campaigns;

/// <summary>
/// What the server read from an uploaded lead file before importing: its header row, the row
/// count and a few sample rows (cells in header order) for the column mapping.
/// </summary>
public sealed record LeadImportPreviewDto(
    IReadOnlyList<string> Headers,
    int TotalRows,
    IReadOnlyList<IReadOnlyList<string>> SampleRows);

/// <summary>
/// The column mapping and defaults of a lead import. Only the e-mail column and the lawful basis
/// are required; a null column is not imported.
/// </summary>
public sealed record LeadImportOptions(
    string EmailColumn,
    string LawfulBasis,
    string? FirstNameColumn,
    string? LastNameColumn,
    string? CompanyColumn,
    string? LocaleColumn,
    int? CategoryId,
    string? Source);

/// <summary>Counts of a finished lead import, with the server's per-row messages.</summary>
public sealed record LeadImportResultDto(
    int TotalRows,
    int Imported,
    int SkippedDuplicate,
    int SkippedInvalid,
    IReadOnlyList<string> Messages);
