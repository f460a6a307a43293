using System;

namespace GarreLor.Shared.DTOs;

/// <summary>
/// Payload accepted by the admin release-announcement endpoint
/// (POST /api/admin/release-announcements). The MCP server calls this with the version
/// that was just cut, the changelog text the user reviewed, the release URL, and the
/// summary lines the user approved for separate DE / EN sends. The API then fans out
/// one templated email per newly created master account and records the row.
/// </summary>
/// <param name="SummaryMarkdownDe">German one-liner — plain text in practice (template does no Markdown processing).</param>
/// <param name="SummaryMarkdownEn">English one-liner — same caveat.</param>
public sealed record AnnounceReleaseRequestDto(
    string Version,
    string Changelog,
    string ReleaseUrl,
    string? SummaryMarkdownDe = null,
    string? SummaryMarkdownEn = null);

/// <summary>
/// Outcome of an attempted fan-out. <see cref="Skipped"/> is true when the version already
/// has a log row — the endpoint refuses to send the same announcement twice. Counters are
/// 0 in that case so callers can render the message without re-querying.
/// </summary>
public sealed record AnnounceReleaseResultDto(
    bool Skipped,
    string? SkipReason,
    int RecipientCount,
    int SentCount,
    int FailedCount);

/// <summary>
/// One historical release-announcement row, returned from the admin list endpoint
/// (GET /api/admin/release-announcements) for MCP-side duplicate detection.
/// </summary>
public sealed record ReleaseAnnouncementLogDto(
    string Version,
    DateTime AnnouncedAtUtc,
    int RecipientCount,
    int SentCount,
    int FailedCount);
