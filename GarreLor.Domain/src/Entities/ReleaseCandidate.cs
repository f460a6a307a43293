namespace GarreLor.Domain.Entities;

/// <summary>
/// A catalog item a release worker saw, after dedupe, story-finale filtering
/// (<see cref="GarreLor.Domain.Events.IStoryFinaleFilterPolicy"/>), and the deterministic
/// prioritization model — shared by every source worker so the filter is defined once.
/// Promotable rows already carry their <see cref="MappedCategoryId"/> from ingest.
/// A reviewed follow-up enqueues one-shot writing-prompt builds at its release
/// date (anchor-clamped); runtime policy, not fixed ledger fields.
/// Rows persist through one operator review cycle.
///
/// Demand history was dropped by the scope reductions: Letterboxd across every
/// surface, Steam wishlists, and the product-hunt / future-game-releases /
/// simkl-releases providers. Magic the Gathering/Scryfall ingest is deprecated.
/// </summary>
public class ReleaseCandidate : BaseEntity
{
    /// <summary>The provider's stable record id (e.g. TMDB "tv:1396") — the dedupe key.</summary>
    public string SourceRef { get; set; } = string.Empty;
    /// <summary>Work kind for the later, non-catalog prompt-generation domain.</summary>
    public WritingPromptSourceKind SourceKind { get; set; }
    /// <summary>
    /// Title as the source reported it.
    /// </summary>
    public string Title { get; set; } = string.Empty;
    /// <summary>ISO 3166-1 alpha-2 release region, or "" when the source has none (e.g. PokeAPI).</summary>
    public string Region { get; set; } = string.Empty;
    /// <summary>
    /// Release date in UTC; prompt builds are scheduled against this date.
    /// </summary>
    public DateTime ReleaseDateUtc { get; set; }
    /// <summary>The item's genres / subject tags, comma-separated, as the source reported them.</summary>
    public string GenreCsv { get; set; } = string.Empty;
    /// <summary>Carry-over from the old TV-schedule story-finale filter; recorded but no longer keyed off.</summary>
    public bool IsSeasonFinale { get; set; }
    /// <summary>TV season hint when the source reports one; null elsewhere.</summary>
    public int? SeasonNumber { get; set; }
    /// <summary>TV episode hint when the source reports one; null elsewhere.</summary>
    public int? EpisodeNumber { get; set; }
    /// <summary>The source's own popularity signal (TMDB popularity), null where it has none.</summary>
    public double? Popularity { get; set; }
    /// <summary>"vote_count" (TMDB) — null where the source exposes no vote total.</summary>
    public int? VoteCount { get; set; }
    /// <summary>
    /// True when the title is a bounded set/series/story collection ("belongs_to_collection"
    /// on TMDB). A candidate story prompt backed by a collection (episode or movie) is almost
    /// always a recap of an otherwise-undergenerated title, so the generation gate
    /// (<see cref="GarreLor.Domain.Events.IStoryFinaleFilterPolicy"/>) allows it; a movie with
    /// no collection and no convention signal must still clear a weak-popularity floor.
    /// </summary>
    public bool HasCollection { get; set; }
    /// <summary>
    /// Display name of the producing or distributing TV studio, when the provider listing carries one
    /// (AniList Studios node name; kept for compatibility). Absent/empty elsewhere; mutable on
    /// the next sync so the studio attribution tracks API edits.
    /// </summary>
    public string? StudioName { get; set; }
    /// <summary>Composite floor-decreasing signal; composition owned by the implementation plan.</summary>
    public double Score { get; set; }
    /// <summary>Durable operator decision; promotion is deliberately deferred.</summary>
    public ReleaseCandidateDecision Decision { get; set; }
    /// <summary>Short machine-readable prioritization trace.</summary>
    public string? Reason { get; set; }
    /// <summary>Writing-prompt category for <c>WritingPromptSourceKind.CuratedReleaseBuild</c>; null otherwise.</summary>
    public int? MappedCategoryId { get; set; }
    /// <summary>UTC first ingest; later syncs refresh mutable source metadata only.</summary>
    public DateTime FirstSeenUtc { get; set; }
}
