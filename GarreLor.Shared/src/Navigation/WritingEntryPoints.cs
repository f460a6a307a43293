namespace GarreLor.Shared.Navigation;

/// <summary>
/// The single source of truth for writer-surface routes and entry-point query keys. Writing live
/// routes are small and exact by stakeholder decision, not a general redirect presentation.
/// </summary>
public static class WritingEntryPoints
{
    /// <summary>The first-run bridge into the writer workspace.</summary>
    public const string StartWriting = "/start-writing";

    /// <summary>The writer's published stories.</summary>
    public const string MyStoriesPublished = "/my-stories";

    /// <summary>The writer's drafts. The old published/drafts split reaches here through targeted redirects only.</summary>
    public const string MyStoriesDrafts = "/my-stories/drafts";

    /// <summary>The legacy draft query key that its old exact <see cref="MyStoriesPublished"/> address redirects from.</summary>
    public const string LegacyTabQuery = "tab";

    /// <summary>The legacy draft value that its old exact <see cref="MyStoriesPublished"/> address redirects from.</summary>
    public const string LegacyTabDraftsValue = "drafts";

    /// <summary>The old <see cref="LegacyTabQuery"/>=<see cref="LegacyTabDraftsValue"/> address that redirects to <see cref="MyStoriesDrafts"/>.</summary>
    public const string MyStoriesDraftsLegacyQuery = MyStoriesPublished + "?" + LegacyTabQuery + "=" + LegacyTabDraftsValue;

    /// <summary>The first-time draft-creation query key. The workspace may uniquely auto-normalize it to a sanitized dialog URL.</summary>
    public const string NewDraftIntentQuery = "new";

    /// <summary>The first-time draft-creation query value.</summary>
    public const string NewDraftIntentValue = "1";

    /// <summary>The new-draft-intent address. The workspace may auto-sanitize it to <see cref="MyStoriesDrafts"/>.</summary>
    public const string MyStoriesNewDraftIntent = MyStoriesDrafts + "?" + NewDraftIntentQuery + "=" + NewDraftIntentValue;

    /// <summary>
    /// The telemetry source id for the bridge. It text-joins to <c>writer_lifecycle.source</c>
    /// without a shared-to-worker contract package: owned here, emitted by Web, consumed by Worker.
    /// </summary>
    public const string Ga4Source = "start-writing";
}
