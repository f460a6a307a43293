namespace GarreLor.Shared.DTOs;

// RootStoryId: non-null when this draft is a continuation clone.
// PublishedVersion: root story's current published chapter count (the version the original readers
//   are on). Equal to ChapterCount when the baseline is current; ChapterCount - PublishedVersion
//   = number of unpublished chapter additions in a clone; greater than ChapterCount on a clone
//   whose author deleted chapters from the baseline (header reads "Published v{PublishedVersion}").
//   Non-null only on continuation clones (RootStoryId != null).
// IsInReview: true when this draft's baseline has a pending review. Drives the
//   "Finish revising" label in the author's draft list.
public record DraftSummaryDto(
    int Id,
    string Title,
    DateTime UpdatedAt,
    int ChapterCount,
    int Version = 1,
    int? RootStoryId = null,
    int? PublishedVersion = null,
    bool IsInReview = false);
