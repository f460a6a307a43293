namespace GarreLor.Shared.DTOs;

// Admin-side dev/support view of personal data. Admin code reads personal
// data through one of these records, one aggregate at a time.

public sealed record PersonalDataAnnualTaxFilingDto(
    Guid Id,
    int Year,
    string Status,
    string? BzstReferenceId,
    string? Detail,
    string? BlobName,
    DateTime FirstAttemptAtUtc,
    DateTime LastAttemptAtUtc,
    int AttemptCount);
