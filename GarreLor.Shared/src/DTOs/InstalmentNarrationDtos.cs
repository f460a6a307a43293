/*
 * Records describing instalment narration for a story: an overview of each chapter's narration
 * status and availability, plus a request and result pair for narrating chapters.
 */
using GarreLor.Domain.Entities;

namespace GarreLor.Shared.DTOs;

public sealed record ChapterNarrationStatusDto(
    int ChapterId,
    int OrderIndex,
    string Title,
    bool IsReleased,
    ChapterNarrationStatus Status);

public sealed record InstalmentNarrationOverviewDto(
    int StoryId,
    bool HasNarration,
    StoryAudioStatus? NarrationStatus,
    int CreditCostPerInstalment,
    bool AutoNarratesOnRelease,
    bool CanNarrate,
    string? UnavailableReason,
    IReadOnlyList<ChapterNarrationStatusDto> Chapters)
{
    /// <summary>
    /// Linear scan by chapter id; returns null when no chapter matches, and the first entry if ids
    /// repeat.
    /// </summary>
    public ChapterNarrationStatusDto? For(int chapterId) =>
        Chapters.FirstOrDefault(c => c.ChapterId == chapterId);
}

public sealed record NarrateInstalmentsRequestDto(
    int? ChapterId = null,
    int? AcceptedCreditCost = null,
    string? IdempotencyKey = null);

public sealed record NarrateInstalmentsResultDto(
    int StoryId,
    string Status,
    IReadOnlyList<int> ChapterIds,
    int CreditsCharged);
