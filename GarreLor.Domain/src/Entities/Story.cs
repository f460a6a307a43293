/*
 * Central story record that a new instance starts as version 1, the latest version, with no root
 * story. The counters and ratings are plain stored fields rather than values computed here, so any
 * code that adds reviews or comments must update them. Nullable timestamps record cover and
 * description generation, serialization, review requests and the deletion lifecycle. The
 * collections hold chapters, comments, tags, cover candidates, characters, locations, audio
 * versions and pronunciations.
 */
using System;
using System.Collections.Generic;

namespace GarreLor.Domain.Entities;

public class Story : BaseEntity
{
    /// <summary>
    /// Each total has a seeded counterpart, such as ReviewCount with SeededReviewCount and
    /// CommentCount with SeededCommentCount, and Rating sits beside RealRating. Because the class
    /// derives none of these, all of them must be written together to stay consistent.
    /// </summary>
    public double Rating { get; set; }
    public int ReviewCount { get; set; }
    public int SeededReviewCount { get; set; }
    public double RealRating { get; set; }
    public int CommentCount { get; set; }
    public int SeededCommentCount { get; set; }
    public int ChapterCount { get; set; }
    public bool IsComplete { get; set; }
    public bool IsSerialized { get; set; }

    public DateTime? NextInstallmentExpectedAt { get; set; }

    public DateTime? SerialCompletionNotifiedAt { get; set; }

    public DateTime PublishedDate { get; set; }
    public int? MinAge { get; set; }
    public bool IsPublished { get; set; }
    public bool IsReportDisabled { get; set; }
    public DateTime? ReviewRequestedAt { get; set; }
    public bool IsE2eTest { get; set; }
    /// <summary>
    /// A nullable bool with three states, so null is kept distinct from an explicit false.
    /// </summary>
    public bool? IsAiGenerated { get; set; }

    /// <summary>
    /// A plain counter with no limit enforced here; IsGeneratingCovers and LastCoverGenerationError
    /// below record the state of a run and its last failure.
    /// </summary>
    public int CoverGenerationCount { get; set; }

    public ICollection<StoryAudio> AudioVersions { get; set; } = new List<StoryAudio>();
    public ICollection<StoryPronunciation> Pronunciations { get; set; } = new List<StoryPronunciation>();

    /// <summary>
    /// Defaults to true, so personal narrations are allowed unless a story turns them off;
    /// AdsEnabled follows the same pattern.
    /// </summary>
    public bool AllowPersonalNarrations { get; set; } = true;

    public bool IsGeneratingCovers { get; set; }

    public string LastCoverGenerationError { get; set; }

    public DateTime? AutoCoverRequestedAt { get; set; }

    public DateTime? CoverChosenAt { get; set; }

    public bool? CurrentRoundIsAutomatic { get; set; }

    public bool IsGeneratingDescription { get; set; }

    public string LastDescriptionGenerationError { get; set; }
    public bool HasAudio { get; set; }

    public string Title { get; set; } = string.Empty;
    public string Slug { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string CoverUrl { get; set; } = string.Empty;
    /// <summary>
    /// Defaults to the text "All Rights Reserved" and to the language "en" when nothing else is
    /// assigned.
    /// </summary>
    public string Copyright { get; set; } = "All Rights Reserved";
    public string Language { get; set; } = "en";

    /// <summary>
    /// The versioning fields reference Story itself: RootStoryId points to the root, ChildVersions
    /// lists the versions derived from it, and IsLatestVersion marks the current one. A copy that
    /// represents a newer version must set these fields itself, because the defaults describe a
    /// root.
    /// </summary>
    public int Version { get; set; } = 1;
    public int? RootStoryId { get; set; }
    public Story RootStory { get; set; }
    public ICollection<Story> ChildVersions { get; set; } = new List<Story>();
    public bool IsLatestVersion { get; set; } = true;

    /// <summary>
    /// Cumulative figures are stored apart from Rating and ReviewCount, so the two sets can differ
    /// across versions.
    /// </summary>
    public double CumulativeRating { get; set; }
    public int CumulativeReviewCount { get; set; }

    public bool AdsEnabled { get; set; } = true;

    public string OgImageBlobName { get; set; }

    public int AuthorId { get; set; }
    public Author Author { get; set; }
    public int? PseudonymId { get; set; }
    public Pseudonym Pseudonym { get; set; }
    public int CategoryId { get; set; }
    public Category Category { get; set; }

    public string SeedHash { get; set; }

    public string ImportSource { get; set; }
    public string ImportSourceId { get; set; }
    public string ImportSourceStoryUrl { get; set; }

    public string ImportSourceJsonUrl { get; set; }

    public int? ImportSourceVersion { get; set; }

    /// <summary>
    /// The ...OverriddenBy strings stay null unless someone overrides MinAge or CategoryId.
    /// </summary>
    public string MinAgeOverriddenBy { get; set; }

    public string CategoryOverriddenBy { get; set; }
    /// <summary>
    /// Deletion state lives in nullable fields: the deletion time, the end of the grace period, the
    /// actor's id and kind, and the time deletion was finalized. ArchivedSlug is a separate field
    /// from Slug.
    /// </summary>
    public DateTime? DeletedAtUtc { get; set; }
    public DateTime? GraceEndsUtc { get; set; }
    public string DeletedByUserId { get; set; }
    public StoryDeletionActor? DeletedByKind { get; set; }
    public DateTime? DeletionFinalizedAtUtc { get; set; }
    public DateTime? ScheduledUnavailableAt { get; set; }
    public string ArchivedSlug { get; set; }

    /// <summary>
    /// On a new instance every collection starts as an empty list, so items can be added without a
    /// null check.
    /// </summary>
    public ICollection<Chapter> Chapters { get; set; } = new List<Chapter>();
    public ICollection<Comment> Comments { get; set; } = new List<Comment>();
    public ICollection<Tag> Tags { get; set; } = new List<Tag>();
    public ICollection<StoryCoverCandidate> CoverCandidates { get; set; } = new List<StoryCoverCandidate>();
    public ICollection<MainCharacter> MainCharacters { get; set; } = new List<MainCharacter>();
    public ICollection<Location> Locations { get; set; } = new List<Location>();
}
