using System.Collections.Generic;

namespace GarreLor.Shared.DTOs;

/// <summary>A child of the current drill-in node — the next layer down.</summary>
/// <param name="Scope">Child kind: <c>Category</c>, <c>Series</c>, or <c>Story</c>.</param>
/// <param name="Id">Child identity, for drilling further.</param>
/// <param name="Label">Display name.</param>
/// <param name="Reads">Number of <c>Attention</c> events for this child in the window.</param>
/// <param name="DwellMs">Total dwell milliseconds rolled up from this child's subtree.</param>
public sealed record AnalyticsExplorerChildDto(
    string Scope,
    int Id,
    string Label,
    long Reads,
    long DwellMs);

/// <summary>One drill-in node of the analytics explorer: its own metrics plus its children.</summary>
public sealed record AnalyticsExplorerNodeDto(
    AnalyticsExplorerMetricsDto Metrics,
    IReadOnlyList<AnalyticsExplorerChildDto> Children);

/// <summary>Reading versus listening dwell for one node.</summary>
/// <param name="ReadingMs">Total dwell on text-display phases.</param>
/// <param name="ListeningMs">Total dwell on audio-playback phases.</param>
public sealed record AnalyticsReadVsListenDto(long ReadingMs, long ListeningMs);

/// <summary>Cover and narration coverage of the catalog.</summary>
public sealed record AnalyticsCoverageDto(int TotalStories, int WithAudio, int WithCover);

/// <summary>Cover and narration coverage of one category, independent of the window.</summary>
public sealed record AnalyticsCategoryCoverageDto(
    int CategoryId,
    string CategoryName,
    int TotalStories,
    int WithAudio,
    int WithCover);

/// <summary>
/// The per-day salt secret and the client's observed first IP octet. The salt lets any
/// consumer of the public read API recompute the day's privacy-preserving visitor hash;
/// the observed octet lets a consumer of <c>visitorIpFirstOctet</c> tell a forged value
/// from the real connection.
/// </summary>
public sealed record AnalyticsSaltDto(string Salt, string Day, string ObservedIpFirstOctet);
