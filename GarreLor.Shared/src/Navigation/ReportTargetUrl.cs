namespace GarreLor.Shared.Navigation;

/// <summary>
/// Maps a Report admin row's polymorphic (TargetKind, TargetId) discriminator
/// plus its reported Story/Author slug to the affected content's public URL,
/// so an admin working the moderation queue can open the content row directly.
/// Centralized here so the admin Report list and details views cannot drift
/// on the spelling of a given target type's route.
/// </summary>
public static class ReportTargetUrl
{
    /// <summary>
    /// Returns the public site URL for the content a report targets, or null
    /// when the target kind has no public route (or the slug the route needs is
    /// absent). Callers fall back to rendering the bare TargetId for null.
    /// Slugs are percent-escaped with Uri.EscapeDataString.
    ///
    /// Deliberately a fixed, non-localized shape: the Chapter id is numeric,
    /// and the Comment URL uses the #comment-{id} fragment for comment deep
    /// links.
    /// </summary>
    public static string Build(string targetKind, int targetId, string storySlug, string authorSlug) =>
        targetKind switch
        {
            "author" when !string.IsNullOrWhiteSpace(authorSlug) =>
                $"/authors/{Uri.EscapeDataString(authorSlug)}",
            "story" or "cover" when !string.IsNullOrWhiteSpace(storySlug) =>
                $"/stories/{Uri.EscapeDataString(storySlug)}",
            "chapter" when !string.IsNullOrWhiteSpace(storySlug) =>
                $"/stories/{Uri.EscapeDataString(storySlug)}/read/chapter/{targetId}",
            "comment" when !string.IsNullOrWhiteSpace(storySlug) =>
                $"/stories/{Uri.EscapeDataString(storySlug)}#comment-{targetId}",
            _ => null,
        };
}
