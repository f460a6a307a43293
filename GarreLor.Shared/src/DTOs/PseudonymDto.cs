namespace GarreLor.Shared.DTOs;

/// <summary>
/// DeletionRequestedAt stays null until deletion is requested; counts are plain ints carried as
/// sent, so zero means none.
/// </summary>
public sealed record PseudonymDto(
    int    Id,
    string Name,
    string Slug,
    string AvatarUrl,
    string Bio,
    int    FollowerCount,
    int    StoryCount,
    DateTime? DeletionRequestedAt);

/// <summary>
/// Same three fields as UpdatePseudonymDto but a distinct type, so create and edit endpoints can
/// diverge without breaking each other.
/// </summary>
public sealed record CreatePseudonymDto(
    string Name,
    string Slug,
    string Bio);

/// <summary>
/// Every field is required, so an edit sends the full name, slug and bio rather than a partial
/// patch.
/// </summary>
public sealed record UpdatePseudonymDto(
    string Name,
    string Slug,
    string Bio);

/// <summary>
/// Public-facing slug lookup result. Carries the exact slug string
/// recorded in our database for the requested form, so callers can build a
/// redirect URL that preserves the user's original percent-encoding choice
/// (or their own pre-encoded input, in the reverse direction).
/// </summary>
/// <param name="Slug">
/// Exact slug string stored in <c>Pseudonym.Slug</c> for the matched form.
/// </param>
/// <param name="AllWorksImported">
/// True when the pseudonym is active and every Story in the joined
/// ProjectGroup is in <see cref="GarreLor.Domain.Enums.StoryState.Imported"/>
/// (post-login intake-only). Reads as false when <see cref="HasNoPublishedWorks"/>
/// is set (every Story is Archived). Always respects soft-delete: the caller
/// renders a TombstonePage when DeletionRequestedAt is non-null.
/// </param>
/// <param name="HasNoPublishedWorks">
/// True when the pseudonym has Stories in its ProjectGroup and every Story
/// is archived. Signals the frontend to render a dedicated
/// "no-longer-published" page rather than the indexing-deactivated empty
/// state. Defaults to false so pseudonyms with no Stories at all still get
/// the indexing-deactivated wording.
/// </param>
public sealed record PublicPseudonymSlugDto(
    string Slug,
    bool AllWorksImported,
    bool HasNoPublishedWorks = false);
