/*
 * Immutable record that carries a report's target, reporter details, status, timestamps and
 * resolution fields as one value, compared by value as records are.
 */
namespace GarreLor.Shared.DTOs;

/// <summary>
/// TargetUrl defaults to null, so callers may omit it; every other parameter, even a nullable one,
/// must be passed.
/// </summary>
public record AdminReportDto(
    int               Id,
    string            TargetKind,
    int               TargetId,
    int?              TargetVersionId,
    int?              RootStoryId,
    string?           Reason,
    string?           Comment,
    string?           ReporterUserId,
    string?           ReporterFirstName,
    string?           ReporterLastName,
    string?           ReporterEmail,
    string?           ReporterIp,
    string            Status,
    DateTime          CreatedAt,
    DateTime?         ResolvedAt,
    string?           ResolvedByUserId,
    string?           ResolutionNotes,
    string?           TargetUrl = null);
