namespace GarreLor.Shared.DTOs;

/// <summary>
/// Wire shape for <c>POST /api/admin/cover-upgrade/run</c>.
/// The manual-run endpoint fire-and-forgets the sweep and returns 202
/// immediately — clients learn whether a run actually started by polling
/// <c>GET /api/admin/cover-upgrade/status</c> and watching
/// <c>LastRunUtc</c> / <c>NextRunUtc</c>.
///
/// <para>
/// <c>Queued = false</c> means the request was rejected before the sweep
/// kicked off; <c>Reason</c> explains why (e.g. another run is already in
/// progress, or the worker's not scheduled to run).
/// </para>
/// </summary>
/// <param name="Queued">True when the sweep task was kicked off; false on a precondition rejection.</param>
/// <param name="Reason">Short code or message — e.g. "Queued", "AlreadyRunning", "Disabled". Display verbatim if the client doesn't have a friendlier mapping.</param>
public sealed record CoverUpgradeRunQueuedDto(
    bool Queued,
    string Reason);
