namespace GarreLor.Shared.DTOs;

/// <summary>
/// Minimal per-STORY facet needed to decide whether an Ad rail should
/// render on this page. Tiny payload — paired with the cached
/// <see cref="StoryAgeGateDto"/> so the FE makes a single join decision:
///
///   visible = AdsEnabled && IsPublished &&
///     (Author === authenticatedUserId || AZ.MinAge == 0 || Viewer.MaxAge >= AZ.MinAge)
///
/// Author is the always-show case (an author should see ads on their own
/// ADS_ENABLED story even if the age gate would otherwise block them).
///
/// <see cref="AuthorUserId"/> is the userId (not stapleId) so the comparison
/// against the JWT's NameIdentifier claim is a single string compare without
/// staple lookup.
/// </summary>
public sealed record StoryAdsMetaDto(
    int     StoryId,
    int     AuthorId,
    bool    AdsEnabled,
    string? AuthorUserId,
    bool    IsPublished,
    /// <summary>Provenance tag (matches <c>Story.ImportSource</c>);
    /// null = native editorial. Drives <see cref="IsPublicDomainReproduction"/>.</summary>
    string? ImportSource = null,
    /// <summary>True when this story is a public-domain reproduction
    /// (not an author's own work). Drives the network ads:disabled header
    /// — the network stays off the page regardless of the author's
    /// <see cref="AdsEnabled"/> choice. Always false rather than null so
    /// the FE hydrate boundary cannot accidentally read it as a true.</summary>
    bool IsPublicDomainReproduction = false);
