using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GarreLor.Shared.DTOs;

/// <summary>
/// Full story response for the detail page, including metadata and chapters.
/// </summary>
public record StoryDetailDto(
    int Id,
    string Title,
    string Slug,
    string AuthorName,
    int AuthorId,
    string CoverUrl,
    string Description,
    string Category,
    int CategoryId,
    double Rating,
    int ReviewCount,
    int ChapterCount,
    DateTime PublishedDate,
    bool IsComplete,
    string Language,
    IReadOnlyList<ChapterDto> Chapters,
    int? MinAge = null,
    string AuthorSlug = "",
    bool AdsEnabled = true,
    DateTime? ScheduledUnavailableAt = null)
{
    /// <summary>
    /// Collections default to empty arrays rather than null, so consumers can enumerate them
    /// without a null check when the producer leaves them unset.
    /// </summary>
    public IReadOnlyList<TagDto> Tags { get; init; } = Array.Empty<TagDto>();
    public IReadOnlyList<MainCharacterDto> MainCharacters { get; init; } = Array.Empty<MainCharacterDto>();
    public IReadOnlyList<LocationDto> Locations { get; init; } = Array.Empty<LocationDto>();
    /// <summary>
    /// Defaults to true, so a DTO built without setting this flag is treated as published; draft
    /// producers must set it to false explicitly.
    /// </summary>
    public bool IsPublished { get; init; } = true;
    /// <summary>
    /// Nullable on purpose: null means the AI-generated status is unknown, which is distinct from
    /// an explicit false.
    /// </summary>
    public bool? IsAiGenerated { get; init; }
    public bool AuthorIsAiImprint { get; init; }
    /// <summary>
    /// Author opt-out for fan/AI narrations of personal/fan-fiction works. True by
    /// default; false only when the author has explicitly turned fan narration off.
    /// Surfaced for UX; the policy is enforced server-side in
    /// StoryPersistenceService.ValidateTtsEligibility.
    /// </summary>
    public bool AllowPersonalNarrations { get; init; } = true;
    /// <summary>
    /// Null when the producer does not supply an update time; it is not a fallback to
    /// PublishedDate.
    /// </summary>
    public DateTime? UpdatedAt { get; init; }
    public string Copyright { get; init; } = "All Rights Reserved";
    public bool IsGeneratingDescription { get; init; }
    public string? LastDescriptionGenerationError { get; init; }
    /// <summary>
    /// Stored as its own flag rather than derived from Audio, so a DTO can report audio exists
    /// without carrying the audio details.
    /// </summary>
    public bool HasAudio { get; init; }
    public StoryAudioDto? Audio { get; init; }
    public string? OgImageUrl { get; init; }
    /// <summary>
    /// True when <see cref="Story.CoverImageUrl"/> was explicitly set by an explicit author action
    /// (choose, rename, or accept). When true, the parse pipeline skips the upstream cover-image
    /// update path. The flag is sticky and not toggleable via the editor.
    /// </summary>
    public bool CoverIsAuthorChosen { get; init; }
    /// <summary>
    /// Starts at 1 for a story that has never been re-versioned; readers compare it with
    /// IsLatestVersion to tell whether they are viewing an older version.
    /// </summary>
    public int Version { get; init; } = 1;
    public bool IsLatestVersion { get; init; } = true;
    /// <summary>
    /// Kept separate from Rating, which is the positional record value; the cumulative pair carries
    /// the totals, so the two ratings can differ for the same story.
    /// </summary>
    public double CumulativeRating { get; init; }
    public int CumulativeReviewCount { get; init; }
    public bool IsReportDisabled { get; init; }
    public bool IsInReview { get; init; }
    public int PendingReportCount { get; init; }
    public string? ImportSource { get; init; }
    public bool IsPublicDomainReproduction { get; init; }
    /// <summary>
    /// Null when no public word count is supplied; treat that as missing rather than as zero words.
    /// </summary>
    public int? PublicWordCount { get; init; }
    public bool IsThinContent { get; init; }
    public string? ImportSourceStoryUrl { get; init; }

    /// <summary>
    /// Author's death year when <see cref="Story.IsPublicDomainReproduction"/> is
    /// true. Surfaced so the reader UI ("Public domain — author died YYYY") stays
    /// authoritative.
    /// </summary>
    public int? AuthorDeathYear { get; init; }

    /// <summary>
    /// Author notified the story is going away at <c>GraceEndsUtc</c>. Reader/audio
    /// surfaces fall back to a static not-found treatment 7 days later. Capture the
    /// audio BEFORE this date during that window.
    /// </summary>
    public DateTime? DeletionNoticeAt { get; init; }

    /// <summary>
    /// The instant soft delete was committed. Mirrors `Story.DeletedAt`. Null when
    /// the story is still active or merely under notice.
    /// </summary>
    public DateTime? DeletedAtUtc { get; init; }

    /// <summary>
    /// End of the 30-day restoration grace window. After this instant the periodic
    /// `PurgeDeletedStoriesJob` hard-deletes the row. Admin UI surfaces this as the
    /// "restore by" deadline.
    /// </summary>
    public DateTime? GraceEndsUtc { get; init; }

    /// <summary>
    /// True when the story uses the chapter-versioning model — each
    /// <see cref="Chapter"/> can carry version 2+ and per-version ratings are tracked
    /// via <see cref="ChapterRating"/>. Drives whether readers see the version selector.
    /// </summary>
    public bool IsSerialized { get; init; }

    /// <summary>
    /// Author-supplied ETA for the next serialized update. UI displays as
    /// "next installment expected by …". Null when the author hasn't supplied one;
    /// consumers should not infer a value.
    /// </summary>
    public DateTime? NextInstallmentExpectedAt { get; init; }

    /// <summary>
    /// Ancestor-slug chain (root-first, leaf excluded) for the story's single
    /// Category, populated by the read service. Consumed by Catalog for the
    /// chapter-detail sidebar family filter. Closure table makes the walk
    /// O(depth) with no recursive query.
    /// </summary>
    public IReadOnlyList<string> CategoryAncestorSlugPath { get; init; }

    /// <summary>
    /// True when this DTO was produced with chapter bodies hydrated (index endpoints).
    /// False for the slim stories endpoint and the author's draft list, both of which
    /// leave <see cref="Chapters"/> empty regardless of total chapter count.
    /// </summary>
    public bool ChapterBodiesIncluded { get; init; } = true;

    /// <summary>
    /// Zero-based offset of the first hydrated chapter in the underlying ordered
    /// chapter list (ordered by <c>CreatedAtUtc</c>). Combined with
    /// <see cref="Chapters"/> and <see cref="ChapterCount"/> the client can detect
    /// and lazy-load any out-of-window chapter that would otherwise render as an
    /// empty body — including chapters in a story whose total count fits inside
    /// the 50-cap (e.g. a 3-chapter story missing its middle chapter to an ingest
    /// race). Always 0 for endpoints other than the stories index.
    /// </summary>
    public int ChapterWindowOffset { get; init; }
}
