namespace GarreLor.Shared.DTOs;

/// <summary>
/// Wire shape for <c>GET /api/admin/cover-upgrade/log</c>.
///
/// Cursor pagination: newest-first; pass the previous page's last
/// <c>AttemptedAtUtc</c> as the cursor to fetch the next page.
/// </summary>
/// <param name="Entries">Newest-first slice of the log for this page.</param>
/// <param name="Total">Total matching rows (after the outcome filter) — drives the "X total" badge.</param>
public sealed record CoverUpgradeLogPageDto(
    IReadOnlyList<CoverUpgradeLogEntryDto> Entries,
    int Total);
